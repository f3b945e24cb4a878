// A stand-in for the game's HTTP server: plain HTTP on 127.0.0.1 with the routes the client calls
// (WebRequestManager, AssetBundleManager and the analytics post). Replies use the envelope
// {status, message, data} (status 0 = success, any other = failure with a message the client
// shows), or top-level fields where the client reads them there. Every answer is worked out from
// the request and the state kept in dataDir/players.json.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer
{
	public class StubServer
	{
		/// <summary>Whether new players get the tutorial (they start at step 0; otherwise at -1, "no tutorial").</summary>
		public bool TutorialForNewPlayers = true;

		/// <summary>The base URL, e.g. "http://127.0.0.1:PORT/" (with the trailing slash the client needs).</summary>
		public string Url { get; private set; }

		const string Channel = "OneSDK_V2";
		const string BundleName = "gameconfiguration.unity3d";
		// Version column of files.txt. The client drops rows older than Application.version, except
		// names holding "gameconfiguration", so the configuration bundle is always kept.
		const string BundleVersion = "1.0.0";

		readonly string dataDir;
		readonly string resourcesDir;
		readonly int port;
		readonly object gate = new object();
		readonly HashSet<string> roomNames = new HashSet<string>();
		HttpListener listener;
		Task loop;
		Seed seed;
		State state;
		string stateFile;

		public StubServer(string dataDir, string resourcesDir, int port = 0)
		{
			this.dataDir = dataDir;
			this.resourcesDir = resourcesDir;
			this.port = port;
		}

		public void Start()
		{
			lock (gate)
			{
				seed = Data.LoadSeed();
				Directory.CreateDirectory(dataDir);
				stateFile = Path.Combine(dataDir, "players.json");
				state = Data.LoadState(stateFile);
				if (state == null)
				{
					state = new State();
					for (int i = 0; i < seed.notices.Count; i++)
					{
						SeedNotice n = seed.notices[i];
						state.notices.Add(new Notice { id = i + 1, type = n.type, title = n.title, content = n.content, url = n.url ?? "", created = DateTime.Now });
					}
					Save();
				}
			}

			for (int attempt = 0; ; attempt++)
			{
				int chosen = port != 0 ? port : FreePort();
				listener = new HttpListener();
				listener.Prefixes.Add("http://127.0.0.1:" + chosen + "/");
				try
				{
					listener.Start();
					Url = "http://127.0.0.1:" + chosen + "/";
					break;
				}
				catch (HttpListenerException)
				{
					listener.Close();
					if (port != 0 || attempt >= 5)
						throw;
				}
			}
			loop = Task.Run(Loop);
		}

		public void Stop()
		{
			if (listener == null)
				return;
			try
			{
				listener.Stop();
				listener.Close();
			}
			catch (ObjectDisposedException)
			{
			}
			loop?.Wait(2000);
			listener = null;
		}

		static int FreePort()
		{
			TcpListener tcp = new TcpListener(IPAddress.Loopback, 0);
			tcp.Start();
			int free = ((IPEndPoint)tcp.LocalEndpoint).Port;
			tcp.Stop();
			return free;
		}

		async Task Loop()
		{
			HttpListener current = listener;
			while (current.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await current.GetContextAsync();
				}
				catch (Exception)
				{
					break;
				}
				_ = Task.Run(() => Handle(context));
			}
		}

		// ---- HTTP plumbing ----

		class Reply
		{
			public int code = 200;
			public string type = "application/json; charset=utf-8";
			public byte[] body;
		}

		void Handle(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			// A POST or PUT with neither a length nor chunks has already been refused (411) by the
			// listener itself: it must not change anything.
			if ((request.HttpMethod == "POST" || request.HttpMethod == "PUT") && request.Headers["Content-Length"] == null && request.Headers["Transfer-Encoding"] == null)
				return;
			Reply reply;
			try
			{
				string raw = request.RawUrl ?? "/";
				int q = raw.IndexOf('?');
				string path = q >= 0 ? raw.Substring(0, q) : raw;
				string query = q >= 0 ? raw.Substring(q + 1) : "";
				string[] segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
				string body;
				using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
					body = reader.ReadToEnd();
				lock (gate)
					reply = Route(request.HttpMethod.ToUpperInvariant(), segments, query, body);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("stand-in server: " + e);
				reply = Envelope(500, "Server error: " + e.Message, null, 500);
			}
			try
			{
				context.Response.StatusCode = reply.code;
				context.Response.ContentType = reply.type;
				context.Response.ContentLength64 = reply.body.Length;
				context.Response.OutputStream.Write(reply.body, 0, reply.body.Length);
				context.Response.Close();
			}
			catch (Exception)
			{
				// the client went away
			}
		}

		static Reply Json(JsonObject json, int code = 200)
		{
			return new Reply { code = code, body = Encoding.UTF8.GetBytes(json.ToJsonString()) };
		}

		static Reply Envelope(int status, string message, JsonNode data, int code = 200)
		{
			JsonObject json = new JsonObject { ["status"] = status, ["message"] = message };
			if (data != null)
				json["data"] = data;
			return Json(json, code);
		}

		static Reply Ok(string message, JsonNode data = null)
		{
			return Envelope(0, message, data);
		}

		/// <summary>A game error: HTTP 200 with a non-zero status, so the client shows the message.</summary>
		static Reply Fail(string message, int status = 1)
		{
			return Envelope(status, message, null);
		}

		/// <summary>Top-level fields beside status and message (open_box, coupon, battle result, purchase checks).</summary>
		static Reply Top(string message, JsonObject fields)
		{
			JsonObject json = new JsonObject { ["status"] = 0, ["message"] = message };
			foreach (KeyValuePair<string, JsonNode> field in fields.ToList())
			{
				fields.Remove(field.Key);
				json[field.Key] = field.Value;
			}
			return Json(json);
		}

		static Reply Text(string text, int code = 200)
		{
			return new Reply { code = code, type = "text/plain; charset=utf-8", body = Encoding.UTF8.GetBytes(text) };
		}

		static Reply NotFound()
		{
			return Envelope(404, "Not found", null, 404);
		}

		static Reply BadMethod()
		{
			return Envelope(405, "Method not allowed", null, 405);
		}

		static JsonObject ParseBody(string body)
		{
			try
			{
				return JsonNode.Parse(body) as JsonObject;
			}
			catch (Exception)
			{
				return null;
			}
		}

		void Save()
		{
			Data.SaveState(stateFile, state);
		}

		// ---- routing ----

		Reply Route(string method, string[] s, string query, string body)
		{
			if (s.Length == 0)
				return NotFound();

			// Any path whose last segment is bilog takes the analytics post, keeps nothing of its
			// body and answers the plain text OK, where an analytics service would record the
			// events it is sent.
			if (s[s.Length - 1] == "bilog")
				return method == "POST" ? Text("OK") : BadMethod();

			if (s[0] == "static")
			{
				if (method != "GET")
					return BadMethod();
				if (s.Length == 2 && s[1] == "system_settings.json")
					return Json(seed.systemSettings.DeepClone().AsObject());
				if (s.Length == 4 && s[1] == "unityhotfix" && (s[2] == "Android" || s[2] == "iOS"))
					return HotfixFile(s[3]);
				if (s.Length == 3 && s[1] == "images" && s[2].EndsWith(".png"))
					return new Reply { type = "image/png", body = File.ReadAllBytes(Data.DataFile("blank.png")) };
				return NotFound();
			}

			if (s[0] == "v2" && s.Length >= 3 && s[1] == "announcement")
			{
				if (method != "GET")
					return BadMethod();
				return s.Length == 3 ? NoticeList(s[2]) : s.Length == 4 ? NoticeOne(s[2], s[3]) : NotFound();
			}

			if (s[0] != "v1" || s.Length < 2)
				return NotFound();

			string[] p = s.Skip(2).ToArray();
			switch (s[1])
			{
				case "player":
					return PlayerRoute(method, p, query, body);
				case "skin":
					if (p.Length == 3 && p[0] == "user_all")
						return method == "GET" ? SkinList(p[1], p[2]) : BadMethod();
					if (p.Length == 1 && p[0] == "buy")
						return method == "POST" ? BuySkin(body) : BadMethod();
					return NotFound();
				case "mail":
					if (p.Length == 1)
						return method == "GET" ? MailList(p[0]) : method == "PUT" ? MailClaimAll(p[0]) : method == "DELETE" ? MailDeleteAll(p[0]) : BadMethod();
					if (p.Length == 2)
						return method == "GET" ? MailOne(p[0], p[1]) : method == "PUT" ? MailClaim(p[0], p[1]) : method == "DELETE" ? MailDelete(p[0], p[1]) : BadMethod();
					return NotFound();
				case "tutorial":
					if (p.Length == 1)
						return method == "GET" ? TutorialGet(p[0]) : method == "PUT" ? TutorialPut(p[0], body) : BadMethod();
					return NotFound();
				case "signin_gift":
					if (p.Length == 2 && p[0] == "all")
						return method == "GET" ? SigninList(p[1]) : BadMethod();
					if (p.Length == 1 && p[0] == "redeem")
						return method == "POST" ? SigninRedeem(body) : BadMethod();
					return NotFound();
				case "first_purchase":
					if (p.Length == 1)
						return method == "GET" ? FirstPurchaseGet(p[0]) : method == "PUT" ? FirstPurchaseClaim(p[0]) : BadMethod();
					return NotFound();
				case "coupon":
					if (p.Length == 1 && p[0] == "verify")
						return method == "POST" ? Coupon(body) : BadMethod();
					return NotFound();
				case "feedback":
					if (p.Length == 0)
						return method == "POST" ? FeedbackPost(body) : BadMethod();
					return NotFound();
			}
			return NotFound();
		}

		Reply PlayerRoute(string method, string[] p, string query, string body)
		{
			if (p.Length == 0)
				return method == "POST" ? NewPlayer(body) : BadMethod();

			// the literal names come before the uuid
			switch (p[0])
			{
				case "box_store":
					return method == "GET" ? Ok("ok", BoxStore()) : BadMethod();
				case "coin_store":
					return method == "GET" ? Ok("ok", CoinStore()) : BadMethod();
				case "random_name":
					return method == "GET" ? RandomName() : BadMethod();
				case "rename_cost":
					return p.Length == 2 ? (method == "GET" ? RenameCost(p[1]) : BadMethod()) : NotFound();
				case "random_room":
					return p.Length == 2 ? (method == "GET" ? RandomRoom(p[1]) : BadMethod()) : NotFound();
				case "force_update_url":
					return p.Length == 2 ? (method == "GET" ? ForceUpdateUrl(p[1]) : BadMethod()) : NotFound();
				case "create_order":
					return method == "POST" ? CreateOrder(body) : BadMethod();
				case "pay_check_onesdk":
					return method == "POST" ? PayCheck(body, null) : BadMethod();
				case "report_bad_order":
					return method == "POST" ? ReportBadOrder(body) : BadMethod();
				case "record_ads":
					return method == "POST" ? RecordAds(body) : BadMethod();
			}

			string uuid = p[0];
			if (p.Length == 1)
				return method == "GET" ? GetPlayer(uuid, query) : BadMethod();
			switch (p[1])
			{
				case "buy_boxes":
					return p.Length == 3 ? (method == "POST" ? BuyBoxes(uuid, p[2]) : BadMethod()) : NotFound();
				case "open_box":
					return method == "POST" ? OpenBox(uuid) : BadMethod();
				case "open_boxes":
					return method == "POST" ? OpenBoxes(uuid) : BadMethod();
				case "avatars":
					return method == "PUT" ? SelectHero(uuid, body) : BadMethod();
				case "rename":
					return method == "POST" ? Rename(uuid, body) : BadMethod();
				case "battle_result":
					return method == "POST" ? BattleResult(uuid, body) : BadMethod();
				case "verify_purchase":
					return method == "POST" ? PayCheck(body, uuid) : BadMethod();
			}
			return NotFound();
		}

		// ---- helpers on the state ----

		Player Find(string uuid)
		{
			if (string.IsNullOrEmpty(uuid))
				return null;
			Player player;
			return state.players.TryGetValue(uuid, out player) ? player : null;
		}

		static string Today()
		{
			return DateTime.Now.ToString("yyyy-MM-dd");
		}

		static int NextExp(int level)
		{
			return 100 * level;
		}

		int AdsLeft(Player player)
		{
			return player.adsDay == Today() ? Math.Max(0, seed.adsPerDay - player.adsUsed) : seed.adsPerDay;
		}

		/// <summary>A sign-in on a new day counts towards the 8-day gift (only the first 8 days are kept).</summary>
		static void SeeLogin(Player player)
		{
			string today = Today();
			if (player.loginDays.Count < 8 && !player.loginDays.Contains(today))
				player.loginDays.Add(today);
		}

		JsonObject Profile(Player player)
		{
			JsonArray avatars = new JsonArray();
			IEnumerable<string> owned = player.heroes.Contains(player.selected)
				? new[] { player.selected }.Concat(player.heroes.Where(h => h != player.selected))
				: player.heroes;
			foreach (string hero in owned)
				avatars.Add(new JsonObject { ["name"] = hero });
			return new JsonObject
			{
				["id"] = player.id,
				["uuid"] = player.uuid,
				["nickname"] = player.nickname ?? "",
				["level"] = player.level,
				["experiences"] = player.exp,
				["maxExp"] = NextExp(player.level),
				["coins"] = player.coins,
				["boxes"] = player.boxes,
				["adCount"] = AdsLeft(player),
				["avatars"] = avatars,
			};
		}

		int DuplicateCoins(Hero hero)
		{
			int coins;
			if (hero == null || !seed.duplicateCoins.TryGetValue(hero.rank ?? "", out coins))
				seed.duplicateCoins.TryGetValue("default", out coins);
			return Math.Max(1, coins);
		}

		/// <summary>Gives a hero; one already owned pays coins instead. Returns the coins paid (0 for a new hero).</summary>
		int GrantHero(Player player, string heroId, List<Hero> heroes)
		{
			if (!player.heroes.Contains(heroId))
			{
				player.heroes.Add(heroId);
				return 0;
			}
			int coins = DuplicateCoins(heroes?.Find(h => h.id == heroId));
			player.coins += coins;
			return coins;
		}

		JsonObject Avatar(List<Hero> heroes, List<Hero> pool, Hero hero)
		{
			return new JsonObject
			{
				["id"] = heroes.IndexOf(hero) + 1,
				["name"] = hero.id,
				["status"] = 0,
				["probability"] = 100 / Math.Max(1, pool.Count),
			};
		}

		/// <summary>Box heroes: the root heroes the client shows as obtained without a price (BuyTypeKey 1); if none is, all roots but those sold for money (3).</summary>
		static List<Hero> BoxPool(List<Hero> heroes)
		{
			List<Hero> pool = heroes.Where(h => !h.isSkin && h.buyKey == 1).ToList();
			return pool.Count > 0 ? pool : heroes.Where(h => !h.isSkin && h.buyKey != 3).ToList();
		}

		/// <summary>Opens one box: a hero drawn from the pool; one already owned pays coins instead.</summary>
		JsonObject OpenOne(Player player, List<Hero> heroes, List<Hero> pool)
		{
			Hero hero = pool[Random.Shared.Next(pool.Count)];
			player.boxes--;
			int coins = GrantHero(player, hero.id, heroes);
			return new JsonObject
			{
				["status"] = 0,
				["message"] = coins == 0 ? "new hero" : "hero already owned",
				["type"] = coins == 0 ? 1 : 0,
				["coins"] = coins,
				["avatar"] = Avatar(heroes, pool, hero),
			};
		}

		// ---- players ----

		Reply NewPlayer(string body)
		{
			JsonObject info = ParseBody(body);
			string uuid = Data.Str(info?["uuid"]);
			if (string.IsNullOrWhiteSpace(uuid))
				return Fail("The device uuid is missing");
			Player player = Find(uuid);
			string message = "login";
			if (player == null)
			{
				message = "register";
				player = new Player
				{
					id = state.nextPlayerId++,
					uuid = uuid,
					coins = seed.newPlayer.coins,
					boxes = seed.newPlayer.boxes,
					heroes = seed.newPlayer.heroes.ToList(),
					selected = seed.newPlayer.heroes.FirstOrDefault() ?? "",
					tutorial = TutorialForNewPlayers ? 0 : -1,
				};
				foreach (SeedMail mail in seed.mails)
				{
					player.mails.Add(new Mail
					{
						id = state.nextMailId++,
						title = mail.title,
						content = mail.content,
						attachments = mail.attachments.Select(a => new SeedAttachment { type = a.type, content = a.content }).ToList(),
						created = DateTime.Now.AddHours(-mail.ageHours),
					});
				}
				state.players[uuid] = player;
			}
			SeeLogin(player);
			Save();
			return Ok(message, Profile(player));
		}

		Reply GetPlayer(string uuid, string query)
		{
			Player player = Find(uuid);
			if (player == null)
				return Fail("Unknown player");
			// the returning player's sign-in carries ?appid=&channel=&version=; the inventory refresh has no query
			bool login = query.Split('&').Any(pair => pair.StartsWith("appid=", StringComparison.Ordinal));
			if (!login)
				return Ok("ok", Profile(player));
			SeeLogin(player);
			Save();
			return Ok("login", Profile(player));
		}

		Reply RandomName()
		{
			if (seed.randomNames.Count == 0)
				return Fail("No names to choose from");
			for (int attempt = 0; ; attempt++)
			{
				string word = seed.randomNames[Random.Shared.Next(seed.randomNames.Count)];
				string name = word + Random.Shared.Next(10, 100);
				if (name.Length > 8)
					name = name.Substring(0, 8);
				bool used = state.players.Values.Any(pl => pl.nickname.Length > 5 && string.Equals(pl.nickname.Substring(0, pl.nickname.Length - 5), name, StringComparison.OrdinalIgnoreCase));
				if (!used || attempt >= 20)
					return Ok("ok", name);
			}
		}

		int RenameCostOf(Player player)
		{
			// naming oneself the first time is free
			return string.IsNullOrEmpty(player.nickname) ? 0 : seed.renameCost;
		}

		Reply RenameCost(string uuid)
		{
			Player player = Find(uuid);
			if (player == null)
				return Fail("Unknown player");
			return Ok("ok", RenameCostOf(player));
		}

		Reply Rename(string uuid, string body)
		{
			// failures are "code|text": 1 and 4 the client shows as an input error, 2 as "not enough coins"
			Player player = Find(uuid);
			if (player == null)
				return Fail("3|Unknown player", 3);
			string name = Data.Str(ParseBody(body)?["new_name"]);
			if (name == null || name.Length < 6 || name[name.Length - 5] != '#' || !name.Substring(name.Length - 4).All(char.IsAsciiDigit))
				return Fail("4|The nickname must end in # and four digits", 4);
			string bare = name.Substring(0, name.Length - 5);
			if (bare.Trim().Length < 2 || bare.Length > 8)
				return Fail("1|The nickname must be 2 to 8 characters long", 1);
			if (!bare.All(c => char.IsLetterOrDigit(c) || char.IsWhiteSpace(c)))
				return Fail("4|The nickname may hold only letters, digits and spaces", 4);
			if (state.players.Values.Any(pl => pl != player && string.Equals(pl.nickname, name, StringComparison.OrdinalIgnoreCase)))
				return Fail("3|This nickname is taken", 3);
			int cost = RenameCostOf(player);
			if (player.coins < cost)
				return Fail("2|Not enough coins", 2);
			player.coins -= cost;
			player.nickname = name;
			Save();
			return Ok("ok");
		}

		Reply SelectHero(string uuid, string body)
		{
			Player player = Find(uuid);
			if (player == null)
				return Fail("Unknown player");
			string name = Data.Str(ParseBody(body)?["name"]);
			List<Hero> heroes = Data.LoadHeroes(resourcesDir);
			if (string.IsNullOrEmpty(name) || (heroes != null && !heroes.Exists(h => h.id == name)))
				return Fail("Unknown hero");
			if (!player.heroes.Contains(name))
			{
				// the tutorial's box is opened by the client alone; its hero is given when chosen
				if (name == seed.tutorialHero && player.tutorial != -1)
					player.heroes.Add(name);
				else
					return Fail("You do not own this hero");
			}
			player.selected = name;
			Save();
			return Ok("ok");
		}

		// ---- stores, boxes, skins ----

		JsonArray BoxStore()
		{
			JsonArray rows = new JsonArray();
			foreach (BoxPack pack in seed.boxStore)
				rows.Add(new JsonObject { ["id"] = pack.id, ["count"] = pack.count, ["price"] = pack.price });
			return rows;
		}

		/// <summary>The coin packs of the seed, and one pack for each hero sold for money (BuyTypeKey 3) in hero_list.</summary>
		List<CoinPack> CoinPacks()
		{
			List<CoinPack> packs = seed.coinStore.ToList();
			List<Hero> heroes = Data.LoadHeroes(resourcesDir) ?? new List<Hero>();
			foreach (Hero hero in heroes.Where(h => !h.isSkin && h.buyKey == 3))
			{
				if (packs.Exists(c => c.hero == hero.id))
					continue;
				int price;
				if (!int.TryParse(hero.buyValue, out price) || price <= 0)
					price = seed.heroPackPrice;
				packs.Add(new CoinPack { id = "pack_" + hero.id, coins = 0, price = price, channel = Channel, hero = hero.id });
			}
			return packs;
		}

		JsonArray CoinStore()
		{
			JsonArray rows = new JsonArray();
			foreach (CoinPack pack in CoinPacks())
				rows.Add(new JsonObject { ["id"] = pack.id, ["coins"] = pack.coins, ["price"] = pack.price, ["channel"] = pack.channel ?? Channel, ["hero"] = pack.hero ?? "" });
			return rows;
		}

		Reply BuyBoxes(string uuid, string id)
		{
			Player player = Find(uuid);
			if (player == null)
				return Fail("Unknown player");
			BoxPack pack = seed.boxStore.Find(b => b.id == id);
			if (pack == null)
				return Fail("Unknown box pack");
			if (player.coins < pack.price)
				return Fail("Not enough coins");
			player.coins -= pack.price;
			player.boxes += pack.count;
			Save();
			return Ok("ok");
		}

		Reply OpenBox(string uuid)
		{
			Player player = Find(uuid);
			if (player == null)
				return Fail("Unknown player");
			if (player.boxes < 1)
				return Fail("No boxes left");
			List<Hero> heroes = Data.LoadHeroes(resourcesDir);
			if (heroes == null || BoxPool(heroes).Count == 0)
				return Fail("The hero list is not available");
			JsonObject result = OpenOne(player, heroes, BoxPool(heroes));
			Save();
			// the client reads type, coins and avatar at the top level
			string message = result["message"].GetValue<string>();
			result.Remove("status");
			result.Remove("message");
			return Top(message, result);
		}

		Reply OpenBoxes(string uuid)
		{
			Player player = Find(uuid);
			if (player == null)
				return Fail("Unknown player");
			int count = Math.Min(10, player.boxes);
			if (count < 1)
				return Fail("No boxes left");
			List<Hero> heroes = Data.LoadHeroes(resourcesDir);
			if (heroes == null || BoxPool(heroes).Count == 0)
				return Fail("The hero list is not available");
			List<Hero> pool = BoxPool(heroes);
			JsonArray results = new JsonArray();
			for (int i = 0; i < count; i++)
				results.Add(OpenOne(player, heroes, pool));
			Save();
			return Ok("ok", results);
		}

		Reply SkinList(string uuid, string rootId)
		{
			Player player = Find(uuid);
			if (player == null)
				return Fail("Unknown player");
			List<Hero> heroes = Data.LoadHeroes(resourcesDir);
			Hero root = heroes?.Find(h => h.id == rootId);
			if (root == null)
				return Fail("Unknown hero");
			JsonArray owned = new JsonArray();
			foreach (string skin in root.skins.Where(player.heroes.Contains))
				owned.Add(new JsonObject { ["name"] = skin });
			return Ok("ok", owned);
		}

		Reply BuySkin(string body)
		{
			JsonObject json = ParseBody(body);
			Player player = Find(Data.Str(json?["uuid"]));
			if (player == null)
				return Fail("Unknown player");
			string rootId = Data.Str(json["avatar"]);
			string skinId = Data.Str(json["skinName"]);
			List<Hero> heroes = Data.LoadHeroes(resourcesDir);
			Hero root = heroes?.Find(h => h.id == rootId);
			Hero skin = heroes?.Find(h => h.id == skinId);
			if (root == null || skin == null || !skin.isSkin || !root.skins.Contains(skinId))
				return Fail("Unknown skin");
			if (!player.heroes.Contains(rootId))
				return Fail("Get the hero before its skins");
			if (player.heroes.Contains(skinId))
				return Fail("You already own this skin");
			int price;
			if (skin.buyKey != 2 || !int.TryParse(skin.buyValue, out price))
				return Fail("This skin is not sold for coins");
			if (player.coins < price)
				return Fail("Not enough coins");
			player.coins -= price;
			player.heroes.Add(skinId);
			Save();
			return Ok("ok");
		}

		// ---- orders (the billing side never pays, so orders stay unpaid) ----

		Reply CreateOrder(string body)
		{
			JsonObject json = ParseBody(body);
			Player player = Find(Data.Str(json?["uuid"]));
			if (player == null)
				return Fail("Unknown player");
			string productId = Data.Str(json["product_id"]);
			CoinPack pack = CoinPacks().Find(c => c.id == productId);
			if (pack == null)
				return Fail("Unknown product");
			if (!string.IsNullOrEmpty(pack.hero) && player.heroes.Contains(pack.hero))
				return Fail("You already own this hero");
			Order order = new Order
			{
				id = DateTime.Now.ToString("yyyyMMddHHmmss") + state.nextOrderId++.ToString("D4"),
				uuid = player.uuid,
				productId = pack.id,
				price = pack.price.ToString(),
				coins = pack.coins,
				hero = pack.hero ?? "",
				created = DateTime.Now,
			};
			state.orders[order.id] = order;
			Save();
			return Ok("ok", order.id);
		}

		/// <summary>Credits a paid order once: its coins, its hero, and the first-purchase gift becomes claimable.</summary>
		void Settle(Player player, Order order)
		{
			player.coins += order.coins;
			if (!string.IsNullOrEmpty(order.hero))
				GrantHero(player, order.hero, Data.LoadHeroes(resourcesDir));
			if (player.firstPurchase == 1)
				player.firstPurchase = 2;
			order.settled = true;
		}

		/// <summary>The payment provider's notice that an order is paid (given by test code; nothing pays otherwise).</summary>
		public void PayOrder(string orderId)
		{
			lock (gate)
			{
				Order order;
				if (state.orders.TryGetValue(orderId, out order))
					order.paid = true;
				Save();
			}
		}

		Reply PayCheck(string body, string pathUuid)
		{
			JsonObject json = ParseBody(body);
			Player player = Find(pathUuid ?? Data.Str(json?["uuid"]));
			if (player == null)
				return Fail("Unknown player");
			Order order;
			if (!state.orders.TryGetValue(Data.Str(json["order_id"]) ?? "", out order) || order.uuid != player.uuid)
				return Fail("Unknown order");
			if (!order.paid)
				return Fail("The order has not been paid");
			if (order.settled)
				return Fail("The order has already been credited");
			Settle(player, order);
			Save();
			return Top("ok", new JsonObject { ["pid"] = order.productId, ["coins"] = order.coins });
		}

		Reply ReportBadOrder(string body)
		{
			JsonObject json = ParseBody(body);
			Player player = Find(Data.Str(json?["uuid"]));
			if (player == null)
				return Fail("Unknown player");
			Order order;
			if (!state.orders.TryGetValue(Data.Str(json["orderId"]) ?? "", out order) || order.uuid != player.uuid)
				return Fail("Unknown order");
			order.reported = true;
			string message = "The order has not been paid; the report is kept";
			if (order.paid && !order.settled)
			{
				Settle(player, order);
				message = "The order has been credited";
			}
			Save();
			return Ok(message);
		}

		Reply FirstPurchaseGet(string uuid)
		{
			Player player = Find(uuid);
			if (player == null)
				return Fail("Unknown player");
			return Ok("ok", new JsonObject { ["giftStatus"] = player.firstPurchase });
		}

		Reply FirstPurchaseClaim(string uuid)
		{
			Player player = Find(uuid);
			if (player == null)
				return Fail("Unknown player");
			if (player.firstPurchase == 1)
				return Fail("Make a first purchase to get this gift");
			if (player.firstPurchase != 2)
				return Fail("The gift has already been claimed");
			string hero = Data.FirstPurchaseHero(resourcesDir);
			if (hero == null)
				return Fail("There is no first-purchase gift");
			GrantHero(player, hero, Data.LoadHeroes(resourcesDir));
			player.firstPurchase = 3;
			Save();
			return Ok("ok");
		}

		// ---- mail ----

		static JsonObject MailJson(Player player, Mail mail)
		{
			JsonArray attachments = new JsonArray();
			foreach (SeedAttachment a in mail.attachments)
				attachments.Add(new JsonObject { ["type"] = a.type, ["content"] = a.content ?? "" });
			return new JsonObject
			{
				["id"] = mail.id,
				["uuid"] = player.uuid,
				["title"] = mail.title ?? "",
				["content"] = mail.content ?? "",
				["attachments"] = attachments,
				["status"] = mail.status,
				["gmtCreated"] = mail.created.ToString("yyyy-MM-dd HH:mm:ss"),
				["days"] = (int)Math.Max(0, (DateTime.Now - mail.created).TotalDays),
			};
		}

		static Mail FindMail(Player player, string id)
		{
			int number;
			return int.TryParse(id, out number) ? player.mails.Find(m => m.id == number) : null;
		}

		static bool Unclaimed(Mail mail)
		{
			return mail.attachments.Count > 0 && mail.status != 2;
		}

		/// <summary>Gives a mail's attachments (0 coins, 1 boxes, 2 a hero; a hero owned pays coins) into the totals.</summary>
		void ClaimInto(Player player, Mail mail, List<Hero> heroes, JsonObject totals)
		{
			foreach (SeedAttachment a in mail.attachments)
			{
				int amount;
				if (a.type == 0 && int.TryParse(a.content, out amount))
				{
					player.coins += amount;
					totals["coins"] = totals["coins"].GetValue<int>() + amount;
				}
				else if (a.type == 1 && int.TryParse(a.content, out amount))
				{
					player.boxes += amount;
					totals["boxes"] = totals["boxes"].GetValue<int>() + amount;
				}
				else if (a.type == 2 && heroes.Exists(h => h.id == a.content))
				{
					int coins = GrantHero(player, a.content, heroes);
					if (coins == 0)
						totals["avatars"].AsArray().Add(new JsonObject { ["name"] = a.content });
					else
						totals["coins"] = totals["coins"].GetValue<int>() + coins;
				}
			}
			mail.status = 2;
		}

		Reply MailList(string uuid)
		{
			Player player = Find(uuid);
			if (player == null)
				return Fail("Unknown player");
			JsonArray list = new JsonArray();
			foreach (Mail mail in player.mails)
				list.Add(MailJson(player, mail));
			return Ok("ok", list);
		}

		Reply MailOne(string uuid, string id)
		{
			Player player = Find(uuid);
			if (player == null)
				return Fail("Unknown player");
			Mail mail = FindMail(player, id);
			if (mail == null)
				return Fail("Unknown mail");
			if (mail.status == 0)
			{
				mail.status = 1;
				Save();
			}
			return Ok("ok", MailJson(player, mail));
		}

		Reply MailClaim(string uuid, string id)
		{
			Player player = Find(uuid);
			if (player == null)
				return Fail("Unknown player");
			Mail mail = FindMail(player, id);
			if (mail == null)
				return Fail("Unknown mail");
			if (mail.attachments.Count == 0)
				return Fail("This mail has no rewards");
			if (mail.status == 2)
				return Fail("The rewards have already been claimed");
			List<Hero> heroes = Data.LoadHeroes(resourcesDir);
			if (heroes == null && mail.attachments.Exists(a => a.type == 2))
				return Fail("The hero list is not available");
			JsonObject totals = new JsonObject { ["coins"] = 0, ["boxes"] = 0, ["avatars"] = new JsonArray() };
			ClaimInto(player, mail, heroes ?? new List<Hero>(), totals);
			Save();
			return Ok("ok", totals);
		}

		Reply MailClaimAll(string uuid)
		{
			Player player = Find(uuid);
			if (player == null)
				return Fail("Unknown player");
			List<Mail> mails = player.mails.Where(Unclaimed).ToList();
			if (mails.Count == 0)
				return Fail("There are no rewards to claim");
			List<Hero> heroes = Data.LoadHeroes(resourcesDir);
			if (heroes == null && mails.Exists(m => m.attachments.Exists(a => a.type == 2)))
				return Fail("The hero list is not available");
			JsonObject totals = new JsonObject { ["coins"] = 0, ["boxes"] = 0, ["avatars"] = new JsonArray() };
			foreach (Mail mail in mails)
				ClaimInto(player, mail, heroes ?? new List<Hero>(), totals);
			Save();
			return Ok("ok", totals);
		}

		// the client looks only at the HTTP code of the two deletes
		Reply MailDelete(string uuid, string id)
		{
			Player player = Find(uuid);
			if (player == null)
				return Envelope(1, "Unknown player", null, 404);
			Mail mail = FindMail(player, id);
			if (mail == null)
				return Envelope(1, "Unknown mail", null, 404);
			player.mails.Remove(mail);
			Save();
			return Ok("ok");
		}

		Reply MailDeleteAll(string uuid)
		{
			Player player = Find(uuid);
			if (player == null)
				return Envelope(1, "Unknown player", null, 404);
			// mail whose rewards are not claimed yet stays
			player.mails.RemoveAll(m => !Unclaimed(m));
			Save();
			return Ok("ok");
		}

		// ---- notices ----

		/// <summary>An image notice's content is the picture's URL; a path in the seed is served here.</summary>
		JsonObject NoticeJson(Player player, Notice notice)
		{
			string content = notice.content ?? "";
			if (notice.type == 1 && !content.Contains("://"))
				content = Url + content;
			return new JsonObject
			{
				["id"] = notice.id,
				["type"] = notice.type,
				["title"] = notice.title ?? "",
				["status"] = player.readNotices.Contains(notice.id) ? 1 : 0,
				["gmtCreated"] = notice.created.ToString("yyyy-MM-dd HH:mm:ss"),
				["days"] = (int)Math.Max(0, (DateTime.Now - notice.created).TotalDays),
				["content"] = content,
				["url"] = notice.url ?? "",
			};
		}

		Reply NoticeList(string uuid)
		{
			Player player = Find(uuid);
			if (player == null)
				return Fail("Unknown player");
			JsonArray list = new JsonArray();
			foreach (Notice notice in state.notices)
				list.Add(NoticeJson(player, notice));
			return Ok("ok", list);
		}

		Reply NoticeOne(string uuid, string id)
		{
			Player player = Find(uuid);
			if (player == null)
				return Fail("Unknown player");
			int number;
			Notice notice = int.TryParse(id, out number) ? state.notices.Find(n => n.id == number) : null;
			if (notice == null)
				return Fail("Unknown notice");
			if (!player.readNotices.Contains(notice.id))
			{
				player.readNotices.Add(notice.id);
				Save();
			}
			return Ok("ok", NoticeJson(player, notice));
		}

		// ---- tutorial ----

		Reply TutorialGet(string uuid)
		{
			Player player = Find(uuid);
			if (player == null)
				return Fail("Unknown player");
			return Ok("ok", player.tutorial);
		}

		Reply TutorialPut(string uuid, string body)
		{
			Player player = Find(uuid);
			if (player == null)
				return Fail("Unknown player");
			JsonObject json = ParseBody(body);
			int step = Data.Int(json?["progress"], int.MinValue);
			if (step < -1 || step > 7)
				return Fail("The tutorial step must be -1 to 7");
			player.tutorial = step;
			// the last step comes after the tutorial's box (opened by the client alone): its hero is given
			if (step == 7 && !string.IsNullOrEmpty(seed.tutorialHero) && !player.heroes.Contains(seed.tutorialHero))
				player.heroes.Add(seed.tutorialHero);
			Save();
			return Ok("ok", step);
		}

		// ---- battle result ----

		Reply BattleResult(string uuid, string body)
		{
			Player player = Find(uuid);
			if (player == null)
				return Fail("Unknown player");
			JsonObject json = ParseBody(body);
			if (json == null)
				return Fail("Bad battle result");
			// mode: 0 unset, 1 free-for-all, 2 team deathmatch, 3 team arena. The client ranks a team
			// win 1st, a loss last and a draw in the middle; without the player's own row there is no rank.
			int mode = Data.Int(json["mode"], 0);
			int players = Math.Max(2, Data.Int(json["players"], 6));
			bool ranked = json.ContainsKey("rank");
			int rank = Math.Clamp(Data.Int(json["rank"], players), 1, players);
			double share = ranked ? (players - rank) / (double)(players - 1) : 0;
			int maxLevel = seed.MaxLevel;

			int rewardExp = player.level >= maxLevel ? 0 : 20 + (int)Math.Round(30 * share);
			int rewardCoins = 10 + (int)Math.Round(20 * share);
			int ratingChange = mode == 0 || !ranked ? 0 : (int)Math.Round(40 * (share - 0.5));

			int prevLevel = player.level;
			player.exp += rewardExp;
			while (player.level < maxLevel && player.exp >= NextExp(player.level))
			{
				player.exp -= NextExp(player.level);
				player.level++;
				player.boxes++;		// a box for each level gained (the level-up popup shows a reward of 1)
			}
			if (player.level >= maxLevel)
				player.exp = 0;
			player.coins += rewardCoins;
			player.rating = Math.Max(0, player.rating + ratingChange);
			Save();
			return Top("ok", new JsonObject
			{
				["prevLevel"] = prevLevel,
				["currLevel"] = player.level,
				["currExp"] = player.exp,
				["nextExp"] = NextExp(player.level),
				["rewardExp"] = rewardExp,
				["rewardCoins"] = rewardCoins,
				["rating"] = player.rating,
			});
		}

		// ---- small things ----

		Reply RandomRoom(string uuid)
		{
			if (Find(uuid) == null)
				return Fail("Unknown player");
			// digits only: a friend types the name to join
			string name;
			do
				name = Random.Shared.Next(100000, 1000000).ToString();
			while (!roomNames.Add(name));
			return Ok("ok", name);
		}

		Reply ForceUpdateUrl(string channel)
		{
			string url;
			if (!seed.forceUpdateUrls.TryGetValue(channel, out url) && !seed.forceUpdateUrls.TryGetValue("default", out url))
				return Fail("No download page for this channel");
			return Ok("ok", url);
		}

		Reply RecordAds(string body)
		{
			Player player = Find(Data.Str(ParseBody(body)?["uuid"]));
			if (player == null)
				return Fail("Unknown player");
			if (AdsLeft(player) <= 0)
				return Fail("No more ad rewards today");
			if (player.adsDay != Today())
			{
				player.adsDay = Today();
				player.adsUsed = 0;
			}
			player.adsUsed++;
			player.coins += seed.adCoins;
			Save();
			return Ok("ok", new JsonObject { ["coins"] = seed.adCoins });
		}

		Reply SigninList(string uuid)
		{
			Player player = Find(uuid);
			if (player == null)
				return Fail("Unknown player");
			SeeLogin(player);
			Save();
			List<LoginReward> rewards = Data.LoadLoginRewards(resourcesDir);
			DateTime start = DateTime.ParseExact(player.loginDays[0], "yyyy-MM-dd", null);
			JsonArray list = new JsonArray();
			for (int i = 0; i < rewards.Count && i < 8; i++)
			{
				int status = player.loginClaimed.Contains(rewards[i].day) ? 1 : i < player.loginDays.Count ? 0 : -1;
				list.Add(new JsonObject
				{
					["index"] = i,
					["status"] = status,
					["timestamp"] = new DateTimeOffset(start.AddDays(i)).ToUnixTimeMilliseconds(),
				});
			}
			bool enable = rewards.Take(8).Any(r => !player.loginClaimed.Contains(r.day));
			return Json(new JsonObject { ["status"] = 0, ["message"] = "ok", ["enable"] = enable, ["data"] = list });
		}

		Reply SigninRedeem(string body)
		{
			JsonObject json = ParseBody(body);
			Player player = Find(Data.Str(json?["uuid"]));
			if (player == null)
				return Fail("Unknown player");
			List<LoginReward> rewards = Data.LoadLoginRewards(resourcesDir).Take(8).ToList();
			// the client sends the slot index, Day - 1
			int index = Data.Int(json["index"], -1);
			int slot = rewards.FindIndex(r => r.day == index + 1);
			if (slot < 0 && index >= 0 && index < rewards.Count)
				slot = index;
			if (slot < 0)
				return Fail("Unknown sign-in day");
			LoginReward reward = rewards[slot];
			if (player.loginClaimed.Contains(reward.day))
				return Fail("This gift has already been claimed");
			if (slot >= player.loginDays.Count)
				return Fail("Sign in on more days to claim this gift");
			int amount;
			if (reward.key == "gold" && int.TryParse(reward.value, out amount))
				player.coins += amount;
			else if (reward.key == "box" && int.TryParse(reward.value, out amount))
				player.boxes += amount;
			else if (reward.key == "hero")
				GrantHero(player, reward.value, Data.LoadHeroes(resourcesDir));
			else
				return Fail("This gift cannot be given");
			player.loginClaimed.Add(reward.day);
			Save();
			return Ok("ok");
		}

		Reply Coupon(string body)
		{
			JsonObject json = ParseBody(body);
			Player player = Find(Data.Str(json?["uuid"]));
			if (player == null)
				return Fail("Unknown player");
			string code = (Data.Str(json["code"]) ?? "").Trim();
			SeedCoupon coupon = seed.coupons.Find(c => string.Equals(c.code, code, StringComparison.OrdinalIgnoreCase));
			if (coupon == null)
				return Fail("Unknown coupon code");
			if (player.usedCoupons.Contains(coupon.code))
				return Fail("This coupon has already been used");
			JsonObject fields;
			if (coupon.type == 0)
			{
				player.coins += coupon.count;
				fields = new JsonObject { ["type"] = 0, ["count"] = coupon.count };
			}
			else if (coupon.type == 1)
			{
				player.boxes += coupon.count;
				fields = new JsonObject { ["type"] = 1, ["count"] = coupon.count };
			}
			else
			{
				List<Hero> heroes = Data.LoadHeroes(resourcesDir);
				if (heroes == null || !heroes.Exists(h => h.id == coupon.hero))
					return Fail("The hero list is not available");
				int coins = GrantHero(player, coupon.hero, heroes);
				fields = coins == 0
					? new JsonObject { ["type"] = 2, ["avatar"] = new JsonObject { ["name"] = coupon.hero } }
					: new JsonObject { ["type"] = 0, ["count"] = coins, ["avatar"] = new JsonObject { ["name"] = coupon.hero } };
			}
			player.usedCoupons.Add(coupon.code);
			Save();
			return Top("ok", fields);
		}

		Reply FeedbackPost(string body)
		{
			// the client shows a failure message as a localization key
			JsonObject json = ParseBody(body);
			Player player = Find(Data.Str(json?["uuid"]));
			string contact = Data.Str(json?["contact"])?.Trim();
			string content = Data.Str(json?["content"])?.Trim();
			if (player == null || string.IsNullOrEmpty(contact) || string.IsNullOrEmpty(content) || contact.Length > 100 || content.Length > 200)
				return Fail("UI.Message.feedback_failed");
			state.feedback.Add(new Feedback { uuid = player.uuid, contact = contact, content = content, created = DateTime.Now });
			Save();
			return Ok("ok");
		}

		// ---- asset bundles ----

		Reply HotfixFile(string name)
		{
			byte[] bundle = Data.BuildConfigBundle(resourcesDir);
			if (name == "files.txt")
			{
				if (bundle == null)
					return Text("The configuration files are missing", 503);
				return Text(BundleName + "|" + Data.Md5(bundle) + "|" + BundleVersion + "\n");
			}
			if (name == BundleName && bundle != null)
				return new Reply { type = "application/octet-stream", body = bundle };
			return Text("Not found", 404);
		}
	}
}

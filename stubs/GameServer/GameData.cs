// A stand-in for the game's server: its data. The seed (seed.json beside the program), the saved
// state (players.json in the data folder), the game's own config files read from the resources
// folder (hero_list, game_constants, login_8_days) and the configuration bundle built from them.
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
	public class SeedAttachment
	{
		public int type;
		public string content;
	}

	public class SeedMail
	{
		public string title;
		public string content;
		public List<SeedAttachment> attachments = new List<SeedAttachment>();
		public int ageHours;	// sent this many hours before the player joined
	}

	public class SeedNotice
	{
		public int type;
		public string title;
		public string content;
		public string url = "";
	}

	public class SeedCoupon
	{
		public string code;
		public int type;
		public int count;
		public string hero = "";
	}

	public class SeedNewPlayer
	{
		public int coins;
		public int boxes;
		public List<string> heroes = new List<string>();
	}

	public class BoxPack
	{
		public string id;
		public int count;
		public int price;
	}

	public class CoinPack
	{
		public string id;
		public int coins;
		public int price;
		public string channel;
		public string hero = "";
	}

	public class Seed
	{
		public JsonObject systemSettings = new JsonObject();
		public SeedNewPlayer newPlayer = new SeedNewPlayer();
		public string tutorialHero = "";
		public int renameCost;
		public Dictionary<string, int> duplicateCoins = new Dictionary<string, int>();
		public int adsPerDay;
		public int adCoins;
		public List<BoxPack> boxStore = new List<BoxPack>();
		public List<CoinPack> coinStore = new List<CoinPack>();
		public int heroPackPrice;
		public List<string> randomNames = new List<string>();
		public Dictionary<string, string> forceUpdateUrls = new Dictionary<string, string>();
		public List<SeedMail> mails = new List<SeedMail>();
		public List<SeedNotice> notices = new List<SeedNotice>();
		public List<SeedCoupon> coupons = new List<SeedCoupon>();

		public int MaxLevel
		{
			get { return Data.Int(systemSettings["max_level"], int.MaxValue); }
		}
	}

	public class Mail
	{
		public int id;
		public string title;
		public string content;
		public List<SeedAttachment> attachments = new List<SeedAttachment>();
		public int status;			// 0 unread, 1 read, 2 claimed
		public DateTime created;
	}

	public class Notice
	{
		public int id;
		public int type;
		public string title;
		public string content;
		public string url = "";
		public DateTime created;
	}

	public class Player
	{
		public int id;
		public string uuid;
		public string nickname = "";
		public int level = 1;
		public int exp;
		public int coins;
		public int boxes;
		public int rating = 1500;
		public List<string> heroes = new List<string>();		// heroes and skins owned, in the order got
		public string selected = "";
		public int tutorial = -1;
		public List<Mail> mails = new List<Mail>();
		public List<int> readNotices = new List<int>();
		public List<string> usedCoupons = new List<string>();
		public List<string> loginDays = new List<string>();		// "yyyy-MM-dd", the first 8 days seen
		public List<int> loginClaimed = new List<int>();		// Day values claimed
		public int firstPurchase = 1;		// 1 no purchase yet, 2 gift claimable, 3 gift claimed
		public string adsDay = "";
		public int adsUsed;
	}

	public class Order
	{
		public string id;
		public string uuid;
		public string productId;
		public string price;
		public int coins;
		public string hero = "";
		public bool paid;			// set only by the billing side, which never pays
		public bool settled;
		public bool reported;
		public DateTime created;
	}

	public class Feedback
	{
		public string uuid;
		public string contact;
		public string content;
		public DateTime created;
	}

	public class State
	{
		public int nextPlayerId = 1;
		public int nextMailId = 1;
		public int nextOrderId = 1;
		public Dictionary<string, Player> players = new Dictionary<string, Player>();
		public Dictionary<string, Order> orders = new Dictionary<string, Order>();
		public List<Notice> notices = new List<Notice>();
		public List<Feedback> feedback = new List<Feedback>();
	}

	/// <summary>One row of the game's hero_list config, as ServerNetworkManager.GetHeroListConfig reads it.</summary>
	public class Hero
	{
		public string id;
		public string rank;
		public bool isSkin;
		public string[] skins = new string[0];
		public int buyKey;
		public string buyValue;
	}

	/// <summary>One row of the game's login_8_days config.</summary>
	public class LoginReward
	{
		public int day;
		public string key;
		public string value;
	}

	public static class Data
	{
		public static readonly JsonSerializerOptions Options = new JsonSerializerOptions
		{
			IncludeFields = true,
			WriteIndented = true,
			PropertyNameCaseInsensitive = true,
			ReadCommentHandling = JsonCommentHandling.Skip,
			AllowTrailingCommas = true,
		};

		public static Seed LoadSeed()
		{
			return JsonSerializer.Deserialize<Seed>(File.ReadAllText(DataFile("seed.json")), Options);
		}

		/// <summary>A file shipped beside the server's assembly (seed.json, the blank picture blank.png).</summary>
		public static string DataFile(string name)
		{
			string path = Path.Combine(Path.GetDirectoryName(typeof(Data).Assembly.Location), name);
			return File.Exists(path) ? path : Path.Combine(AppContext.BaseDirectory, name);
		}

		public static State LoadState(string file)
		{
			if (!File.Exists(file))
				return null;
			return JsonSerializer.Deserialize<State>(File.ReadAllText(file), Options);
		}

		public static void SaveState(string file, State state)
		{
			string temp = file + ".tmp";
			File.WriteAllText(temp, JsonSerializer.Serialize(state, Options));
			File.Move(temp, file, true);
		}

		// ---- the game's config files ----

		/// <summary>The files of resourcesDir/Config, as Resources.Load finds them: by name without extension.</summary>
		public static List<string> ConfigFiles(string resourcesDir)
		{
			string dir = Path.Combine(resourcesDir, "Config");
			if (!Directory.Exists(dir))
				return new List<string>();
			return Directory.GetFiles(dir)
				.Where(f => !f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
				.OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal)
				.ToList();
		}

		static JsonNode ReadConfig(string resourcesDir, string name)
		{
			string file = ConfigFiles(resourcesDir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name);
			if (file == null)
				return null;
			return JsonNode.Parse(File.ReadAllText(file), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
		}

		/// <summary>The hero catalogue, sorted by id as the client sorts it; null when the file is missing.</summary>
		public static List<Hero> LoadHeroes(string resourcesDir)
		{
			JsonArray rows = ReadConfig(resourcesDir, "hero_list") as JsonArray;
			if (rows == null)
				return null;
			List<Hero> heroes = new List<Hero>();
			foreach (JsonNode row in rows)
			{
				string id = Str(row?["ItemId"]);
				if (string.IsNullOrEmpty(id) || heroes.Exists(h => h.id == id))
					continue;
				Hero hero = new Hero();
				hero.id = id;
				hero.rank = Str(row["ItemClass"]) ?? "";
				hero.isSkin = Bool(row["HeroIsSkin"], false);
				if (row["AllSkinId"] is JsonArray skins)
					hero.skins = skins.Select(s => Str(s)).Where(s => !string.IsNullOrEmpty(s)).ToArray();
				hero.buyKey = Int(row["BuyTypeKey"], 0);
				hero.buyValue = Str(row["BuyTypeValue"]) ?? "";
				heroes.Add(hero);
			}
			return heroes.OrderBy(h => h.id, StringComparer.Ordinal).ToList();
		}

		/// <summary>The first-purchase gift hero from game_constants; null when not set.</summary>
		public static string FirstPurchaseHero(string resourcesDir)
		{
			string id = Str(ReadConfig(resourcesDir, "game_constants")?["fisrt_recharge_prize_hero_id"]);
			return string.IsNullOrEmpty(id) ? null : id;
		}

		/// <summary>The 8-day sign-in table sorted by Day, as the client sorts it; empty when missing.</summary>
		public static List<LoginReward> LoadLoginRewards(string resourcesDir)
		{
			List<LoginReward> list = new List<LoginReward>();
			if (ReadConfig(resourcesDir, "login_8_days") is JsonArray rows)
			{
				foreach (JsonNode row in rows)
				{
					if (row == null)
						continue;
					list.Add(new LoginReward { day = Int(row["Day"], 0), key = Str(row["RewardKey"]) ?? "", value = Str(row["RewardValue"]) ?? "" });
				}
			}
			return list.OrderBy(r => r.day).ToList();
		}

		/// <summary>
		/// The configuration bundle: a ZIP archive with one entry per file of resourcesDir/Config,
		/// named as the file without its extension. Entry times are the files' own, so the same files
		/// give the same bytes (and md5) every time. Null when there is no config file.
		/// </summary>
		public static byte[] BuildConfigBundle(string resourcesDir)
		{
			List<string> files = ConfigFiles(resourcesDir);
			if (files.Count == 0)
				return null;
			using (MemoryStream memory = new MemoryStream())
			{
				using (ZipArchive zip = new ZipArchive(memory, ZipArchiveMode.Create, true))
				{
					foreach (string file in files)
					{
						ZipArchiveEntry entry = zip.CreateEntry(Path.GetFileNameWithoutExtension(file), CompressionLevel.Optimal);
						DateTime time = File.GetLastWriteTime(file);
						if (time.Year < 1980)
							time = new DateTime(1980, 1, 1);
						entry.LastWriteTime = new DateTimeOffset(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second, TimeSpan.Zero);
						using (Stream stream = entry.Open())
						{
							byte[] bytes = File.ReadAllBytes(file);
							stream.Write(bytes, 0, bytes.Length);
						}
					}
				}
				return memory.ToArray();
			}
		}

		public static string Md5(byte[] bytes)
		{
			return Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant();
		}

		// ---- lenient readers for JSON values (numbers may come as strings and the other way round) ----

		public static int Int(JsonNode node, int fallback)
		{
			if (node is JsonValue value)
			{
				if (value.TryGetValue(out int i))
					return i;
				if (value.TryGetValue(out long l))
					return (int)Math.Clamp(l, int.MinValue, int.MaxValue);
				if (value.TryGetValue(out double d))
					return (int)d;
				if (value.TryGetValue(out string s) && int.TryParse(s.Trim(), out i))
					return i;
			}
			return fallback;
		}

		public static string Str(JsonNode node)
		{
			if (node == null)
				return null;
			if (node is JsonValue value && value.TryGetValue(out string s))
				return s;
			return node.ToJsonString();
		}

		public static bool Bool(JsonNode node, bool fallback)
		{
			if (node is JsonValue value)
			{
				if (value.TryGetValue(out bool b))
					return b;
				if (value.TryGetValue(out string s) && bool.TryParse(s.Trim(), out b))
					return b;
			}
			return fallback;
		}
	}
}

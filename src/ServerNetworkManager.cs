/*
 * Keeps the signed-in player's account state, store catalogs and game configuration for the
 * client, and routes server calls through WebRequestManager. Login starts a chain of callbacks.
 * OnLogin reads remote config flags, then GetPhotonAuthToken, GetCatalog, GetBoxStore and
 * GetCoinStore run in turn. Configuration tables load from Resources in the editor or from an
 * asset bundle on device, and the chain ends with GetNewsImage and GetLeaderboardElo, which loads
 * saved lost orders and only then sets isLoggedIn. The same success and failure callbacks pass
 * forward through each step, so a failed request ends the chain at that point. Mails and notices
 * are cached newest first, and local edits after server actions raise mailsDataListener.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using LitJson;
using System.Linq;

/// <summary>
/// A scene component reached through the static Instance property; the login chain fills its
/// fields, and the rest of the client reads them through read-only properties.
/// </summary>
public class ServerNetworkManager : MonoBehaviour
{
	/// <summary>
	/// Set lazily by Instance on first access rather than in Awake.
	/// </summary>
	private static ServerNetworkManager instance = null;

	public string AuthKey;
	/// <summary>
	/// Becomes true only at the end of the login chain in GetLeaderboardElo; Login checks it to
	/// decide whether a shorter refresh path is enough.
	/// </summary>
	private bool isLoggedIn = false;

	public bool IsLoggedIn
	{
		get{ return isLoggedIn; }
	}

	private bool isFirstTimeLogin = true;

	public bool IsFirstTimeLogin
	{
		get{ return isFirstTimeLogin; }
		set{ isFirstTimeLogin = value; }
	}

	private string playFabId;

	public string PlayFabId
	{
		get{ return playFabId; }
	}

	[SerializeField]
	private string nickName;

	public string NickName
	{
		get{ return nickName; }
	}

	public string NickNameWithoutTail
	{
		// Drops the last five characters, which SetPlayerName fills with "#" and four digits:
		// "Ann#4821" becomes "Ann". Mathf.Max stops a name shorter than five characters from
		// giving Substring a negative length, so it yields an empty string.
		get{ 
			if (nickName == null || nickName == string.Empty)
				return string.Empty;
			return nickName.Substring (0, Mathf.Max (nickName.Length - 5, 0)); 
		}
	}

	private int tutorialStep;

	/// <summary>
	/// CheckInTutorial compares the locally saved step against this bound; at 7 or above the player
	/// counts as out of the tutorial.
	/// </summary>
	public const int maxTutorialStep = 7;

	public int TutorialStep
	{
		get{ return tutorialStep; }
	}

	public int LocalTutorialStep
	{
		// Read from PlayerPrefs on every access, so a value saved with SaveLocalTutorialStep shows
		// up at once.
		get{ return GetLocalTutorialStep (); }
	}

	public bool inTutorial
	{
		get{ return CheckInTutorial (); }
	}

	[SerializeField]
	private int box;
	[SerializeField]
	private int coin;
	[SerializeField]
	private int adTicket;

	[SerializeField]
	private int selectedHeroID;

	[SerializeField]
	private List<HeroModel> heroList;

	//Store Configurations
	[SerializeField]
	private List<BoxBundleModel> boxBundleList;
	[SerializeField]
	private List<CoinBundleModel> coinBundleList;

	[SerializeField]
	private List<SkillModel> skillBundleList;
	[SerializeField]
	private List<SkillRandomBoxModel> skillRandomBoxBundleList;
	[SerializeField]
	private List<ExpInBattleLevelUpModel> expInBattleLevelUpBundleList;
	[SerializeField]
	private List<HeroSkillModel> heroSkillBundleList;
	/// <summary>
	/// Weapon key to weight map, taken as is from the weapon_randombox table by
	/// GetWeaponWeightConfig.
	/// </summary>
	public Dictionary<string, int> weaponWeightConfig;
	[SerializeField]
	private List<WeaponDetailConfig> weaponDetailBundleList;
	[SerializeField]
	private List<LoginRewardModel> loginRewardBundleList;
	public int purchaseRewardStatus = 0;

	public List<BoxBundleModel> BoxBundleList
	{
		get{ return boxBundleList; }
	}

	public List<CoinBundleModel> CoinBundleList
	{
		get{ return coinBundleList; }
	}

	public List<SkillModel> SkillBundleList
	{
		get{ return skillBundleList; }
	}

	public List<SkillRandomBoxModel> SkillRandomBoxBundleList
	{
		get{ return skillRandomBoxBundleList; }
	}

	public List<ExpInBattleLevelUpModel> ExpInBattleLevelUpBundleList
	{
		get{ return expInBattleLevelUpBundleList; }
	}

	public List<HeroSkillModel> HeroSkillBundleList
	{
		get{ return heroSkillBundleList; }
	}

	public List<WeaponDetailConfig> WeaponDetailBundleList
	{
		get{ return weaponDetailBundleList; }
	}

	public List<LoginRewardModel> LoginRewardBundleList
	{
		get{ return loginRewardBundleList; }
	}

	public List<HeroModel> HeroList
	{
		get{ return heroList; }
	}

	public HeroModel SelectedHero
	{
		// selectedHeroID is a position in heroList, not a heroID. GetHeroListConfig rebuilds and
		// sorts the list without adjusting this index, and the getter does no bounds check.
		get{ return heroList [selectedHeroID]; }
		set { 
			// A hero that is not in the list is ignored, so the previous selection stays.
			if (heroList.Contains (value))
				selectedHeroID = heroList.FindIndex (n => n == value);
		}
	}

	public int Box
	{
		get{ return box; }
	}

	public int Coin
	{
		get{ return coin; }
	}

	public int AdTicket
	{
		get{ return adTicket; }
	}

	[SerializeField]
	private int level;

	public int Level
	{
		get{ return level; }
	}

	[SerializeField]
	private int exp;

	public int Exp
	{
		get{ return exp; }
	}


	[SerializeField]
	private int maxExp;

	public int MaxExp
	{
		get{ return maxExp; }
	}

	[SerializeField]
	private int elo = 1500;

	public int Elo
	{
		get{ return elo; }
	}

	[SerializeField]
	private int eloVersion = 0;

	public int EloVersion
	{
		get{ return eloVersion; }
	}

	[SerializeField]
	private DateTime eloRefreshTime;

	public DateTime EloRefreshTime
	{
		get{ return eloRefreshTime; }
	}

	[SerializeField]
	private bool isAdsRemoved = false;

	public bool IsAdsRemoved
	{
		get{ return isAdsRemoved; }
	}

	private PlayerProfileInfo playerProfileInfo;

	public PlayerProfileInfo PlayerProfileInfo
	{
		get{ return playerProfileInfo; }
	}

	public delegate void RefreshPlayerInfoFun();

	/// <summary>
	/// Raised only through RefreshPlayerInfoEvent; RefreshPlayerInfo copies the data but does not
	/// fire it.
	/// </summary>
	public event RefreshPlayerInfoFun refreshPlayerInfo;

	private List<MailStruct> mails;
	public List<MailStruct> Mails
	{
		get{ return mails; }
	}

	private List<NoticeStruct> notices;
	public List<NoticeStruct> Notices
	{
		get{ return notices; }
	}

	[SerializeField]
	private bool isBeta;
	public bool IsBeta
	{
		get{ return isBeta; }
	}

	[SerializeField]
	private bool isInReview;
	public bool IsInReview
	{
		get{ return isInReview; }
	}

	[SerializeField]
	private bool showFPS;
	public bool ShowFPS
	{
		get{ return showFPS; }
	}

	[SerializeField]
	private int newsVersion = -1;
	public int NewsVersion
	{
		get{ return newsVersion; }
	}

	[SerializeField]
	private string newsLink = string.Empty;
	public string NewsLink
	{
		get{ return newsLink; }
	}

	[SerializeField]
	private Texture newsTexture;
	public Texture NewsTexture
	{
		get{ return newsTexture; }
	}

	public int MaxLevel;

	public string AndroidAdmobKey = "YOUR_ANDROID_ADMOB_UNIT_ID";
	public string iOSAdmobKey = "YOUR_IOS_ADMOB_UNIT_ID";

	public static ServerNetworkManager Instance
	{
		get
		{
			// FindObjectOfType searches the loaded scene once; the result is cached. If no such
			// component exists, this returns null and a later access searches again.
			if (instance == null)
			{
				instance = FindObjectOfType<ServerNetworkManager>();    
			}

			return instance;
		}
	}

	/// <summary>
	/// Filled by GetGameConstantConfig from the game_constants table during login.
	/// </summary>
	public GameConstantConfig gameConstantConfig{ get; set; }


	/// <summary>
	/// Login and get configurations
	/// </summary>
	public void Login (Action onSuccess, Action<string> onFailure)
	{
		// A repeat login skips the remote config check when store data is already present.
		if (isLoggedIn) {
			// An empty coin catalog means the earlier chain did not get that far, so the full
			// config path runs again.
			if (coinBundleList == null || coinBundleList.Count <= 0) {
				OnLogin (onSuccess, onFailure, "Dummy Result");
			} else {
				// With catalogs loaded, only the news image and the final login step run again. A
				// failure here reports "Dummy Result" to the caller.
				GetNewsImage (onSuccess, () => {
					onFailure.Invoke ("Dummy Result");
					return;
				});
			}
			return;
		}

		// Both login modes take the same path and differ only in the log message.
		if (OptionManager.Instance.LoginMode == OptionManager.LoginModeType.PLATFORM_DEFAULT) {
			Debug.Log ("ServerNetworkManager.Login: Custom for Generic Social Platform");
			OnLogin (onSuccess, onFailure, "Dummy Result");
		} else {
			Debug.Log ("ServerNetworkManager.Login: Android Device");
			OnLogin (onSuccess, onFailure, "Dummy Result");
		}
	}

	void OnLogin (Action onSuccess, Action<string> onFailure, string result)
	{
		Debug.Log ("ServerNetworkManager.OnLogin");

		WebRequestManager.Instance.RequestConfig ((JsonData config) => {
			// LitJson's JsonData implements IDictionary, and this cast gives access to Contains
			// for optional keys.
			IDictionary mydic = config;
			if (Application.platform == RuntimePlatform.Android) {
				if (mydic.Contains ("is_beta_android")) {
					// int.Parse throws if the value is not numeric; only 1 turns the flag on, and
					// the flag is never turned off again here.
					int isBeta = int.Parse (mydic ["is_beta_android"].ToString ());
					if (isBeta == 1)
						this.isBeta = true;
				}
			} else if (Application.platform == RuntimePlatform.IPhonePlayer) {
				if (mydic.Contains ("is_beta_ios")) {
					int isBeta = int.Parse (mydic ["is_beta_ios"].ToString ());
					if (isBeta == 1)
						this.isBeta = true;
				}

				if (mydic.Contains ("reviewing_ios_version")) {
					// System.Version equality compares all components, so "1.2" and "1.2.0" do not
					// match: the build part is -1 in one and 0 in the other. Review mode needs the
					// exact same form as Application.version.
					Version reviewingVersion = new Version (mydic ["reviewing_ios_version"].ToString ());
					Version myVersion = new Version (Application.version);
					Debug.Log ("Check Version:" + reviewingVersion.ToString () + " / " + myVersion.ToString ());
					if (reviewingVersion == myVersion)
						this.isInReview = true;
				}
			}

			// In review mode the news fields keep their current values, -1 and empty on the first
			// login, so GetNewsImage skips the download.
			if (!this.isInReview) {
				if (mydic.Contains ("news_link")) {
					this.newsLink = mydic ["news_link"].ToString ();
				}
				if (mydic.Contains ("news_version")) {
					this.newsVersion = int.Parse (mydic ["news_version"].ToString ());
				}
			}

			if (mydic.Contains ("max_level")) {
				MaxLevel = int.Parse (mydic ["max_level"].ToString ());
			} else {
				// A missing max_level means no cap.
				MaxLevel = int.MaxValue;
			}

			//min_version
			bool meetMinVersion = true;
			if (mydic.Contains ("min_version")) {
				Version minimumVersion = new Version (mydic ["min_version"].ToString ());
				Debug.Log ("   >>>>>> Minimum version to play: " + minimumVersion);
				Version myVersion = new Version (Application.version);
				Debug.Log ("   >>>>>> Current version to play: " + myVersion);
				// For example, app 1.4.2 against a minimum of 1.5 compares as lower, so login
				// stops with "below_min_version".
				if (myVersion < minimumVersion) {
					meetMinVersion = false;
				}
			}

			bool inMaintenence = false;
			if (mydic.Contains ("in_maintenance")) {
				int maintenence = int.Parse (mydic ["in_maintenance"].ToString ());
				if (maintenence == 1)
					inMaintenence = true;
			}

			// Maintenance is checked before the version, so a build that is too old during
			// maintenance reports "in_maintenence".
			if (meetMinVersion && !inMaintenence) {
				this.showFPS = false;
				// Any failure in the rest of the chain reaches the caller as the single code
				// "network".
				GetPhotonAuthToken (onSuccess, () => {
					if (onFailure != null)
						onFailure ("network");
					return;
				});
			} else if (inMaintenence) {
				if (onFailure != null)
					onFailure ("in_maintenence");
			} else if (!meetMinVersion) {
				if (onFailure != null)
					onFailure ("below_min_version");
			}
		}, (string error) => {
			if (onFailure != null)
				onFailure (error);
			return;
		});
	}

	/// <summary>
	/// Reports the generic "network" code through the failure callback.
	/// </summary>
	void OnFailedLogin (Action<string> onFailure)
	{
		if (onFailure != null)
			onFailure ("network");
	}

	void GetPhotonAuthToken (Action onSuccess, Action onFailure)
	{
		Debug.Log ("ServerNetworkManager.GetPhotonAuthToken");

		// Apart from logging, this step only passes control on to GetCatalog.
		GetCatalog (onSuccess, onFailure);
	}

	void GetCatalog (Action onSuccess, Action onFailure)
	{
		Debug.Log ("ServerNetworkManager.GetCatalog");

		// Bot names come from the localization tables, so the language has to be set before login.
		LoadRandomNames ();

		GetBoxStore (onSuccess, onFailure);
	}

	private Dictionary<int, string[]> randomNames;

	void LoadRandomNames ()
	{
		// Rebuilt on every login. Keys 1 to 5 match random_robot_name1 to random_robot_name5, and
		// each value is split on '|' into separate names.
		randomNames = new Dictionary<int, string[]> ();
		for (int i = 1; i <= 5; i++) {
			string allName = SmartLocalization.LanguageManager.Instance.GetTextValue (string.Format ("random_robot_name{0}", i));
			string[] result = allName.Split ('|');
			randomNames.Add (i, result);
		}
	}

	void GetBoxStore (Action onSuccess, Action onFailure)
	{
		WebRequestManager.Instance.RequestBoxStoreData ((JsonData boxdata) => {
			// The box catalog is replaced wholesale. The (int) casts need the JSON values to be
			// integers, or LitJson throws inside this callback.
			boxBundleList = new List<BoxBundleModel> ();

			for (int i = 0; i < boxdata.Count; i++) {
				BoxBundleModel temp = new BoxBundleModel ();
				temp.id = boxdata [i] ["id"].ToString ();
				temp.givingAmount = (int)boxdata [i] ["count"];
				temp.price = (int)boxdata [i] ["price"];
				boxBundleList.Add (temp);
			}
			GetCoinStore (onSuccess, onFailure);
		}, (string failure) => {
			if (onFailure != null)
				onFailure ();
			return;
		});
	}

	void GetCoinStore (Action onSuccess, Action onFailure)
	{
		// Only coin bundles whose channel equals this SKU channel are kept; the rest of the server
		// list is skipped.
		string skuChannel = OneSDKDataUtils.getInstance ().GetSKUID ();

		WebRequestManager.Instance.RequestCoinStoreData ((JsonData coindata) => {
			coinBundleList = new List<CoinBundleModel> ();

			for (int i = 0; i < coindata.Count; i++) {
				string channel = coindata [i] ["channel"].ToString ();
				if (skuChannel != channel)
					continue;

				CoinBundleModel temp = new CoinBundleModel ();
				temp.id = coindata [i] ["id"].ToString ();
				temp.givingAmount = (int)coindata [i] ["coins"];
				temp.priceInRealMoney = coindata [i] ["price"].ToString ();
				temp.channel = channel;
				temp.heroID = coindata [i] ["hero"].ToString ();
				// A non-empty hero field marks the bundle as a hero purchase rather than plain
				// coins.
				temp.isHero = !string.IsNullOrEmpty (temp.heroID);
				coinBundleList.Add (temp);
			}

			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				// The purchase manager is set up from the filtered catalog on iOS only.
				PurchaseManager.Instance.Initialize (coinBundleList);
			}

			if (Application.isEditor) {
				// In the editor, tables come from Resources and no asset bundle is loaded.
				LoadLocalConfiguration ();
				GetNewsImage (onSuccess, onFailure);
			} else {
				AssetBundleManager.Instance.LoadAssetBundle ("gameconfiguration.unity3d", (AssetBundle _bundle) => {
					// A missing bundle fails the whole login chain.
					if (_bundle == null) {
						if (onFailure != null)
							onFailure ();
					} else {
						// On a non-mobile player build the bundle is loaded but its tables are not
						// parsed, so the configuration lists keep their previous contents.
						if (Application.isMobilePlatform)
							LoadConfigurationBundle (_bundle);
						GetNewsImage (onSuccess, onFailure);
					}
					return;
				});
			}
		}, (string failure) => {
			if (onFailure != null)
				onFailure ();
			return;
		});
	}

	void LoadConfigurationBundle (AssetBundle _bundle)
	{
		// Each table's text is parsed into objects before Unload(true) below releases the bundle
		// and every asset loaded from it.
		GetGameConstantConfig (_bundle.LoadAsset <TextAsset> ("game_constants").text);
		GetSkillDetailConfig (_bundle.LoadAsset <TextAsset> ("skill_detail").text);
		GetSkillRandomBoxConfig (_bundle.LoadAsset <TextAsset> ("skill_randomBox").text);
		GetExpInBattleLevelUpConfig (_bundle.LoadAsset <TextAsset> ("ingame_exp").text);
		GetHeroListConfig (_bundle.LoadAsset <TextAsset> ("hero_list").text);
		GetHeroSkillConfig (_bundle.LoadAsset <TextAsset> ("hero_skill").text);
		GetWeaponWeightConfig (_bundle.LoadAsset <TextAsset> ("weapon_randombox").text);
		GetWeaponDetailConfig (_bundle.LoadAsset <TextAsset> ("wepon_detail").text);
        GetLoginRewardConfig (_bundle.LoadAsset<TextAsset> ("login_8_days").text);
        _bundle.Unload (true);
	}

	void LoadLocalConfiguration ()
	{
		TextAsset txt;

		// If an asset is missing, the `as` cast yields null and the following .text access throws,
		// which stops the editor login.
		txt = Resources.Load ("Config/game_constants") as TextAsset;
		GetGameConstantConfig (txt.text);

		txt = Resources.Load ("Config/skill_detail") as TextAsset;
		GetSkillDetailConfig (txt.text);

		txt = Resources.Load ("Config/skill_randomBox") as TextAsset;
		GetSkillRandomBoxConfig (txt.text);

		txt = Resources.Load ("Config/ingame_exp") as TextAsset;
		GetExpInBattleLevelUpConfig (txt.text);

		txt = Resources.Load ("Config/hero_list") as TextAsset;
		GetHeroListConfig (txt.text);

		txt = Resources.Load ("Config/hero_skill") as TextAsset;
		GetHeroSkillConfig (txt.text);

		txt = Resources.Load ("Config/weapon_randombox") as TextAsset;
		GetWeaponWeightConfig (txt.text);

		txt = Resources.Load ("Config/wepon_detail") as TextAsset;
		GetWeaponDetailConfig (txt.text);

		txt = Resources.Load ("Config/login_8_days") as TextAsset;
		GetLoginRewardConfig (txt.text);
	}


	#region Configuration
	void GetGameConstantConfig (string _originData)
	{
		// JsonUtility maps the whole document onto GameConstantConfig's serializable fields.
		gameConstantConfig = JsonUtility.FromJson<GameConstantConfig> (_originData);
	}

	void GetSkillDetailConfig (string _originData)
	{
		skillBundleList = new List<SkillModel> ();
		JsonData json = JsonMapper.ToObject (_originData);

		// Input that is null or not an array leaves the list empty instead of failing.
		if (json != null && json.IsArray) {
			foreach (var item in json) {
				// Each LitJson element is written back to a JSON string so that Unity's
				// JsonUtility can fill the typed model.
				skillBundleList.Add (JsonUtility.FromJson<SkillModel> (JsonMapper.ToJson (item)));
			}

			// ParseData runs only after every skill is in the list.
			skillBundleList.ForEach ((s) => {
				s.ParseData ();
			});
		}
	}

	void GetSkillRandomBoxConfig (string _originData)
	{
		JsonData skillRandomBoxConfig = JsonMapper.ToObject (_originData);

		skillRandomBoxBundleList = new List<SkillRandomBoxModel> ();

		for (int i = 0; i < skillRandomBoxConfig.Count; i++) {
			// The table must be an array whose i-th element holds the key "skillbox_level{i+1}":
			// element 0 is read through "skillbox_level1", element 1 through "skillbox_level2".
			string _randomBoxKey = string.Format ("skillbox_level{0}", i + 1);

			SkillRandomBoxModel temp = new SkillRandomBoxModel ();
			temp.level = i + 1;
			temp.randomBox = JsonMapper.ToObject <Dictionary<string, int>> (JsonMapper.ToJson (skillRandomBoxConfig [i] [_randomBoxKey]));
			skillRandomBoxBundleList.Add (temp);
		}

		// Levels are assigned in array order, so this sort keeps that ascending order.
		skillRandomBoxBundleList.Sort ((SkillRandomBoxModel a, SkillRandomBoxModel b) => a.level.CompareTo (b.level));
	}

	void GetExpInBattleLevelUpConfig (string _originData)
	{
		JsonData expConfig = JsonMapper.ToObject (_originData);

		expInBattleLevelUpBundleList = new List<ExpInBattleLevelUpModel> ();
		foreach (var item in expConfig) {
			ExpInBattleLevelUpModel temp = JsonUtility.FromJson <ExpInBattleLevelUpModel> (JsonMapper.ToJson (item));
			expInBattleLevelUpBundleList.Add (temp);
		}

		// Callers get the entries in ascending level order, whatever order the file uses.
		expInBattleLevelUpBundleList.Sort ((ExpInBattleLevelUpModel a, ExpInBattleLevelUpModel b) => a.level.CompareTo (b.level));
	}

	void GetHeroSkillConfig (string _originData)
	{
		JsonData json = JsonMapper.ToObject (_originData);
		heroSkillBundleList = new List<HeroSkillModel> ();

		if (json != null && json.IsArray) {
			foreach (var item in json) {
				heroSkillBundleList.Add (JsonUtility.FromJson<HeroSkillModel> (JsonMapper.ToJson (item)));
			}

			heroSkillBundleList.ForEach ((h) => {
				h.ParseData ();
			});
		}
	}

	/// <summary>
	/// The JSON must be a flat object of integer values, or LitJson cannot map it to the
	/// dictionary.
	/// </summary>
	void GetWeaponWeightConfig (string _originData)
	{
		weaponWeightConfig = JsonMapper.ToObject<Dictionary<string,int>> (_originData);
	}

	void GetWeaponDetailConfig (string _originData)
	{
		JsonData json = JsonMapper.ToObject (_originData);
		weaponDetailBundleList = new List<WeaponDetailConfig> ();

		if (json != null && json.IsArray) {
			foreach (var item in json) {
				weaponDetailBundleList.Add (JsonUtility.FromJson<WeaponDetailConfig> (JsonMapper.ToJson (item)));
			}
		}
	}

	void GetHeroListConfig (string _originData)
	{
		heroList = new List<HeroModel> ();

		JsonData json = JsonMapper.ToObject (_originData);

		foreach (JsonData item in json) {
			HeroModel tmpHero = new HeroModel ();
			// ItemId is required; a missing key makes this line throw.
			tmpHero.heroID = item ["ItemId"].ToString ();

			tmpHero.isPossessed = false;
			tmpHero.skinID = 1;
			// An absent ItemClass becomes an empty rank.
			tmpHero.rank = item ["ItemClass"] == null ? string.Empty : item ["ItemClass"].ToString ();
			// CustomData is itself a JSON string nested inside the item. "faction" and "skin" have
			// their own fields, and every other key is parsed as an integer bonus.
			if (item ["CustomData"] != null && !string.IsNullOrEmpty (item ["CustomData"].ToString ())) {
				Dictionary<string, string> tmp = JsonMapper.ToObject<Dictionary<string, string>> (item ["CustomData"].ToString ());
				foreach (KeyValuePair<string, string> entry in tmp) {
					if (entry.Key == "faction") {
						tmpHero.factionID = entry.Value;
					} else if (entry.Key == "skin") {
						// The skin starts at 1 above and changes only when CustomData names one.
						tmpHero.skinID = int.Parse (entry.Value);
					} else {
						tmpHero.bonusList.Add (entry.Key, int.Parse (entry.Value));
					}
				}
			}

			// HeroIsSkin and AllSkinId are required; bool.Parse accepts only "True" or "False" in
			// any casing.
			tmpHero.HeroIsSkin = bool.Parse (item ["HeroIsSkin"].ToString ());
			tmpHero.AllSkinId = JsonMapper.ToObject<string[]>(item["AllSkinId"].ToJson ());
			// Optional purchase fields fall back to 0 or an empty string when absent.
			tmpHero.BuyTypeKey = item ["BuyTypeKey"] == null ? 0 : int.Parse (item ["BuyTypeKey"].ToString ());
			tmpHero.BuyTypeValue = item ["BuyTypeValue"] == null ? string.Empty : item ["BuyTypeValue"].ToString ();
			tmpHero.InitialLimitedEditionCount = item ["InitialLimitedEditionCount"] == null ? 0 : int.Parse (item ["InitialLimitedEditionCount"].ToString ());

			// When two items share a heroID, the first one wins.
			if (!heroList.Exists (n => n.heroID == tmpHero.heroID))
				heroList.Add (tmpHero);
		}

		// Sorted as strings, so "10" comes before "9"; SelectedHero indexes depend on this order.
		heroList = heroList.OrderBy (n => n.heroID).ToList ();
	}

	void GetLoginRewardConfig (string _originData)
	{
		JsonData json = JsonMapper.ToObject (_originData);
		loginRewardBundleList = new List<LoginRewardModel> ();

		if (json != null && json.IsArray) {
			foreach (var item in json) {
				LoginRewardModel tmpLoginReward = JsonUtility.FromJson<LoginRewardModel> (JsonMapper.ToJson (item));
				// -1 is the starting status for each reward until other code sets it.
				tmpLoginReward.status = -1;
				loginRewardBundleList.Add (tmpLoginReward);
			}

			// Entries come back ordered by Day, whatever order the file uses.
			loginRewardBundleList = loginRewardBundleList.OrderBy (r => r.Day).ToList ();
		}
	}

	void GetNewsImage (Action onSuccess, Action onFailure)
	{
		// -1 means no news is configured, so the login goes straight to its final step.
		if (newsVersion == -1) {
			GetLeaderboardElo (onSuccess, onFailure);
			return;
		}
		// The coroutine needs this component's GameObject to be active. It calls back only on
		// success, so the chain goes on even when the download fails.
		StartCoroutine (DownloadNewsImageCoroutine(
			"PATH_FOR_IMAGE_FROM_CDN", 
			() => {
				GetLeaderboardElo (onSuccess, onFailure);
				return;
		}));
	}
	#endregion


	public void LinkAccountWithCustomAuthkey (string newAuthkey, Action onSuccess, Action onFailure)
	{
		// Only the key is stored; no server request is made, and success is reported at once.
		AuthKey = newAuthkey;
		Debug.Log ("ServerNetworkManager.LinkAccountWithCurrentAuthkey");

		if (onSuccess != null) {
			onSuccess ();
		}
	}

	public void LinkAccountWithGameCenterAuthkey (string newAuthkey, Action onSuccess, Action onFailure)
	{
		// Same as the custom-key version: the key is stored and success is reported at once.
		AuthKey = newAuthkey;
		Debug.Log ("ServerNetworkManager.LinkAccountWithCurrentAuthkey");

		if (onSuccess != null) {
			onSuccess ();
		}
	}

	public void SetPlayerName (string nickNameToUse, Action onSuccess, Action<string> onFailure)
	{
		// Random.Range with integers excludes the upper bound, so the suffix is "#1000" to
		// "#9998", always five characters, which NickNameWithoutTail relies on.
		string _name = nickNameToUse + "#" + UnityEngine.Random.Range (1000, 9999).ToString ();

		WebRequestManager.Instance.RequestRename(_name, 
			() => {
				// The local nickname changes only after the server accepts the rename.
				nickName = _name;
				onSuccess();
				return;
			}, onFailure
		);
	}

	public void GetPlayerInfo (Action onSuccess, Action onFailure)
	{
		//use for test!
		exp = 100;
		level = 1;

		if (onSuccess != null)
			onSuccess ();
	}

	public void RefreshPlayerInfo(PlayerProfileInfo _info)
	{
		// A null profile is stored as is, and the cached values keep their old contents.
		playerProfileInfo = _info;

		if (_info == null)
			return;
		coin = _info.coins;
		box = _info.boxes;
		exp = _info.experiences;
		maxExp = _info.maxExp;
		level = _info.level;
		nickName = _info.nickname;
		adTicket = _info.adCount;

		// Possession flags are worked out again each time the profile is copied.
		SetHeroPossessedStatus ();
	}

	public void RefreshPlayerInfoEvent()
	{
		if (refreshPlayerInfo != null)
			refreshPlayerInfo ();
	}

	void SetHeroPossessedStatus()
	{
		// With no avatars, the flags keep their previous values instead of being cleared.
		if (playerProfileInfo != null && playerProfileInfo.avatars != null && playerProfileInfo.avatars.Count > 0) {
			heroList.ForEach (s => {
				// A hero counts as owned when any avatar in the profile has the same heroID.
				s.isPossessed = playerProfileInfo.avatars.Find (p => p.heroID == s.heroID) != null;
			});
		}
	}

	public void ChangePlayerBoxes(int _amount)
	{
		// Changes only the local profile; there is no server call. A negative amount subtracts.
		// Needs a profile from an earlier RefreshPlayerInfo, or this throws.
		playerProfileInfo.boxes += _amount;
		RefreshPlayerInfo (playerProfileInfo);
	}

	public void ChangePlayerCoins(int _amount)
	{
		// Same local change as for boxes: no server call, a negative amount subtracts, and a
		// profile must already be present.
		playerProfileInfo.coins += _amount;
		RefreshPlayerInfo (playerProfileInfo);
	}

	public string GetRandomName(int _index)
	{
		// Name lists exist only for indexes 1 to 5 after LoadRandomNames; any other index, or
		// login not yet run, gives "Bot".
		if (randomNames == null || randomNames.Count <= 0 || !randomNames.ContainsKey (_index) || randomNames [_index] == null || randomNames [_index].Length <= 0) {
			return "Bot";
		}
		// The upper bound is exclusive, so every name in the list can be chosen.
		int randomIndex = UnityEngine.Random.Range (0, randomNames [_index].Length);
		return randomNames [_index] [randomIndex];
	}

	public void RequestTutorialStep (Action<int> success, Action<string> failure)
	{
		WebRequestManager.Instance.RequestTutorialStep ((int step) => {
			// The server value is stored before the caller is told, so inTutorial reflects it
			// inside the callback.
			tutorialStep = step;
			if (success != null)
				success (tutorialStep);
		}, (string error) => {
			Debug.Log (error);
			if (failure != null)
				failure (error);
		});
	}

	int GetLocalTutorialStep()
	{
		// -1 stands for no step saved on this device.
		int step = -1;

		if (PlayerPrefs.HasKey ("TutorialStep")) {
			step = PlayerPrefs.GetInt ("TutorialStep", -1);
		}

		return step;
	}

	public void SaveLocalTutorialStep(int _step)
	{
		PlayerPrefs.SetInt ("TutorialStep", _step);
	}

	bool CheckInTutorial()
	{
		// A server step of -1 ends the tutorial whatever the local step is. The field is 0 until
		// RequestTutorialStep succeeds.
		if (tutorialStep == -1) {
			return false;
		}

		// A device with no saved step reads -1, which is below 7, so for example a server step of
		// 3 with no local save counts as in the tutorial.
		if (LocalTutorialStep >= maxTutorialStep) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Finds the base hero whose AllSkinId contains the given skin. Heroes flagged as skins are
	/// skipped, and null means no base hero lists it.
	/// </summary>
	public HeroModel GetRootHeroModel(string _skin)
	{
		for (int i = 0; i < heroList.Count; i++) {
			if (heroList [i].HeroIsSkin) {
				continue;
			}
			if (heroList [i].AllSkinId == null || heroList [i].AllSkinId.Length == 0) {
				continue;
			}
			for (int j = 0; j < heroList [i].AllSkinId.Length; j++) {
				if (heroList [i].AllSkinId [j] == _skin) {
					return heroList [i];
				}
			}
		}
		return null;
	}

	public void RequestAllMails (Action onSuccess, Action<string> onFailure)
	{
		WebRequestManager.Instance.RequestAllMails ((JsonData data) => {
			mails = new List<MailStruct> ();
			for (int i = 0; i < data.Count; i++) {
				JsonData json = data [i];
				// Each mail goes through a JSON string so LitJson can map it to MailStruct.
				MailStruct mail = JsonMapper.ToObject<MailStruct> (JsonMapper.ToJson (json));
				mails.Add (mail);
			}

			// B is compared with A, so the newest mail comes first. Convert.ToDateTime throws on a
			// date string it cannot parse.
			mails.Sort ((mailA, mailB) => DateTime.Compare (Convert.ToDateTime (mailB.gmtCreated), Convert.ToDateTime (mailA.gmtCreated)));

			if (onSuccess != null)
				onSuccess ();
		}, (string error) => {
			if (onFailure != null)
				onFailure (error);
		});
	}

	public void ClaimAllMailsRewards (Action<string> onSuccess, Action<string> onFailure)
	{
		WebRequestManager.Instance.ClaimAllMailsRewards ((string data) => {
			// The local list changes only after the server confirms the claim.
			ClaimAllMailsRewardAction ();
			onSuccess (data);
		}, (string error) => {
			onFailure (error);
		});
	}

	public void DeleteAllMails (Action onSuccess, Action<string> onFailure)
	{
		WebRequestManager.Instance.DeleteAllMails (() => {
			// The local list is cleared only after the server confirms the delete.
			DeleteAllMailsAction ();
			onSuccess ();
		}, (string error) => {
			onFailure (error);
		});
	}

	public int GetMailDataCount ()
	{
		if (mails == null || mails.Count == 0)
			return 0;
		return mails.Count;
	}

	public bool CheckUnclaimedMails ()
	{
		if (mails == null || mails.Count == 0)
			return false;
		for (int i = 0; i < mails.Count; i++) {
			// A mail is unclaimed when it has attachments and its status is not 2, the value set
			// on claim.
			if (mails [i].attachments != null && mails [i].attachments.Count > 0 && mails [i].status != 2)
				return true;
		}
		return false;
	}

	public bool CheckUnreadMails ()
	{
		if (mails == null || mails.Count == 0)
			return false;
		for (int i = 0; i < mails.Count; i++) {
			// Status 0 counts as unread; MarkSpecificMailRead sets 1.
			if (mails [i].status == 0)
				return true;
		}
		return false;
	}

	public void ClaimSpecificMailRewards (int _id, Action<string> onSuccess, Action<string> onFailure)
	{
		WebRequestManager.Instance.ClaimSpecificMailRewards (_id, (string data) => {
			ClaimSpecificMailRewardAction (_id);
			onSuccess (data);
		}, (string error) => {
			onFailure (error);
		});
	}

	public MailStruct GetSpecificMailByIndex (int _index)
	{
		if (mails == null || mails.Count == 0 || _index < 0 || _index >= mails.Count)
			return null;
		return mails [_index];
	}

	public void MarkSpecificMailRead (int _id)
	{
		if (mails == null || mails.Count == 0)
			return;
		// Local only, with no server call. A claimed mail stays at 2, and listeners are told even
		// when the ID is not found.
		MailStruct mail = mails.Find (m => m.id == _id);
		if (mail != null && mail.status != 2)
			mail.status = 1;
		if (mailsDataListener != null)
			mailsDataListener ();
	}

	public void DeleteSpecificMailByID (int _id, Action onSuccess, Action<string> onFailure)
	{
		WebRequestManager.Instance.DeleteSpecificMail (_id, () => {
			DeleteSpecificMailAction (_id);
			onSuccess ();
		}, (string error) => {
			onFailure (error);
		});
	}

	void DeleteSpecificMailAction (int _id)
	{
		if (mails == null || mails.Count == 0)
			return;
		// RemoveAll removes every mail with this ID.
		mails.RemoveAll (m => m.id == _id);
		if (mailsDataListener != null)
			mailsDataListener ();
	}

	void DeleteAllMailsAction ()
	{
		// When the list is already empty, listeners are not told.
		if (mails == null || mails.Count == 0)
			return;
		mails.Clear ();
		if (mailsDataListener != null)
			mailsDataListener ();
	}

	void ClaimSpecificMailRewardAction (int _id)
	{
		if (mails == null || mails.Count == 0)
			return;
		MailStruct mail = mails.Find (m => m.id == _id);
		// Listeners are told only when a mail with this ID exists.
		if (mail != null) {
			mail.status = 2;
			if (mailsDataListener != null)
				mailsDataListener ();
		}
	}

	void ClaimAllMailsRewardAction ()
	{
		if (mails == null || mails.Count == 0)
			return;
		for (int i = 0; i < mails.Count; i++) {
			// Mails without attachments keep their status, so plain mails stay unread or read.
			if (mails [i].attachments != null && mails [i].attachments.Count > 0)
				mails [i].status = 2;
		}
		if (mailsDataListener != null)
			mailsDataListener ();
	}




	public delegate void MailsDataListener ();

	public event MailsDataListener mailsDataListener;

	public void AddListenerMailsData (MailsDataListener _mailsDataListener)
	{
		// A null handler is ignored rather than added.
		if (_mailsDataListener != null) {
			mailsDataListener += _mailsDataListener;
		}
	}




	#region Notice
	public void RequestAllNotices (Action onSuccess, Action<string> onFailure)
	{
		WebRequestManager.Instance.RequestAllNotices ((string data) => {
			// Notices arrive as a raw string and are parsed here, unlike mails, which arrive as
			// JsonData.
			JsonData jsonData = JsonMapper.ToObject (data);

			notices = new List<NoticeStruct> ();
			for (int i = 0; i < jsonData.Count; i++) {
				JsonData json = jsonData [i];
				NoticeStruct notice = JsonMapper.ToObject<NoticeStruct> (JsonMapper.ToJson (json));
				notices.Add (notice);
			}

			// Newest first, the same order as mails.
			notices.Sort ((NoticeStruct n1, NoticeStruct n2) => DateTime.Compare (Convert.ToDateTime (n2.gmtCreated), Convert.ToDateTime (n1.gmtCreated)));

			if (onSuccess != null)
				onSuccess ();
		}, (string error) => {
			if (onFailure != null)
				onFailure (error);
		});
	}

	public int GetNoticeDataCount ()
	{
		if (notices == null || notices.Count == 0)
			return 0;
		return notices.Count;
	}

	public NoticeStruct GetNoticeByIndex (int _index)
	{
		if (notices == null || notices.Count == 0 || _index < 0 || _index >= notices.Count)
			return null;
		return notices [_index];
	}
	#endregion



	public void ReportGameStart (Action onSuccess, Action onFailure)
	{
		Debug.Log ("ServerNetworkManager.ReportGameStart");
		// No request is sent; success is reported at once.
		if (onSuccess != null)
			onSuccess ();
	}

	public void ReportGameComplete (string battleResult, int rank, int playerCount, int enemyElo, int mode, GameplayModeType playMode, Action<OutgameController.GameCompleteResultData, GameplayModeType> onSuccess, Action onFailure)
	{
		Debug.Log ("ServerNetworkManager.ReportGameComplete");

		WebRequestManager.Instance.ReportBattleResult (battleResult, (OutgameController.GameCompleteResultData resultData) => {
			// These two fields are overwritten whatever the server sent.
			resultData.reachedMaxLevel = false;
			resultData.currentElo = -1;

			// Inventory is refreshed before the caller is told, and a failed refresh is reported
			// as a failure of the whole call.
			GetInventory (() => {
				if (onSuccess != null)
					onSuccess (resultData, playMode);
			}, onFailure);
		}, () => {
			onFailure ();
		});
	}

	public void BoxOpenNormal (Action<HeroModel, bool, int> onSuccess, Action onFailure)
	{
		Debug.Log ("ServerNetworkManager.BoxOpenNormal");

		bool isPossessed = false;
		int compensationAmount = 0;

		HeroModel heroToUse = null;

		WebRequestManager.Instance.RequestBoxOpen ((JsonData result) => {
			// Type 0 means the hero was already owned and pays out coins instead. For example,
			// type 0 with 50 coins reaches onSuccess as (hero, false, 50).
			isPossessed = (int)result ["type"] == 0;
			if (isPossessed)
				compensationAmount = (int)result ["coins"];

			AvatarModel _avatar = JsonUtility.FromJson <AvatarModel> (result ["avatar"].ToJson ());
			// The avatar name is matched against heroID; if no hero matches, onSuccess receives
			// null.
			heroToUse = ServerNetworkManager.Instance.HeroList.Find (s => s.heroID == _avatar.name);

			GetInventory (() => {
				onSuccess (heroToUse, !isPossessed, compensationAmount);
			}, onFailure);
		}, (string error) => {
			Debug.Log ("Open Box Failed:" + error);
			onFailure ();
		});
	}

	public void OpenMultiBoxes (Action<JsonData> onSuccess, Action<string> onFailure)
	{
		Debug.Log ("ServerNetworkManager.OpenMultiBoxes");

		WebRequestManager.Instance.RequestOpenMultiBoxes ((JsonData result) => {
			Debug.Log ("OpenMultiBoxes:" + JsonMapper.ToJson (result));
			// The raw server result goes to the caller only after the inventory has refreshed.
			GetInventory (() => {
				onSuccess (result);
			}, () => {
				onFailure ("Update Inventory Data Failed.");
			});
		}, (string error) => {
			Debug.Log ("Open Multi Boxes Failed:" + error);
			onFailure (error);
		});
	}

	public void ReceiveDoubleReward (Action<int> onSuccess, Action onFailure)
	{
		Debug.Log ("ServerNetworkManager.ReceiveDoubleReward");

		// No reward request is made; after the inventory refresh the caller gets the fixed amount
		// 1.
		int rewardCoinAmount = 1;

		GetInventory (() => {
			onSuccess (rewardCoinAmount);
		}, onFailure);
	}

	public void ReceiveFreeCoin (Action<int> onSuccess, Action onFailure)
	{
		Debug.Log ("ServerNetworkManager.ReceiveFreeCoin");

		WebRequestManager.Instance.RequestAdsRewards (0, 
			(string str) => {
				JsonData json = JsonMapper.ToObject (str);
				int _amount = 0;
				// A response without "coins" reports 0 instead of throwing.
				if (((IDictionary)json).Contains ("coins")) {
					_amount = (int)json ["coins"];
				}
				if (onSuccess != null)
					onSuccess (_amount);
				return;
			}, (string err) => {
				if (onFailure != null)
					onFailure ();
				return;
		});
	}

	public void GetInventory (Action onSuccess, Action onFailure)
	{
		Debug.Log ("ServerNetworkManager.GetInventory");

		// The returned profile is not used in this method; callers learn only that the request
		// finished.
		WebRequestManager.Instance.RequestInventoryData ((PlayerProfileInfo info) => {
			if (onSuccess != null)
				onSuccess ();
		}, (string error) => {
			if (onFailure != null)
				onFailure ();
		});
	}

	public void ValidateiOSPurchase (PurchaseData _purchaseData, Action<int> onSuccess, Action<string> onFailure)
	{
		Debug.Log ("ServerNetworkManager.ValidateiOSPurchase");

		// The check is done entirely by WebRequestManager, with the caller's callbacks passed
		// straight through.
		WebRequestManager.Instance.VerifyPurchaseReceipt (_purchaseData, onSuccess, onFailure);
	}

	public void ValidateAndroidPurchase (PurchaseData _purchaseData, Action<int> onSuccess, Action<string> onFailure)
	{
		Debug.Log ("ServerNetworkManager.ValidateAndroidPurchase");

		// As on iOS, the callbacks go straight through to WebRequestManager.
		WebRequestManager.Instance.VerifyPurchaseAndroid (_purchaseData, onSuccess, onFailure);
	}

	public void PurchaseItem (string itemId, Action<int> onSuccess, Action<string> onFailure)
	{
		Debug.Log ("ServerNetworkManager.PurchaseItem: " + itemId);

		// The item ID is sent as a box purchase; this method does no local bookkeeping.
		WebRequestManager.Instance.RequestBuyBox (itemId, onSuccess, onFailure);
	}

	public void GetTitleData (Action onSuccess, Action<string> onFailure)
	{
		Debug.Log ("ServerNetworkManager.GetTitleData");

		if (onSuccess != null)
			onSuccess ();
	}

	public void RedeemCoupon (string code, Action<string> onSuccess, Action<string> onFailure)
	{
		Debug.Log ("ServerNetworkManager.RedeemCoupon");

		WebRequestManager.Instance.RequestVerifyCoupon (code, onSuccess, onFailure);
	}

	public void GetLeaderboardRank (string statName, Action<int> onSuccess, Action onFailure)
	{
		Debug.Log ("ServerNetworkManager.GetLeaderboardRank");

		// No request is made; rank 1 is reported at once.
		if (onSuccess != null)
			onSuccess (1);
	}

	public void GetLeaderboardElo (Action onSuccess, Action onFailure)
	{
		Debug.Log ("ServerNetworkManager.GetLeaderboardElo");

		// Saved lost orders are loaded before login counts as done, so lostOrders is non-null from
		// then on; AddLostOrder depends on this.
		ReadLostOrders ();

		// The last step of the login chain, and the only place this flag turns true.
		isLoggedIn = true;

		if (onSuccess != null)
			onSuccess ();
	}

	public void GetLastWeekReward (Action<bool, int, int> onSuccess, Action onFailure)
	{
		Debug.Log ("ServerNetworkManager.GetLastWeekReward");

		// No request is made; success always reports no reward.
		if (onSuccess != null)
			onSuccess (false, 0, 0);
	}

	public void HandleLostOrder ()
	{
		if (lostOrders == null || lostOrders.Count == 0)
			return;
		// Handles only the first stored order; each success removes it, so the next call moves on
		// to the next one.
		HandleLostOrder (lostOrders [0]);
	}

	public void HandleLostOrder (string _orderID)
	{
		// On success the ID is removed from storage and the inventory refreshed. On failure the ID
		// is stored through AddLostOrder so it stays saved.
		WebRequestManager.Instance.RequestReportBadOrder (_orderID, () => {
			OutLog.LogError ("Handle bad order succeed." + _orderID);
			DeletLostOrder(_orderID);

			ServerNetworkManager.Instance.GetInventory(()=>{
				// FindObjectOfType gives null when that view is not in the scene.
				FindObjectOfType<UIViewOutgameMain>().Refresh();
			}, null);
		}, (string error) => {
			OutLog.LogError ("Handle bad order failed:" + _orderID + "\n" + error);
			ServerNetworkManager.Instance.AddLostOrder(_orderID);
		});
	}

	public List<string> lostOrders;

	void ReadLostOrders ()
	{
		string lostOrdersString = PlayerPrefs.GetString ("LostOrder", string.Empty).Trim ();
		// "a|b" gives two IDs. An empty string splits into one empty entry, which is skipped, so
		// the list ends up empty.
		string[] lostOrdersArray = lostOrdersString.Split ('|');
		lostOrders = new List<string> ();
		for (int i = 0; i < lostOrdersArray.Length; i++) {
			if (string.IsNullOrEmpty (lostOrdersArray [i]))
				continue;
			lostOrders.Add (lostOrdersArray [i]);
		}
	}

	public void AddLostOrder (string id)
	{
		// Adds the ID without checking for an existing copy, then saves the whole list.
		lostOrders.Add (id);
		SaveLostOrders ();
	}

	public void DeletLostOrder (string id)
	{
		if (lostOrders == null || lostOrders.Count == 0)
			return;
		// Only the first matching ID is removed, and the list is saved even when nothing matched.
		for (int i = 0; i < lostOrders.Count; i++) {
			if (lostOrders [i] == id) {
				lostOrders.RemoveAt (i);
				break;
			}
		}

		SaveLostOrders ();
	}

	void SaveLostOrders ()
	{
		string lostOrderString = string.Empty;
		// Joins with '|' and no trailing separator: ["a","b"] is saved as "a|b", the format
		// ReadLostOrders splits.
		for (int i = 0; i < lostOrders.Count; i++) {
			if (i == lostOrders.Count - 1)
				lostOrderString += lostOrders [i];
			else
				lostOrderString += lostOrders [i] + "|";
		}
		PlayerPrefs.SetString ("LostOrder", lostOrderString);
	}
		
	private IEnumerator DownloadNewsImageCoroutine(string url, Action onSuccess)
	{
		// The cache file name includes the news version, so version 3 reads news_3.png; a new
		// version misses the cache and downloads again.
		WWW www = new WWW("file:///"	+ Application.persistentDataPath + "/news_" + newsVersion.ToString() + ".png");
		yield return www;

		if(string.IsNullOrEmpty(www.error))
		{
			Debug.Log("DownloadNewsImageCoroutine: Cache exists.");
			// A cache hit skips the network entirely.
			newsTexture = www.texture;
		}
		else
		{
			Debug.Log("DownloadNewsImageCoroutine: Cache does not exist.");
			Debug.Log("DownloadNewsImageCoroutine: Download image from: " + url);
			www = new WWW(url);
			yield return www;
			newsTexture = www.texture;
			// Only a successful download is written to the cache. onSuccess is called in every
			// case.
			if(string.IsNullOrEmpty(www.error) && www.bytes != null)
			{
				File.WriteAllBytes(Application.persistentDataPath + "/news_" + newsVersion.ToString() + ".png", www.bytes);
			}
		}
		if(onSuccess != null)
			onSuccess();
	}
}

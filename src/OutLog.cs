/*
 * Runs a touch-friendly debug console drawn with Unity's immediate-mode GUI. Init registers
 * HandleLog as the log callback, and Log files each message and stack trace into one of three
 * static lists by log type. OnGUI draws a corner toggle button and, while showlog is true, a
 * window. DoMyWindow fills that window with the tab picked in selectType: the log lists, map, API
 * and Photon server settings, ad calls, or hero selection. Init must run before the first OnGUI,
 * because every draw reads the styles and sizes it builds.
 */
using UnityEngine;
using System.Collections.Generic;

public class OutLog : MonoBehaviour {

	/// <summary>
	/// Index into selectGrid: 0 to 2 show the Normal, Warning and Error lists, 3 the config tab, 4
	/// the ad tab and 5 the hero tab.
	/// </summary>
	private int 		selectType = 0;
	/// <summary>
	/// Built once, the first time the hero tab is drawn with a non-empty HeroList, and kept
	/// afterwards, so it reflects the hero list as it was then.
	/// </summary>
	private GUIContent[] selectHeroGrid;
	private string[] 	selectGrid = new string[]{"Normal", "Warning", "Error", "Config", "Ads", "Heroes"};
	private string[] 	selectMapGrid = new string[]{"Map0", "Map1", "Map2", "Map3", "Map4", "Map5", "Random"};
	/// <summary>
	/// Index 3 shows the two custom URL fields, and SetServerConfig then copies them into
	/// WebRequestManager.
	/// </summary>
	private string[] 	selectServerGrid = new string[]{"Official", "Lin Tao", "Test", "Custom"};
	/// <summary>
	/// These are static, so text typed into the custom fields stays for as long as the app runs;
	/// whatever the field holds is what Apply sends to WebRequestManager.
	/// </summary>
	private static string	customLoginUrl = "Login URL";
	private static string	customAPIUrl = "API URL";

	/// <summary>
	/// Shared by every instance. Log caps each list through maxAmount, and the Clear button empties
	/// the list on screen.
	/// </summary>
	private static List<string> normal = new List<string>();
	private static List<string> warning = new List<string>();
	private static List<string> error = new List<string>();
	/// <summary>
	/// Gets every raw message from HandleLog, with no cap and no split by type.
	/// </summary>
	private static List<string> mWriteTxt = new List<string>();

	/// <summary>
	/// SetSizeRef replaces this, and OnGUI stores back whatever rect GUI.Window returns.
	/// </summary>
	private Rect 	windowRect = new Rect (20, 20, 120, 50);
	private Vector2 scrollPos = Vector2.zero;
	private string 	outpath;
	private GUIStyle style;
	private GUIStyle contentStyle;
	private GUIStyle styleBar;

	public static OutLog instance;
	/// <summary>
	/// Changed by the corner button in OnGUI, by the tenth OnClickSwitch call and by the Close
	/// button.
	/// </summary>
	public static bool	showlog = false;
	private static int 	clickAmount = 0;
	/// <summary>
	/// Base layout unit, 5% of the screen height, used for button sizes, spacing and font sizes.
	/// </summary>
	private float 		height;
	private float 		winWidth;
	private float 		winHeight;	
	/// <summary>
	/// Static, so the server choice outlives this component; the same index is passed to
	/// SetServerConfig.
	/// </summary>
	public static int	selectServer = 0;
	/// <summary>
	/// Index into ServerNetworkManager's HeroList, kept in step with the hero grid.
	/// </summary>
	public static int 	selectHero = 0;

	/// <summary>
	/// Resets the toggle state, picks the Random map, builds the GUI styles, sizes them to the
	/// screen and then starts collecting log output.
	/// </summary>
	public void Init(){
		instance = this;
		showlog = false;
		clickAmount = 0;

		// 6 is the index of "Random" in selectMapGrid.
		RealtimeNetworkManager.selectMap = 6;
		style = new GUIStyle ();
		style.fontSize = 32;

		// The two size fields set here come from height; SetSizeRef, called below, sets them again
		// from the real screen size.
		contentStyle = new GUIStyle ();
		contentStyle.imagePosition = ImagePosition.ImageAbove;
		contentStyle.margin = new RectOffset (5, 5, 5, 5);
		contentStyle.normal.textColor = Color.white;
		contentStyle.fixedWidth = (int)(height * 5f);
		contentStyle.fontSize = (int)(height * 0.5f);

		styleBar = new GUIStyle ();
		// On Android the layout follows the display's current resolution instead of Screen.width
		// and Screen.height.
		if(Application.platform == RuntimePlatform.Android){
			SetSizeRef (Screen.currentResolution.width, Screen.currentResolution.height);
		}else{
			SetSizeRef (Screen.width, Screen.height);
		}

		// After this call, every Unity log message, warning, error and exception reaches
		// HandleLog.
		Application.RegisterLogCallback (HandleLog);
		LogNormal (	"Begin to collect log:" + windowRect);
	}

	/// <summary>
	/// Derives all sizes from the screen. For example, 1920x1080 gives height 54, a 1536x864 window
	/// at (192, 108), a log font of 54, and a content font of 27 with a width of 270.
	/// </summary>
	public void SetSizeRef(int _width, int _height){
		LogNormal ("====>>SetSizeRef:" + _width +" - "+ _height);
		height = _height * 0.05f;
		winWidth = _width * 0.8f;
		winHeight = _height * 0.8f;
		windowRect = new Rect (_width * 0.1f, _height * 0.1f, winWidth, winHeight);
		styleBar.fixedHeight = height;
		style.fontSize = (int)(height);
		contentStyle.fontSize = (int)(height * 0.5f);
		contentStyle.fixedWidth = (int)(height * 5f);
	}

	private void Awake(){
		Init ();
	}

	private void Update(){
	}

	/// <summary>
	/// Opens the console on the tenth call made while it is hidden. Only Init and the Close button
	/// reset the count.
	/// </summary>
	public static void OnClickSwitch(){
		if(showlog)
			return;
		
		clickAmount++;

		if(clickAmount >= 10){
			showlog = true;
		}
	}

	/// <summary>
	/// The message and its stack trace become two separate entries in the same list.
	/// </summary>
	void HandleLog(string logString, string stackTrace, LogType type)
	{
		mWriteTxt.Add (logString);
		Log (type, logString);
		Log (type, stackTrace);
	}

	/// <summary>
	/// Joins objs with ", " (for example "a" and 3 give "a, 3") and appends the result to the list
	/// for _type. Types with no list, such as Assert, are dropped.
	/// </summary>
	private void Log(LogType _type, params object[] objs){
		List<string> logContentPool = GetTargetList (_type);
		if(logContentPool == null)
			return;
		
		string logContent = string.Empty;
		for(int i = 0, count = objs.Length; i < count; i++){
			if(i == 0){
				logContent += objs[i].ToString ();
			}else{
				logContent += ", " + objs[i].ToString ();
			}
		}
		// Entries arriving while the application is not playing are not stored.
		if (Application.isPlaying)
		{
			// Removes the oldest entry only once the count is already above 400, so a list holds
			// at most 401 entries.
			if(logContentPool.Count > maxAmount)
				logContentPool.RemoveAt (0);
			
			logContentPool.Add (logContent);
		}
	}

	void OnGUI () {
		// A square button of side height in the top-left corner, drawn even while the console is
		// hidden, so it can open and close the console directly.
		if(GUI.Button(new Rect(0, 0, height, height), showlog?"X":"O")){
			showlog = !showlog;
		}
		if(!showlog){
			return;
		}
		
		// Enlarges the slider track and thumb to match height, so the font slider can be used by
		// touch.
		GUI.skin.horizontalSlider.margin = new RectOffset(0, 0, (int)(height * 0.2f), (int)(height * 0.2f));
		GUI.skin.horizontalSlider.fixedHeight = height * 0.5f;
		GUI.skin.horizontalSliderThumb.fixedWidth = height;
		GUI.skin.horizontalSliderThumb.fixedHeight = height;
		GUI.skin.horizontalSliderThumb.stretchHeight = true;
		windowRect = GUI.Window (0, windowRect, DoMyWindow, "View Log");
	}

	/// <summary>
	/// Draws the tab bar, then the content of the selected tab, then a Close button at the bottom.
	/// </summary>
	void DoMyWindow (int windowID) {
		GUI.skin.GetStyle ("Button").fontSize = (int)(height * 0.5f);
		GUI.skin.GetStyle ("Label").fontSize = (int)(height * 0.5f);
		GUILayout.BeginVertical ();
			selectType = GUILayout.SelectionGrid (selectType, selectGrid, selectGrid.Length, GUILayout.Height (height));
			// GetLogType also sets the text color of style, so the entries draw in white, yellow
			// or red.
			if(selectType <= 2){
				List<string> logContentPool = GetTargetList (GetLogType (selectType));
				GUILayout.Space (height * 0.5f);
				GUILayout.BeginHorizontal ();
					// Empties only the list currently on screen.
					if(GUILayout.Button ("Clear", GUILayout.Width (height*2), GUILayout.Height (height))){
						logContentPool.Clear ();
					}
				GUILayout.Space (height);
				if(Application.platform == RuntimePlatform.Android){
					if(GUILayout.Button ("Resize", GUILayout.Width (height*2), GUILayout.Height (height))){
						SetSizeRef (Screen.currentResolution.width, Screen.currentResolution.height);
					}
					GUILayout.Space (height);
				}
					// The slider runs from 12 to 48 and writes straight into style.fontSize; a
					// later SetSizeRef sets it back to height.
					float fontSizeValue = style.fontSize;
					GUILayout.Label ("Font Size:");
					fontSizeValue = GUILayout.HorizontalSlider (fontSizeValue, 12, 48, GUILayout.Width (Screen.width*0.2f), GUILayout.Height (height));
					style.fontSize = (int)fontSizeValue;
					GUILayout.FlexibleSpace ();
				GUILayout.EndHorizontal ();
				GUILayout.Space (height * 0.5f);
				// scrollPos is shared with the hero tab, so switching tabs keeps the scroll
				// offset.
				scrollPos = GUILayout.BeginScrollView (scrollPos, false, true);
				if(logContentPool != null && logContentPool.Count > 0){
					for(int i = 0, size = logContentPool.Count; i < size; i++){
						GUILayout.Label (logContentPool[i], style);
					}
				}
				GUILayout.EndScrollView ();
			}else if(selectType == 3){
				GUILayout.Space (height);
				GUILayout.BeginHorizontal ();
					// selectMap is used as an index into selectMapGrid, so it has to stay between
					// 0 and 6.
					GUILayout.Label (string.Format("Select Room:{0}", selectMapGrid[RealtimeNetworkManager.selectMap]));
					GUILayout.Space (height);
					RealtimeNetworkManager.selectMap = GUILayout.SelectionGrid (RealtimeNetworkManager.selectMap, selectMapGrid, selectMapGrid.Length, GUILayout.Height (height));
					GUILayout.FlexibleSpace ();
				GUILayout.EndHorizontal ();
				GUILayout.Space (height);
				GUILayout.BeginHorizontal ();
					GUILayout.Label("API URL:");
					selectServer = GUILayout.SelectionGrid (selectServer, selectServerGrid, selectServerGrid.Length, GUILayout.Height (height));
					if(selectServer == 3){
						GUILayout.BeginVertical ();
						customLoginUrl = GUILayout.TextField (customLoginUrl, GUILayout.Width (Screen.width * 0.2f), GUILayout.Height (height));
						customAPIUrl = GUILayout.TextField (customAPIUrl, GUILayout.Width (Screen.width * 0.2f), GUILayout.Height (height));
						GUILayout.EndVertical ();
					}
					GUILayout.Space (height);
					// Wipes all PlayerPrefs, points WebRequestManager at the chosen server and
					// reloads the out-game scene.
					if(GUILayout.Button("Apply", GUILayout.Width (height*2), GUILayout.Height (height))){
						PlayerPrefs.DeleteAll ();
						SetServerConfig(selectServer);
						SceneChangeManager.Instance.LoadOutGame (true);
					}
					GUILayout.FlexibleSpace ();
				GUILayout.EndHorizontal ();
				GUILayout.Space (height);
				GUILayout.BeginHorizontal ();
					if(GUILayout.Button("Clear All Local Data", GUILayout.Height (height))){
						PlayerPrefs.DeleteAll ();
					}
					GUILayout.Space (height);
					if(GUILayout.Button("Reset Tutorial", GUILayout.Height (height))){
						// Reports tutorial step 0 with no success or error callback.
						WebRequestManager.Instance.ReportTutorialStep(0, null, null);
					}
					GUILayout.FlexibleSpace ();
				GUILayout.EndHorizontal ();
				// This row appears only when the Photon settings use a self-hosted server.
				if(PhotonNetwork.PhotonServerSettings.HostType == ServerSettings.HostingOption.SelfHosted){
					GUILayout.Space (height);
					GUILayout.BeginHorizontal ();
						GUILayout.Label("Photon Server Address:");
						PhotonNetwork.PhotonServerSettings.ServerAddress = GUILayout.TextField(PhotonNetwork.PhotonServerSettings.ServerAddress, GUILayout.Width (Screen.width * 0.2f));
						GUILayout.Space (height);
						GUILayout.Label("Photon Server Port:");
						int port;
						// The port changes only when the text parses as an int. The field is
						// redrawn from the current port every frame, so non-numeric keystrokes do
						// not stay.
						if(int.TryParse(GUILayout.TextField(PhotonNetwork.PhotonServerSettings.ServerPort.ToString(), GUILayout.Width (Screen.width * 0.2f)), out port))
							PhotonNetwork.PhotonServerSettings.ServerPort = port;
						GUILayout.Space (height);
						if(GUILayout.Button("Apply", GUILayout.Width (height*2), GUILayout.Height (height))){
							PlayerPrefs.DeleteAll ();
							SceneChangeManager.Instance.LoadOutGame (true);
						}
						GUILayout.FlexibleSpace ();
					GUILayout.EndHorizontal ();
				}
			}else if(selectType == 4){
				GUILayout.Space (height);
				GUILayout.BeginVertical();
				GUILayout.Space(10);
				// Each button makes one call on the ad manager's shared instance, so tests can
				// load and show interstitial and reward ads separately.
				if(GUILayout.Button("ShowInterAdDirect", GUILayout.Height (height))){
					OneSDKManager.instance.ShowInterstitialAdDirect();
				}
				GUILayout.Space(10);
				if(GUILayout.Button("LoadInterstitialAd", GUILayout.Height (height))){
					OneSDKManager.instance.LoadInterstitialAd();
				}
				GUILayout.Space(10);
				if(GUILayout.Button("ShowInterstitialAd", GUILayout.Height (height))){
					OneSDKManager.instance.ShowInterstitialAd();
				}
				GUILayout.Space(10);
				if(GUILayout.Button("LoadRewardAd", GUILayout.Height (height))){
					OneSDKManager.instance.LoadRewardAd();
				}
				GUILayout.Space(10);
				if(GUILayout.Button("ShowRewardAd", GUILayout.Height (height))){
					OneSDKManager.instance.ShowRewardAd();
				}
				GUILayout.EndVertical();
			}else if(selectType == 5){
				if(ServerNetworkManager.Instance.HeroList != null && ServerNetworkManager.Instance.HeroList.Count > 0){
					GUILayout.Space (height);
					// On the first frame this only builds the grid and sets the selection; the
					// grid is drawn from the next frame on.
					if(selectHeroGrid == null){
						selectHeroGrid = new GUIContent[ServerNetworkManager.Instance.HeroList.Count];
						for(int i = 0; i < ServerNetworkManager.Instance.HeroList.Count; i++){
							// Preview icon names pad the skin ID to three digits; skinID 7 gives
							// "thumb_007_01".
							Sprite heroIcon = AssetBundleManager.Instance.GetPreviewIcon("thumb_" + ServerNetworkManager.Instance.HeroList[i].skinID.ToString ("D3") + "_01");
							selectHeroGrid[i] = new GUIContent(SmartLocalization.LanguageManager.Instance.GetTextValue ("Hero." + ServerNetworkManager.Instance.HeroList[i].heroID), heroIcon.texture);
						}

						// Starts the grid on the hero that is currently selected.
						selectHero = ServerNetworkManager.Instance.HeroList.FindIndex(h => h.heroID == ServerNetworkManager.Instance.SelectedHero.heroID); 
					}else{
						scrollPos = GUILayout.BeginScrollView (scrollPos, false, true);
						// Lays the heroes out five to a row, each with its icon above its
						// localized name.
						selectHero = GUILayout.SelectionGrid (selectHero, selectHeroGrid, 5, contentStyle);
						GUILayout.EndScrollView ();
						// Runs every frame; SelectHero returns early unless the grid choice
						// differs from the selected hero.
						SelectHero (ServerNetworkManager.Instance.HeroList[selectHero]);
					}
				}
			}
			GUILayout.FlexibleSpace ();
			GUILayout.Space (height);
			GUILayout.BeginHorizontal ();
				GUILayout.FlexibleSpace ();
				// Also resets clickAmount, so OnClickSwitch again needs ten calls.
				if(GUILayout.Button ("Close", GUILayout.Height (height))){
					showlog = false;
					clickAmount = 0;
				}
				GUILayout.FlexibleSpace ();
			GUILayout.EndHorizontal ();
		GUILayout.EndVertical ();
	}

	/// <summary>
	/// Maps tab indexes 0 to 2 to log types and sets the matching text color on style as a side
	/// effect. Any other value returns Assert, which has no list.
	/// </summary>
	private LogType GetLogType(int _value){
		switch(_value){
		case 0:
			style.normal.textColor = Color.white;
			return LogType.Log;
		case 1:
			style.normal.textColor = Color.yellow;
			return LogType.Warning;
		case 2:
			style.normal.textColor = Color.red;
			return LogType.Error;
		default:
			return LogType.Assert;
		}
	}

	private const int maxAmount = 400;

	/// <summary>
	/// Exceptions share the error list. Every other type returns null, which makes Log discard the
	/// entry.
	/// </summary>
	private List<string> GetTargetList(LogType _type){
		if(_type == LogType.Log){
			return normal;
		}else if(_type == LogType.Warning){
			return warning;
		}else if(_type == LogType.Error || _type == LogType.Exception){
			return error;
		}
		return null;
	}
	
	/// <summary>
	/// Values 0 to 2 select preset addresses. Any other value copies the two custom text fields.
	/// </summary>
	private void SetServerConfig(int _serverType){
		if(_serverType == 0){
			WebRequestManager.apiUrl = "https://api.citywatch.example:9981/";
			WebRequestManager.loginUrl = "https://login.citywatch.example:9981/";
		}else if(_serverType == 1){
			WebRequestManager.apiUrl = "http://203.0.113.80:8080/";
			WebRequestManager.loginUrl = "http://203.0.113.80:8080/";
		}else if(_serverType == 2){
			WebRequestManager.apiUrl = "https://beta.citywatch.example/";
			WebRequestManager.loginUrl = "https://beta.citywatch.example/";
		}else{
			WebRequestManager.apiUrl = customAPIUrl;
			WebRequestManager.loginUrl = customLoginUrl;
		}
	}

	/// <summary>
	/// Marks the hero as possessed, makes it the selected hero and refreshes the out-game main
	/// view, but only when the hero actually changes.
	/// </summary>
	private void SelectHero(HeroModel _selectedHero){
		if(ServerNetworkManager.Instance.SelectedHero.heroID == _selectedHero.heroID)
			return;

		_selectedHero.isPossessed = true;
		ServerNetworkManager.Instance.SelectedHero = _selectedHero;
		FindObjectOfType<UIViewOutgameMain>().Refresh ();	
	}

	public static void LogNormal(string _log){
		Debug.Log (_log);
	}

	public static void LogError(string _log){
		Debug.LogError (_log);
	}
}

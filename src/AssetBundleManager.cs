/*
 * Keeps a local folder of downloadable bundles in step with a list published on the server, then
 * serves sprites and skins from those bundles, with built-in resources as the fallback.
 * BeginDownloadResources builds the platform URL and starts DownloadFileList. That method reads
 * each name|md5|version row, deletes outdated files, and starts one DownloadFile coroutine for
 * each missing or changed file. Those coroutines share downloadMarks, keyed by remote URL, and
 * whichever finishes last calls the callback with true and then fills the portrait and preview
 * sprite lists. remoteFiles is filled in the same pass, and IsBundleExist and the icon loaders
 * consult it, so lookups only reach bundles after a list has been read.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using System.Security.Cryptography;
using System.Text;

public class AssetBundleManager : MonoBehaviour 
{
	
	public const string AssetDir = "StreamingAssets";
	public const string ExtName = ".unity3d";
	
	/// <summary>
	/// Cached by the Instance getter; it stays null when no AssetBundleManager is in the scene, so
	/// Instance then returns null.
	/// </summary>
	private static AssetBundleManager instance = null;

	private string url = string.Empty;

	private Dictionary<string, bool> downloadMarks;
	private Action<bool> callback;

	/// <summary>
	/// Holds the names from the last list that were kept rather than deleted as outdated, including
	/// files that were already up to date locally; each list download rebuilds it.
	/// </summary>
	public List<string> remoteFiles = new List<string>();
	public List<Sprite> portraitIconList = new List<Sprite>();
	public List<Sprite> previewIconList = new List<Sprite>();

	public static AssetBundleManager Instance
	{
		get
		{
			if(instance == null)
			{
				instance = GameObject.FindObjectOfType<AssetBundleManager>();
			}
			return instance;
		}
	}

	public void BeginDownloadResources(System.Action<bool> _callback)
	{
		// The folder is apiUrl plus navAssetBundle plus Android on Android, and iOS on every other
		// platform, the editor included.
		url = WebRequestManager.apiUrl
			+ WebRequestManager.navAssetBundle 
			+ (Application.platform == RuntimePlatform.Android ? "Android" : "iOS") + "/";

		callback = _callback;
		StartCoroutine(DownloadFileList());
	}
	/// <summary>
	/// Downloads the file list.
	/// </summary>
	/// <returns>The file list.</returns>
	IEnumerator DownloadFileList()
	{
		// This time-based value is appended as the v query on the list URL and on every file URL
		// of the pass, so URLs differ between passes; all files of one pass share it, which keeps
		// downloadMarks keys consistent.
		string random = System.DateTime.Now.ToString("yyyymmddhhmmss");
		string listUrl = url + "files.txt?v=" + random;
		OutLog.LogNormal("LoadUpdate---->>>" + listUrl);
		WWW www = new WWW(listUrl);
		yield return www;
		if (www.error != null)
		{
			Debug.LogError("DownloadFileList failed:" + www.error);
			if(callback != null)
				callback(false);
			yield break;
		}
		
		remoteFiles = new List<string>();
		string dataPath = AssetBundleManager.DataPath;
		string filesText = www.text;
		string[] files = filesText.Split('\n');
		OutLog.LogNormal("Files---->>>"+filesText);
		downloadMarks = new Dictionary<string, bool>();
		// System.Version throws on a string that is not a dotted numeric version, which stops the
		// whole pass before any file is handled.
		System.Version _currentVersion = new System.Version(Application.version);
		for(int i = 0;i < files.Length;i++)
		{
			if(string.IsNullOrEmpty(files[i]))
				continue;
			
			string[] keyValue = files[i].Split(new char[]{'|'});
			string fileName = keyValue[0];
			// Rows with a third column compare it to the app version; for example, bank 1.2.0
			// against app 1.3.0 makes deleteFile true, so the local copy is removed and the name
			// is left out of remoteFiles. Rows without a third column count as current.
			System.Version _bankVersion = keyValue.Length >= 3 ? new System.Version(keyValue[2]) : _currentVersion;
			bool deleteFile = _bankVersion < _currentVersion; 
			// Names containing gameconfiguration are always kept, whatever their version.
			if (fileName.Contains("gameconfiguration"))
				deleteFile = false;

			string curFile = dataPath + fileName;
			curFile = curFile.Trim();
			// Both paths are resolved to full form before the comparison, so a name such as ../x
			// that resolves outside the bundle folder is logged and skipped before any directory
			// is created or file deleted.
			if (!IsInsideFolder(curFile, dataPath))
			{
				Debug.LogError("DownloadFileList skipped entry:" + fileName);
				continue;
			}
			
			var dir = Path.GetDirectoryName(curFile);
			if (!Directory.Exists(dir))
				Directory.CreateDirectory(dir);
			
			if (deleteFile)
			{
			    if (File.Exists(curFile))
				    File.Delete(curFile);
			}
			else
			{
				remoteFiles.Add(fileName);
				string remote = url + fileName + "?v=" + random;
				bool insert = !File.Exists(curFile);
				if (!insert)
				{
					// The md5 column is read only when a local copy exists; the comparison is
					// ordinal and case-sensitive against md5file's lowercase hex, so the list must
					// carry lowercase digests or the file is fetched again.
					string remoteMd5 = keyValue[1].Trim();
					string localMd5 = md5file(curFile);
					insert = !remoteMd5.Equals(localMd5);
					if (insert)
						File.Delete(curFile);
				}
				
				if (insert)
				{
					OutLog.LogNormal("downloading>>" + remote);
					// Dictionary.Add throws when a file name repeats in the list, because the URL
					// key would be identical.
					downloadMarks.Add(remote, false);
					StartCoroutine(DownloadFile(remote, curFile));
				}
			}
		}
		
		// Reached with an empty dictionary only when nothing needed fetching; otherwise the last
		// DownloadFile does this. Icons load after the callback returns, and only when a callback
		// was given.
		if(downloadMarks.Count == 0 && callback != null)
		{
			callback(true);
			LoadPortraitIconFromBundle();
			LoadPreviewIconFromBundle();
		}
	}
	/// <summary>
	/// Downloads the file.
	/// </summary>
	/// <returns>The file.</returns>
	/// <param name="url">URL.</param>
	/// <param name="file">File.</param>
	IEnumerator DownloadFile(string url, string file)
	{
		WWW www = new WWW(url);
		yield return www;
		// A failed file reports false but leaves its mark unset, so no later completion in this
		// pass can report true.
		if(!string.IsNullOrEmpty(www.error))
		{
    	    Debug.LogError("Download Failed:" + www.error);
            if(callback != null)
                callback(false);
            yield break;
        }

        OutLog.LogError("Download:" + url);
        // Overwrites the destination; the mark is set only after the bytes are written, so a write
        // that throws leaves the pass incomplete.
        File.WriteAllBytes(file, www.bytes);
        
        if(downloadMarks.ContainsKey(url))
            downloadMarks[url] = true;
        
        // Downloads finish in any order, so only the coroutine that finds every mark true reports
        // success.
        bool complete = true;
        foreach(KeyValuePair<string, bool> kv in downloadMarks)
        {
            if(kv.Value == false)
            {
                complete = false; 
                break;
            }
        }
        
        if(complete && callback != null) 
        {
            callback(true);
            LoadPortraitIconFromBundle();
            LoadPreviewIconFromBundle();
        }
    }
    /// <summary>
    /// Loads the asset bundle.
    /// </summary>
    /// <returns>The asset bundle.</returns>
    /// <param name="_fileName">File name.</param>
	public AssetBundle LoadAssetBundle(string _fileName)
	{
		// The name is lowercased before the lookup; the load is synchronous, and the returned
		// bundle stays loaded for the caller.
		string localfile = DataPath + _fileName.ToLower();
		localfile = localfile.Trim();
		return AssetBundle.LoadFromFile (localfile);
	}
	public void LoadAssetBundle(string _fileName, Action<AssetBundle> _callback)
	{
	    string localfile = DataPath + _fileName.ToLower();
	    localfile = localfile.Trim();
		AssetBundle bundle = AssetBundle.LoadFromFile (localfile);
		if(_callback != null)
			_callback(bundle);
	}
	/// <summary>
	/// Ons the load asset bundle.
	/// </summary>
	/// <returns>The load asset bundle.</returns>
	/// <param name="_fileName">File name.</param>
	/// <param name="_callback">Callback.</param>
	IEnumerator OnLoadAssetBundle(string _fileName, Action<AssetBundle> _callback) 
	{
        string localfile = GetRelativePath() + _fileName.ToLower();
        localfile = localfile.Trim();
        WWW download = new WWW(localfile);
        yield return download;
        if(!string.IsNullOrEmpty(download.error))
        {
        	Debug.LogError("Bundle error:" + download.error);
        	if(_callback != null)
        		_callback(null);
        }
        else 
        {
        	if(_callback != null)
        	    _callback(download.assetBundle);
        }
    }
	
	public void LoadPortraitIconFromBundle()
	{
		portraitIconList = new List<Sprite>();
		// Matches list names exactly and is case-sensitive; when the list lacks this bundle the
		// sprite list stays empty and GetPortraitIcon falls back to resources.
		if (!remoteFiles.Contains("icon_portrait"))
			return;

		string localfile = DataPath + "icon_portrait";
		localfile = localfile.Trim();
		AssetBundle bundle = AssetBundle.LoadFromFile(localfile);
		Sprite[] assets = bundle.LoadAllAssets<Sprite>();
		portraitIconList = new List<Sprite>(assets);		
		// Unload(false) frees the bundle but keeps the loaded sprites alive.
		bundle.Unload(false);
	}
	
	public void LoadPreviewIconFromBundle()
	{
		previewIconList = new List<Sprite>();
		if (!remoteFiles.Contains("icon_preview"))
			return;
		
		string localfile = DataPath + "icon_preview";
		localfile = localfile.Trim();
		AssetBundle bundle = AssetBundle.LoadFromFile(localfile);
		Sprite[] assets = bundle.LoadAllAssets<Sprite>();
		previewIconList = new List<Sprite>(assets);		
		bundle.Unload(false);
	}

	public Sprite GetPortraitIcon(string _name)
	{
		if(portraitIconList != null && portraitIconList.Count > 0)
		{
			for(int i = 0; i < portraitIconList.Count; i++)
			{
				if(portraitIconList[i].name == _name)
					return portraitIconList[i];
			}
		}
		// Linear search by sprite name; a miss or an empty list loads from the HeroPortrait
		// resources folder instead, which gives null if nothing is there.
		return Resources.Load<Sprite>("HeroPortrait/" + _name);
	}

	public Sprite GetPreviewIcon(string _name)
	{
		if(previewIconList != null && previewIconList.Count > 0)
		{
			for(int i = 0; i < previewIconList.Count; i++)
			{
				if(previewIconList[i].name == _name)
					return previewIconList[i];
			}
		}
		// Same lookup as GetPortraitIcon, falling back to the Thumbs resources folder.
		return Resources.Load<Sprite>("Thumbs/" + _name);
	}

	public Skin GetCharacterSkin(string _skinName)
	{
		// The existence check uses the name as given, while LoadAssetBundle lowercases it, so a
		// bundle listed in lowercase is found only when _skinName is already lowercase.
		if(IsBundleExist(_skinName))
		{
			AssetBundle instance = LoadAssetBundle(_skinName);
			GameObject skin = GameObject.Instantiate(instance.LoadAsset(_skinName + ".prefab")) as GameObject;
			// Unloading with false keeps the instantiated clone valid.
			instance.Unload(false);
			OutLog.LogError(string.Format("====>>Load {0} from bundle", _skinName));
			return skin.GetComponent<Skin>();
		}
		else
		{
			Transform avatarPrefab = Resources.Load<Transform>(_skinName);
			return GameObject.Instantiate<Transform>(avatarPrefab).GetComponent<Skin>();
		}
	}

	public bool IsBundleExist(string _name)
	{
		if(remoteFiles == null || remoteFiles.Count <= 0)
			return false;
		
		for(int i = 0; i < remoteFiles.Count; i++)
		{
			if(remoteFiles[i] == _name)
				return true;
		}
		return false;
	}

	#region class method

	public static string DataPath
	{
		get
		{
			string subFolder = "bundles";
			if (Application.isMobilePlatform)
				return Application.persistentDataPath + "/" + subFolder + "/";
			
			if (Application.platform == RuntimePlatform.WindowsEditor)
			{
				// For example, dataPath C:/Proj/Assets is cut after its last slash, giving
				// C:/Proj/bundles/.
				int index = Application.dataPath.LastIndexOf('/');
				return Application.dataPath.Substring(0, index + 1) + subFolder + "/";
			}
			// Any other desktop or editor platform uses the fixed folder c:/bundles/.
			return "c:/" + subFolder + "/";
		}
	}
	
	public static string GetRelativePath() 
	{
		return "file:///" + DataPath;
	}
	
	private static bool IsInsideFolder(string path, string folder)
	{
		string root = Path.GetFullPath(folder);
		// Adds a trailing separator so that a sibling such as bundles2 cannot pass a prefix test
		// against bundles.
		if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
			root += Path.DirectorySeparatorChar;
		string full = Path.GetFullPath(path);
		return full.StartsWith(root, StringComparison.Ordinal);
	}
	
	public static string md5file(string file)
	{
		try
		{
			FileStream fs = new FileStream(file, FileMode.Open);
			System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
		    byte[] retVal = md5.ComputeHash(fs);
			fs.Close();
			
		    StringBuilder sb = new StringBuilder();
		    for (int i = 0; i < retVal.Length; i++)
		    {
		        // Two lowercase hex digits per byte give a 32-character string.
		        sb.Append(retVal[i].ToString("x2"));
		    }
    		return sb.ToString();
		}
		catch(Exception ex)
		{
			// Open and read failures are rethrown as a plain Exception carrying only the message,
			// and DownloadFileList does not catch it.
			throw new Exception("md5file() fail, error:" + ex.Message);
		}
	}
	
	#endregion
}

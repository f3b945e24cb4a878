/*
 * Collects device and app identity into a PlayerDeviceInfo, and defines the player profile whose
 * avatar list is rebuilt from JSON. GetDeviceInfo reads Unity's SystemInfo and the OneSDK data
 * utilities on every call, without caching. ParseAvatars needs ServerNetworkManager's hero list to
 * be loaded first.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using LitJson;
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.SceneManagement;

public static class DeviceInfoManager
{
	[DllImport ("__Internal")]
	private static extern string _Get_Device_id();
	
	public static PlayerDeviceInfo GetDeviceInfo()
	{
		PlayerDeviceInfo _deviceInfo = new PlayerDeviceInfo();
		
		string uuid = string.Empty;
		
		uuid = SystemInfo.deviceUniqueIdentifier;

		// uuid is the device identifier with its hyphens removed, while fake_uuid below keeps the
		// raw form.
		uuid = uuid.Replace("-", string.Empty);
		OutLog.LogNormal("Get UUID:" + uuid);

		_deviceInfo.uuid = uuid;
		
		_deviceInfo.device_model = SystemInfo.deviceModel;
		_deviceInfo.device_name = SystemInfo.deviceName;
		_deviceInfo.fake_uuid = SystemInfo.deviceUniqueIdentifier;
		_deviceInfo.os = SystemInfo.operatingSystem;
		_deviceInfo.family = SystemInfo.operatingSystemFamily.ToString();

		string platform = string.Empty;
		// Any platform other than iPhone and Android, the editor included, reports other.
		if(Application.platform == RuntimePlatform.IPhonePlayer)
			platform = "ios";
		else if(Application.platform == RuntimePlatform.Android)
			platform = "android";
		else
			platform = "other";

		_deviceInfo.platform = platform;
		_deviceInfo.appID = OneSDKDataUtils.getInstance().GetAppID();
		_deviceInfo.channel = OneSDKDataUtils.getInstance().GetAppChannel();
		_deviceInfo.appVersion = OneSDKDataUtils.getInstance().GetAppVersion();

		return _deviceInfo;
	}

	/// <summary>
	/// Returns the lowercase hex MD5 of the UTF-8 bytes of srcStr.
	/// </summary>
	private static string calcMd5(string srcStr){
		MD5 md5Hasher = MD5.Create();
		byte[] data = Encoding.UTF8.GetBytes(srcStr);
		byte[] hash = md5Hasher.ComputeHash(data);
		StringBuilder sBuilder = new StringBuilder ();
		foreach(var item in hash){
			sBuilder.Append (item.ToString ("x2"));
		}
		return sBuilder.ToString ();
	}
}

public class PlayerProfileInfo
{
	public int id;
	public string uuid;
	public int level;
	public int experiences;
	public int maxExp;
	public int coins;
	public int boxes;
	public int adCount;
	public string nickname;
	public string loginType;
	
	public List<HeroModel> avatars;
	
	public JsonData _avatarsJson;
	
	public void ParseAvatars()
	{
		// With no hero catalogue loaded, the avatar list is always empty, whatever the JSON holds.
		if(ServerNetworkManager.Instance.HeroList == null || ServerNetworkManager.Instance.HeroList.Count <= 0)
		{
			this.avatars = new List<HeroModel>();
			return;
		}
		
		if(_avatarsJson == null || !_avatarsJson.IsArray || _avatarsJson.Count <= 0)
		{
			this.avatars = new List<HeroModel>();
		}
		else
		{
			List<HeroModel> _heros = new List<HeroModel>();
			for(int i = 0; i < _avatarsJson.Count; i++)
	        {
	            JsonData _row = _avatarsJson[i];
				// Each row's name is matched against heroID; unknown names are dropped, and a
				// repeated name adds the same HeroModel twice.
				string _heroID = _row["name"].ToString();
				HeroModel _hero = ServerNetworkManager.Instance.HeroList.Find(s=>s.heroID == _heroID);
				if(_hero != null)
					_heros.Add(_hero);
	        }
			this.avatars = _heros;
		}
	}
}

public class PlayerDeviceInfo
{
	public string uuid;

	public string device_model;
	public string device_name;
	public string fake_uuid;
	public string os;
	public string family;
	public string platform;

	public string appID;
	public string channel;
	public string appVersion;
}

// Stand-in for the Android side behind UnityEngine.AndroidJavaObject/AndroidJavaClass: java.util.HashMap, the
// current activity and the sign-in/billing/ads SDK the game's OneSDKManager drives. The SDK answers through
// UnitySendMessage as the Android plug-in would: OneSDKInit once the player has started, a guest login
// (OneSDKLoginSuccess) after openLogin, every payment unpaid (PayEnd) unless test code pays it, and no ad ever ready.
// Only the calls the game makes are answered.
using System;
using System.Collections.Generic;
using LitJson;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		internal readonly Dictionary<string, string> map;
		readonly string className;

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
			if (className == "java.util.HashMap") map = new Dictionary<string, string>();
		}

		public void Call(string method, params object[] args) { Invoke(method, args); }
		public T Call<T>(string method, params object[] args) { object r = Invoke(method, args); return r == null ? default(T) : (T)r; }
		public T CallStatic<T>(string method, params object[] args) { return (T)StaticCall(method, args); }
		public T GetStatic<T>(string field) { return (T)StaticCall(field, null); }
		public void Dispose() { }

		protected virtual object Invoke(string method, object[] args)
		{
			if (map == null) throw new Exception("java.lang.NoSuchMethodError: " + className + "." + method);
			string old;
			switch (method)
			{
				case "put":
					map.TryGetValue((string)args[0], out old);
					map[(string)args[0]] = Convert.ToString(args[1]);
					return old;
				case "get": return map.TryGetValue((string)args[0], out old) ? old : null;
				case "putAll":
					foreach (KeyValuePair<string, string> kv in ((AndroidJavaObject)args[0]).map) map[kv.Key] = kv.Value;
					return null;
				case "size": return map.Count;
				default: throw new Exception("java.lang.NoSuchMethodError: java.util.HashMap." + method);
			}
		}

		object StaticCall(string name, object[] args)
		{
			if (className == "com.unity3d.player.UnityPlayer" && name == "currentActivity") return AndroidPlugin.activity;
			if (name == "getInstance") return AndroidPlugin.sdk;
			throw new Exception("java.lang.NoSuchMethodError: " + className + "." + name);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}

	public static class AndroidPlugin
	{
		/// <summary>The GameObject the plug-in answers (UnitySendMessage's first argument).</summary>
		public static string receiver = "OneSDKManager";
		/// <summary>The channel the SDK reports.</summary>
		public static string channel = "standin";
		/// <summary>Set by test code only: the payment provider pays each order, telling the game server (this action,
		/// given the order number) before the SDK reports success. Unset (always, outside tests), nothing is paid.</summary>
		public static Action<string> payOrder;
		/// <summary>The payments the SDK was asked for.</summary>
		public static readonly List<Dictionary<string, string>> payments = new List<Dictionary<string, string>>();
		/// <summary>The SDK's answer to a payment when no payOrder is set: failed, unpaid (33). Only tests set another (31 paid, 42 cancelled).</summary>
		public static int payCode = 33;
		static readonly HashSet<string> supported = new HashSet<string> { "openLogin", "pay", "logout", "getSdkChannel", "getCustomParam", "isLogined", "getUserInfo", "switchAccount" };
		internal static readonly AndroidJavaObject sdk = new Sdk(), activity = new Activity();
		static string guest;

		/// <summary>Sends a message to a GameObject by name on the next frame, as UnitySendMessage does.</summary>
		public static void UnitySendMessage(string target, string method, string message)
		{
			Action send = null;
			send = () =>
			{
				Engine.onFrame -= send;
				GameObject go = GameObject.Find(target);
				if (go == null) Debug.LogError("UnitySendMessage: object " + target + " not found!");
				else go.SendMessage(method, message, SendMessageOptions.DontRequireReceiver);
			};
			Engine.onFrame += send;
		}

		/// <summary>The activity has started: the SDK has initialised and tells the game so.</summary>
		public static void Start() { UnitySendMessage(receiver, "OneSDKInit", "{\"code\":1,\"msg\":\"init success\"}"); }

		class Sdk : AndroidJavaObject
		{
			public Sdk() : base("sdk") { }
			protected override object Invoke(string method, object[] args)
			{
				string function = args.Length > 0 ? args[0] as string : null;
				switch (method)
				{
					case "isSupportFunction": return supported.Contains(function);
					case "callStringFunction": return function == "getSdkChannel" ? channel : "";
					case "callBooleanFunction": return guest != null;
					case "callFunction":
						if (function == "openLogin" || function == "switchAccount")
						{
							guest = guest ?? Guid.NewGuid().ToString("N");
							UnitySendMessage(receiver, "OneSDKLoginSuccess", JsonMapper.ToJson(new Dictionary<string, string> { { "userId", guest }, { "type", "guest" } }));
						}
						else if (function == "logout") guest = null;
						else if (function == "pay")
						{
							Dictionary<string, string> payment = new Dictionary<string, string>(((AndroidJavaObject)args[1]).map);
							payments.Add(payment);
							if (payOrder != null) payOrder(payment["orderNo"]);
							int code = payOrder != null ? 31 : payCode;
							UnitySendMessage(receiver, "PayEnd", "{\"code\":" + code + ",\"msg\":\"" + (code == 31 ? "payment success" : code == 42 ? "payment cancelled" : "payment not made") + "\"}");
						}
						return null;
					default: throw new Exception("java.lang.NoSuchMethodError: sdk." + method);
				}
			}
		}

		class Activity : AndroidJavaObject
		{
			public Activity() : base("activity") { }
			protected override object Invoke(string method, object[] args)
			{
				if (method == "loadRewardAd") UnitySendMessage(receiver, "RewardAdResult", "NoFill");
				else if (method == "loadInterstitialAd") UnitySendMessage(receiver, "LoadInterstitialAdResult", "NoFill");
				return null;
			}
		}
	}
}

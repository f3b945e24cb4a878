// Stand-ins for the smaller plug-ins the game calls: QuickPool's PoolsManager (spawns copies, sending them OnSpawn,
// and keeps despawned ones for reuse), UltimateJoystick and CrossPlatformInputManager (the battle controls the host's
// input steps move), Yodo1U3dSDK (the iOS ad SDK's Unity object), Unity IAP (UnityEngine.Purchasing: the products
// of the store list, never paid) and Social (the device's platform account, if one is set, signs in); each with
// only the members the game calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QuickPool
{
	public static class PoolsManager
	{
		static readonly Dictionary<GameObject, Stack<GameObject>> pools = new Dictionary<GameObject, Stack<GameObject>>();
		static readonly Dictionary<GameObject, GameObject> prefabOf = new Dictionary<GameObject, GameObject>();

		public static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation)
		{
			Stack<GameObject> pool;
			GameObject go = null;
			if (pools.TryGetValue(prefab, out pool))
				while (pool.Count > 0 && go == null) go = pool.Pop();
			if (go == null)
			{
				go = (GameObject)UnityEngine.Object.Instantiate(prefab, position, rotation);
				prefabOf[go] = prefab;
			}
			go.transform.position = position;
			go.transform.rotation = rotation;
			go.SetActive(true);
			go.SendMessage("OnSpawn", null, SendMessageOptions.DontRequireReceiver);
			return go;
		}

		public static void Despawn(GameObject go)
		{
			GameObject prefab;
			if (go == null) return;
			if (!prefabOf.TryGetValue(go, out prefab)) { UnityEngine.Object.Destroy(go); return; }
			go.SetActive(false);
			Stack<GameObject> pool;
			if (!pools.TryGetValue(prefab, out pool)) pools[prefab] = pool = new Stack<GameObject>();
			pool.Push(go);
		}
	}
}

/// <summary>An on-screen joystick; the host's input steps set its position and state by name.</summary>
public class UltimateJoystick : MonoBehaviour
{
	public string joystickName;
	Vector2 position;
	bool touched;
	static readonly List<UltimateJoystick> live = new List<UltimateJoystick>();
	void OnEnable() { live.Add(this); }
	void OnDisable() { live.Remove(this); }
	static UltimateJoystick Named(string name) { return live.FirstOrDefault(j => j.joystickName == name); }
	public static Vector2 GetPosition(string name) { UltimateJoystick j = Named(name); return j == null ? Vector2.zero : j.position; }
	public static bool GetJoystickState(string name) { UltimateJoystick j = Named(name); return j != null && j.touched; }
	/// <summary>A thumb on the joystick (x, y in -1..1); a zero vector lifts it.</summary>
	public void Touch(Vector2 value) { position = Vector2.ClampMagnitude(value, 1); touched = value != Vector2.zero; }
	/// <summary>A thumb resting on the joystick without moving it (down), or lifted (up).</summary>
	public void Press(bool down) { if (!down) position = Vector2.zero; touched = down; }
	public void UpdatePositioning() { }
}

namespace UnityStandardAssets.CrossPlatformInput
{
	public static class CrossPlatformInputManager
	{
		static readonly Dictionary<string, VirtualAxis> axes = new Dictionary<string, VirtualAxis>();
		static readonly Dictionary<string, VirtualButton> buttons = new Dictionary<string, VirtualButton>();

		public class VirtualAxis
		{
			public string name { get; private set; }
			public float GetValue { get; private set; }
			public VirtualAxis(string name) { this.name = name; }
			public void Update(float value) { GetValue = value; }
		}

		public class VirtualButton
		{
			public string name { get; private set; }
			internal bool held;
			public VirtualButton(string name) { this.name = name; }
			public void Pressed() { held = true; }
			public void Released() { held = false; }
		}

		public static void RegisterVirtualAxis(VirtualAxis axis) { axes[axis.name] = axis; }
		public static void UnRegisterVirtualAxis(string name) { axes.Remove(name); }
		public static void RegisterVirtualButton(VirtualButton button) { buttons[button.name] = button; }
		public static void UnRegisterVirtualButton(string name) { buttons.Remove(name); }
		public static VirtualButton Button(string name) { VirtualButton b; return buttons.TryGetValue(name, out b) ? b : null; }
		public static float GetAxis(string name) { VirtualAxis a; return axes.TryGetValue(name, out a) ? a.GetValue : 0; }
		public static bool GetButton(string name) { VirtualButton b = Button(name); return b != null && b.held; }
	}
}

/// <summary>The iOS ad SDK's Unity object: it names the GameObject the native side answers and keeps the video delegate.</summary>
public class Yodo1U3dSDK : MonoBehaviour
{
	public delegate void RewardVideoDelegate(bool finished, string error);
	public static Yodo1U3dSDK SharedInstance { get; private set; }
	static RewardVideoDelegate rewardVideo;
	public string sdkGameObjectName { get { return gameObject.name; } }
	void Awake() { SharedInstance = this; }
	public static void setRewardVideoDelegate(RewardVideoDelegate action) { rewardVideo = action; }
	public void Yodo1U3dSDKCallBackResult(string result) { if (rewardVideo != null) rewardVideo(result == "finished", result == "finished" ? null : result); }
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser { bool authenticated { get; } string id { get; } void Authenticate(Action<bool> callback); }
}

namespace UnityEngine
{
	/// <summary>The platform account (Game Center / Play Games): the account set on the stand-in device signs in when
	/// asked; with none set, the sign-in is refused.</summary>
	public static class Social
	{
		/// <summary>The device's platform account (a setting of the host; null: none).</summary>
		public static string account = "standin-player";
		class LocalUser : SocialPlatforms.ILocalUser
		{
			string signedIn;
			public bool authenticated { get { return signedIn != null && signedIn == account; } }
			public string id { get { return authenticated ? signedIn : "0"; } }
			public void Authenticate(Action<bool> callback) { signedIn = account; callback(account != null); }
		}
		public static SocialPlatforms.ILocalUser localUser { get; } = new LocalUser();
		public static void ReportProgress(string achievementId, double progress, Action<bool> callback) { callback(false); }
	}
}

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable }
	public enum FakeStoreUIMode { StandardUser }
	public enum InitializationFailureReason { }
	public enum PurchaseFailureReason { UserCancelled }
	public enum PurchaseProcessingResult { Complete, Pending }

	public class ProductDefinition { public string id; public ProductType type; public string storeSpecificId { get { return id; } } }
	public class ProductMetadata
	{
		public string localizedPriceString = "", isoCurrencyCode = "USD";
		public decimal localizedPrice;
	}
	public class Product
	{
		public ProductDefinition definition;
		public ProductMetadata metadata = new ProductMetadata();
		public bool availableToPurchase = true;
		public string receipt, transactionID;
	}
	public class ProductCollection
	{
		internal readonly List<Product> list = new List<Product>();
		public Product[] all { get { return list.ToArray(); } }
		public Product WithID(string id) { return list.FirstOrDefault(p => p.definition.id == id); }
	}
	public class PurchaseEventArgs { public Product purchasedProduct; }

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void ConfirmPendingPurchase(Product product);
	}
	public interface IStoreExtension { }
	public interface IAppleExtensions : IStoreExtension
	{
		void RegisterPurchaseDeferredListener(Action<Product> callback);
		void RestoreTransactions(Action<bool> callback);
	}
	public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }
	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
	}

	public class StandardPurchasingModule
	{
		public FakeStoreUIMode useFakeStoreUIMode;
		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
		public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }
		public ConfigurationBuilder AddProduct(string id, ProductType type) { products.Add(new ProductDefinition { id = id, type = type }); return this; }
	}

	/// <summary>The store: it lists the products it was given and never takes a payment (every purchase is cancelled).</summary>
	public static class UnityPurchasing
	{
		class Store : IStoreController, IExtensionProvider, IAppleExtensions
		{
			internal IStoreListener listener;
			public ProductCollection products { get; } = new ProductCollection();
			public void InitiatePurchase(Product product) { listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled); }
			public void ConfirmPendingPurchase(Product product) { }
			public T GetExtension<T>() where T : IStoreExtension { return (T)(object)this; }
			public void RegisterPurchaseDeferredListener(Action<Product> callback) { }
			public void RestoreTransactions(Action<bool> callback) { callback(false); }
		}

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			Store store = new Store { listener = listener };
			store.products.list.AddRange(builder.products.Select(d => new Product { definition = d }));
			listener.OnInitialized(store, store);
		}
	}
}

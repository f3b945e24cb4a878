using UnityEngine;
using UnityEngine.Purchasing;

using System;
using System.Collections.Generic;
using System.Linq;

using LitJson;
using SmartLocalization;
using UnityEngine.SceneManagement;

/// <summary>
/// Unity IAP listener: fetches products after login, gets a server order ID before each purchase,
/// and has the server check iOS receipts before coins are granted.
/// </summary>
public class PurchaseManager : MonoBehaviour, IStoreListener
{
	// Store 초기화에 필요한 변수
	IStoreController storeController;
	IExtensionProvider storeExtensionProvider;
	IAppleExtensions appleExtensions;
	
	// 구매 시도 도중 네트워크 연결상태 등에 따라 RestorePurchases()가 다시 걸리는 경우가 간혹 발생하여 
	// 그에 대한 회피용 플래그
	bool isRestore = false;  



	// 초기화 처리 완료 여부, Initialize()가 적어도 1번 호출돼야 true 됨
	[SerializeField]
	bool isInited = false;


	// Instance
	static PurchaseManager instance = null;
	public static PurchaseManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<PurchaseManager>();
			}
			return instance;
		}
	}
	public bool IsInited
	{
		get
		{
			return isInited;
		}
	}

	// 현재 처리중인 구매 내역
	PurchaseData currentPurchaseData = null;


	// 유니티 In App Purchase 처리 순서

	// 최초 인-게임 실행시 (로그인 후) 모든 상품 목록 가져오기
	// Initialize()	
	// 각 상품별 상세 정보 갱신
	// OnInitialized()

	// 상품 구매 요청
	// Purchase() 

	// 구매 완료
	// ProcessPurchase()
	// 검증 처리 후 gem 수량 지급
	// ValidateiOSPurchase()


	// App Store 하단의 Restore 버튼 처리
	public void OnRestore()
	{
		// Restore is offered on iOS only; other platforms return without showing the loading
		// canvas.
		if (Application.platform != RuntimePlatform.IPhonePlayer)
		{
			Debug.Log("Restore fail:not ios device");
			return;
		}
		isRestore = true;
		UIManager.Instance.ShowCanvas("Loading Canvas");
		RestorePurchases();
	}

	// Step 1
	// 최초 인-게임 실행시 (로그인 후) 모든 상품 목록 가져오기
	public void Initialize(List<CoinBundleModel> items)
	{
		// Only the first call counts; on iOS isInited turns true only in OnInitialized, so
		// repeated calls before then initialize the store again.
		if (isInited)
		{
			return;
		}
		// Step 1 通过 StandardPurchasingModule.Instance 获取模块，用它来创建配置
		var module = StandardPurchasingModule.Instance();

		module.useFakeStoreUIMode = FakeStoreUIMode.StandardUser;

		var builder = ConfigurationBuilder.Instance(module);

		foreach (CoinBundleModel item in items )
		{
			if (item.isHero)
			{            
				// Hero bundles are non-consumable so the store can restore them; coin bundles are
				// consumable.
				builder.AddProduct(item.id, ProductType.NonConsumable);
			}
			else
			{
				builder.AddProduct(item.id, ProductType.Consumable);
			}
		}
		UnityPurchasing.Initialize(this, builder);


		isRestore = false;

		if (Application.platform != RuntimePlatform.IPhonePlayer)
		{
			// Off iOS the manager counts as ready at once, before OnInitialized, so
			// storeController may still be null when Purchase runs.
			isInited = true;
		}
	}

	// 상품 구매 요청
	public void Purchase(string id)
	{
		if (isInited)
		{
			// Unknown or unavailable IDs only log a warning, so no loading canvas is left showing.
			Product product = storeController.products.WithID(id);
			if (product != null && product.availableToPurchase)
			{

				// 우편 보내기 프로세스 때와 비슷함
				// 1. 서버쪽에 order id를 받아온다.
				// 2. in app purchase 처리를 요청한다.
				// 3. 구매 완료 후 서버쪽으로 데이터를 보내 최종 검수 처리를 받고 완료한다.

				currentPurchaseData = new PurchaseData();
				currentPurchaseData.productID = id;	// 구매 시도 아이템 식별 id
                currentPurchaseData.type = 0;	// order id 타입 구분자 (이지만, 일단 in app purchase만 처리함)

				UIManager.Instance.ShowCanvas("Loading Canvas");

				// 서버쪽에 order id를 받아온다
				WebRequestManager.Instance.RequestServerOrderID(
					currentPurchaseData,
					(string orderID)=> {
						// An empty order ID cancels the purchase without an alert.
						if (string.IsNullOrEmpty(orderID))
						{
							UIManager.Instance.HideCanvas("Loading Canvas");
							return;
						}

						// 2. in app purchase 처리를 요청한다.
						currentPurchaseData.orderID = orderID;

						Debug.Log(string.Format("PurchaseManager.Purchase: '{0}'", product.definition.id));

						// The music is stopped while the store UI is open; ProcessPurchase resumes
						// it on iOS.
						SoundManager.Instance.StopBGM();
						
						storeController.InitiatePurchase(product);
					},
					(string error)=>{
						UIManager.Instance.HideCanvas("Loading Canvas");
						UIManager.Instance.ShowAlert(error);
					}
				);
			}
			else
			{
				Debug.LogWarning("PurchaseManager.Purchase: FAIL. Not purchasing product, either is not found or is not available for purchase");
			}
		}
	}

	// Now we need to check whether the store and the extensions are initialized. 
	// We just created some objects when initializing the store, now store is a variable
	// that stores null or an object. The same for the extensions.
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		Debug.Log("PurchaseManager.OnInitialized");

		// Step 2 初始化完成
		isInited = true;
		// At this stage the store is already initialized and we can show buttons in the menu. 
		// We save the values we got from extensions.
		storeController = controller;
		storeExtensionProvider = extensions;
		// GetExtension is called on every platform, and the result is used at once to register the
		// deferred listener.
		appleExtensions = storeExtensionProvider.GetExtension<IAppleExtensions>();
		appleExtensions.RegisterPurchaseDeferredListener(OnDeferred);

		// Step 3 将商店中的本地化价格写入各商品数据
		foreach (var item in controller.products.all)
		{
            // Enumerable.First throws if a store product has no matching entry in CoinBundleList,
            // so both lists must have the same IDs.
            CoinBundleModel itemData = Enumerable.First<CoinBundleModel>(ServerNetworkManager.Instance.CoinBundleList, delegate (CoinBundleModel n) {
                return n.id == item.definition.id;
            });
            itemData.priceInRealMoney = item.metadata.localizedPriceString;
		}
	}

	// 상품 정보 가져오기 실패시
	public void OnInitializeFailed(InitializationFailureReason error)
	{
		UIManager.Instance.ShowAlert("Error. In app purchase initialization failed!\n" + error);

		Debug.Log("PurchaseManager.OnInitializeFailed: " + error);
	}

	void OnDeferred(Product item)
	{
		Debug.Log("Purchase deferred: " + item.definition.id);
	}

	public void RestorePurchases()
	{
		if (!isInited)
		{
			Debug.Log("没出初始化");
			// ..we've failed to restore purchases
			UIManager.Instance.HideCanvas("Loading Canvas");
			return;
		}

		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			IAppleExtensions m_AppleExtensions = storeExtensionProvider.GetExtension<IAppleExtensions>();
			m_AppleExtensions.RestoreTransactions(HandleRestored);
		}
		else
		{
			Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
		}
	}

	/// <summary>
	/// Clears the restore flag whatever the result, so later purchases go through server checks
	/// again.
	/// </summary>
	void HandleRestored(bool result)
	{
		isRestore = false;
		UIManager.Instance.HideCanvas("Loading Canvas");

		string message = string.Empty;
		// ..return true if it's successful or fail.
		if (result)
		{
			message = LanguageManager.Instance.GetTextValue("UI.Message.RestoreSuccess");
			Debug.Log("Restore success!");
		}
		else
		{
			message = LanguageManager.Instance.GetTextValue("UI.Message.RestoreFailed");
			Debug.Log("Restore Failed!");
		}

		UIManager.Instance.ShowAlertWithoutCancel(message);
	}

	void DeleteLostOrder()
	{
		PlayerPrefs.DeleteKey("LostOrder");
	}

	// 구매 완료 이벤트 핸들러
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		// 로그인 화면이 첫 화면으로 바뀌며 이 함수가 호출되는 버그가 있다.
		// 안드로이드는 왜 이런 처리가 없어도 되냐? -_-a...
		if (SceneManager.GetActiveScene().name != "Outgame")
		{
			Debug.Log("PurchaseManager.PurchaseProcessingResult: Not Outgame");
			return PurchaseProcessingResult.Pending;
		}

		
		Debug.Log("PurchaseManager.PurchaseProcessingResult:" + isRestore + "  >>>>>> " +  args.purchasedProduct.receipt);
		
		// Restore Purchase 처리시 처리단
		if (isRestore)
		{
			// 3. 최종 서버 검증까지 모두 완료함
			storeController.ConfirmPendingPurchase(args.purchasedProduct);
			return PurchaseProcessingResult.Complete;
		}
		else
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
			  // Only the Payload field of the Unity IAP receipt JSON is sent to the server.
			  JsonData dataMap = JsonMapper.ToObject(args.purchasedProduct.receipt);
			  string receipt = dataMap["Payload"].ToString();//这里只获取了关键值
			  currentPurchaseData.receipt = receipt;
              currentPurchaseData.isoCurrencyCode = args.purchasedProduct.metadata.isoCurrencyCode;
              // The casting to int drops any fractional part of the price, e.g. 0.99 becomes 0.
              currentPurchaseData.localizedPrice = (int)args.purchasedProduct.metadata.localizedPrice;

				// 2. 영수증 처리 후 잼 지급
				SoundManager.Instance.RecoverFromPause();
				ServerNetworkManager.Instance.ValidateiOSPurchase
					(
						currentPurchaseData,
						(int result) => // 애플 인증이 성공
						{
							// 3. 구매 완료했으므로 서버에 있는 내 잼 정보 변경
							ServerNetworkManager.Instance.ChangePlayerCoins(result);
							UIManager.Instance.HideCanvas("Loading Canvas");

                            CoinBundleModel bundleData = ServerNetworkManager.Instance.CoinBundleList.Find(c => c.id == currentPurchaseData.productID);
                            // Needs an OutgameController in the scene; the scene check above
                            // ensures Outgame is active when the purchase arrives.
                            FindObjectOfType<OutgameController>().OnPurchaseIAP(bundleData);

							// 4. 처리 완료데이터 스토어 플랫폼으로 전달하여 영수증 닫기
							storeController.ConfirmPendingPurchase(args.purchasedProduct);

							RenvevoPurchaseManager.UnityPayStatisticsWithTransactionId(args.purchasedProduct.transactionID,
																					 currentPurchaseData.localizedPrice,
																					 currentPurchaseData.productID,
																					 "0");
						},
						(string error) =>
						{
							UIManager.Instance.HideCanvas("Loading Canvas");

							string tempMessage = string.Format(LanguageManager.Instance.GetTextValue("UI.Message.buy_fail_check_fail"), currentPurchaseData.orderID) + "\n" + error;
							// On a failed check the order ID is recorded as lost and the alert's
							// buttons retry it, and the store transaction is still confirmed so it
							// is not delivered again.
							ServerNetworkManager.Instance.AddLostOrder(currentPurchaseData.orderID);

							Action action = () => 
							{
								ServerNetworkManager.Instance.HandleLostOrder(currentPurchaseData.orderID);
							};
							UIManager.Instance.ShowAlertWithoutCancel(tempMessage, action, action);

							// 구매 잔여 처리 마무리?
							storeController.ConfirmPendingPurchase(args.purchasedProduct);
						}
					);
			}
			else if (Application.platform == RuntimePlatform.Android )
			{

			     UIManager.Instance.HideCanvas("Loading Canvas");
			}
		}

		// On iOS this returns Complete before validation finishes; the transaction is closed later
		// by ConfirmPendingPurchase in the callbacks.
		return PurchaseProcessingResult.Complete;
	}

	// 구매 실패 이벤트 핸들러
	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		// 로그인 화면이 첫 화면으로 바뀌며 이 함수가 호출되는 버그가 있다.
		// 안드로이드는 왜 이런 처리가 없어도 되냐? -_-a...
		if (SceneManager.GetActiveScene().name != "Outgame")
		{
			Debug.Log("PurchaseManager.PurchaseProcessingResult: Not Outgame");
			return;
		}

		UIManager.Instance.HideCanvas("Loading Canvas");
		// Shows the store-specific product ID and the failure reason in the localized message.
		UIManager.Instance.ShowAlert(string.Format(LanguageManager.Instance.GetTextValue("UI.Message.purchase_failed_reason"), product.definition.storeSpecificId, failureReason));
	}
}

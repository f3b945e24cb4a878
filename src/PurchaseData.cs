/*
 * Purchase record whose constructor fills uuid from ServerNetworkManager's AuthKey and appID from
 * the SDK helper. It sets type 0 on iPhone and 1 on every other platform.
 */
using UnityEngine;
using LitJson;

public class PurchaseData {
	public int type;//0:ios 1:android

	public string uuid;
	public string orderID;
	public string receipt;
	public string productID;
	public string appID;
	public string isoCurrencyCode;
	public int localizedPrice;

	public PurchaseData () {
		this.uuid = ServerNetworkManager.Instance.AuthKey;
		this.appID = OneSDKDataUtils.getInstance().GetAppID();

		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			this.type = 0;
		} else {
			this.type = 1;
		}
	}
}

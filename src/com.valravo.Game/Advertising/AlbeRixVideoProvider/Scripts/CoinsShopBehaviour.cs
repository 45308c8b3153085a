/*
 * Runs the coins shop popup: each time it is enabled it shows a waiting popup, clears the option
 * grid and initialises the payment service for the configured store. On "web" and "ama" stores a
 * successful init goes straight to Buy. Other stores fetch the SKU list, build one radio-style
 * checkbox item per SKU and keep the checked one in skuSelected, amount and price. A failed init
 * or SKU fetch shows a connection-trial popup and retries every 3 seconds while the object stays
 * active. Buy hands skuSelected to the payment service and may report the completed transaction to
 * the backend so the account credits are updated.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using com.valravo.CyteTec.Payment;
using Wooga.Utils;
using CyteTec.Localization;
using CyteTec.Application;
using CyteTec.Concurrent;
using NvIFacebookExtensions;

public class CoinsShopBehaviour : MonoBehaviour
{
	/// <summary>
	/// Prefix joined to the debug log text in Buy.
	/// </summary>
	private static string TAG = "BILLING CoinsShopBehaviour";

	/// <summary>
	/// Coin amount of the checked SKU, set only by OnStateChange.
	/// </summary>
	public int amount {
		get;
		private set;
	}
	
	/// <summary>
	/// Price of the checked SKU rounded to two decimals, set only by OnStateChange; for example
	/// 1.999 becomes 2.0.
	/// </summary>
	public float price {
		get;
		private set;
	}
	
	//UI
	private Transform optionsGrid;
	
	//Logic
	private PaymentWaySkuItem skuSelected;
	/// <summary>
	/// Holds the fetched SKUs in the same order as the checkbox items built from them, because
	/// OnStateChange maps a checkbox index straight to an index in this list.
	/// </summary>
	private List<PaymentWaySkuItem> skuList = new List<PaymentWaySkuItem> ();
	private string buyUrl = string.Empty;
	
	//Check Box
	private UICheckbox[] checkBoxList;

	//Skus flag
	private bool skusLoaded = false;

	void Awake ()
	{
		optionsGrid = transform.FindChild ("FrontPanel/OptionsGrid");
	}

	void Start ()
	{
	}

	void OnEnable ()
	{
		WaitingPopUpBehaviour.instance.Show (
			() => {
				Quit ();
		});
		// Each child is detached before Destroy because Unity destroys objects only at the end of
		// the frame, so without it childCount would never drop and this loop would not end.
		while (optionsGrid.childCount > 0) {
			Transform child = optionsGrid.GetChild (0);
			child.parent = null;
			Destroy (child.gameObject);
		}
		// The callback always hides the waiting popup, whether init succeeded or failed.
		Init (
			(bool ok) => {
				WaitingPopUpBehaviour.instance.Hide (fade: false);
			}
		);
	}

	void Init (Action<bool> onDone)
	{
		string store = ConfigAsset.Instance.GetValue<string> ("Store", null);
		IDictionary options = new Dictionary<object, object> {{"Store", store}, {"Sku_type", Sku_type.inapp}};

		var paymentWay = PaymentWay.Instance;
		// These two stores add the client credentials and gamer id to the options and skip the SKU
		// listing entirely, buying as soon as init succeeds.
		if ("web" == store || "ama" == store) {
			var wlcid = ConfigAsset.Instance.GetValue<string> ("WoloClientId", null);
			var wlcs = ConfigAsset.Instance.GetValue<string> ("WoloClientSecret", null);
			var gamerId = PerpetuousObjectBehaviour.Instance.Account.UserId;
			var webOptions = new Dictionary<object, object> {
                {"gameName", AlbeRixConfig.GameName}, 
				{"clientId", wlcid}, 
				{"clientSecret", wlcs}, 
				{"gamerId", gamerId}
			};
			// Copies the web entries into options, so the single dictionary passed to Init carries
			// both the store settings and the credentials.
			DictionaryUtil.AddAll (webOptions, options);
			paymentWay.Init (options, 
				(bool initOk, string error) => {
				onDone (initOk);
				if (initOk)
					Buy ();
				else {
					Quit ();
					MessagePopupPredefined.ShowNeedConnection (null);
				}
			});
		} else {
			paymentWay.Init (options, 
				(bool initOk, string error) => {
				if (initOk)
					GetSkus (onDone);
				else {
					Logging.LogWarning (error);
					MessagePopupPredefined.ShowConnectionTrial (
						(MessagePopupActions action) => {
							// Any popup choice other than retry closes the shop; the timed retry
							// below is scheduled either way.
							if (action != MessagePopupActions.retry)
								Quit ();
						});
					if (gameObject.activeSelf)
						StartCoroutine (Coroutines.WaitAndRetry (3.0f, () => {
							if (gameObject.activeSelf)
								Init (onDone);
						}));
					onDone (initOk);
				}
			});
		}
	}
	
	void GetSkus (Action<bool> onDone)
	{
		var options = new Dictionary<object, object> {
			{"userId", PerpetuousObjectBehaviour.Instance.Account.UserId}, 
			{"gameName", AlbeRixConfig.GameName}, 
			{"TYPE", Sku_type.inapp.ToString ()}
		};
		
		var paymentWay = PaymentWay.Instance;
		
		paymentWay.GetSkus (options,
		                    (List<PaymentWaySkuItem> skus) => {
			// A null list and an empty list both count as failure and go down the retry path.
			bool skusOk = skus != null && skus.Count > 0;
			if (skusOk) {
				skuList = skus;
				loadInfoCoins (skus);
			} else {
				MessagePopupPredefined.ShowConnectionTrial (
					(MessagePopupActions action) => {
						if (action != MessagePopupActions.retry)
							Quit ();
					});
				if (gameObject.activeSelf)
					StartCoroutine (Coroutines.WaitAndRetry (3.0f, () => {
						if (gameObject.activeSelf)
							GetSkus (onDone);
					}));
			}
			// Runs on both success and failure, so the waiting popup is hidden even while a retry
			// is pending.
			onDone (skusOk);
		});
	}
	
	void OnDisable ()
	{
		// Closes the payment service that OnEnable opens, so every reopening of the shop starts a
		// fresh Init.
		PaymentWay.Instance.Close ();
	}
	
	//CheckBox
	void OnStateChange (bool active)
	{
		int i = 0;
		// Takes the first checked box and reads the SKU at the same index; if no box is checked,
		// the previous amount and price stay as they were.
		foreach (UICheckbox checkbox in checkBoxList) {
			if (checkbox.isChecked) {
				skuSelected = skuList [i];
				this.amount = Convert.ToInt32 (skuSelected.Amount);
				this.price = (float)Convert.ToDouble (skuSelected.Price);
				this.price = (float)Math.Round (this.price, 2);
				break;
			}
			++i;
		}
	}
	
	void Quit ()
	{
		gameObject.SetActive (false);
	    PerpetuousObjectBehaviour.Instance.MenuController.Hide (gameObject, MenuShownAs.Popup);
	}
	
	void loadInfoCoins (List<PaymentWaySkuItem> skuList)
	{
		var doOnce = true;
		foreach (PaymentWaySkuItem i in skuList) {
			var objectName = AlbeRixConsts.GetObjectNameWithOrientation ("CoinsItem", PerpetuousObjectBehaviour.Instance.ConfigMenus.ScreenOrientation);
			var coinsItemGO = (GameObject)Instantiate (Resources.Load ("ShopCoins/"+objectName));
			coinsItemGO.transform.parent = optionsGrid;
			coinsItemGO.transform.localPosition = Vector3.zero;
			coinsItemGO.transform.localRotation = Quaternion.identity;
			coinsItemGO.transform.localScale = Vector3.one;
			// Sharing the grid as radioButtonRoot makes the items behave as one radio group, so
			// checking one unchecks the rest.
			coinsItemGO.GetComponent<UICheckbox>().radioButtonRoot = optionsGrid;
			var price = i.Price;
			var amount = i.Amount;
			var currency = CurrencySymbols.GetSupportedCurrencySymbol (i.CurrencySymbol);
			foreach (UILabel label in coinsItemGO.GetComponentsInChildren<UILabel>()) {
				if (label.gameObject.name == "LabelEuros") {
					// When the current culture's currency symbol matches the SKU's, the "C" format
					// adds the symbol in the culture's own layout; otherwise the price gets two
					// decimals, a space and the mapped symbol, for example 4.99 in a comma-decimal
					// culture shows as "4,99" followed by the symbol.
					if (Localization.instance.CurrentCultureInfo.NumberFormat.CurrencySymbol == i.CurrencySymbol) {
						label.text = price.ToString ("C", Localization.instance.CurrentCultureInfo);
					} else {
						label.text = price.ToString ("N2", Localization.instance.CurrentCultureInfo) + " " + currency;
					}
				} else if (label.gameObject.name == "LabelToros") {
					label.text = amount.ToString ("N0", Localization.instance.CurrentCultureInfo) + " " + '≠';
				}
			}
			coinsItemGO.transform.FindChild ("PromoLabel").gameObject.SetActive(i.Sale);
			// The first SKU item starts checked. This runs before the handlers are attached below,
			// so the explicit OnStateChange call is what fills amount and price.
			if (doOnce) {
				coinsItemGO.GetComponent<UICheckbox> ().isChecked = true;
				doOnce = false;
			}
		}
		optionsGrid.GetComponent<UIGrid> ().Reposition ();
		// The checkbox array is read back from the grid after all items are added, so its order is
		// the grid's child order, which matches skuList when the grid was cleared first.
		checkBoxList = optionsGrid.GetComponentsInChildren<UICheckbox> ();
		foreach (UICheckbox checkbox in checkBoxList) {
			checkbox.onStateChange += OnStateChange;
		}
		OnStateChange (true);
	}
	
	void Buy ()
	{
		var anonymous = Backend.instance.IsAnonymous ();
		// Anonymous users only get an optional join prompt and no purchase is started.
		if (anonymous) 
			MessagePopupPredefined.ShowJoin (
				isRequired: false );
		else {
			WaitingPopUpBehaviour.instance.Show (null);
			IDictionary options = new Dictionary<object, object> {{"gameName", AlbeRixConfig.GameName}};
			var paymentWay = PaymentWay.Instance;
			paymentWay.Buy (skuSelected, options,
			                (PaymentWayTransaction transaction) => {
				Logging.LogDebug(TAG + "Buy NotifyObjectConsecution3 " + transaction.Success);
				if (transaction.Success) {
					// The backend is told only when the payment service is not managed and reports
					// a bought SKU.
					if (!paymentWay.IsManaged () && transaction.SkuBought != null) {
						NotifyFullTransaction (transaction);
					}
					if (!string.IsNullOrEmpty (transaction.Url)) {
						CyteTec.Application.Application.OpenURL (transaction.Url, true);
					}
					Quit ();
				}
				// Runs for failed transactions too, so the waiting popup never stays up; on
				// failure the shop stays open.
				WaitingPopUpBehaviour.instance.Hide (fade: false);
			});
		}
	}
	
	//Method that notifies the server that the transaction is completed to update balance
	public void NotifyFullTransaction (PaymentWayTransaction transaction)
	{
		var originalSku = transaction.SkuOriginal;
		var boughtSku = transaction.SkuBought;
		
		// The original SKU's amount, price and currency are sent along with the transaction id.
		BackendMethods.RegisterTransactionCompleted (
		PerpetuousObjectBehaviour.Instance.Account.UserId,
		AlbeRixConfig.GameName, 
		transaction.Id,
		(int)originalSku.Amount, originalSku.Price, 
		string.Empty, 
		string.Empty, 
		originalSku.Currency, (bool ok, BackendResponse response) => {
			if (ok) {
				// Credits are added from skuSelected's amount, not from the SKU sent to the
				// backend above.
				PerpetuousObjectBehaviour.Instance.Account.Credits += (int)skuSelected.Amount;
				TransactionChecker.Instance.TransactionCompleted ();
				// While the account has pending trial gateway transactions, one use of that object
				// is reported, and the local counter goes down only when the backend confirms it.
				if (PerpetuousObjectBehaviour.Instance.Account.NumberTransactionsPayGatewayTrial > 0) {
					var objectId = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects.GetId (
							"unfinished_gw_transactions");
						BackendMethods3.NotifyObjectUse3 (objectId, ConsecutionMotiveNegativeV3.use, 
						PerpetuousObjectBehaviour.Instance.Account.UserId, 
						AlbeRixConfig.GameName, 
						AlbeRixConfig.GameName, 1, 
						(bool ok2, BackendResponse response2) => {
							if (ok2) {
								PerpetuousObjectBehaviour.Instance.Account.NumberTransactionsPayGatewayTrial--;
							}
						});
				}
			} else {
				Logging.LogError(response.Error.message);
			}
		});
	}
	
	public void ShowVipPopup ()
	{
		// Closes the shop before the VIP popup is opened.
		Quit ();
		PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup (
			"VipPopup"
		);
	}
}

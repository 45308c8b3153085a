/*
 * Implements IPaymentWay on the Soomla store plugin by turning its event callbacks into single
 * completion callbacks. Each operation follows one pattern: start the WaitForEvent coroutine,
 * which arms the waitingForEvent flag and a timeout and clears error; subscribe the relevant
 * StoreEvents handlers; issue the store request. A handler then stores its result in a field and
 * drops the flag. When the flag falls or the timeout expires, the coroutine's lambda unsubscribes
 * the handlers and builds the result from error, skusList or purchaseToken. Overlapping operations
 * would share that flag and those fields. Init must complete before GetSkus or Buy, and Close
 * stops the billing service and suppresses pending callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Text.RegularExpressions;
using UnityEngine;
using com.valravo.CyteTec.Payment;

/// <summary>
/// Procceses the payment through Google play store
/// </summary>
public class PaymentWayGoogle : MonoBehaviour, IPaymentWay {

    /// <summary>
    /// Prefix for this class's debug log lines.
    /// </summary>
    private const string TAG = "BILLING PaymentWayGoogle ";

    public const string  PARAMETER_USERID     = "userId";
    public const string  PARAMETER_SKU_TYPE   = "Sku_type";

    /// <summary>
    /// Extract the unit amount from a product description, ignoring case. For example, "TorosX500"
    /// gives 500 and "SubscriptionX3" gives 3.
    /// </summary>
    private static readonly Regex PARSER_TOROSAMOUNT        = new Regex("TorosX(?<amount>\\d+)", RegexOptions.IgnoreCase);
    private static readonly Regex PARSER_SUBSCRIPTIONAMOUNT = new Regex("SubscriptionX(?<amount>\\d+)", RegexOptions.IgnoreCase);
    /// <summary>
    /// Splits a localized price into a number with one dot or comma separator and everything after
    /// it as the symbol. For example, "4,99 €" gives amount "4,99" and symbol "€".
    /// </summary>
    private static readonly Regex PARSER_PRICE_CURRENCY     = new Regex("(?<amount>\\d+[\\.,]\\d+)[ ]*(?<symbol>.+)", RegexOptions.IgnoreCase);

    /// <summary>
    /// Last failure text, set by the store error handlers or to "Timeout" by WaitForEvent and
    /// cleared whenever a wait starts. A null or empty value means no error.
    /// </summary>
    public string        error
    {
        get;
        private set;
    }

    /// <summary>
    /// TimeOut to wait for answers
    /// </summary>
    public const float TIMEOUT = 5f;

    /// <summary>
    /// Seconds each wait allows. Awake sets it to TIMEOUT (5), and ResetWaitForEvent copies it into
    /// timeoutIn.
    /// </summary>
    public float TimeOut
    {
        get;
        private set;
    }

    /// <summary>
    /// enabled decides whether a finished wait calls back; Init sets it and Close clears it.
    /// waitingForEvent is the flag the event handlers drop to end a wait, and timeoutIn counts down
    /// the seconds left.
    /// </summary>
    bool                                enabled, waitingForEvent;
    float                               timeoutIn;
    /// <summary>
    /// skusList is filled by OnCurrencyInfoResponse and purchaseToken by OnMarketPurchase. userId
    /// is stored by GetSkus and stamped onto every parsed item.
    /// </summary>
    List<PaymentWaySkuItem>             skusList;
    string                              purchaseToken;
    int                                 userId;


    /// <summary>
    /// Inapps or subs ... not consumables
    /// </summary>
    Sku_type skuType;

    /// <summary>
    /// Inapps or subs ... not consumables
    /// </summary>
    public Sku_type SkuType
    {
        get {
            return this.skuType;
        }
    }

    #region UNITY
    /// <summary>
    /// skusList must exist before any currency response arrives, because the handler locks and
    /// clears it.
    /// </summary>
    void Awake()
    {
        this.skusList               = new List<PaymentWaySkuItem>();
        this.TimeOut                = TIMEOUT;
    }

    #endregion UNITY

    #region IPAYMENTWAY INTERFACE IMPLEMENTATION

    /// <summary>
    /// Implements IPaymentWay
    /// </summary>
    /// <param name="config"></param>
    /// <param name="onDone"></param>
    public void Init(IDictionary config, Action<bool, string> onDone)
    {
        Logging.LogDebug(TAG + "Init");

        // Re-enables callbacks, which a previous Close may have switched off.
        this.enabled                = true;
        this.error                  = null;
        bool ok = true;

        this.skuType       = SecureDictionaryAccesor.GetValue<Sku_type>(config, PARAMETER_SKU_TYPE, Sku_type.inapp);

        if (!ok)
        {
            this.error      = "Wrong parameters";
            onDone(false, this.error);
            return;
        }

        // Initializes the Soomla controller only if it is not yet up, then starts the billing
        // service. onDone fires once: after the service start finishes, or as soon as
        // initialization fails.
        if (Soomla.StoreController.initialized)
        {
            StartService(onDone);
        }
        else
        {
            StoreInitialize((okInit) =>
            {
                if (okInit)
                {
                    StartService(onDone);
                }
                else
                {
                    onDone(okInit, this.error);
                }
            });

        }
    }

    /// <summary>
    /// Initializes the store
    /// </summary>
    /// <param name="onDone"></param>
    private void StoreInitialize(Action<bool> onDone)
    {
        Logging.LogDebug(TAG + "StoreInitialize");

        // The coroutine runs up to its first yield immediately, so the wait is armed and error
        // cleared before the handlers are attached and Initialize is called. The lambda then
        // detaches both handlers and reports success only if there was no timeout and no error was
        // recorded.
        base.StartCoroutine(WaitForEvent((okInit) => {
            Soomla.StoreEvents.OnUnexpectedErrorInStore -= this.OnUnexpectedErrorInStore;
            Soomla.StoreEvents.OnStoreControllerInitialized -= this.OnStoreControllerInitialized;
            bool ok = okInit && string.IsNullOrEmpty(this.error);
            onDone(ok);
                
        }));
        Soomla.StoreEvents.OnStoreControllerInitialized += this.OnStoreControllerInitialized;
        Soomla.StoreEvents.OnUnexpectedErrorInStore     += this.OnUnexpectedErrorInStore;

        Soomla.StoreController.Initialize();
    }

    /// <summary>
    /// Starts the store service
    /// </summary>
    /// <param name="onDone"></param>
    private void StartService(Action<bool, string> onDone)
    {
        Logging.LogDebug(TAG + "StartService");
        // Same pattern as StoreInitialize. A billing-not-supported or store error event ends the
        // wait with error set, so onDone gets false with that message; a timeout gives false with
        // "Timeout".
        base.StartCoroutine(WaitForEvent((okStarted) => {
            Soomla.StoreEvents.OnBillingNotSupported -= this.OnBillingNotSupported;
            Soomla.StoreEvents.OnUnexpectedErrorInStore -= this.OnUnexpectedErrorInStore;
            Soomla.StoreEvents.OnIabServiceStarted -= this.OnIabServiceStarted;
            onDone(okStarted && string.IsNullOrEmpty(this.error), this.error);

        }));
        Soomla.StoreEvents.OnBillingNotSupported        += this.OnBillingNotSupported;
        Soomla.StoreEvents.OnUnexpectedErrorInStore     += this.OnUnexpectedErrorInStore;
        Soomla.StoreEvents.OnIabServiceStarted          += this.OnIabServiceStarted;

        Soomla.StoreController.StartIabServiceInBg();
    }


    /// <summary>
    /// Implements IPaymentWay
    /// </summary>
    /// <param name="config"></param>
    /// <param name="onDone"></param>
    public void GetSkus(IDictionary config, Action<List<PaymentWaySkuItem>> onDone)
    {
        Logging.LogDebug(TAG + "GetSkus");
        // Check
        bool ok            = true;

        // Kept in a field because OnCurrencyInfoResponse copies it into each parsed item.
        this.userId        = SecureDictionaryAccesor.GetValue<int>(config, PARAMETER_USERID, int.MinValue);

        if (this.userId == int.MinValue)
        {
            ok = false;
            Logging.LogWarning("Illegal expected int parameter: {0} --> '{1}'", PARAMETER_USERID, this.userId);
        }
        
        // With no valid user id, onDone receives null rather than an empty list.
        if (!ok)
        {
            onDone(null);
        }
        else
        {
            // The configured product ids come from SoomSettings according to the sku type, and the
            // result keeps their order.
            string[] skusConfigured = null;
            switch(SkuType)
            {
                case Sku_type.inapp:
                    skusConfigured     = SoomSettings.GetCurrencies();
                    break;
                case Sku_type.subs:
                    skusConfigured     = SoomSettings.GetSubscriptions();
                    break;
                default:
                    skusConfigured     = SoomSettings.GetAllProductsOnString().Split(',');
                    break;
            }
            base.StartCoroutine(WaitForEvent((okGetSkus) =>
            {
                if (okGetSkus)
                {
                    Soomla.StoreEvents.OnUnexpectedErrorInStore -= this.OnUnexpectedErrorInStore;
                    Soomla.StoreEvents.OnCurrencyInfoResponse   -= this.OnCurrencyInfoResponse;

                    List<PaymentWaySkuItem> result = null;
                    // The result is built only if the number of parsed items equals the number of
                    // configured ids; otherwise onDone receives null. Matching items are then
                    // reordered to follow the configured ids, so configured [a, b] with parsed [b,
                    // a] gives [a, b].
                    if (this.skusList.Count == skusConfigured.Length)
                    {
                        // Order
                        result = new List<PaymentWaySkuItem>();
                        for (int i = 0; i < skusConfigured.Length; i++)
                        {
                            string sku = skusConfigured[i];
                            // Bounded by skusConfigured.Length, which equals skusList.Count inside
                            // this branch.
                            for (int j = 0; j < skusConfigured.Length; j++)
                            {
                                if (sku == this.skusList[j].ItemId)
                                {
                                    result.Add(this.skusList[j]);
                                }
                            }
                                
                        }
                    }
                    onDone(result);
                }
                else
                {
                    // On timeout the same handlers are detached and onDone receives null.
                    Soomla.StoreEvents.OnUnexpectedErrorInStore -= this.OnUnexpectedErrorInStore;
                    Soomla.StoreEvents.OnCurrencyInfoResponse   -= this.OnCurrencyInfoResponse;
                    onDone(null);
                }
            }));
                    
            Soomla.StoreEvents.OnUnexpectedErrorInStore += this.OnUnexpectedErrorInStore;
            Soomla.StoreEvents.OnCurrencyInfoResponse +=this.OnCurrencyInfoResponse;                
            // Requests store details for the configured ids, passed through
            // SoomSettings.BuildStringByArray; the reply arrives in OnCurrencyInfoResponse.
            Soomla.StoreController.RequestCurrencyInfo(SoomSettings.BuildStringByArray(skusConfigured));
        }        
    }

    /// <summary>
    /// Implements IPaymentWay
    /// </summary>
    /// <param name="sku"></param>
    /// <param name="config"></param>
    /// <param name="onDone"></param>
    public void Buy(PaymentWaySkuItem sku, IDictionary config, Action<PaymentWayTransaction> onDone)
    {
        Logging.LogDebug("BILLING PaymentWayGoogle Buy");

        // The handlers are attached and the purchase requested before the wait starts.
        // purchaseToken is cleared right after the request, so a token left from an earlier
        // purchase does not count.
        Soomla.StoreEvents.OnUnexpectedErrorInStore += this.OnUnexpectedErrorInStore;
        Soomla.StoreEvents.OnMarketPurchase         += this.OnMarketPurchase;
        Soomla.StoreEvents.OnMarketPurchaseCancelled+= this.OnMarketPurchaseCancelled;
        Soomla.StoreController.BuyMarketItem(sku.ItemId, sku.Type.ToString());
        this.purchaseToken    = null;

        base.StartCoroutine(WaitForEvent((okBuy) =>
        {
            Soomla.StoreEvents.OnUnexpectedErrorInStore     -= this.OnUnexpectedErrorInStore;
            Soomla.StoreEvents.OnMarketPurchase             -= this.OnMarketPurchase;
            Soomla.StoreEvents.OnMarketPurchaseCancelled    -= this.OnMarketPurchaseCancelled;

            PaymentWayTransaction result    = new PaymentWayTransaction();
            result.Id           = this.purchaseToken;
            // A purchase succeeds only with no recorded error, no timeout and a non-empty token; a
            // cancel leaves the token null and so reports failure. Id carries the token either
            // way, while SkuBought is set only on success.
            result.Success      = (string.IsNullOrEmpty(this.error) && okBuy && !string.IsNullOrEmpty(this.purchaseToken));
            result.SkuOriginal  = sku;
            if (result.Success)
            {
                result.SkuBought    = sku;
            }
            onDone(result);
        }));
    }

    /// <summary>
    /// Implements IPaymentWay
    /// </summary>
    /// <returns></returns>
    public bool IsManaged()
    {
        return false;
    }

    #endregion IPAYMENTWAY INTERFACE IMPLEMENTATION

    #region WAITERS

    /// <summary>
    /// Eveery response uses a flag waitingForEvent to signal that it is coming
    /// </summary>
    /// <param name="onDone"></param>
    /// <returns></returns>
    private IEnumerator WaitForEvent(Action<bool> onDone)
    {
        // Arms the wait: copies TimeOut into timeoutIn, clears error and raises waitingForEvent.
        this.ResetWaitForEvent();

        bool timeOut    = false;
        // Each frame end subtracts that frame's deltaTime from the budget. At 60 frames a second,
        // the default 5-second budget lasts about 300 frames.
        while (this.waitingForEvent && !timeOut)
        {
            yield return new WaitForEndOfFrame();
            this.timeoutIn  -= Time.deltaTime;
            timeOut         = (this.timeoutIn <= 0);            
        }
        if (timeOut)
        {
            this.error      = "Timeout";
        }
        // After Close, enabled is false and onDone is skipped, so the caller's callback is never
        // invoked.
        if (this.enabled)
        {
            onDone(!timeOut);
        }
    }

    #endregion WAITERS

    #region EVENTS

    /// <summary>
    /// Soomla callback: brings the skus & pricing real info
    /// </summary>
    /// <param name="message"></param>
    private void OnCurrencyInfoResponse(string message)
    {
        Logging.LogDebug(TAG + "OnCurrencyInfoResponse");
        // The list is cleared first, so each response replaces the previous items instead of
        // adding to them.
        lock (this.skusList)
        {
            this.skusList.Clear();
            // Segments are separated by "#SOOM#", one JSON object each. The loop stops before the
            // final segment, so nothing after the last separator is parsed.
            string[] splittedMessage = System.Text.RegularExpressions.Regex.Split(message, "#SOOM#");
            for (int i = 0, max = splittedMessage.Length - 1; i < max; i++)
            {
                Dictionary<string, object> info = MiniJSON.JsonDecode(splittedMessage[i]) as Dictionary<string, object>;
                // Segments that do not decode to a JSON object are logged and skipped.
                if (info == null)
                {
                    Logging.LogDebug("Wrong json sku: {0}", splittedMessage[i]);
                }
                else
                {
                    string itemId               = MiniJSON.Get<string>(info, "productId");
                    string description          = MiniJSON.Get<string>(info, "description");

                    // For sku types other than inapp and subs the amount stays 1. For those two,
                    // an item whose description lacks the amount pattern is skipped.
                    float amount                = 1f;
                    // As the currency amount is in the description, this has to be parsed
                    if (this.SkuType == Sku_type.inapp)
                    {
                        Match m = PARSER_TOROSAMOUNT.Match(description);
                        if (!m.Success)
                        {
                            Logging.LogDebug("No parseable description: {0}", description);
                            continue;
                        }
                        amount = float.Parse(m.Groups["amount"].Value);
                    } else if (this.SkuType == Sku_type.subs) {
                        Match m = PARSER_SUBSCRIPTIONAMOUNT.Match(description);
                        if (!m.Success) {
                            Logging.LogDebug("No parseable description: {0}", description);
                            continue;
                        }
                        amount = float.Parse(m.Groups["amount"].Value);
                    }
                    // As the prices has many locales ways it is needful to parse the value
                    string price                = MiniJSON.Get<string>(info, "price");
                    Match match                 = PARSER_PRICE_CURRENCY.Match(price);
                    // An item whose price does not match is logged and left out, which also makes
                    // GetSkus hand back null because the counts no longer agree.
                    if (!match.Success)
                    {
                        Logging.LogDebug("No parseable price-currency: {0}", price);
                    }
                    else
                    {
                        // A comma is replaced with a dot and the number parsed with the invariant
                        // culture, so "4,99" and "4.99" both give 4.99 whatever the device locale.
                        float priceValue        = float.Parse(match.Groups["amount"].Value.Replace(',', '.'), CultureInfo.InvariantCulture);
                        string priceCurrencySymbol = match.Groups["symbol"].Value;
                        bool sale               = false;
                        // Store items carry no sale flag and no article id, so false and -1 are
                        // used.
                        int articleId           = -1;

                        string currency         = MiniJSON.Get<string>(info, "price_currency_code");

                        PaymentWaySkuItem skuInfo   = new PaymentWaySkuItem(itemId, articleId, description, amount, priceValue, sale, currency, priceCurrencySymbol,
                                                                            this.userId, this.SkuType);

                        this.skusList.Add(skuInfo);
                    }
                }
            }
        }
        // Dropping the flag ends the GetSkus wait even when no item could be parsed.
        this.waitingForEvent    = false;
    }

    /// <summary>
    /// Soomla Callback: store purchase info event
    /// </summary>
    /// <param name="id"></param>
    /// <param name="payLoad"></param>
    /// <param name="purchaseToken"></param>
    private void OnMarketPurchase(string id, string payLoad, string purchaseToken)
    {
        // The token stored here is what Buy checks for success.
        this.purchaseToken   = purchaseToken;
        this.waitingForEvent = false;
    }

    /// <summary>
    /// Soomla Callback
    /// </summary>
    private void OnIabServiceStarted()
    {
        this.waitingForEvent    = false;
    }

    /// <summary>
    /// Soomla Callback
    /// </summary>
    private void OnStoreControllerInitialized()
    {
        this.waitingForEvent    = false;
    }

    /// <summary>
    /// Soomla Callback
    /// </summary>
    private void OnBillingNotSupported()
    {
        // error is set before the flag drops, so the StartService wait reports failure.
        this.error              = "Unsopported billing";
        this.waitingForEvent    = false;
    }

    /// <summary>
    /// Soomla Callback
    /// </summary>
    /// <param name="pvi"></param>
    private void OnMarketPurchaseCancelled(string pvi)
    {
        // Clearing the token makes Buy report failure.
        this.purchaseToken      = null;
        this.waitingForEvent    = false;
    }

    /// <summary>
    /// Soomla Callback
    /// </summary>
    /// <param name="message"></param>
    private void OnUnexpectedErrorInStore(string message)
    {
        // Every operation subscribes this handler: the message becomes error and the current wait
        // ends, so the pending callback reports failure.
        Logging.LogWarning(message);
        this.error              = message;
        this.waitingForEvent    = false;
    }

    #endregion EVENTS

    #region IPAYMENT

    public void Close()
    {
        Logging.LogDebug(TAG + "Close");
        // Dropping the flag ends any pending wait on its next frame, and with enabled cleared that
        // wait's callback is not called.
        Soomla.StoreController.StopIabServiceInBg();
        this.enabled            = false;
        this.waitingForEvent    = false;
    }

    #endregion IPAYMENT

    #region AUXILIARES

    private void ResetWaitForEvent()
    {
        this.timeoutIn          = this.TimeOut;
        this.error              = null;
        this.waitingForEvent    = true;;
    }

    #endregion AUXILIARES
}

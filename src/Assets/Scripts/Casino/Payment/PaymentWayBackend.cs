/*
 * Implements IPaymentWay by sending catalogue lookups and purchases to server calls through
 * BackendMethods and BackendMethods3 instead of a store SDK. Init must run first: it reads the
 * Sku_type from the config, and every later call branches on it. GetSkus turns the server's sku
 * dictionaries into PaymentWaySkuItem objects. Buy sends the purchase request and hands the reply
 * to BuySkuComplete, which wraps the returned url in a PaymentWayTransaction. For subscription
 * purchases, the payment gateway fields are read from the config on each call and forwarded to the
 * server unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using com.valravo.CyteTec.Payment;

/// <summary>
/// Processes the payment through the backend
/// </summary>
public class PaymentWayBackend : MonoBehaviour, IPaymentWay
{
    /// <summary>
    /// Config keys: userId is read by GetSkus, gameName by GetSkus and Buy, and Sku_type by Init.
    /// </summary>
    public const string PARAMETER_USERID      = "userId";
    public const string PARAMETER_GAMENAME    = "gameName";
    public const string PARAMETER_SKU_TYPE    = "Sku_type";

    // Maintenance params
    public const string PARAMETER_PAYGW_GAME_ID   = "payGWGameId";
    public const string PARAMETER_PAYGW_ARTICLE_ID= "payGWArticleId";
    public const string PARAMETER_PAYGW_LOGIN     = "payGWLogin";
    public const string PARAMETER_PAYGW_PASS      = "payGWPass";
    public const string PARAMETER_PAYGW_CATEGORY  = "payGWCategory";

    /// <summary>
    /// IPaymentway
    /// </summary>
    public const string PARAMETER_TYPE = "TYPE";

    /// <summary>
    /// Set only by Init, which passes inapp as the fallback when the config has no Sku_type entry.
    /// </summary>
    Sku_type skuType;

    /// <summary>
    /// Gateway ids and credentials start as empty strings and are overwritten from the config on
    /// each subscription Buy. They become null when a key is absent, because null is the fallback
    /// passed to GetValue.
    /// </summary>
    string payGWGameId    = string.Empty;
    string payGWArticleId = string.Empty;
    string payGWLogin     = string.Empty;
    string payGWPass      = string.Empty;
    string payGWCategory  = string.Empty;

    /// <summary>
    /// Inapps or subs ... not consumables
    /// </summary>
    public Sku_type SkuType
    {
        get {
            return this.skuType;
        }
    }

    #region IPAYMENTWAY INTERFACE IMPLEMENTATION

    /// <summary>
    /// Implements IPaymentWay
    /// </summary>
    /// <param name="config"></param>
    /// <param name="onDone"></param>
    public void Init(IDictionary config, Action<bool, string> onDone)
    {
        this.skuType       = SecureDictionaryAccesor.GetValue<Sku_type>(config, PARAMETER_SKU_TYPE, Sku_type.inapp);
        
        // Init cannot fail: it reports success with no error message right away, on the calling
        // thread.
        onDone(true, null);
    }

    /// <summary>
    /// Implements IPaymentWay
    /// </summary>
    /// <param name="config"></param>
    /// <param name="onDone"></param>
    public void GetSkus(IDictionary config, Action<List<PaymentWaySkuItem>> onDone)
    {
        // When a parameter is missing or the server call fails, onDone receives this empty list
        // rather than null.
        List<PaymentWaySkuItem> result = new List<PaymentWaySkuItem>();
        // int.MinValue is the fallback that marks the user id as absent, so a real id equal to
        // int.MinValue is rejected as well.
        int userId    = SecureDictionaryAccesor.GetValue<int>(config, PARAMETER_USERID, int.MinValue);
        string game   = SecureDictionaryAccesor.GetValue<string>(config, PARAMETER_GAMENAME, null);
        bool ok       = true;

        if (userId == int.MinValue)
        {
            ok = false;
            Logging.LogWarning("Illegal expected int parameter: {0} --> '{1}'", PARAMETER_USERID, userId);
        }
        if (string.IsNullOrEmpty(game))
        {
            ok = false;
            Logging.LogWarning("Not found expected parameter: {0} --> '{1}'", PARAMETER_GAMENAME, game);
        }

        // Both checks run before deciding, so every missing parameter is logged in one pass.
        if (ok)
        {
            // Maps the sku type to the server query: inapp asks for coins and subs for
            // subscriptions, while any other type keeps all.
            SkuConsultType consultType  = SkuConsultType.all;
            switch (this.SkuType)
            {
                case Sku_type.inapp:
                    consultType         = SkuConsultType.coins;
                    break;
                case Sku_type.subs:
                    consultType         = SkuConsultType.subs;
                    break;
            }


            // Subscriptions do not query the server. A single fixed item (id 1, article 1, amount
            // 1, 4.99 EUR, on sale) is built locally for the current user and returned
            // synchronously.
            if(consultType == SkuConsultType.subs)
            {
                List<PaymentWaySkuItem> list   = new List<PaymentWaySkuItem>();
                PaymentWaySkuItem       sku    = new PaymentWaySkuItem(1, 1, "X1", 1.0f, 4.99f, true, "EUR", "€", userId, this.SkuType);
                list.Add(sku);
                onDone(list);
            }
            else
            {
                // The reply's "skus" entry is read as a list of dictionaries, and each field is
                // cast directly to int, float, bool or string. A missing key or a different
                // runtime type throws inside this callback.
                BackendMethods.GetSkus(game, consultType, (backenOk, response) =>
                {
                    if (backenOk)
                    {
                        IList skus = response.Response["skus"] as IList;
                        for (int i = 0; i < skus.Count; i++)
                        {
                            Dictionary<string, object> o = (Dictionary<string, object>)skus[i];
                            // itemId goes through ToString, so it accepts any value type, unlike
                            // the other fields.
                            string itemId = o["itemId"].ToString();
                            int articleId = (int)o["articleId"];
                            string description = (string)o["description"];
                            float amount = (float)o["amount"];
                            float price = (float)o["price"];
                            bool sale = (bool)o["sale"];
                            string currency = (string)o["currency"];
                            string currencySymbol = (string)o["currencySymbol"];
                            PaymentWaySkuItem sku = new PaymentWaySkuItem(itemId, articleId, description, amount, price, sale,
                                                        currency, currencySymbol,
                                                        userId, SkuType);
                            result.Add(sku);
                        }
                    }
                    else
                    {
                        // On failure the server error message is only logged, and onDone still
                        // receives the empty list.
                        Logging.LogWarning(response.Error.message);
                    }
                    onDone(result);
                });
            }
        }
        else
        {
            onDone(result);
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
        // The game name is required for both sku types; a missing one is logged as an error.
        string game   = SecureDictionaryAccesor.GetValue<string>(config, PARAMETER_GAMENAME, null);
        bool ok       = true;

        if (string.IsNullOrEmpty(game))
        {
            ok = false;
            Logging.LogError("Not found expected parameter: {0} --> '{1}'", PARAMETER_GAMENAME, game);
        }

        // For subscriptions the gateway values come from the purchase config, not from Init, and
        // remain in the fields after the call.
        if (this.SkuType == Sku_type.subs)
        {
            this.payGWGameId    = SecureDictionaryAccesor.GetValue<string>(config, PARAMETER_PAYGW_GAME_ID, null);
            this.payGWArticleId = SecureDictionaryAccesor.GetValue<string>(config, PARAMETER_PAYGW_ARTICLE_ID, null);
            this.payGWLogin     = SecureDictionaryAccesor.GetValue<string>(config, PARAMETER_PAYGW_LOGIN, null);
            this.payGWPass      = SecureDictionaryAccesor.GetValue<string>(config, PARAMETER_PAYGW_PASS, null);
            this.payGWCategory  = SecureDictionaryAccesor.GetValue<string>(config, PARAMETER_PAYGW_CATEGORY, null);

            // Each missing gateway value is logged on its own line, so every absent key shows up.
            if (string.IsNullOrEmpty(this.payGWGameId))
            {
                ok = false;
                Logging.LogError("Not found expected parameter: payGWGameId");
            }
            if (string.IsNullOrEmpty(this.payGWArticleId))
            {
                ok = false;
                Logging.LogError("Not found expected parameter: payGWArticleId");
            }
            if (string.IsNullOrEmpty(this.payGWLogin))
            {
                ok = false;
                Logging.LogError("Not found expected parameter: payGWLogin");
            }
            if (string.IsNullOrEmpty(this.payGWPass))
            {
                ok = false;
                Logging.LogError("Not found expected parameter: payGWPass");
            }
            if (string.IsNullOrEmpty(this.payGWCategory))
            {
                ok = false;
                Logging.LogError("Not found expected parameter: payGWCategory");
            }
        }

        // inapp purchases go through BackendMethods. Subscriptions go through BackendMethods3 with
        // the fixed gateway name "paygw" plus the five gateway values. Both routes end in
        // BuySkuComplete.
        switch (this.SkuType)
        {
            case Sku_type.inapp:

                BackendMethods.BuySku(game, sku, (okBackend, response) =>
                {
                    this.BuySkuComplete(sku, okBackend, response, onDone);
                });
                break;

            case Sku_type.subs:
                BackendMethods3.BuySku(game, sku,
                            "paygw", this.payGWGameId, this.payGWArticleId, this.payGWLogin, this.payGWPass, this.payGWCategory,
                            (okBackend, response) =>
                            {
                                this.BuySkuComplete(sku, okBackend, response, onDone);
                            });
                break;
        }
        
    }

    /// <summary>
    /// Builds the transaction handed to Buy's onDone. Success mirrors the server flag, SkuOriginal
    /// is the requested item, and on success Url is the reply's "url" entry, or null if that entry
    /// is not a string. Id and SkuBought are left unset; on failure the error message is only
    /// logged.
    /// </summary>
    private void BuySkuComplete(PaymentWaySkuItem sku, bool okBackend, BackendResponse response, Action<PaymentWayTransaction> onDone)
    {
        PaymentWayTransaction result    = new PaymentWayTransaction();
        result.Success                  = okBackend;
        result.SkuOriginal              = sku;
        if (okBackend)
        {
            result.Url                  = response.Response["url"] as string;
        }
        else
        {
            Logging.LogWarning(response.Error.message);
        }
        onDone(result);

    }

    /// <summary>
    /// Implements IPaymentWay
    /// </summary>
    /// <returns></returns>
    public bool IsManaged()
    {
        // Returns true, whereas PaymentWayGoogle returns false for the same call.
        return true;
    }

    /// <summary>
    /// Implements IPaymentWay
    /// </summary>
    public void Close()
    {
        //..Nothing needed
    }

    #endregion IPAYMENTWAY INTERFACE IMPLEMENTATION
}

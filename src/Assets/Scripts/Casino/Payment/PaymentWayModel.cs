using System;
using System.Collections;
using System.Collections.Generic;

namespace com.valravo.CyteTec.Payment
{
    /// <summary>
    /// Kind of SKU: consumable in-app items (coins) or subscriptions.
    /// </summary>
    public enum Sku_type { inapp, subs }

    /// <summary>
    /// Which SKUs the backend lists (GetSkus "context").
    /// </summary>
    public enum SkuConsultType { all, coins, subs }

    /// <summary>
    /// A way to pay (backend payment gateway, Google store...).
    /// </summary>
    public interface IPaymentWay
    {
        void Init(IDictionary config, Action<bool, string> onDone);
        void GetSkus(IDictionary config, Action<List<PaymentWaySkuItem>> onDone);
        /// <summary>
        /// The outcome, success or not, comes back as a PaymentWayTransaction in onDone rather than
        /// as a return value.
        /// </summary>
        void Buy(PaymentWaySkuItem sku, IDictionary config, Action<PaymentWayTransaction> onDone);
        bool IsManaged();
        void Close();
    }

    /// <summary>
    /// An article on sale: what is bought (amount of coins, subscription) at which price.
    /// </summary>
    public class PaymentWaySkuItem
    {
        /// <summary>
        /// ItemId is always text after the constructor, whatever type the store gave.
        /// </summary>
        public string ItemId { get; private set; }
        public int ArticleId { get; private set; }
        public string Description { get; private set; }
        public float Amount { get; private set; }
        public float Price { get; private set; }
        public bool Sale { get; private set; }
        public string Currency { get; private set; }
        public string CurrencySymbol { get; private set; }
        public int UserId { get; private set; }
        public Sku_type Type { get; private set; }

        /// <param name="itemId">The store's id of the item (text, or a number for the gateway's own items)</param>
        public PaymentWaySkuItem(object itemId, int articleId, string description, float amount, float price, bool sale,
            string currency, string currencySymbol, int userId, Sku_type type)
        {
            // Invariant culture keeps a numeric id the same text on every device, e.g. 1.5 gives
            // "1.5", never "1,5".
            ItemId = Convert.ToString(itemId, System.Globalization.CultureInfo.InvariantCulture);
            ArticleId = articleId;
            Description = description;
            Amount = amount;
            Price = price;
            Sale = sale;
            Currency = currency;
            CurrencySymbol = currencySymbol;
            UserId = userId;
            Type = type;
        }
    }

    /// <summary>
    /// The outcome of a purchase: its id, whether it went through, the SKU asked for and the one bought,
    /// and the URL where the payment goes on (gateway).
    /// </summary>
    public class PaymentWayTransaction
    {
        public string Id { get; set; }
        public bool Success { get; set; }
        /// <summary>
        /// SkuOriginal is what Buy was asked for and SkuBought is what the way reports, so the two
        /// are kept apart.
        /// </summary>
        public PaymentWaySkuItem SkuOriginal { get; set; }
        public PaymentWaySkuItem SkuBought { get; set; }
        public string Url { get; set; }
    }
}

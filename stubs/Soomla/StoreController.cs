// Stand-in for the Soomla store plug-in's StoreController over Google Play billing (outside code, not served
// by any registry). The store knows its products (id, description with the amount, localized price,
// currency code) and answers each call through StoreEvents in the next frame, as the plug-in's native
// messages come. Billing answers unpaid: a purchase is cancelled, unless a test's own call
// (StoreController.GiveNextPurchase) names the purchase token that the next purchase gives. A test may also
// have the store not deliver its answer to the next products request (StoreController.LoseNextAnswer).
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using UnityEngine;

namespace Soomla
{
    public static class StoreController
    {
        private static readonly Dictionary<string, string[]> products = new Dictionary<string, string[]>
        {
            // productId: description, price (as the store shows it), currency code
            { "toros_1000", new[] { "TorosX1000", "1,99 €", "EUR" } },
            { "toros_5000", new[] { "TorosX5000", "7,99 €", "EUR" } },
            { "toros_12000", new[] { "TorosX12000", "14,99 €", "EUR" } },
            { "sku_vip", new[] { "SubscriptionX1", "4,99 €", "EUR" } },
        };

        private static string nextPurchaseToken;
        private static bool loseNextAnswer;

        public static bool initialized { get; private set; }

        /// <summary>Stand-in only: the next purchase is paid and gives this purchase token, instead of being cancelled.</summary>
        public static void GiveNextPurchase(string purchaseToken) { nextPurchaseToken = purchaseToken; }

        /// <summary>Stand-in only: the answer to the next RequestCurrencyInfo never comes, as when the store does not deliver it.</summary>
        public static void LoseNextAnswer() { loseNextAnswer = true; }

        public static void Initialize()
        {
            initialized = true;
            FrameLoop.Post(StoreEvents.StoreControllerInitialized);
        }

        public static void StartIabServiceInBg() { FrameLoop.Post(StoreEvents.IabServiceStarted); }

        /// <summary>
        /// Empty in this stub; the plug-in stops its billing service here.
        /// </summary>
        public static void StopIabServiceInBg() { }

        /// <summary>Answers the known products among the ids (comma separated).</summary>
        public static void RequestCurrencyInfo(string productIds)
        {
            var answer = new StringBuilder();
            foreach (string id in (productIds ?? "").Split(','))
            {
                string[] p;
                if (!products.TryGetValue(id.Trim(), out p)) continue;
                answer.Append(JsonSerializer.Serialize(new Dictionary<string, string> {
                    { "productId", id.Trim() }, { "title", p[0] }, { "description", p[0] },
                    { "price", p[1] }, { "price_currency_code", p[2] } })).Append("#SOOM#");
            }
            string message = answer.ToString();
            if (loseNextAnswer) { loseNextAnswer = false; return; }
            FrameLoop.Post(() => StoreEvents.CurrencyInfoResponse(message));
        }

        public static void BuyMarketItem(string productId, string type)
        {
            string token = nextPurchaseToken;
            nextPurchaseToken = null;
            if (!products.ContainsKey(productId ?? "")) FrameLoop.Post(() => StoreEvents.UnexpectedErrorInStore("Unknown product: " + productId));
            else if (token == null) FrameLoop.Post(() => StoreEvents.MarketPurchaseCancelled(productId));
            else FrameLoop.Post(() => StoreEvents.MarketPurchase(productId, "", token));
        }
    }
}

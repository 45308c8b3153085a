// Stand-in for the Soomla store plug-in (outside code, not served by any registry): its StoreEvents
// component, the one object that receives the store's native messages, and the events that hand them on.
// The store itself (Google Play billing) is StoreController.cs beside it: it answers unpaid unless a
// test's own call makes a purchase succeed.
using System;
using UnityEngine;

namespace Soomla
{
    public class StoreEvents : MonoBehaviour
    {
        private static StoreEvents instance;

        public static event Action OnStoreControllerInitialized;
        public static event Action OnIabServiceStarted;
        public static event Action OnBillingNotSupported;
        public static event Action<string> OnUnexpectedErrorInStore;
        /// <summary>The products asked for: each one's JSON followed by "#SOOM#".</summary>
        public static event Action<string> OnCurrencyInfoResponse;
        /// <summary>A purchase paid: product id, payload, purchase token.</summary>
        public static event Action<string, string, string> OnMarketPurchase;
        public static event Action<string> OnMarketPurchaseCancelled;

        void Awake()
        {
            if (instance == null)
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                Destroy(this);
            }
        }

        internal static void StoreControllerInitialized() { if (OnStoreControllerInitialized != null) OnStoreControllerInitialized(); }
        internal static void IabServiceStarted() { if (OnIabServiceStarted != null) OnIabServiceStarted(); }
        internal static void BillingNotSupported() { if (OnBillingNotSupported != null) OnBillingNotSupported(); }
        internal static void UnexpectedErrorInStore(string message) { if (OnUnexpectedErrorInStore != null) OnUnexpectedErrorInStore(message); }
        internal static void CurrencyInfoResponse(string message) { if (OnCurrencyInfoResponse != null) OnCurrencyInfoResponse(message); }
        internal static void MarketPurchase(string id, string payload, string token) { if (OnMarketPurchase != null) OnMarketPurchase(id, payload, token); }
        internal static void MarketPurchaseCancelled(string id) { if (OnMarketPurchaseCancelled != null) OnMarketPurchaseCancelled(id); }
    }
}

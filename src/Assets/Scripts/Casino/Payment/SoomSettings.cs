using System;
using UnityEngine;

namespace com.valravo.CyteTec.Payment
{
    /// <summary>
    /// The store's product ids (Resources/SoomSettings): coin packs (currencies) and subscriptions.
    /// </summary>
    public class SoomSettings : ScriptableObject
    {
        public const string RESOURCE_NAME = "SoomSettings";
        public const string SEPARATOR = ",";

        private static SoomSettings instance;

        [SerializeField]
        private string[] currencies = new string[0];

        [SerializeField]
        private string[] subscriptions = new string[0];

        private static SoomSettings Instance
        {
            get
            {
                if (instance == null)
                {
                    // Loaded once and kept. Without the asset an empty instance stands in, so the
                    // getters give empty arrays, never null.
                    instance = Resources.Load(RESOURCE_NAME, typeof(SoomSettings)) as SoomSettings ?? CreateInstance<SoomSettings>();
                }
                return instance;
            }
        }

        public static string[] GetCurrencies()
        {
            // The stored array itself is returned, so changing its items changes the settings.
            return Instance.currencies;
        }

        public static string[] GetSubscriptions()
        {
            return Instance.subscriptions;
        }

        /// <summary>
        /// Every product id, currencies first, separated by commas
        /// </summary>
        public static string GetAllProductsOnString()
        {
            // e.g. currencies {"a","b"} and subscriptions {"s"} give "a,b,s".
            string[] all = new string[Instance.currencies.Length + Instance.subscriptions.Length];
            Instance.currencies.CopyTo(all, 0);
            Instance.subscriptions.CopyTo(all, Instance.currencies.Length);
            return BuildStringByArray(all);
        }

        /// <summary>
        /// The product ids as the store takes them: separated by commas
        /// </summary>
        public static string BuildStringByArray(string[] productIds)
        {
            return string.Join(SEPARATOR, productIds);
        }
    }
}

/*
 * Routes every payment call through one shared, lazily created object. Init reads the store
 * option, keeps a single GameObject that survives scene loads, and either attaches the matching
 * payment component to it and forwards Init, or, for the web stores, keeps the whole config for
 * later purchases. GetSkus, Buy, IsManaged and Close then go to the chosen way; with none chosen
 * they answer with null, a failed transaction or false. Init must run first, and each Init
 * replaces the previous choice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace com.valravo.CyteTec.Payment
{
    /// <summary>
    /// The payment way of the store named in the options ("Store": "google" pays through Google Play,
    /// "backend" through the backend's payment gateway, "web" or "ama" at the Wolopay checkout the backend
    /// opens): Init picks it and every later call goes to it.
    /// </summary>
    public class PaymentWay : IPaymentWay
    {
        public const string PARAMETER_STORE = "Store";

        private static PaymentWay instance;

        public static PaymentWay Instance
        {
            get { return instance ?? (instance = new PaymentWay()); }
        }

        private GameObject holder;
        private IPaymentWay way;
        private IDictionary web;

        /// <summary>
        /// Implements IPaymentWay
        /// </summary>
        public void Init(IDictionary config, Action<bool, string> onDone)
        {
            string store = SecureDictionaryAccesor.GetValue<string>(config, PARAMETER_STORE, null);
            // The holder is made once and reused by later Inits, so WayOf finds a component added
            // before instead of adding a second one.
            if (this.holder == null)
            {
                this.holder = new GameObject("PaymentWay");
                UnityEngine.Object.DontDestroyOnLoad(this.holder);
            }
            // Buy checks web before way, so this reset keeps a later "google" or "backend" Init
            // from still buying through the web checkout.
            this.web = null;
            switch (store)
            {
                case "web":
                case "ama":
                    // Web stores leave no way, so GetSkus answers null and IsManaged false for
                    // them.
                    this.way = null;
                    this.web = config;
                    onDone(true, null);
                    return;
                case "google":
                    this.way = this.WayOf<PaymentWayGoogle>();
                    break;
                case "backend":
                    this.way = this.WayOf<PaymentWayBackend>();
                    break;
                // A missing Store option lands here too, since null matches no case.
                default:
                    this.way = null;
                    onDone(false, "Unsupported store: " + store);
                    return;
            }
            this.way.Init(config, onDone);
        }

        private T WayOf<T>() where T : MonoBehaviour, IPaymentWay
        {
            T component = this.holder.GetComponent<T>();
            return component != null ? component : this.holder.AddComponent<T>();
        }

        /// <summary>
        /// Implements IPaymentWay
        /// </summary>
        public void GetSkus(IDictionary config, Action<List<PaymentWaySkuItem>> onDone)
        {
            if (this.way == null)
            {
                onDone(null);
                return;
            }
            this.way.GetSkus(config, onDone);
        }

        /// <summary>
        /// Implements IPaymentWay
        /// </summary>
        public void Buy(PaymentWaySkuItem sku, IDictionary config, Action<PaymentWayTransaction> onDone)
        {
            // In web mode the sku and config go unused in the request; the sku is only echoed
            // back, and Url is read from the response only when ok.
            if (this.web != null)
            {
                BackendMethods3.BuySkuWolopay(SecureDictionaryAccesor.GetValue<string>(this.web, "gameName", null),
                    SecureDictionaryAccesor.GetValue<string>(this.web, "clientId", null), SecureDictionaryAccesor.GetValue<string>(this.web, "clientSecret", null),
                    SecureDictionaryAccesor.GetValue<int>(this.web, "gamerId", 0), false,
                    (ok, response) => onDone(new PaymentWayTransaction() { Success = ok, SkuOriginal = sku, Url = ok ? response.Response["url"] as string : null }));
                return;
            }
            if (this.way == null || sku == null)
            {
                onDone(new PaymentWayTransaction() { Success = false, SkuOriginal = sku });
                return;
            }
            this.way.Buy(sku, config, onDone);
        }

        /// <summary>
        /// Implements IPaymentWay
        /// </summary>
        public bool IsManaged()
        {
            return this.way != null && this.way.IsManaged();
        }

        /// <summary>
        /// Implements IPaymentWay
        /// </summary>
        public void Close()
        {
            // With no way chosen, as after a web or failed Init, Close does nothing.
            if (this.way != null && this.holder != null)
            {
                this.way.Close();
            }
        }
    }
}

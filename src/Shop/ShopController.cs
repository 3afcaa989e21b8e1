/*
 * Connects the in-app purchase client as soon as the singleton wakes and exposes its connection
 * state. The connected handler removes itself, so only the first connection result reaches it.
 */
using UnityEngine;


namespace Shop
{
    public class ShopController : SingletonMonoBehaviour<ShopController>
    {
        public bool IsConnected
        {
            get { return UM_InAppPurchaseManager.Client.IsConnected; }
        }

        protected override void OnAwake()
        {
            base.OnAwake();

            InitShop();
        }

        private void InitShop()
        {
            // The handler is attached before Connect so it is in place for the result.
            UM_InAppPurchaseManager.Client.OnServiceConnected += OnServiceConnectedHandler;

            UM_InAppPurchaseManager.Client.Connect();
        }


        private void OnServiceConnectedHandler(UM_BillingConnectionResult result)
        {
            UM_InAppPurchaseManager.Client.OnServiceConnected -= OnServiceConnectedHandler;
        }

    }
}

// Stand-in for Prime31's Google Play In-App Billing plug-in (namespace Prime31: GoogleIAB,
// GoogleIABManager's events, GooglePurchase, GoogleSkuInfo). Billing is not rebuilt: init reports
// billing supported, inventory answers with the requested products and no owned purchases, and
// every purchase fails as not paid, so nothing is owned to consume. Events are raised on the
// engine stand-in's frame loop, as the plug-in's messages arrive.
using System;
using System.Collections.Generic;

namespace Prime31
{
	public class GooglePurchase
	{
		public string orderId;
		public string productId;

		public override string ToString()
		{
			return string.Format("<GooglePurchase> orderId: {0}, productId: {1}", orderId, productId);
		}
	}

	public class GoogleSkuInfo
	{
		public string productId;
		public string title;
		public string price;
		public string priceCurrencyCode;
		public string description;

		public override string ToString()
		{
			return string.Format("<GoogleSkuInfo> productId: {0}, title: {1}, price: {2} {3}", productId, title, price, priceCurrencyCode);
		}
	}

	public static class GoogleIABManager
	{
		public static event Action billingSupportedEvent;
		public static event Action<string> billingNotSupportedEvent;
		public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static event Action<string> queryInventoryFailedEvent;
		public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
		public static event Action<GooglePurchase> purchaseSucceededEvent;
		public static event Action<string, int> purchaseFailedEvent;
		public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
		public static event Action<string> consumePurchaseFailedEvent;

		internal static void RaiseBillingSupported() { Raise(() => billingSupportedEvent?.Invoke()); }
		internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> products) { Raise(() => queryInventorySucceededEvent?.Invoke(purchases, products)); }
		internal static void RaisePurchaseFailed(string error, int code) { Raise(() => purchaseFailedEvent?.Invoke(error, code)); }
		internal static void RaiseConsumePurchaseFailed(string error) { Raise(() => consumePurchaseFailedEvent?.Invoke(error)); }

		static void Raise(Action raise)
		{
			UnityEngine.MainThread.Post(raise);
		}
	}

	public static class GoogleIAB
	{
		/// <summary>The billing result code of a purchase that was not paid (user cancelled).</summary>
		const int PURCHASE_NOT_PAID_CODE = 1;

		public static void init(string publicKey)
		{
			GoogleIABManager.RaiseBillingSupported();
		}

		public static void setAutoVerifySignatures(bool shouldVerify)
		{
		}

		public static void queryInventory(string[] skus)
		{
			List<GoogleSkuInfo> products = new List<GoogleSkuInfo>();
			foreach (string sku in skus)
			{
				if (sku != null)
				{
					products.Add(new GoogleSkuInfo { productId = sku, title = sku, description = sku, price = "", priceCurrencyCode = "USD" }); // no store price: the game shows its own
				}
			}
			GoogleIABManager.RaiseQueryInventorySucceeded(new List<GooglePurchase>(), products);
		}

		public static void purchaseProduct(string sku, string developerPayload)
		{
			GoogleIABManager.RaisePurchaseFailed("Purchase not paid: billing is not available here", PURCHASE_NOT_PAID_CODE);
		}

		public static void consumeProduct(string sku)
		{
			GoogleIABManager.RaiseConsumePurchaseFailed("Item not owned: " + sku);
		}

		public static void consumeProducts(string[] skus)
		{
			foreach (string sku in skus)
			{
				consumeProduct(sku);
			}
		}
	}
}

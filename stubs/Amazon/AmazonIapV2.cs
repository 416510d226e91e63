// Stand-in for the Amazon In-App Purchasing plug-in (namespace com.amazon.device.iap.cpt:
// AmazonIapV2Impl, IAmazonIapV2, the request inputs and responses). Billing is not rebuilt:
// product data answers with the requested SKUs, user data with a fixed user, and every purchase
// ends with status "FAILED" (not paid). Responses reach the listeners on the engine stand-in's frame loop.
using System;
using System.Collections.Generic;

namespace com.amazon.device.iap.cpt
{
	public class SkuInput
	{
		public string Sku { get; set; }
	}

	public class SkusInput
	{
		public List<string> Skus { get; set; }
	}

	public class ProductData
	{
		public string Price { get; set; }
	}

	public class AmazonUserData
	{
		public string UserId { get; set; }
	}

	public class PurchaseResponse
	{
		public string Status { get; set; }
	}

	public class GetProductDataResponse
	{
		public string Status { get; set; }
		public Dictionary<string, ProductData> ProductDataMap { get; set; }
	}

	public class GetUserDataResponse
	{
		public string Status { get; set; }
		public AmazonUserData AmazonUserData { get; set; }
	}

	public delegate void PurchaseResponseDelegate(PurchaseResponse response);
	public delegate void GetProductDataResponseDelegate(GetProductDataResponse response);
	public delegate void GetUserDataResponseDelegate(GetUserDataResponse response);

	public interface IAmazonIapV2
	{
		void GetProductData(SkusInput input);
		void GetUserData();
		void Purchase(SkuInput input);
		void AddPurchaseResponseListener(PurchaseResponseDelegate listener);
		void RemovePurchaseResponseListener(PurchaseResponseDelegate listener);
		void AddGetProductDataResponseListener(GetProductDataResponseDelegate listener);
		void RemoveGetProductDataResponseListener(GetProductDataResponseDelegate listener);
		void AddGetUserDataResponseListener(GetUserDataResponseDelegate listener);
		void RemoveGetUserDataResponseListener(GetUserDataResponseDelegate listener);
	}

	public class AmazonIapV2Impl : IAmazonIapV2
	{
		const string USER_ID = "amzn1.account.STANDIN";

		static readonly AmazonIapV2Impl instance = new AmazonIapV2Impl();

		public static IAmazonIapV2 Instance { get { return instance; } }

		PurchaseResponseDelegate purchaseListeners;
		GetProductDataResponseDelegate productDataListeners;
		GetUserDataResponseDelegate userDataListeners;

		AmazonIapV2Impl()
		{
		}

		public void GetProductData(SkusInput input)
		{
			Dictionary<string, ProductData> products = new Dictionary<string, ProductData>();
			if (input != null && input.Skus != null)
			{
				foreach (string sku in input.Skus)
				{
					products[sku] = new ProductData { Price = "" }; // no store price: the game shows its own
				}
			}
			// Every requested SKU lands in the map with SUCCESSFUL status, whether or not it names
			// a real product. The Amazon service instead lists SKUs it does not know as
			// unavailable.
			GetProductDataResponse response = new GetProductDataResponse { Status = "SUCCESSFUL", ProductDataMap = products };
			Raise(() => productDataListeners?.Invoke(response));
		}

		public void GetUserData()
		{
			GetUserDataResponse response = new GetUserDataResponse { Status = "SUCCESSFUL", AmazonUserData = new AmazonUserData { UserId = USER_ID } };
			Raise(() => userDataListeners?.Invoke(response));
		}

		/// <summary>
		/// The input and its SKU are ignored here. The response carries only the FAILED status,
		/// with no receipt or user data, for any product.
		/// </summary>
		public void Purchase(SkuInput input)
		{
			PurchaseResponse response = new PurchaseResponse { Status = "FAILED" };
			Raise(() => purchaseListeners?.Invoke(response));
		}

		public void AddPurchaseResponseListener(PurchaseResponseDelegate listener) { purchaseListeners += listener; }
		public void RemovePurchaseResponseListener(PurchaseResponseDelegate listener) { purchaseListeners -= listener; }
		public void AddGetProductDataResponseListener(GetProductDataResponseDelegate listener) { productDataListeners += listener; }
		public void RemoveGetProductDataResponseListener(GetProductDataResponseDelegate listener) { productDataListeners -= listener; }
		public void AddGetUserDataResponseListener(GetUserDataResponseDelegate listener) { userDataListeners += listener; }
		public void RemoveGetUserDataResponseListener(GetUserDataResponseDelegate listener) { userDataListeners -= listener; }

		static void Raise(Action raise)
		{
			UnityEngine.MainThread.Post(raise);
		}
	}
}

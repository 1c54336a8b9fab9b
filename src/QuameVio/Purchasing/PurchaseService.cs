using System;
using UnityEngine.Purchasing;

namespace QuameVio.Purchasing
{
	/// <summary>
	/// Buys the game's in-app products (the coin packs that the constants list) from the store. A
	/// paid purchase is handed to the caller with a fulfil step, which confirms it with the store and
	/// announces it.
	/// </summary>
	public class PurchaseService
	{
		public static PurchaseService Instance { get; } = new PurchaseService();

		public event Action<Product> ProductFulfilled;

		/// <summary>The coin packs on sale: the constant "IAP_PRODUCTS", a comma-separated list of product ids.</summary>
		public string[] Products
		{
			get
			{
				string products;
				return GameConstants.TryGetString("IAP_PRODUCTS", out products) ? products.Split(',') : new string[0];
			}
		}

		public bool PurchaseEnabled()
		{
			return StoreController.Instance != null;
		}

		/// <summary>Calls back with whether it was paid and, when it was, the fulfil step.</summary>
		public void Purchase(string productId, Action<bool, Action> callback)
		{
			StoreController.Instance.InitiatePurchase(productId,
				product => callback(true, () =>
				{
					StoreController.Instance.ConfirmPendingPurchase(product);
					if (ProductFulfilled != null)
					{
						ProductFulfilled(product);
					}
				}),
				(product, reason) =>
				{
					LogIt.Log("PurchaseService", "Purchase of " + productId + " failed: " + reason);
					callback(false, null);
				});
		}
	}
}

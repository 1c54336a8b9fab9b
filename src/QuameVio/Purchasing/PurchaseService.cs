using System;
using UnityEngine.Purchasing;

namespace QuameVio.Purchasing
{
	/// <summary>
	/// Buys the game's in-app products from the store. A paid purchase is handed to the caller with
	/// a fulfil step, which confirms it with the store and announces it.
	/// </summary>
	public class PurchaseService
	{
		public static PurchaseService Instance { get; } = new PurchaseService();

		public event Action<Product> ProductFulfilled;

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

using System;
using QuameVio.Purchasing;
using UnityEngine;

namespace Sony
{
	/// <summary>Buys the product that a deeplink names, through the purchase service.</summary>
	public class DeeplinkPurchasing : MonoBehaviour
	{
		public void Purchase(string productId, Action<bool, Action> callback, int rewardAmount)
		{
			SonyLog.Log(this, "Deeplink purchase of " + productId + " for " + rewardAmount);
			PurchaseService.Instance.Purchase(productId, callback);
		}
	}
}

using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The player's coins: every gain or spend is an entry of the save's coin ledger, under an id of
	/// its own, so ledgers from two devices merge without counting an entry twice. Each change is
	/// reported to analytics and to every inventory's CoinCountChanged. Callers save.
	/// </summary>
	public class MivilinInventory : MonoBehaviour
	{
		private static readonly HashSet<MivilinInventory> s_inventories = new HashSet<MivilinInventory>();

		public event Action<int> CoinCountChanged;

		public int coinCount
		{
			get { return LannodexSaveService.Instance.playerData.GetCoins(); }
		}

		private void Awake()
		{
			s_inventories.Add(this);
		}

		private void OnDestroy()
		{
			s_inventories.Remove(this);
		}

		public static void AddCoins(int amount, CoinEffector source)
		{
			Record(amount, source);
		}

		public static void RemoveCoins(int amount, CoinEffector source)
		{
			Record(-amount, source);
		}

		public static void DispatchCoinCountChanged(int coinCount)
		{
			foreach (MivilinInventory inventory in new List<MivilinInventory>(s_inventories))
			{
				if (inventory != null && inventory.CoinCountChanged != null)
				{
					inventory.CoinCountChanged(coinCount);
				}
			}
		}

		private static void Record(int amount, CoinEffector source)
		{
			LannodexPlayerData playerData = LannodexSaveService.Instance.playerData;
			playerData.AddCoinTransaction(Guid.NewGuid().ToString("N") + "-" + source, amount);
			Sony.Analytics.Coins_Event(source, amount);
			DispatchCoinCountChanged(playerData.GetCoins());
		}
	}
}

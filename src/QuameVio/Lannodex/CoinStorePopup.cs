using System;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.Purchasing;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The coin store: a buy button per coin pack on sale. A paid purchase adds its coins to the
	/// inventory and is then announced; closing is refused while a purchase is in progress.
	/// </summary>
	public class CoinStorePopup : ClosePopup
	{
		[SerializeField]
		private Button m_rowPrefab;

		[SerializeField]
		private Transform m_rowContainer;

		[SerializeField]
		private Text m_coinsText;

		private MivilinInventory m_inventory;
		private readonly List<Button> m_rows = new List<Button>();

		public event Action<string> PurchaseSuccessful;

		/// <summary>The product id and why it failed.</summary>
		public event Action<string, string> PurchaseFailed;

		public bool isInTransaction { get; private set; }

		public MivilinInventory inventory
		{
			set
			{
				m_inventory = value;
				m_coinsText.text = value.coinCount.ToString();
			}
		}

		/// <summary>A row per coin pack on sale, named after its product; a click buys it.</summary>
		protected override void OnEnable()
		{
			base.OnEnable();
			foreach (string iapId in PurchaseService.Instance.Products)
			{
				string product = iapId;
				Button row = Instantiate(m_rowPrefab, m_rowContainer);
				row.name = product;
				row.GetComponentInChildren<Text>(true).text = GameConstants.GetCoinQuantityForIap(product).ToString();
				row.onClick.AddListener(() => Buy(product));
				m_rows.Add(row);
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			foreach (Button row in m_rows)
			{
				Destroy(row.gameObject);
			}
			m_rows.Clear();
		}

		protected override void OnCloseClicked()
		{
			if (!isInTransaction)
			{
				base.OnCloseClicked();
			}
		}

		private void Buy(string iapId)
		{
			if (isInTransaction)
			{
				return;
			}
			isInTransaction = true;
			Sony.Analytics.Store_Event(StoreEffectorEnum.ATTEMPT, iapId);
			PurchaseService.Instance.Purchase(iapId, (paid, fulfill) =>
			{
				isInTransaction = false;
				if (!paid)
				{
					PurchaseFailed?.Invoke(iapId, "declined");
					return;
				}
				MivilinInventory.AddCoins(GameConstants.GetCoinQuantityForIap(iapId), CoinEffector.BUYCOINS);
				LannodexSaveService.Instance.Save();
				fulfill();
				if (m_inventory != null)
				{
					m_coinsText.text = m_inventory.coinCount.ToString();
				}
				PurchaseSuccessful?.Invoke(iapId);
			});
		}

		public override void ClearListeners()
		{
			PurchaseSuccessful = null;
			PurchaseFailed = null;
			base.ClearListeners();
		}
	}
}

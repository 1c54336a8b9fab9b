using System;
using QuameVio.BubbleShooter;
using QuameVio.Purchasing;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The coin store: a buy button per coin product. A paid purchase adds its coins to the
	/// inventory and is then announced; closing is refused while a purchase is in progress.
	/// </summary>
	public class CoinStorePopup : ClosePopup
	{
		[SerializeField]
		private string[] m_iapIds = new string[0];

		[SerializeField]
		private Button[] m_buyButtons = new Button[0];

		[SerializeField]
		private Text m_coinsText;

		private MivilinInventory m_inventory;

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

		protected override void OnEnable()
		{
			base.OnEnable();
			for (int i = 0; i < m_buyButtons.Length; i++)
			{
				string iapId = m_iapIds[i];
				m_buyButtons[i].onClick.AddListener(() => Buy(iapId));
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			foreach (Button button in m_buyButtons)
			{
				button.onClick.RemoveAllListeners();
			}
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

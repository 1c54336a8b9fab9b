/*
 * Fills the popup's icon and texts for one booster from the booster and icon databases, and shows
 * the player's coins next to the price.
 */
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>Offers a booster for coins: its icon, name, description and price, and the player's coins.</summary>
	public class BuyBoosterPopup : ConfirmCancelPopup
	{
		[SerializeField]
		private BoosterDatabase m_boosterDatabase;

		[SerializeField]
		private IconDatabase m_iconDatabase;

		[SerializeField]
		private Image m_icon;

		[SerializeField]
		private Text m_nameText;

		[SerializeField]
		private Text m_descriptionText;

		[SerializeField]
		private Text m_priceText;

		[SerializeField]
		private Text m_coinsText;

		public Transform attachPoint;

		public void DisplayBooster(BoosterType booster, MivilinInventory inventory)
		{
			m_icon.sprite = m_iconDatabase.GetIcon(booster);
			m_nameText.text = m_boosterDatabase.GetLocalizedName(booster);
			m_descriptionText.text = m_boosterDatabase.GetLocalizedDescription(booster);
			// The coin cost is shown as a plain integer, so a cost of 250 shows "250".
			m_priceText.text = m_boosterDatabase.GetCoinCost(booster).ToString();
			// A null inventory shows 0 coins rather than throwing.
			m_coinsText.text = inventory != null ? inventory.coinCount.ToString() : "0";
		}
	}
}

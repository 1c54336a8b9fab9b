/*
 * Rebuilds the pane from the view model on each refresh and routes a row click to placing, buying
 * or the coin shop. The rows and the info button's listeners are owned here and torn down by
 * HidePane.
 */
using System.Collections.Generic;
using QuameVio.Frameworks.Localization;
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The decoration shop pane, for the current location: a row per unlocked decoration. A stored
	/// one is placed; any other is bought for its price (the coin shop opens when the coins are
	/// short) and placed.
	/// </summary>
	public class DecorationsPaneView : BaseView<IDecorationsPaneViewModel>
	{
		[SerializeField]
		private Button m_rowPrefab;

		[SerializeField]
		private Transform m_rowContainer;

		[SerializeField]
		private Button m_infoButton;

		private readonly List<Button> m_rows = new List<Button>();

		protected override void RefreshView()
		{
			// Clearing first keeps a refresh from adding rows and info-button listeners on top of
			// the previous ones.
			HidePane();
			string location = ViewModel.GetCurrentLocation();
			List<DecorationsPaneViewModel.DecorationItemData> items = ViewModel.GetDecorationsForLocation(location);
			// With no list for the location, no rows are built and the tab click is not reported,
			// but the info button and the loaded notice still go ahead.
			if (items != null)
			{
				foreach (DecorationsPaneViewModel.DecorationItemData item in items)
				{
					if (!item.isUnlocked)
					{
						continue;
					}
					// The click handler closes over this copy and its own row.
					DecorationsPaneViewModel.DecorationItemData decoration = item;
					Button row = Instantiate(m_rowPrefab, m_rowContainer);
					row.name = item.decorationId;
					// A stored decoration shows only its name. Any other one appends its price, so
					// a price of 250 reads as the name, a space, then 250.
					row.GetComponentInChildren<Text>(true).text = Localization.GetText(item.mivilinData.prettyName) + (item.isStored ? "" : " " + item.npcItemPrice);
					row.onClick.AddListener(() => Choose(decoration, row.transform.position));
					m_rows.Add(row);
				}
				ViewModel.HandleTabClickedEvent(location);
			}
			m_infoButton.onClick.AddListener(ViewModel.InfoButtonClicked);
			ViewModel.PaneLoaded();
		}

		private void Choose(DecorationsPaneViewModel.DecorationItemData item, Vector3 position)
		{
			// Read once before the branches so placing and buying get the same flag, true while
			// the store tutorial has not been shown.
			bool isShowingFtue = !ViewModel.IsStoreFTUEShown();
			if (item.isStored)
			{
				ViewModel.PlaceDecoration(position, item.decorationId, isShowingFtue);
				return;
			}
			// Coins are checked and taken here, before the view model is told to buy. When they
			// are short, nothing is taken.
			if (LannodexSaveService.Instance.playerData.GetCoins() < item.npcItemPrice)
			{
				ViewModel.OpenCoinShop();
				return;
			}
			MivilinInventory.RemoveCoins(item.npcItemPrice, CoinEffector.BUYDECORATION);
			ViewModel.BuyDecoration(item, position, isShowingFtue);
		}

		protected override void RefreshProperty(string key)
		{
		}

		protected override void UnbindFromView(IDecorationsPaneViewModel viewModel)
		{
			// Removes the listener that RefreshView added to the info button.
			m_infoButton.onClick.RemoveListener(viewModel.InfoButtonClicked);
		}

		/// <summary>Empties the pane.</summary>
		public void HidePane()
		{
			foreach (Button row in m_rows)
			{
				Destroy(row.gameObject);
			}
			m_rows.Clear();
			m_infoButton.onClick.RemoveAllListeners();
		}
	}
}

/*
 * Setup must come first: it locks buttons by the next level, sets their counts and subscribes to
 * inventory changes so the counts follow the stock. Begin and Finish then wire and unwire the
 * button clicks to the request events while the level runs. OnDestroy drops the inventory
 * subscription.
 */
using System;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The boosters usable during a level (rainbow bubble, super fill, aim line): each button asks
	/// for its booster. It shows the player's stock, hides locked boosters, and takes clicks only
	/// while the level runs.
	/// </summary>
	public class InGameBoosterHud : MonoBehaviour
	{
		[SerializeField]
		private BoosterDatabase m_boosterDatabase;

		[SerializeField]
		private BoosterButton m_rainbowBubbleButton;

		[SerializeField]
		private BoosterButton m_superFillButton;

		[SerializeField]
		private BoosterButton m_aimLineButton;

		private bool m_running;

		public event Action RainbowBubbleRequested;

		public event Action SuperFillRequested;

		public event Action AimLineRequested;

		public LannodexSaveService SaveService
		{
			get { return LannodexSaveService.Instance; }
		}

		public void Setup()
		{
			LannodexPlayerData playerData = SaveService.playerData;
			// The level checked for locks is one past the highest completed index, so index 4
			// gives level 5.
			int levelNumber = playerData.highestLevelCompletedIndex + 1;
			Setup(m_rainbowBubbleButton, BoosterType.RainbowBubble, levelNumber);
			Setup(m_superFillButton, BoosterType.SuperFill, levelNumber);
			Setup(m_aimLineButton, BoosterType.Aimline, levelNumber);
			// Each Setup call adds a subscription; only OnDestroy removes one.
			playerData.boosterInventory.onInventoryUpdated += Refresh;
		}

		private void Setup(BoosterButton button, BoosterType type, int levelNumber)
		{
			button.isLocked = m_boosterDatabase.BoosterIsLocked(type, levelNumber);
			button.quantity = SaveService.playerData.boosterInventory.GetQuantity(type);
		}

		/// <summary>
		/// Updates only the quantities; the lock state stays as Setup set it.
		/// </summary>
		private void Refresh()
		{
			m_rainbowBubbleButton.quantity = SaveService.playerData.boosterInventory.GetQuantity(BoosterType.RainbowBubble);
			m_superFillButton.quantity = SaveService.playerData.boosterInventory.GetQuantity(BoosterType.SuperFill);
			m_aimLineButton.quantity = SaveService.playerData.boosterInventory.GetQuantity(BoosterType.Aimline);
		}

		public void Begin()
		{
			m_running = true;
			m_rainbowBubbleButton.Clicked += OnRainbowBubbleClicked;
			m_superFillButton.Clicked += OnSuperFillClicked;
			m_aimLineButton.Clicked += OnAimLineClicked;
		}

		public void Finish()
		{
			// Without a running Begin this does nothing, so it can be called more than once.
			if (!m_running)
			{
				return;
			}
			m_running = false;
			m_rainbowBubbleButton.Clicked -= OnRainbowBubbleClicked;
			m_superFillButton.Clicked -= OnSuperFillClicked;
			m_aimLineButton.Clicked -= OnAimLineClicked;
		}

		private void OnDestroy()
		{
			// Skips the unsubscribe when the save service or its player data is gone by the time
			// this is destroyed.
			if (SaveService != null && SaveService.playerData != null)
			{
				SaveService.playerData.boosterInventory.onInventoryUpdated -= Refresh;
			}
		}

		private void OnRainbowBubbleClicked()
		{
			RainbowBubbleRequested?.Invoke();
		}

		private void OnSuperFillClicked()
		{
			SuperFillRequested?.Invoke();
		}

		private void OnAimLineClicked()
		{
			AimLineRequested?.Invoke();
		}
	}
}

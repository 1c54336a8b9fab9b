/*
 * Mirrors four BoosterButtons. UpdateInventoryCount takes their lock state from the booster
 * database and their quantities from the player's inventory, so playerData must be set before it
 * runs. Each button's click is only forwarded as its own *Requested event and changes no state
 * here. RememberToggles takes a snapshot of the active states; the next OnEnable puts them back
 * one frame later and then drops the snapshot, so it is applied once.
 */
using System;
using System.Collections;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The boosters a level can start with (aim line, queue extend, super fill, more bubbles): a
	/// toggle each, with the player's stock, hidden while locked. The toggles can be remembered and
	/// come back when the popup shows again.
	/// </summary>
	public class LevelInfoBoosterHud : MonoBehaviour
	{
		[SerializeField]
		private BoosterDatabase m_boosterDatabase;

		[SerializeField]
		private BoosterButton m_aimlineButton;

		[SerializeField]
		private BoosterButton m_queueExtendButton;

		[SerializeField]
		private BoosterButton m_superFillButton;

		[SerializeField]
		private BoosterButton m_moreBubblesButton;

		/// <summary>
		/// Active states in the order aimline, queue extend, super fill, more bubbles; null when
		/// there is nothing to put back.
		/// </summary>
		private bool[] m_rememberedToggles;

		public event Action AimlineToggleRequested;

		public event Action QueueExtendToggleRequested;

		public event Action SuperFillToggleRequested;

		public event Action MoreBubblesRequested;

		public LannodexPlayerData playerData { get; set; }

		/// <summary>
		/// These four setters only push a value to the button; the HUD keeps no copy, and
		/// RememberToggles reads the buttons' state directly.
		/// </summary>
		public bool aimlineIsOn
		{
			set { m_aimlineButton.isBoosterActive = value; }
		}

		public bool queueExtenderIsOn
		{
			set { m_queueExtendButton.isBoosterActive = value; }
		}

		public bool superFillIsOn
		{
			set { m_superFillButton.isBoosterActive = value; }
		}

		public bool moreBubblesIsOn
		{
			set { m_moreBubblesButton.isBoosterActive = value; }
		}

		public int aimlineInvCount
		{
			get { return m_aimlineButton.quantity; }
			set { m_aimlineButton.quantity = value; }
		}

		public int queueExtendInvCount
		{
			get { return m_queueExtendButton.quantity; }
			set { m_queueExtendButton.quantity = value; }
		}

		public int superFillInvCount
		{
			get { return m_superFillButton.quantity; }
			set { m_superFillButton.quantity = value; }
		}

		public int moreBubblesInvCount
		{
			get { return m_moreBubblesButton.quantity; }
			set { m_moreBubblesButton.quantity = value; }
		}

		/// <summary>Shows the player's stock, and hides the boosters not yet unlocked.</summary>
		public void UpdateInventoryCount()
		{
			// Locks are checked against highestLevelCompletedIndex plus one, so an index of 4
			// checks level number 5.
			int levelNumber = playerData.highestLevelCompletedIndex + 1;
			m_aimlineButton.isLocked = m_boosterDatabase.BoosterIsLocked(BoosterType.Aimline, levelNumber);
			m_queueExtendButton.isLocked = m_boosterDatabase.BoosterIsLocked(BoosterType.QueueExtend, levelNumber);
			m_superFillButton.isLocked = m_boosterDatabase.BoosterIsLocked(BoosterType.SuperFill, levelNumber);
			m_moreBubblesButton.isLocked = m_boosterDatabase.BoosterIsLocked(BoosterType.MoreBubbles, levelNumber);
			aimlineInvCount = playerData.boosterInventory.GetQuantity(BoosterType.Aimline);
			queueExtendInvCount = playerData.boosterInventory.GetQuantity(BoosterType.QueueExtend);
			superFillInvCount = playerData.boosterInventory.GetQuantity(BoosterType.SuperFill);
			moreBubblesInvCount = playerData.boosterInventory.GetQuantity(BoosterType.MoreBubbles);
		}

		/// <summary>Keeps the toggles as they are, to put them back when the popup shows again.</summary>
		public void RememberToggles()
		{
			m_rememberedToggles = new[]
			{
				m_aimlineButton.isBoosterActive, m_queueExtendButton.isBoosterActive,
				m_superFillButton.isBoosterActive, m_moreBubblesButton.isBoosterActive,
			};
		}

		public void EnforceActiveAimline()
		{
			m_aimlineButton.EnforceActive();
		}

		public void EnforceActiveQueueExtend()
		{
			m_queueExtendButton.EnforceActive();
		}

		public void EnforceActiveSuperFill()
		{
			m_superFillButton.EnforceActive();
		}

		public void EnforceActiveMoreBubbles()
		{
			m_moreBubblesButton.EnforceActive();
		}

		private void OnEnable()
		{
			m_aimlineButton.Clicked += OnAimlineClicked;
			m_queueExtendButton.Clicked += OnQueueExtendClicked;
			m_superFillButton.Clicked += OnSuperFillClicked;
			m_moreBubblesButton.Clicked += OnMoreBubblesClicked;
			// Restores only if RememberToggles ran since the last restore.
			if (m_rememberedToggles != null)
			{
				StartCoroutine(RestoreToggles());
			}
		}

		private void OnDisable()
		{
			// Unsubscribing here pairs with the subscriptions in OnEnable, so each enable leaves
			// exactly one handler per button.
			m_aimlineButton.Clicked -= OnAimlineClicked;
			m_queueExtendButton.Clicked -= OnQueueExtendClicked;
			m_superFillButton.Clicked -= OnSuperFillClicked;
			m_moreBubblesButton.Clicked -= OnMoreBubblesClicked;
		}

		/// <summary>After the buttons have reset themselves on showing, puts the remembered toggles back.</summary>
		private IEnumerator RestoreToggles()
		{
			yield return null;
			// The snapshot is cleared before the states are applied, so a later enable with no new
			// RememberToggles does not reapply old states. If the GameObject is deactivated during
			// the one-frame wait, the coroutine stops before this point, and the next enable tries
			// again.
			bool[] toggles = m_rememberedToggles;
			m_rememberedToggles = null;
			aimlineIsOn = toggles[0];
			queueExtenderIsOn = toggles[1];
			superFillIsOn = toggles[2];
			moreBubblesIsOn = toggles[3];
		}

		private void OnAimlineClicked()
		{
			AimlineToggleRequested?.Invoke();
		}

		private void OnQueueExtendClicked()
		{
			QueueExtendToggleRequested?.Invoke();
		}

		private void OnSuperFillClicked()
		{
			SuperFillToggleRequested?.Invoke();
		}

		private void OnMoreBubblesClicked()
		{
			MoreBubblesRequested?.Invoke();
		}
	}
}

/*
 * Lays out a reward as text rows, one per booster, under an optional reward icon, and on confirm
 * raises one of two close events depending on whether a booster unlocks a character. SetupPopup
 * should run before each showing, since it clears the earlier rows and the character found last
 * time.
 */
using System;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Shows a reward: a row per booster with its icon and quantity, under the reward's icon. The
	/// collect button (its confirm button) closes it, announcing the character it unlocks when there is one.
	/// </summary>
	public class RewardsSequencePopup : ConfirmPopup
	{
		[SerializeField]
		private Image m_rewardIcon;

		[SerializeField]
		private Text m_rowPrefab;

		[SerializeField]
		private Transform m_rowContainer;

		[SerializeField]
		private Transform m_movementTarget;

		private readonly List<Text> m_rows = new List<Text>();
		private string m_npcToUnlock;

		public event Action closeEventWithoutNPC;

		public event Action<string> closeEventWithNPC;

		public Transform movementTarget
		{
			get { return m_movementTarget; }
		}

		public void SetupPopup(RewardData rewardData, RewardSequenceType sequenceType, CollectionHudManager hudManager,
			Transform coinTarget, Transform heartTarget, Animator heartCollectAnim, Transform boostersTarget, Animator boostersCollectAnim, string rewardIconId)
		{
			// Rows from an earlier setup are destroyed first, so a reused popup never stacks old
			// rows under new ones.
			foreach (Text row in m_rows)
			{
				Destroy(row.gameObject);
			}
			m_rows.Clear();
			// Reset here so a previous reward's character never carries over into
			// OnConfirmClicked.
			m_npcToUnlock = null;
			// With no icon id or no HUD manager, the icon keeps whatever sprite it had before.
			if (!string.IsNullOrEmpty(rewardIconId) && hudManager != null)
			{
				m_rewardIcon.sprite = hudManager.IconDB.GetIcon(rewardIconId);
			}
			foreach (BoosterTouple booster in rewardData.boosters)
			{
				if (booster.booster == BoosterType.NPCUnlock)
				{
					// If several boosters are NPCUnlock, the last one's id is the one announced.
					m_npcToUnlock = booster.NPCID;
				}
				Text row = Instantiate(m_rowPrefab, m_rowContainer);
				// The enum name, then the count: a quantity of 3 reads "<name> x3".
				row.text = booster.booster + " x" + booster.quantity;
				m_rows.Add(row);
			}
		}

		protected override void OnConfirmClicked()
		{
			// Exactly one of the two events fires, chosen by whether setup found an unlock.
			if (string.IsNullOrEmpty(m_npcToUnlock))
			{
				closeEventWithoutNPC?.Invoke();
			}
			else
			{
				closeEventWithNPC?.Invoke(m_npcToUnlock);
			}
		}
	}
}

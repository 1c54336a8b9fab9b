/*
 * Fills the popup with one row per item goal. Each call rebuilds the list from scratch, so calling
 * it again never stacks rows.
 */
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>The level's items are collected: a row per item goal, with its icon and count.</summary>
	public class CollectItemsWinPopup : ClosePopup
	{
		[SerializeField]
		private IconDatabase m_iconDatabase;

		[SerializeField]
		private Image m_rowPrefab;

		[SerializeField]
		private Transform m_rowContainer;

		private readonly List<Image> m_rows = new List<Image>();

		public void PopulateData(ItemGoal[] itemGoals, LannodexGameplayHud hud)
		{
			// Rows from an earlier call are destroyed first. An empty goal array leaves the popup
			// with no rows.
			foreach (Image row in m_rows)
			{
				Destroy(row.gameObject);
			}
			m_rows.Clear();
			foreach (ItemGoal goal in itemGoals)
			{
				Image row = Instantiate(m_rowPrefab, m_rowContainer);
				row.sprite = m_iconDatabase.GetIcon(goal.itemName);
				// Shows the count as current over total: 3 of 5 collected reads 3/5.
				row.GetComponentInChildren<Text>(true).text = goal.currentQuantity + "/" + goal.totalQuantity;
				m_rows.Add(row);
			}
		}
	}
}

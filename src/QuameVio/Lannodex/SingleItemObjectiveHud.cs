/*
 * Shows one item objective. Setting itemId swaps the icon from the icon database, and setting
 * either quantity redraws the "done/required" text and the check mark, so the quantities can be
 * set in any order.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>One item goal: the item's icon and how many are collected of how many; a check once done.</summary>
	public class SingleItemObjectiveHud : MonoBehaviour
	{
		[SerializeField]
		private IconDatabase m_iconDatabase;

		[SerializeField]
		private Image m_icon;

		[SerializeField]
		private Text m_quantityText;

		[SerializeField]
		private GameObject m_doneMark;

		private string m_itemId;
		private int m_completedQuantity;
		private int m_requiredQuantity;

		public string itemId
		{
			get { return m_itemId; }
			set
			{
				m_itemId = value;
				m_icon.sprite = m_iconDatabase.GetIcon(value);
			}
		}

		public int completedQuantity
		{
			get { return m_completedQuantity; }
			set
			{
				m_completedQuantity = value;
				Refresh();
			}
		}

		public int requiredQuantity
		{
			set
			{
				m_requiredQuantity = value;
				Refresh();
			}
		}

		public RectTransform iconTransform
		{
			get { return (RectTransform)m_icon.transform; }
		}

		private void Refresh()
		{
			m_quantityText.text = m_completedQuantity + "/" + m_requiredQuantity;
			// The check shows only once some amount is required and reached. With a required
			// amount of 0, for example before it is set, it stays hidden even at 0/0.
			m_doneMark.SetActive(m_requiredQuantity > 0 && m_completedQuantity >= m_requiredQuantity);
		}
	}
}

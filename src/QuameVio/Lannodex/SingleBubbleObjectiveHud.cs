/*
 * Keeps the count of target bubbles still to clear; each set stores the number and writes it
 * straight to the label.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>How many target bubbles are left.</summary>
	public class SingleBubbleObjectiveHud : MonoBehaviour
	{
		[SerializeField]
		private Text m_quantityText;

		private int m_quantityLeft;

		public int quantityLeft
		{
			get { return m_quantityLeft; }
			set
			{
				m_quantityLeft = value;
				m_quantityText.text = value.ToString();
			}
		}
	}
}

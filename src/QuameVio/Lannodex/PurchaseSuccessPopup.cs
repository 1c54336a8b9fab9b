using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>Shows what the player got: the product's icon and how many.</summary>
	public class PurchaseSuccessPopup : ClosePopup
	{
		[SerializeField]
		private Text m_quantityText;

		[SerializeField]
		private Image m_productImage;

		public int quantity
		{
			set { m_quantityText.text = value.ToString(); }
		}

		public Sprite productIcon
		{
			set { m_productImage.sprite = value; }
		}
	}
}

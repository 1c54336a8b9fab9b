using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>The level is lost: replay (confirm) or quit (cancel), with the hearts left.</summary>
	public class MivilinLosePopup : ConfirmCancelPopup
	{
		[SerializeField]
		private Text m_heartsText;

		public int heartCount
		{
			set { m_heartsText.text = value.ToString(); }
		}
	}
}

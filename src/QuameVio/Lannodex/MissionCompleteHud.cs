using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>A finished mission on the HUD: the character won; a click collects it.</summary>
	public class MissionCompleteHud : ButtonHud
	{
		[SerializeField]
		private Image m_icon;

		public void Init(Sprite icon)
		{
			m_icon.sprite = icon;
		}
	}
}

using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>Quitting a mini-map level loses the event's progress: it says how many levels were left.</summary>
	public class MinimapLoseProgressWarningPopup : ConfirmCancelPopup
	{
		[SerializeField]
		private Text m_levelsToGoText;

		public void SetNumberOfLevelsToGo(int levels)
		{
			m_levelsToGoText.text = levels.ToString();
		}
	}
}

/*
 * Sets the popup's name text and icon for a single character id, looking both up in the character
 * and icon databases.
 */
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>A character is rescued: it shows the character's name and bubble icon.</summary>
	public class CollectMivilinWinPopup : ClosePopup
	{
		[SerializeField]
		private MivilinDatabase m_mivilinDatabase;

		[SerializeField]
		private IconDatabase m_iconDatabase;

		[SerializeField]
		private Text m_nameText;

		[SerializeField]
		private Image m_icon;

		public void PopulateData(string mivilinId)
		{
			MivilinData data;
			// An id the database does not know still shows, as the raw id in place of a localised
			// name.
			m_nameText.text = m_mivilinDatabase.TryGetData(mivilinId, out data) ? Localization.GetText(data.prettyName) : mivilinId;
			// The icon lookup runs whatever the name lookup found.
			m_icon.sprite = m_iconDatabase.GetIcon(m_mivilinDatabase.GetBubbleIconName(mivilinId));
		}
	}
}

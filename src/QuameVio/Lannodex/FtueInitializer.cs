using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>Fills a tutorial popup: its text is the localised text of the tutorial's name.</summary>
	public class FtueInitializer : MonoBehaviour
	{
		[SerializeField]
		private Text m_text;

		public void Initialize(Ftue ftue)
		{
			m_text.text = Localization.GetText(ftue.name);
		}
	}
}

using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Frameworks.Localization
{
	/// <summary>A text that shows the localised text of its id.</summary>
	public class LocalizedText : MonoBehaviour
	{
		[SerializeField]
		private Text m_text;

		private string m_id;

		public string id
		{
			get { return m_id; }
			set
			{
				m_id = value;
				m_text.text = Localization.GetText(value);
			}
		}
	}
}

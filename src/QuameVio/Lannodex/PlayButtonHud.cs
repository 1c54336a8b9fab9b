using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>The play button: it shows the number of the level it plays.</summary>
	public class PlayButtonHud : ButtonHud
	{
		[SerializeField]
		private Text m_levelText;

		private int m_level;

		public event Action PlayGameplayRequested
		{
			add { ClickEvent += value; }
			remove { ClickEvent -= value; }
		}

		public int level
		{
			get { return m_level; }
			set
			{
				m_level = value;
				m_levelText.text = value.ToString();
			}
		}

		public void DisableButton()
		{
			m_button.interactable = false;
		}
	}
}

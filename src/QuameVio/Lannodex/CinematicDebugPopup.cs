using System;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>The testers' dialogue menu: pages through the cinematics from a given one; done closes it.</summary>
	public class CinematicDebugPopup : AnimatorPopup
	{
		[SerializeField]
		private Text m_indexText;

		[SerializeField]
		private Button m_doneButton;

		public event Action DoneEvent;

		public void InitPopup(int cinematicIndex)
		{
			m_indexText.text = cinematicIndex.ToString();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			m_doneButton.onClick.AddListener(OnDoneClicked);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			m_doneButton.onClick.RemoveListener(OnDoneClicked);
		}

		private void OnDoneClicked()
		{
			DoneEvent?.Invoke();
		}
	}
}

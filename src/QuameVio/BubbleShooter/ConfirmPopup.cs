/*
 * Raises ConfirmEvent when its one button is clicked; the click listener is added on enable and
 * removed on disable, so each showing holds just one, and ClearListeners drops the subscribers
 * before the base clears its own.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// A popup with one confirm button that raises ConfirmEvent.
	/// </summary>
	public class ConfirmPopup : AnimatorPopup
	{
		[SerializeField]
		private Button m_confirmButton;

		public event Action ConfirmEvent;

		protected override void OnEnable()
		{
			base.OnEnable();
			// An unassigned button leaves nothing to raise ConfirmEvent.
			if (m_confirmButton)
			{
				m_confirmButton.onClick.AddListener(OnConfirmClicked);
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			if (m_confirmButton)
			{
				m_confirmButton.onClick.RemoveListener(OnConfirmClicked);
			}
		}

		protected virtual void OnConfirmClicked()
		{
			if (ConfirmEvent != null)
			{
				ConfirmEvent();
			}
		}

		public override void ClearListeners()
		{
			ConfirmEvent = null;
			base.ClearListeners();
		}
	}
}

/*
 * Adds confirm and cancel buttons to the close popup, each raising its own event on a click.
 * Listeners are added to the buttons on enable and removed on disable, so showing the popup again
 * does not give a button a second listener. ClearListeners drops the confirm and cancel
 * subscribers before the base clears CloseEvent.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// A close popup with a confirm button (ConfirmEvent) and a cancel button (CancelEvent).
	/// </summary>
	public class ConfirmCancelPopup : ClosePopup
	{
		[SerializeField]
		private Button m_confirmButton;

		[SerializeField]
		private Button m_cancelButton;

		public event Action ConfirmEvent;

		public event Action CancelEvent;

		protected override void OnEnable()
		{
			base.OnEnable();
			// Either button may be left unassigned; its event is then never raised, while the
			// close button still works through the base.
			if (m_confirmButton)
			{
				m_confirmButton.onClick.AddListener(OnConfirmClicked);
			}
			if (m_cancelButton)
			{
				m_cancelButton.onClick.AddListener(OnCancelClicked);
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			if (m_confirmButton)
			{
				m_confirmButton.onClick.RemoveListener(OnConfirmClicked);
			}
			if (m_cancelButton)
			{
				m_cancelButton.onClick.RemoveListener(OnCancelClicked);
			}
		}

		protected virtual void OnConfirmClicked()
		{
			if (ConfirmEvent != null)
			{
				ConfirmEvent();
			}
		}

		protected virtual void OnCancelClicked()
		{
			if (CancelEvent != null)
			{
				CancelEvent();
			}
		}

		public override void ClearListeners()
		{
			ConfirmEvent = null;
			CancelEvent = null;
			base.ClearListeners();
		}
	}
}

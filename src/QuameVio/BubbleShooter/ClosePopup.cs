using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// A popup with a close button that raises CloseEvent; whoever opened it closes it.
	/// </summary>
	public class ClosePopup : AnimatorPopup
	{
		[SerializeField]
		private Button m_closeButton;

		public event Action CloseEvent;

		protected override void OnEnable()
		{
			base.OnEnable();
			if (m_closeButton)
			{
				m_closeButton.onClick.AddListener(OnCloseClicked);
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			if (m_closeButton)
			{
				m_closeButton.onClick.RemoveListener(OnCloseClicked);
			}
		}

		protected virtual void OnCloseClicked()
		{
			if (CloseEvent != null)
			{
				CloseEvent();
			}
		}

		/// <summary>The next close closes it through the service, then calls back once.</summary>
		public void CloseOnNextClose(QuameVio.Popups.IPopupService popupService, Action onClosed = null)
		{
			Action close = null;
			close = () =>
			{
				CloseEvent -= close;
				popupService.ClosePopup(this);
				onClosed?.Invoke();
			};
			CloseEvent += close;
		}

		public override void ClearListeners()
		{
			CloseEvent = null;
			base.ClearListeners();
		}
	}
}

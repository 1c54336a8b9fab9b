using System;
using QuameVio.BubbleShooter;
using QuameVio.Popups;

namespace QuameVio.Lannodex
{
	/// <summary>Tells the player there is no internet: the "NoInternetPopup", then whatever comes next.</summary>
	public static class NetworkServiceErrorHandler
	{
		public static void CallGenericNoInternetEvent(Action onClosed)
		{
			IPopupService popupService = NewPopupService.Instance;
			ClosePopup popup = popupService.GetPopup<ClosePopup>("NoInternetPopup");
			Action close = null;
			close = () =>
			{
				popup.CloseEvent -= close;
				popupService.ClosePopup(popup);
				if (onClosed != null)
				{
					onClosed();
				}
			};
			popup.CloseEvent += close;
			popupService.OpenAndCloseOthers(popup);
		}
	}
}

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
			popup.CloseOnNextClose(popupService, onClosed);
			popupService.OpenAndCloseOthers(popup);
		}
	}
}

/*
 * Reads locations and their unlock state from CollectionLocationDatabase, checked against the
 * saved player data. SelectLocation ignores locked locations. For an unlocked one it records it as
 * seen, makes it current and saves, then sends the FSM event, then calls the click callback, and
 * only on a first visit queues the new location popup.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Utilities;
using QuameVio.Lannodex.Collection;
using QuameVio.Popups;
using QuameVio.Windowing;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The locations pane: every collection location, open or not. Choosing an open one moves the
	/// village there (the collection graph's "LocationBackgroundChange"), and the first visit shows
	/// the new location popup.
	/// </summary>
	public class LocationsPaneViewModel : BaseViewModel
	{
		/// <summary>
		/// May be null; then no background-change event is sent.
		/// </summary>
		private readonly PlayMakerFSM m_collectionFsm;
		private readonly Action m_onLocationClicked;

		public LocationsPaneViewModel(PlayMakerFSM collectionFsm, bool showLocationFtue, Action onLocationClicked)
		{
			m_collectionFsm = collectionFsm;
			ShowLocationFtue = showLocationFtue;
			m_onLocationClicked = onLocationClicked;
		}

		public bool ShowLocationFtue { get; private set; }

		public CollectionLocationData[] GetLocations()
		{
			return CollectionLocationDatabase.Instance.GetAllLocations();
		}

		public bool IsUnlocked(CollectionLocationData location)
		{
			return CollectionLocationDatabase.IsUnlocked(location, LannodexSaveService.Instance.playerData);
		}

		public void SelectLocation(CollectionLocationData location)
		{
			if (!IsUnlocked(location))
			{
				return;
			}
			LannodexPlayerData playerData = LannodexSaveService.Instance.playerData;
			if (playerData.locationsSeenInventory == null)
			{
				playerData.locationsSeenInventory = new List<string>();
			}
			// AddDistinct returns true only when the id was new, so the popup shows at most once
			// per location. The seen list is saved in the same Save call as the current location.
			bool firstVisit = playerData.locationsSeenInventory.AddDistinct(location.Id);
			// The current id is set before the FSM event fires, so the graph's
			// LocationBackgroundChange can read the new location from player data.
			playerData.CurrentCollectionLocationId = location.Id;
			LannodexSaveService.Instance.Save();
			if (m_collectionFsm != null)
			{
				m_collectionFsm.SendEvent("LocationBackgroundChange");
			}
			m_onLocationClicked?.Invoke();
			if (firstVisit)
			{
				OpenNewLocationPopup(location);
			}
		}

		private static void OpenNewLocationPopup(CollectionLocationData location)
		{
			IPopupService popupService = NewPopupService.Instance;
			NewLocationPopupView popup = popupService.GetPopup<NewLocationPopupView>("NewLocationPopup");
			// When no popup is found, the visit is still recorded as seen, so this location will
			// not offer the popup again.
			if (popup == null)
			{
				return;
			}
			popup.ViewModel = new NewLocationPopupViewModel(location);
			popup.CloseOnNextClose(popupService);
			// Jumps the queue so the popup appears ahead of popups already waiting.
			popupService.OpenAndGoToFrontOfQueue(popup);
		}
	}
}

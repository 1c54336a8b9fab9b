/*
 * Declares what the decoration pane's view can ask of its model: the database and badge state,
 * per-location queries for decorations, unlocks and unseen counts, and the actions for placing,
 * buying, opening the coin shop and switching tabs.
 */
using System.Collections.Generic;
using QuameVio.Lannodex;
using UnityEngine;

/// <summary>The decoration shop pane's view model, as its view sees it.</summary>
public interface IDecorationsPaneViewModel
{
	MivilinDatabase MivilinDb { get; }

	bool ShouldBadge { get; }

	void PlaceDecoration(Vector3 position, string npcId, bool isShowingFtue);

	void OpenCoinShop();

	void PaneLoaded();

	int GetUnseenNpcCountForLocation(string locationId);

	string GetRecentlyUnlockedId(string location);

	void ClearRecentlyUnlockedId(string locationId);

	/// <summary>
	/// Takes the item data type nested in DecorationsPaneViewModel, so code using this interface
	/// also depends on that class.
	/// </summary>
	void BuyDecoration(DecorationsPaneViewModel.DecorationItemData itemData, Vector3 position, bool isShowingFtue);

	void InfoButtonClicked();

	List<DecorationsPaneViewModel.DecorationItemData> GetDecorationsForLocation(string locationId);

	void HandleTabClickedEvent(string locationId);

	bool IsLocationUnlocked(string locationId);

	string GetCurrentLocation();

	bool IsStoreFTUEShown();
}

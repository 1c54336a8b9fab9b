/*
 * Builds the decoration pane's data from the player's save once, when the view model is
 * constructed, and serves it to the pane view. InitializeData first keys every collection location
 * and records which ones are unlocked. CreateUnlockedDecorationsList then files each decoration
 * under its location and marks it as unlocked, stored, buyable, seen or unseen, with a price.
 * Buying appends an inventory entry to the saved placemat data, then passes placement to the
 * callback given at construction. The info button chains two tutorial popups: the store one first,
 * then the place one.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Utilities;
using QuameVio.BubbleShooter;
using QuameVio.Popups;
using QuameVio.Services;
using QuameVio.Lannodex;
using QuameVio.Lannodex.Collection;
using QuameVio.Windowing;
using UnityEngine;

public class DecorationsPaneViewModel : BaseViewModel, IDecorationsPaneViewModel
{
    /// <summary>
    /// One decoration as shown in a location tab; every flag is fixed when the lists are built and
    /// is not refreshed afterwards.
    /// </summary>
    public class DecorationItemData
    {
        public bool isUnlocked;
        /// <summary>
        /// True when the save holds an INVENTORY placemat entry that counts for this decoration,
        /// under the rule applied in CreateUnlockedDecorationsList.
        /// </summary>
        public bool isStored;
        public MivilinData mivilinData;
        public bool isBuyable;
        /// <summary>
        /// The database price, or the price from NpcItemPriceABTesting when that returns a value.
        /// </summary>
        public int npcItemPrice;
        public bool isSeenByPlayer;
        public string decorationId = string.Empty;
    }

    private MivilinDatabase m_mivilinDb;
    private List<string> m_unlockedDecorationsList;
    private Dictionary<string, List<DecorationItemData>> m_allDecorations = new Dictionary<string, List<DecorationItemData>>();
    /// <summary>
    /// Maps a location id to the last unseen, unlocked decoration id found for it, in database
    /// order.
    /// </summary>
    private Dictionary<string, string> m_recentlyUnlockedIdBasedOnLocations = new Dictionary<string, string>();
    /// <summary>
    /// Number of unseen, unlocked decorations per location; keys exist only for locations known at
    /// construction.
    /// </summary>
    private Dictionary<string, int> m_unseenNpcCount = new Dictionary<string, int>();
    /// <summary>
    /// Unlocked location ids as they were at construction; this list is not refreshed later.
    /// </summary>
    private List<string> m_unlockedLocations = new List<string>();
    private bool m_shouldBadge;
    private PlacematPresenter m_placematPresenter;
    private event Action<Vector3, string, bool> NpcPlaceAction;
    private event Action   OpenCoinShopEvent;
    private event Action   TabClickedEvent;
    private event Action   PaneLoadedEvent;

    public DecorationsPaneViewModel(MivilinDatabase _mivilinDatabase, PlacematPresenter _placematPresenter, bool _shouldBadge, Action<Vector3, string, bool> _npcPlaceAction, Action _openCoinShopAction, Action _tabClickedAction, Action _paneLoadedAction)
    {
        m_placematPresenter = _placematPresenter;
        NpcPlaceAction = _npcPlaceAction;
        MivilinDb        = _mivilinDatabase;
        m_shouldBadge  = _shouldBadge;
        OpenCoinShopEvent = _openCoinShopAction;
        TabClickedEvent = _tabClickedAction;
        PaneLoadedEvent = _paneLoadedAction;

        // Order matters: the second call files and counts decorations only under location keys
        // that InitializeData has already created.
        InitializeData(); CreateUnlockedDecorationsList();
    }

    public MivilinDatabase MivilinDb
    {
        get => m_mivilinDb;
        private set => SetProperty(ref m_mivilinDb, value);
    }

    /// <summary>
    /// Read from the save on every access, so it also sees entries appended by AddNpcToModel.
    /// </summary>
    private PlacematModel Model => LannodexSaveService.Instance.playerData.placematPositions;

    public bool ShouldBadge => m_shouldBadge;

    private void InitializeData()
    {
        m_allDecorations = new Dictionary<string, List<DecorationItemData>>();
        m_unseenNpcCount = new Dictionary<string, int>();
        m_unlockedLocations = new List<string>();

        CollectionLocationData[] locationDatas = CollectionLocationDatabase.Instance.GetAllLocations();
        for (int i = 0; i < locationDatas.Length; i++)
        {
            m_allDecorations[locationDatas[i].Id] = new List<DecorationItemData>();
            m_unseenNpcCount[locationDatas[i].Id] = 0;
            CollectionLocationData? locationData = CollectionLocationDatabase.Instance.GetLocationData(locationDatas[i].Id);
            // A location counts as unlocked only if its data is found and IsUnlocked accepts it
            // for the current player data.
            bool isLocationUnlocked = locationData.HasValue && CollectionLocationDatabase.IsUnlocked(locationData.Value, LannodexSaveService.Instance.playerData);
            if (isLocationUnlocked)
            {
                m_unlockedLocations.Add(locationDatas[i].Id);
            }
        }
    }

    private void CreateUnlockedDecorationsList()
    {
        m_unlockedDecorationsList = new List<string>();
        m_recentlyUnlockedIdBasedOnLocations = new Dictionary<string, string>();
        LannodexSaveService lannodexSaveService = LannodexSaveService.Instance;
        // Passes one more than the highest completed level index.
        List<string> questRewardNpcs = MivilinDb.GetCollectedNpcIds(lannodexSaveService.playerData.highestLevelCompletedIndex + 1);
        List<string> buyableNpcIds   = MivilinDb.GetBuyableNpcIds(CollectionLocationDatabase.Instance.GetAllUnlockedLocationIds(lannodexSaveService.playerData));
        List<MivilinData> allDecorations = new List<MivilinData>(MivilinDb.GetAllDecorations());
        for (int i = 0; i < allDecorations.Count; i++)
        {
            string decorationId = allDecorations[i].mivilinId;
            MivilinDb.TryGetData(decorationId, out MivilinData decorationItem);
            bool isBuyable = buyableNpcIds.Contains(decorationId);
            bool seenByPlayer = true;
            bool isUnlocked = false;
            string location = decorationItem.npcUnlockLocation;
            if (string.IsNullOrEmpty(location))
            {
                // Decorations with no unlock location fall back to the village tab.
                location = "villageLocation";
            }
            // A decoration is unlocked if the save already owns it, if it is among the collected
            // quest-reward ids, or if it is buyable.
            if (lannodexSaveService.playerData.unlockedNPCs.Contains(decorationId) ||
                questRewardNpcs.Contains(decorationId) || isBuyable)
            {
                isUnlocked = true;
                if (!LannodexSaveService.Instance.playerData.decorationsSeenInventory.Contains(decorationId))
                {
                    // Counted under the location it is listed under; an unknown location has no
                    // count.
                    if (m_unseenNpcCount.ContainsKey(location))
                    {
                        m_unseenNpcCount[location]++;
                    }
                    // This value is overwritten for each decoration, so the last unseen one in
                    // database order wins. It is set even for a location that has no count and no
                    // tab.
                    m_recentlyUnlockedIdBasedOnLocations[location] = decorationId;
                    seenByPlayer = false;
                }

                m_unlockedDecorationsList.Add(decorationId);

            }

            bool isStored = false;
            // Decorations whose location has no tab are left out of the pane, though they may
            // still be added to the unlocked list above.
            if (m_allDecorations.ContainsKey(location))
            {
                // LannodexSaveService.Instance.playerData.placematPositions has the placemats
                for (int j = 0; Model.npcs != null && j < Model.npcs.Length; j++)
                {
                    // Example: for a PURCHASEONLY decoration x, an inventory entry whose
                    // uniqueNpcId is also x does not make it stored. An entry made by
                    // AddNpcToModel, such as x_freehouse or x plus ten GUID characters, does. Any
                    // other unlock type is stored with any INVENTORY entry.
                    if (Model.npcs[j].npcId == decorationId &&
                        Model.npcs[j].location == "INVENTORY")
                    {
                        // If npc is not a unique one,
                        if (decorationItem.mivilinUnlockType != UnlockType.PURCHASEONLY)
                        {
                            isStored = true;
                            break;
                        }

                        // If npc is unique, look for if it has been bought and not used yet.
                        if (Model.npcs[j].npcId != Model.npcs[j].uniqueNpcId)
                        {
                            isStored = true;
                            break;
                        }
                    }
                }

                int price = decorationItem.price;
                // Whenever the override returns a value, it replaces the database price.
                int? npcPrice = NpcItemPriceABTesting.Instance.GetNpcPrice(decorationId);
                if (npcPrice != null)
                {
                    price = (int) npcPrice;
                }

                DecorationItemData itemData = new DecorationItemData
                                              {
                                                  decorationId = decorationId,
                                                  isUnlocked = isUnlocked,
                                                  isStored = isStored,
                                                  mivilinData = decorationItem,
                                                  isBuyable = isBuyable,
                                                  npcItemPrice = price,
                                                  isSeenByPlayer = seenByPlayer
                                              };
                m_allDecorations[location].Add(itemData);
            }
        }
    }

    public void PlaceDecoration(Vector3 position, string npcId, bool isShowingFtue)
    {
        NpcPlaceAction?.Invoke(position, npcId, isShowingFtue);
    }

    public void OpenCoinShop()
    {
        OpenCoinShopEvent?.Invoke();
    }

    public void PaneLoaded()
    {
        PaneLoadedEvent?.Invoke();
    }

    /// <summary>
    /// Returns 0 for a location that has no count.
    /// </summary>
    public int GetUnseenNpcCountForLocation(string locationId)
    {
        int unSeen = 0;
        m_unseenNpcCount.TryGetValue(locationId, out unSeen);
        return unSeen;
    }

    /// <summary>
    /// Returns an empty string when the location has no entry, which includes after
    /// ClearRecentlyUnlockedId.
    /// </summary>
    public string GetRecentlyUnlockedId(string location)
    {
        string id = string.Empty;
        return !m_recentlyUnlockedIdBasedOnLocations.TryGetValue(location, out id) ? string.Empty : id;
    }

    public void ClearRecentlyUnlockedId(string locationId)
    {
        if (m_recentlyUnlockedIdBasedOnLocations.ContainsKey(locationId))
        {
            m_recentlyUnlockedIdBasedOnLocations.Remove(locationId);
        }
    }

    /// <summary>
    /// Records ownership once, appends and saves an inventory entry, then hands placement to the
    /// callback. The lists and counts built at construction keep their old values.
    /// </summary>
    public void BuyDecoration(DecorationItemData itemData, Vector3 position, bool isShowingFtue)
    {
        if (!LannodexSaveService.Instance.playerData.unlockedNPCs.Contains(itemData.decorationId))
        {
            LannodexSaveService.Instance.playerData.unlockedNPCs.Add(itemData.decorationId);
        }
        AddNpcToModel(itemData, isShowingFtue);
        PlaceDecoration(position, itemData.decorationId, isShowingFtue);
    }

    private void AddNpcToModel(DecorationItemData itemData, bool isShowingFtue)
    {
        PlacematModel placematModel = LannodexSaveService.Instance.playerData.placematPositions;
        NpcPlacematData[] npcs = null;
        // With no entries yet, a one-slot array is made; its placeholder is overwritten below.
        if (placematModel.npcs == null)
        {
            npcs = new[] { new NpcPlacematData() };
        }
        else
        {
            // The array grows by exactly one, and the new entry always goes into the last slot.
            npcs = new NpcPlacematData[placematModel.npcs.Length + 1];
            placematModel.npcs.CopyTo(npcs, 0);
        }

        MivilinDb.TryGetData(itemData.decorationId, out MivilinData decorationdata);
        string newLocation = "INVENTORY";

        // The tutorial copy gets a fixed id, the decoration id followed by _freehouse. Otherwise
        // the id is followed by the first ten characters of a new GUID: eight hex digits, a hyphen
        // and one more hex digit.
        string uniqueId = isShowingFtue ? $"{decorationdata.mivilinId}_freehouse" : $"{decorationdata.mivilinId}{Guid.NewGuid().ToString().Substring(0, 10)}";

        // New entries start in the inventory at the zero position. The third argument is whether
        // the decoration's npcType is MIVILIN.
        npcs[npcs.Length-1] = new NpcPlacematData(uniqueId,decorationdata.mivilinId,
                                                         decorationdata.npcType == NpcType.MIVILIN, Vector2.zero, newLocation);
        placematModel.npcs = npcs;
        LannodexSaveService.Instance.playerData.placematPositions = placematModel;
        // The entry is saved before the presenter is told and before BuyDecoration invokes the
        // place callback.
        LannodexSaveService.Instance.Save();

        m_placematPresenter.RepositionAfterPlacing(uniqueId);
    }
    public void InfoButtonClicked()
    {
        FtueStoreMivilinPopUp popup = NewPopupService.Instance.GetPopup<FtueStoreMivilinPopUp>("FtueStoreMivilinPopUp");
        if (popup != null)
        {
            // Removing the handler before adding it keeps exactly one subscription when the button
            // is pressed more than once.
            popup.CloseEvent -= FtueStoreMivilinPopUpOnCloseEvent;
            popup.CloseEvent += FtueStoreMivilinPopUpOnCloseEvent;
            NewPopupService.Instance.OpenAndGoToFrontOfQueue(popup);
        }
    }
    /// <summary>
    /// Returns the cached list itself, not a copy, or null for an unknown location.
    /// </summary>
    public List<DecorationItemData> GetDecorationsForLocation(string locationId)
    {
        List<DecorationItemData> decorationItemDatas;
        if (m_allDecorations.TryGetValue(locationId, out decorationItemDatas))
        {
            return decorationItemDatas;
        }
        return null;
    }

    public void HandleTabClickedEvent(string locationId)
    {
        // locationId must name a known tab: an unknown id yields null here, and the loop below
        // throws. Every decoration in the tab, locked ones included, is marked as seen, but the
        // unseen counts held here are not recomputed.
        List<DecorationItemData> decorationItemDatas = GetDecorationsForLocation(locationId);
        for (int i = 0; i < decorationItemDatas.Count; i++)
        {
            LannodexSaveService.Instance.playerData.decorationsSeenInventory.AddDistinct(decorationItemDatas[i].decorationId);
        }
        LannodexSaveService.Instance.Save();
        TabClickedEvent?.Invoke();
    }

    public bool IsLocationUnlocked(string locationId)
    {
        // Answers from the list taken at construction.
        return m_unlockedLocations.Contains(locationId);
    }

    public string GetCurrentLocation()
    {
        return LannodexSaveService.Instance.playerData.CurrentCollectionLocationId;
    }

    public bool IsStoreFTUEShown()
    {
        return LannodexSaveService.Instance.playerData.shopFTUEPopupShown;
    }
    private void FtueStoreMivilinPopUpOnCloseEvent()
    {
        // Detaches this handler, closes the store popup and opens the place popup, so the two
        // tutorials show one after the other.
        FtueStoreMivilinPopUp popup = NewPopupService.Instance.GetPopup<FtueStoreMivilinPopUp>("FtueStoreMivilinPopUp");
        if (popup != null)
        {
            popup.CloseEvent -= FtueStoreMivilinPopUpOnCloseEvent;
            NewPopupService.Instance.ClosePopup(popup);
        }
        OpenFtuePlacePopup();
    }

    private void OpenFtuePlacePopup()
    {
        FtuePlaceMivilinPopup popup = NewPopupService.Instance.GetPopup<FtuePlaceMivilinPopup>("FtuePlaceMivilinPopUp");
        if (popup != null)
        {
            popup.CloseEvent -= FtuePlaceMivilinPopupOnCloseEvent;
            popup.CloseEvent += FtuePlaceMivilinPopupOnCloseEvent;
            NewPopupService.Instance.OpenAndGoToFrontOfQueue(popup);
        }
    }

    private void FtuePlaceMivilinPopupOnCloseEvent()
    {
        // Ends the chain by detaching itself and closing the place popup.
        FtuePlaceMivilinPopup popup = NewPopupService.Instance.GetPopup<FtuePlaceMivilinPopup>("FtuePlaceMivilinPopUp");
        if (popup != null)
        {
            popup.CloseEvent -= FtuePlaceMivilinPopupOnCloseEvent;
            NewPopupService.Instance.ClosePopup(popup);
        }
    }
}

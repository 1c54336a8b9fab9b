/*
 * Runs the pre-level booster choices on the level info popup. BindTo subscribes to the booster
 * HUD's toggle events. Each toggle then either flips whether a booster is used at level start or,
 * when the player owns none, opens a buy-booster popup. The choices live in the "startBoosters"
 * level configuration set, keyed by booster type name, not in fields. A purchase spends coins or
 * falls back to the coin shop. A watched rewarded video or HandleRandomBoosterAwarded grants the
 * booster and forces its toggle on. m_boosterForSale carries the booster from opening the store to
 * the confirm handlers.
 */
using System;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.Popups;
using QuameVio.Lannodex;
using UnityEngine;

namespace QuameVio.Lannodex {
    public class BoosterHelper {
        private IPopupService popupService;
        private LevelInfoBoosterHud boosterHud;
        /// <summary>
        /// Reads the singleton on every access instead of caching it.
        /// </summary>
        private LannodexSaveService SaveService { get { return LannodexSaveService.Instance; } }
        private RewardedVideoAttachment m_rewardedVideoAttachment;

        /// <summary>
        /// The lookup result is cached. While no attachment is found, or the cached one has been
        /// destroyed (Unity's == treats it as null), each access searches the scene again.
        /// </summary>
        private RewardedVideoAttachment rewardedVideoAttachment {
            get {
                if (m_rewardedVideoAttachment == null) {
                    m_rewardedVideoAttachment = UnityEngine.Object.FindObjectOfType<RewardedVideoAttachment>();
                }
                return m_rewardedVideoAttachment;
            }
        }

        private BoosterDatabase m_boosterDatabase;
        private IconDatabase m_iconDatabase;
        private bool didMakePurchaseInCoinStore;
        /// <summary>
        /// Set by BindTo to hide the close button of the popup it last bound.
        /// HandleConfirmBoosterAwarded invokes it without a null check, so BindTo must run first.
        /// </summary>
        private Action doDisableCloseButton;

        private string m_levelInfoPopupName = "LevelInfoPopup";

        /// <summary>
        /// Each event is unsubscribed before it is subscribed, so calling BindTo again on the same
        /// HUD never doubles a handler. ClearPrelevelBoosters runs before the HUD toggles are read
        /// from the configuration. As a result, every startWith property returns false here and all
        /// four toggles start off.
        /// </summary>
        internal void BindTo(MivilinLevelInfoPopup mivilinLevelInfoPopup, IPopupService popupService, MivilinInventory inventory, BoosterDatabase boosterDatabase, IconDatabase iconDatabase) {
            isForcingAimline = false;
            isForcingMoreBubbles = false;
            isForcingQueueExtend = false;
            mivilinLevelInfoPopup.ToggleCloseButton(true);
            doDisableCloseButton = () => { mivilinLevelInfoPopup.ToggleCloseButton(false); };

            m_iconDatabase = iconDatabase;
            this.popupService = popupService;
            if (inventory == null) { LogIt.Error(this, "null inventory"); }
            this.inventory = inventory;
            m_boosterDatabase = boosterDatabase;
            this.boosterHud = mivilinLevelInfoPopup.boosters;
            boosterHud.AimlineToggleRequested -= ToggleAimlineBooster;
            boosterHud.AimlineToggleRequested += ToggleAimlineBooster;
            boosterHud.QueueExtendToggleRequested -= ToggleQueueExtendBooster;
            boosterHud.QueueExtendToggleRequested += ToggleQueueExtendBooster;
            boosterHud.SuperFillToggleRequested -= ToggleSuperFillBooster;
            boosterHud.SuperFillToggleRequested += ToggleSuperFillBooster;
            boosterHud.MoreBubblesRequested -= ToggleMoreBubblesBooster;
            boosterHud.MoreBubblesRequested += ToggleMoreBubblesBooster;

            ClearPrelevelBoosters();

            boosterHud.aimlineIsOn = startWithAimline;
            boosterHud.queueExtenderIsOn = startWithQueueExtend;
            boosterHud.superFillIsOn = startWithSuperFill;
            boosterHud.moreBubblesIsOn = startWithMoreBubbles;

            LogIt.Warn("No inventory for boosters yet! Making only implemented ones available.");
            // Counts come from the saved player data, not from the inventory argument.
            boosterHud.aimlineInvCount = SaveService.playerData.boosterInventory.GetQuantity(BoosterType.Aimline);
            boosterHud.queueExtendInvCount = SaveService.playerData.boosterInventory.GetQuantity(BoosterType.QueueExtend);
            boosterHud.moreBubblesInvCount = SaveService.playerData.boosterInventory.GetQuantity(BoosterType.MoreBubbles);
            boosterHud.superFillInvCount = SaveService.playerData.boosterInventory.GetQuantity(BoosterType.SuperFill);
            boosterHud.playerData = SaveService.playerData;

            boosterHud.UpdateInventoryCount();
        }

        /// <summary>
        /// Set when the store opens or an award arrives. It is read by HandleConfirmBuyBooster and
        /// HandleConfirmBoosterAwarded.
        /// </summary>
        BoosterType m_boosterForSale;

        private void OpenAndSendToFrontBoosterStorePopup(BoosterType boost) {
            // Recorded before any null check, so a later confirm still refers to this booster even
            // if the popup could not open.
            m_boosterForSale = boost;
            if (popupService == null) {
                LogIt.Error(this, "null popupService");
                return;
            }
            // The popup reference is kept for CloseBoosterStorePopup. Because it is stored before
            // the null check, a failed lookup leaves it null.
            BuyBoosterPopup boosterPopup = popupService.GetPopup<BuyBoosterPopup>("BuyBoosterPopup");
            m_currentBuyBoosterPopup = boosterPopup;
            if (boosterPopup == null) {
                LogIt.Error(this, "null m_currentBuyBoosterPopup");
                return;
            }
            boosterPopup.CancelEvent -= HandleCancelBuyBooster;
            boosterPopup.CancelEvent += HandleCancelBuyBooster;

            boosterPopup.ConfirmEvent -= HandleConfirmBuyBooster;
            boosterPopup.ConfirmEvent += HandleConfirmBuyBooster;

            if (inventory == null) {
                this.inventory = UnityEngine.Object.FindObjectOfType<MivilinInventory>();
                if (inventory == null) {
                    LogIt.Error(this, "null inventory");
                }
            }
            boosterPopup.DisplayBooster(boost, inventory);


            popupService.OpenAndGoToFrontOfQueue(boosterPopup);

            // The video is offered only when the advertising service reports a pre-level booster
            // video ready. The attachment is labelled with the upper-cased enum name; for example,
            // BoosterType.Aimline gives "AIMLINE".
            if (Sony.Advertising.IsVideoReadyAndAvailable(Sony.AdLocation.PRELEVELBOOSTER)) {
                if (rewardedVideoAttachment == null) {
                    LogIt.Error(this, "null rewardedVideoAttachment");
                } else {
                    rewardedVideoAttachment.onVideoWatched -= HandleConfirmBoosterAwarded;
                    rewardedVideoAttachment.onVideoWatched += HandleConfirmBoosterAwarded;

                    rewardedVideoAttachment.placement = Sony.AdLocation.PRELEVELBOOSTER;
                    rewardedVideoAttachment.Attach(boosterPopup.attachPoint, boost.ToString().ToUpper());
                }
            }
        }

        BuyBoosterPopup m_currentBuyBoosterPopup;

        /// <summary>
        /// Handles confirming a coin purchase of m_boosterForSale.
        /// </summary>
        void HandleConfirmBuyBooster() {
            try {
                if (m_boosterDatabase == null || SaveService == null || SaveService.playerData == null) {
                    LogIt.Error(this, "Cannot buy boosters without a booster database and player data.");
                    return;
                }
                LannodexPlayerData database = SaveService.playerData;
                int boosterCost = m_boosterDatabase.GetCoinCost(m_boosterForSale);
                int playerCoins = database.GetCoins();
                // A purchase needs a positive balance that covers the cost. With 50 coins and a
                // cost of 60, the coin shop opens. With 60 coins, the booster is bought. With 0
                // coins, the coin shop opens even if the cost is 0.
                if (playerCoins > 0 && playerCoins >= boosterCost) {
                    if (inventory == null) {
                        this.inventory = UnityEngine.Object.FindObjectOfType<MivilinInventory>();
                        if (inventory == null) {
                            LogIt.Error(this, "null inventory");
                            return;
                        }
                    }
                    // The booster is added before coins are removed. Each type in the switch
                    // records its own stat and coin reason: RainbowBubble and SuperFill increment
                    // counters, while the others set flags.
                    SaveService.playerData.boosterInventory.Add(m_boosterForSale, 1);
                    switch (m_boosterForSale) {
                        case BoosterType.Aimline:
                            UserLevelStats.boostersPurchased_aimline_pre = true;
                            MivilinInventory.RemoveCoins(boosterCost, CoinEffector.BUYAIMLINE);
                            break;
                        case BoosterType.MoreBubbles:
                            UserLevelStats.boostersPurchased_extraBubbles = true;
                            MivilinInventory.RemoveCoins(boosterCost, CoinEffector.BUYEXTRABUBBLES);
                            break;
                        case BoosterType.QueueExtend:
                            UserLevelStats.boostersPurchased_extraSwap = true;
                            MivilinInventory.RemoveCoins(boosterCost, CoinEffector.BUYEXTRASWAP);
                            break;
                        case BoosterType.RainbowBubble:
                            UserLevelStats.boostersPurchased_rainbowBubble++;
                            MivilinInventory.RemoveCoins(boosterCost, CoinEffector.BUYRAINBOWBUBBLE);
                            break;
                        case BoosterType.SuperFill:
                            UserLevelStats.boostersPurchased_superfill++;
                            MivilinInventory.RemoveCoins(boosterCost, CoinEffector.BUYSUPERFILL);
                            break;
                    }
                    // Saves before the popups change, then closes the store, shows the success
                    // popup and reports the purchase to analytics.
                    SaveService.Save();
                    CloseBoosterStorePopup();
                    OpenAndSendToFrontPurchaseSuccessfulPopup(m_boosterForSale);
                    Sony.Analytics.VirtualPurchase_Event(m_boosterForSale.ToString(), boosterCost, -1);
                } else {
                    OpenAndSendToFrontCoinShopPopup();
                }
            } catch (Exception e) {
                // Any exception is logged and swallowed, so steps after the throwing call do not
                // run.
                LogIt.Error(this, "Received " + e + ": " + e.Message);
            }
        }

        /// <summary>
        /// Grants a booster by the same path as a watched video, without opening the store.
        /// </summary>
        public void HandleRandomBoosterAwarded(BoosterType type) {
            m_boosterForSale = type;
            HandleConfirmBoosterAwarded();
        }
        
        /// <summary>
        /// Aimline, MoreBubbles and QueueExtend are switched on for level start and marked as
        /// forced, so their toggle handlers ignore clicks until the next BindTo. Other types only
        /// receive the inventory increment below.
        /// </summary>
        void HandleConfirmBoosterAwarded() {
            switch (m_boosterForSale) {
                case BoosterType.Aimline:
                    startWithAimline = true;
                    boosterHud.aimlineIsOn = true;
                    isForcingAimline = true;
                    RewardedBoosterHelper.SetBlockIncrement(BoosterType.Aimline);
                    break;
                case BoosterType.MoreBubbles:
                    startWithMoreBubbles = true;
                    boosterHud.moreBubblesIsOn = true;
                    isForcingMoreBubbles = true;
                    RewardedBoosterHelper.SetBlockIncrement(BoosterType.MoreBubbles);
                    break;
                case BoosterType.QueueExtend:
                    startWithQueueExtend = true;
                    boosterHud.queueExtenderIsOn = true;
                    isForcingQueueExtend = true;
                    RewardedBoosterHelper.SetBlockIncrement(BoosterType.QueueExtend);
                    break;
            }
            // Remembers the HUD toggles and hides the level info popup's close button before the
            // popups change.
            var levelInfo = popupService.GetPopup<MivilinLevelInfoPopup>(m_levelInfoPopupName);
            levelInfo.boosters.RememberToggles();
            doDisableCloseButton();

            SaveService.playerData.boosterInventory.Add(m_boosterForSale, 1);
            // Acts on whichever buy popup was last opened, and only logs an error if none was.
            CloseBoosterStorePopup();
            OpenAndSendToFrontPurchaseSuccessfulPopup(m_boosterForSale);
            // Records the awarded type in player data; this method does not save.
            SaveService.playerData.rvLastBoosterType = m_boosterForSale;
        }

        /// <summary>
        /// Cleared by BindTo and set only by HandleConfirmBoosterAwarded. SuperFill has no such
        /// flag.
        /// </summary>
        bool isForcingAimline = false, isForcingMoreBubbles = false, isForcingQueueExtend = false;
        
        MivilinInventory inventory;
        
        /// <summary>
        /// Shows the sold booster's icon with a quantity of 1. The close handler is re-subscribed
        /// without duplication.
        /// </summary>
        void OpenAndSendToFrontPurchaseSuccessfulPopup(BoosterType soldBooster) {
            PurchaseSuccessPopup purchaseSuccessPopup = popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
            if (purchaseSuccessPopup == null) {
                LogIt.Error(this, "Unable to get PurchaseSuccessPopup");
                return;
            }
            purchaseSuccessPopup.productIcon = m_iconDatabase.GetIcon(soldBooster);
            purchaseSuccessPopup.quantity = 1;
            purchaseSuccessPopup.CloseEvent -= HandlePurchaseSuccessfulPopupCloseEvent;
            purchaseSuccessPopup.CloseEvent += HandlePurchaseSuccessfulPopupCloseEvent;
            popupService.OpenAndGoToFrontOfQueue(purchaseSuccessPopup);
        }
        
        /// <summary>
        /// Unsubscribes before closing, so a reused popup instance does not call this handler
        /// twice.
        /// </summary>
        void HandlePurchaseSuccessfulPopupCloseEvent() {
            var purchaseSuccessfulPopup = popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
            purchaseSuccessfulPopup.CloseEvent -= HandlePurchaseSuccessfulPopupCloseEvent;
            popupService.ClosePopup(purchaseSuccessfulPopup);
        }

        /// <summary>
        /// If no inventory can be found, the method returns before opening the store, but the
        /// handlers just attached stay subscribed.
        /// </summary>
        void OpenAndSendToFrontCoinShopPopup() {
            var store = popupService.GetPopup<CoinStorePopup>("CoinStorePopup");
            store.CloseEvent -= HandleCoinCloseEvent;
            store.CloseEvent += HandleCoinCloseEvent;

            store.PurchaseSuccessful -= HandleCoinPurchaseSuccessfulEvent;
            store.PurchaseSuccessful += HandleCoinPurchaseSuccessfulEvent;

            if (inventory == null) {
                this.inventory = UnityEngine.Object.FindObjectOfType<MivilinInventory>();
                if (inventory == null) {
                    LogIt.Error(this, "null inventory");
                    return;
                }
            }
            store.inventory = inventory;
            popupService.OpenAndGoToFrontOfQueue(store);
            // Reset on every open, so only a purchase made in this visit counts when the shop
            // closes.
            didMakePurchaseInCoinStore = false;
        }

        /// <summary>
        /// Sets the flag before closing, so CloseCoinShopPopup does not send the
        /// closed-without-purchase request.
        /// </summary>
        void HandleCoinPurchaseSuccessfulEvent(string thingPurchased) {
            didMakePurchaseInCoinStore = true;
            CloseCoinShopPopup();
        }

        /// <summary>
        /// Both the close and purchase paths end here. Handlers are removed before closing, and the
        /// "iam.shop.closedWithoutPurchase" request goes out only when no purchase was made.
        /// </summary>
        void CloseCoinShopPopup() {
            var store = popupService.GetPopup<CoinStorePopup>("CoinStorePopup");
            store.CloseEvent -= HandleCoinCloseEvent;
            store.PurchaseSuccessful -= HandleCoinPurchaseSuccessfulEvent;
            popupService.ClosePopup(store);
            if (!didMakePurchaseInCoinStore) {
                Sony.IAM.Request("iam.shop.closedWithoutPurchase", null, null);
            }
        }

        void HandleCoinCloseEvent() {
            CloseCoinShopPopup();
        }

        void HandleCancelBuyBooster() {
            CloseBoosterStorePopup();
        }

        /// <summary>
        /// Also detaches the rewarded video and drops its handler, so a later watched video cannot
        /// grant a booster for a popup that has already closed.
        /// </summary>
        void CloseBoosterStorePopup() {
            if (m_currentBuyBoosterPopup == null) {
                LogIt.Error("BoosterHelper", "Cannot close a null booster popup.");
                return;
            }
            m_currentBuyBoosterPopup.CancelEvent -= HandleCancelBuyBooster;
            m_currentBuyBoosterPopup.ConfirmEvent -= HandleConfirmBuyBooster;
            if (rewardedVideoAttachment != null) {
                rewardedVideoAttachment.onVideoWatched -= HandleConfirmBoosterAwarded;
                rewardedVideoAttachment.Detach();
            }
            popupService.ClosePopup(m_currentBuyBoosterPopup);
        }

        /// <summary>
        /// A forced booster ignores clicks. With the booster off and none owned, the toggles are
        /// remembered and the store opens, except on level index 39. Otherwise the start flag flips
        /// and the HUD gets the new state and the current count; no inventory is spent here.
        /// </summary>
        void ToggleQueueExtendBooster() {
            if (isForcingQueueExtend) { return; }
            if (!startWithQueueExtend && queueExtendQuantity < 1) {
                var levelInfo = popupService.GetPopup<MivilinLevelInfoPopup>(m_levelInfoPopupName);
                levelInfo.boosters.RememberToggles();
                if (levelInfo.levelIndex == 39)
                    return;
                OpenAndSendToFrontBoosterStorePopup(BoosterType.QueueExtend);
            } else {
                startWithQueueExtend = !startWithQueueExtend;
                var levelInfo = popupService.GetPopup<MivilinLevelInfoPopup>(m_levelInfoPopupName);
                levelInfo.boosters.queueExtenderIsOn = startWithQueueExtend;
                levelInfo.boosters.queueExtendInvCount = SaveService.playerData.boosterInventory.GetQuantity(BoosterType.QueueExtend);
            }
        }

        void ToggleAimlineBooster() {
            if (isForcingAimline) { return; }
            // For example, on level index 5 with Aimline off and a quantity of 0, the store opens
            // for Aimline. With a quantity of 2, the flag turns on and the HUD shows on with a
            // count of 2. Level indexes 20 and 39 never open the store from this toggle.
            if (!startWithAimline && aimlineQuantity < 1) {
                var levelInfo = popupService.GetPopup<MivilinLevelInfoPopup>(m_levelInfoPopupName);
                levelInfo.boosters.RememberToggles();
                if (levelInfo.levelIndex == 20 || levelInfo.levelIndex == 39) return;
                OpenAndSendToFrontBoosterStorePopup(BoosterType.Aimline);
            } else {
                startWithAimline = !startWithAimline;
                var levelInfo = popupService.GetPopup<MivilinLevelInfoPopup>(m_levelInfoPopupName);
                levelInfo.boosters.aimlineIsOn = startWithAimline;
                levelInfo.boosters.aimlineInvCount = SaveService.playerData.boosterInventory.GetQuantity(BoosterType.Aimline);
            }
        }

        void ToggleMoreBubblesBooster() {
            // Has no level exclusions, unlike the QueueExtend and Aimline toggles.
            if (isForcingMoreBubbles) { return; }
            if (!startWithMoreBubbles && moreBubblesQuantity < 1) {
                var levelInfo = popupService.GetPopup<MivilinLevelInfoPopup>(m_levelInfoPopupName);
                levelInfo.boosters.RememberToggles();
                OpenAndSendToFrontBoosterStorePopup(BoosterType.MoreBubbles);
            } else {
                startWithMoreBubbles = !startWithMoreBubbles;
                var levelInfo = popupService.GetPopup<MivilinLevelInfoPopup>(m_levelInfoPopupName);
                levelInfo.boosters.moreBubblesIsOn = startWithMoreBubbles;
                levelInfo.boosters.moreBubblesInvCount = SaveService.playerData.boosterInventory.GetQuantity(BoosterType.MoreBubbles);
            }
        }

        /// <summary>
        /// Unlike the other three toggles, this has no forcing check and no level exclusions.
        /// </summary>
        void ToggleSuperFillBooster() {
            if (!startWithSuperFill && superFillQuantity < 1) {
                var levelInfo = popupService.GetPopup<MivilinLevelInfoPopup>(m_levelInfoPopupName);
                levelInfo.boosters.RememberToggles();
                OpenAndSendToFrontBoosterStorePopup(BoosterType.SuperFill);
            } else {
                startWithSuperFill = !startWithSuperFill;
                var levelInfo = popupService.GetPopup<MivilinLevelInfoPopup>(m_levelInfoPopupName);
                levelInfo.boosters.superFillIsOn = startWithSuperFill;
                levelInfo.boosters.superFillInvCount = SaveService.playerData.boosterInventory.GetQuantity(BoosterType.SuperFill);
            }
        }

        /// <summary>
        /// Removes only the event handlers. The start choices in the configuration stay until
        /// Finish or the next BindTo.
        /// </summary>
        internal void UnbindFrom(MivilinLevelInfoPopup mivilinLevelInfoPopup) {
            mivilinLevelInfoPopup.boosters.AimlineToggleRequested -= ToggleAimlineBooster;
            mivilinLevelInfoPopup.boosters.QueueExtendToggleRequested -= ToggleQueueExtendBooster;
            mivilinLevelInfoPopup.boosters.SuperFillToggleRequested -= ToggleSuperFillBooster;
            mivilinLevelInfoPopup.boosters.MoreBubblesRequested -= ToggleMoreBubblesBooster;
        }

        /// <summary>
        /// Each of the four startWith properties reads and writes membership of the type name in
        /// the "startBoosters" set, not a field.
        /// </summary>
        bool startWithSuperFill {
            get { return LevelConfigHasStartingBooster(BoosterType.SuperFill.ToString()); }
            set { LevelConfigSetStartingBoosterUse(BoosterType.SuperFill.ToString(), value); }
        }

        public bool startWithQueueExtend {
            get { return LevelConfigHasStartingBooster(BoosterType.QueueExtend.ToString()); }
            set { LevelConfigSetStartingBoosterUse(BoosterType.QueueExtend.ToString(), value); }

        }

        /// <summary>
        /// Removes all four names from the configuration set.
        /// </summary>
        internal void Finish() {
            startWithSuperFill = false;
            startWithAimline = false;
            startWithMoreBubbles = false;
            startWithQueueExtend = false;
        }

        public bool startWithAimline {
            get { return LevelConfigHasStartingBooster(BoosterType.Aimline.ToString()); }
            set { LevelConfigSetStartingBoosterUse(BoosterType.Aimline.ToString(), value); }
        }

        public bool startWithMoreBubbles {
            get { return LevelConfigHasStartingBooster(BoosterType.MoreBubbles.ToString()); }
            set { LevelConfigSetStartingBoosterUse(BoosterType.MoreBubbles.ToString(), value); }
        }

        /// <summary>
        /// These read the saved inventory on every access, so they reflect purchases and awards at
        /// once.
        /// </summary>
        public int moreBubblesQuantity { get { return SaveService.playerData.boosterInventory.GetQuantity(BoosterType.MoreBubbles); } }
        public int aimlineQuantity { get { return SaveService.playerData.boosterInventory.GetQuantity(BoosterType.Aimline); } }
        public int superFillQuantity { get { return SaveService.playerData.boosterInventory.GetQuantity(BoosterType.SuperFill); } }
        public int queueExtendQuantity { get { return SaveService.playerData.boosterInventory.GetQuantity(BoosterType.QueueExtend); } }

        /// <summary>
        /// Returns false for an empty name or a missing set.
        /// </summary>
        bool LevelConfigHasStartingBooster(string boosterType) {
            if (string.IsNullOrEmpty(boosterType)) {
                Debug.LogError("MivilinMap cannot check if level config has starting booster null or empty.");
                return false;
            }
            string configName = "startBoosters";
            HashSet<string> hashsetOfBoosters = BaseGameInitializer.GetLevelConfiguration(configName, (HashSet<string>)null);
            if (hashsetOfBoosters == null) {
                return false;
            }
            return hashsetOfBoosters.Contains(boosterType);
        }

        /// <summary>
        /// A missing set is replaced by a new one, the name is added or removed only when that
        /// changes membership, and the set is always written back, so a newly created set is
        /// stored. The default adds the booster.
        /// </summary>
        void LevelConfigSetStartingBoosterUse(string boosterType, bool useOnLevelStart = true) {
            if (string.IsNullOrEmpty(boosterType)) {
                Debug.LogError("MivilinMap cannot change level config about a null or empty boosterType.");
                return;
            }
            string configName = "startBoosters";
            HashSet<string> hashsetOfBoosters = BaseGameInitializer.GetLevelConfiguration(configName, (HashSet<string>)null);
            if (hashsetOfBoosters == null) {
                hashsetOfBoosters = new HashSet<string>();
            }
            if (useOnLevelStart && !hashsetOfBoosters.Contains(boosterType)) {
                hashsetOfBoosters.Add(boosterType);
            } else if (!useOnLevelStart && hashsetOfBoosters.Contains(boosterType)) {
                hashsetOfBoosters.Remove(boosterType);
            }
            BaseGameInitializer.SetLevelConfiguration(configName, hashsetOfBoosters);
        }

        /// <summary>
        /// Replaces the whole set with an empty one, which turns off every start choice.
        /// </summary>
        void ClearPrelevelBoosters() {
            BaseGameInitializer.SetLevelConfiguration("startBoosters", new HashSet<string>());
        }

    }
}

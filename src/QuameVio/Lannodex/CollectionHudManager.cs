/*
 * Runs the HUD of the collection map scene: OnEnable wires the coin counter, heart counter, play
 * button, mission goal HUD and mail button to handlers, and OnDisable unhooks them. Each handler
 * gets a popup by name from the shared popup service and subscribes to its events, usually
 * removing a handler before adding it so that reopening leaves one subscription. The matching
 * close method unsubscribes and closes the popup. A play request passes the input lock, the
 * max-level, in-app message and heart checks before it stores the level configuration and loads
 * the gameplay scene. With no hearts the player can spend coins, watch a rewarded video or open
 * the coin store, and closing that store leads back to the heart popup it came from. The purchase
 * flag, the free-heart flag, a static inbox and one Facebook login flow controller are shared
 * across these flows, and a successful login reloads the active scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using FlatBuffers;
using QuameVio.BubbleShooter;
using QuameVio.ExampleProject;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;

namespace QuameVio.Lannodex
{
    public class CollectionHudManager : MonoBehaviour
    {
        #region Prefab and Editor Values

        /// <summary>
        /// Scene loaded by HandleOpenFriendsCollectionScreen after the chosen leaderboard player's
        /// data has been saved to prefs.
        /// </summary>
        [SerializeField] private string collectionFriendsSceneName = "CollectionFriend";
        [SerializeField] private string mapSceneName = "LannodexMap";

        #endregion

        /// <summary>
        /// Coin inventory handed to the coin HUD and to every coin store popup; its coinCount is
        /// what heart purchases compare against the HEART_COST constant.
        /// </summary>
        [SerializeField]
        private MivilinInventory m_inventory;

        [SerializeField]
        private HeartService m_heartService;

        /// <summary>
        /// Instantiated once in Awake under m_coinCountParent. Handlers subscribe to that instance
        /// (m_coinCountHud), never to the prefab.
        /// </summary>
        [SerializeField]
        private CoinCountHud m_coinCountPrefab;

        [SerializeField]
        private Transform m_coinCountParent;

        [SerializeField]
        private HeartCounter m_heartCounter;

        /// <summary>
        /// Its level field holds the 1-based number of the level the play button launches. Start
        /// sets it, and HandleGameplayRequested reads it.
        /// </summary>
        [SerializeField]
        private PlayButtonHud m_playButtonHud;

        [SerializeField]
        private Button m_mailButton;

        /// <summary>
        /// Shown by UpdateMailboxBadge only while the inbox reports at least one unread message.
        /// </summary>
        [SerializeField]
        private GameObject m_mailboxBadgeObject;

        [SerializeField]
        private Text m_mailboxBadgeText;

        [SerializeField]
        private PapaQuestHUD m_papapQuestHud;

        [SerializeField]
        private MissionGoalHud m_missionGoalHud;

        [SerializeField]
        private MissionCompleteHud m_missionCompleteHud;

        [SerializeField]
        private MissionService m_missionService;

        [SerializeField]
        private SeasonalEventHUD m_seasonalEventHud;

        [SerializeField]
        private ChallengeModeHUD m_challengeModeHud;

        [SerializeField]
        private LannodexMinimapEventHUD m_minimapHud;

        [SerializeField]
        private RewardsSequenceHud m_rewardSequenceHud;

        [SerializeField]
        private IconDatabase m_iconDatabase;

        [SerializeField]
        private MivilinDatabase m_mivilinDatabase;

        [SerializeField]
        private PlacematPresenter m_placematPresenter;

        [SerializeField]
        private Transform m_mivilinPlacementPosition;

        /// <summary>
        /// Raised just before the level configuration is written and the gameplay scene is
        /// requested, on both the regular and the infinity play paths, and only when a heart or
        /// unlimited hearts are available.
        /// </summary>
        public event Action GoingToGameplayStarted;
        /// <summary>
        /// Static, so the first instance's InitializeInbox creates it and later instances of this
        /// class, such as those after a scene reload, reuse it along with its fetched messages.
        /// </summary>
        private static Inbox s_inbox;

        /// <summary>
        /// Created in Start and shared by every Facebook login button here. Each flow adds its own
        /// FinishEvent handler, and that handler removes itself when the flow ends.
        /// </summary>
        private FacebookLoginFlowController m_facebookLoginFlowController;

        /// <summary>
        /// Backing field for rewardedVideoAttachment, filled on first use by a scene search.
        /// </summary>
        private RewardedVideoAttachment m_rewardedVideoAttachment;

        /// <summary>
        /// Set only when a regular level launch starts; other code reads it through
        /// IsGameLaunching.
        /// </summary>
        private bool m_isGameLaunching;

        /// <summary>
        /// Found in Start. Used only by HandleSupportClickEvent when the USE_ZENDESK_CLIENT
        /// constant is 1.
        /// </summary>
        private ZDKUI zdkUI;

        #region Private Variables

        /// <summary>
        /// Resolved from the singleton on every access rather than cached.
        /// </summary>
        private LannodexSaveService saveService => LannodexSaveService.Instance;

        private IPopupService m_popupService => NewPopupService.Instance;

        /// <summary>
        /// Reset to false each time a coin store popup opens and set to true by the purchase
        /// success handlers. CloseCoinStorePopup reports a close without purchase only while it is
        /// still false.
        /// </summary>
        private bool didMakePurchaseInCoinStore = false;

        // The Facebook button handlers last given to the no-hearts and heart-refill popups, so
        // that opening either again replaces its handler instead of adding another.
        private Action m_noHeartsFacebookLoginClicked;
        private Action m_buyHeartRefillFacebookLoginClicked;

        /// <summary>
        /// Read from the config constants on every access, so a changed HEART_COST takes effect
        /// without restarting.
        /// </summary>
        private int m_refillHeartCoinPrice => GameConstants.GetInt("HEART_COST");

        /// <summary>
        /// Keeps more than one ProcessBackButton coroutine from running at once; the coroutine
        /// clears it when it finishes.
        /// </summary>
        private bool backButtonProcessing = false;

        /// <summary>
        /// Kept so that the confirm and cancel handlers unsubscribe from the same exit popup
        /// instance they were attached to.
        /// </summary>
        private ExitPopup m_exitPopup;
        private CoinCountHud m_coinCountHud;
        private LannodexComingSoonPopup m_comingSoonPopup;
        /// <summary>
        /// Kept so that a play attempt can remove HandleGameplayRequested from this popup's
        /// ConfirmEvent once it gets past the early checks.
        /// </summary>
        private BubbleShooter.ConfirmPopup m_ftuePlayPopup;

        /// <summary>
        /// Passed to PlayLevel on both the regular and the infinity play paths.
        /// </summary>
        private const string gameplaySceneName = "LannodexGameplay";

        #endregion

        #region HUD Public Properties

        public PapaQuestHUD papaQuestHud => m_papapQuestHud;
        public MissionGoalHud MissionGoalRef => m_missionGoalHud;
        public MissionService MissionServiceRef => m_missionService;
        public SeasonalEventHUD seasonalEventHud => m_seasonalEventHud;
        public ChallengeModeHUD challengeModeHud => m_challengeModeHud;
        public LannodexMinimapEventHUD minimapHud => m_minimapHud;
        public RewardsSequenceHud rewardSequenceHud => m_rewardSequenceHud;
        public IconDatabase IconDB => m_iconDatabase;
        public MivilinDatabase MivilinDB => m_mivilinDatabase;
        public PlacematPresenter PlacematPresenterRef => m_placematPresenter;
        public Transform MivilinPlacematPositionTransform => m_mivilinPlacementPosition;
        /// <summary>
        /// Searches the scene for the attachment on first use and caches it. Unity's overloaded
        /// null check also repeats the search if the cached object has been destroyed.
        /// </summary>
        private RewardedVideoAttachment rewardedVideoAttachment
        {
            get
            {
                if (m_rewardedVideoAttachment == null) {
                    m_rewardedVideoAttachment = FindObjectOfType<RewardedVideoAttachment>();
                }
                return m_rewardedVideoAttachment;
            }
        }

        #endregion

        #region Public Properties
        public bool IsGameLaunching => m_isGameLaunching;

        #endregion

        #region Unity Lifecycle

        /// <summary>
        /// Creates the coin HUD in Awake because OnEnable, which Unity runs before Start,
        /// subscribes to the instance's CoinShopRequested.
        /// </summary>
        private void Awake()
        {
            m_coinCountHud = Instantiate(m_coinCountPrefab, m_coinCountParent, false);
        }

        private void Start()
        {
            // A pending leaderboard flag is cleared before the delayed open is started, so a later
            // scene load does not reopen the leaderboard.
            if (LeaderboardUserInfoData.PrefSetForSceneChange()) {
                LeaderboardUserInfoData.ClearPrefForSceneChange();
                StartCoroutine(WaitThenOpenLeaderboard());
            }

            m_coinCountHud.inventory = m_inventory;
            // highestLevelCompletedIndex is 0-based, so +1 is the number of the last completed
            // level and +2 is the next level's number. For example, index 4 (level 5 done) gives
            // 6, and HandleGameplayRequested later stores levelIndex 6 - 1 = 5.
            m_playButtonHud.level = saveService.playerData.highestLevelCompletedIndex + 2;
            zdkUI = FindObjectOfType<ZDKUI>();
            m_facebookLoginFlowController = new FacebookLoginFlowController();

            // The goal HUD stays hidden until UpdateMissionGoalHud decides there is a mission to
            // show.
            if (m_missionGoalHud) {
                m_missionGoalHud.gameObject.SetActive(false);
            }
            HideMissionCompleteHud();

            // Runs last so the badge is first drawn from the inbox's current contents and then
            // refreshed when the fetch completes.
            InitializeInbox();
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.O)) {
                HandleNewDailyGiftRequested();
            }

            // GetKeyUp fires once per release. In Unity, Escape is also what the Android back
            // button reports.
            if (Input.GetKeyUp(KeyCode.Escape)) {
                OnBackButton();
            }
        }

        #endregion

        /// <summary>
        /// Hides the goal HUD when there is no current mission or when the mission has one excluded
        /// id. Otherwise it shows the icon of the character the mission unlocks and the level
        /// number that unlocks it.
        /// </summary>
        public void UpdateMissionGoalHud()
        {
            var missionInfo = m_missionService.GetCurrentMissionInfo();
            var showHud = missionInfo != null;

            if (missionInfo != null && missionInfo.missionId == "FindSmurfette") {
                showHud = false;
            }

            // The icon is found in two steps: the character id gives a bubble icon name in the
            // character database, and that name is looked up in the icon database.
            if (showHud) {
                var mivilinId = missionInfo.unlocksMivilinId;
                var iconName = m_mivilinDatabase.GetBubbleIconName(mivilinId);
                var icon = m_iconDatabase.GetIcon(iconName);

                var unlockLevel = missionInfo.mivilinUnlockLevelNumber;

                m_missionGoalHud.gameObject.SetActive(true);
                m_missionGoalHud.SetUI(icon, unlockLevel);
            } else {
                m_missionGoalHud.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Uses the character id stored in save data as not yet awarded, not the current mission.
        /// If no icon is found, Init is skipped and the HUD keeps whatever it showed before.
        /// </summary>
        public void ShowMissionCompleteHud(Action Callback)
        {
            if (m_missionCompleteHud) {
                m_missionCompleteHud.gameObject.SetActive(true);
                var mivilinId = saveService.playerData.missionNpcNotYetAwarded;
                var iconName = m_mivilinDatabase.GetBubbleIconName(mivilinId);
                var icon = m_iconDatabase.GetIcon(iconName);
                if (icon) {
                    m_missionCompleteHud.Init(icon);
                }

                // Removing before adding keeps one subscription for a method-group callback passed
                // again. A new lambda on each call would not equal the earlier one, so the removal
                // would not match it.
                m_missionCompleteHud.ClickEvent -= Callback;
                m_missionCompleteHud.ClickEvent += Callback;
            }            
        }

        public void HideMissionCompleteHud()
        {
            if (m_missionCompleteHud) {
                m_missionCompleteHud.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Each subscription here has a matching removal in OnDisable. The remove-then-add pairs
        /// keep a single subscription if the component is enabled again.
        /// </summary>
        private void OnEnable()
        {
            m_coinCountHud.CoinShopRequested -= HandleCoinShopRequested;
            m_coinCountHud.CoinShopRequested += HandleCoinShopRequested;

            m_heartCounter.PlusClickEvent += OnHeartCounterPlusClicked;

            m_playButtonHud.PlayGameplayRequested -= HandleGameplayRequested;
            m_playButtonHud.PlayGameplayRequested += HandleGameplayRequested;

            m_missionGoalHud.ClickEvent += OnMissionGoalHudClicked;
            m_mailButton.onClick.AddListener(OnMailButtonClicked);
        }

        private void OnDisable()
        {
            m_coinCountHud.CoinShopRequested -= HandleCoinShopRequested;
            m_heartCounter.PlusClickEvent -= OnHeartCounterPlusClicked;

            m_playButtonHud.PlayGameplayRequested -= HandleGameplayRequested;

            m_missionGoalHud.ClickEvent -= OnMissionGoalHudClicked;
            // Unity's null check is false once the Button has been destroyed, so RemoveListener is
            // skipped in that case.
            if (m_mailButton) {
                m_mailButton.onClick.RemoveListener(OnMailButtonClicked);
            }            
        }

        private void OnMissionGoalHudClicked()
        {
            OpenMissionGoalPopup();
        }

        /// <summary>
        /// Reached from the goal HUD click, and UpdateMissionGoalHud shows that HUD only when a
        /// current mission exists. missionInfo is used here without a null check.
        /// </summary>
        private void OpenMissionGoalPopup()
        {
            var popup = m_popupService.GetPopup<MissionGoalPopup>("MissionGoalPopup");

            var missionInfo = m_missionService.GetCurrentMissionInfo();
            var mivilinId = missionInfo.unlocksMivilinId;
            var iconName = m_mivilinDatabase.GetBubbleIconName(mivilinId);
            var icon = m_iconDatabase.GetIcon(iconName);
            var unlockLevel = missionInfo.mivilinUnlockLevelNumber;

            popup.SetGoalLevel(unlockLevel);
            popup.SetRewardSprite(icon);
            popup.ConfirmEvent += OnMissionGoalPopupConfirmClicked;
            m_popupService.OpenAndGoToFrontOfQueue(popup);
        }

        private void OnMissionGoalPopupConfirmClicked()
        {
            CloseMissionGoalPopup();
        }

        /// <summary>
        /// Fetches the popup by the same name used to open it and removes the confirm handler added
        /// in OpenMissionGoalPopup.
        /// </summary>
        private void CloseMissionGoalPopup()
        {
            var popup = m_popupService.GetPopup<MissionGoalPopup>("MissionGoalPopup");
            popup.ConfirmEvent -= OnMissionGoalPopupConfirmClicked;
            m_popupService.ClosePopup(popup);
        }

        public void PlayCoinCollectAnim()
        {
            m_coinCountHud.PlayCoinCollectAnim();
        }

        /// <summary>
        /// Confirming this popup goes straight into HandleGameplayRequested. That method removes
        /// the subscription itself once the input lock, max-level and in-app message checks have
        /// passed.
        /// </summary>
        public void OpenFTUEPlayButtonPopup()
        {
            m_ftuePlayPopup = m_popupService.GetPopup<BubbleShooter.ConfirmPopup>("PressPlayFTUE");
            m_ftuePlayPopup.ConfirmEvent += HandleGameplayRequested;
            m_popupService.OpenAndCloseOthers(m_ftuePlayPopup);
        }

        /// <summary>
        /// The whole body is in a try block, so any exception while opening the store is logged and
        /// does not propagate out of the HUD's click event.
        /// </summary>
        public void HandleCoinShopRequested()
        {
            try {
                // A locked OTHER input blocks the store and leaves a log line with the current
                // allowed inputs.
                if (BubbleShooter.InputLocker.IsLocked(InputLocker.Inputs.OTHER)) {
                    LogIt.Log(this, $"Blocked coin shop because InputLocker.allowedInputs: {InputLocker.allowedInputs}");
                    return;
                }

                if (m_popupService == null) {
                    LogIt.Error(this, "null m_popupService");
                    return;
                }

                var coinStorePopup = m_popupService.GetPopup<CoinStorePopup>("CoinStorePopup");
                if (coinStorePopup == null) {
                    LogIt.Error(this, "Received a null CoinStorePopup from the m_popupService.");
                    return;
                }

                // ClearListeners drops handlers left by any earlier route into the store,
                // including the heart routes, before the three handlers for the plain store are
                // attached.
                coinStorePopup.ClearListeners();
                coinStorePopup.inventory = m_inventory;
                coinStorePopup.CloseEvent -= CloseCoinStorePopup;
                coinStorePopup.CloseEvent += CloseCoinStorePopup;
                coinStorePopup.PurchaseSuccessful -= HandlePurchaseSuccessful;
                coinStorePopup.PurchaseSuccessful += HandlePurchaseSuccessful;
                coinStorePopup.PurchaseFailed -= HandlePurchaseFailed;
                coinStorePopup.PurchaseFailed += HandlePurchaseFailed;

                // Reset before opening, so a close after this opening reports a close without
                // purchase unless a success handler has run.
                didMakePurchaseInCoinStore = false;
                m_popupService.OpenAndCloseOthers(coinStorePopup);
                Sony.Analytics.Store_Event(StoreEffectorEnum.OPEN, null, 0, null);

                // The in-app message request gets the player's coin count when save data is
                // present and an empty dictionary otherwise.
                Dictionary<string, string> data = new Dictionary<string, string>();
                if (saveService != null && saveService.playerData != null) {
                    data["coins"] = saveService.playerData.GetCoins().ToString();
                }
                Sony.IAM.Request("iam.shop.opened", data, null);
            } catch (Exception e) {
                LogIt.Error(this, $"Received {e}: {e.Message}");
            }
        }

        /// <summary>
        /// Sends analytics purchase and close events, the purchase with the coin quantity
        /// configured for the product id, then replaces the store with the success popup.
        /// </summary>
        private void HandlePurchaseSuccessful(string iapId)
        {
            // the popup will inform this class when the inventory has been updated, so don't update the inventory here
            didMakePurchaseInCoinStore = true;
            Sony.Analytics.Store_Event(StoreEffectorEnum.PURCHASE, iapId, GameConstants.GetCoinQuantityForIap(iapId), null);
            Sony.Analytics.Store_Event(StoreEffectorEnum.CLOSE, iapId, 0, null);
            // The flag above must already be true here, because CloseCoinStorePopup sends the
            // closed-without-purchase events whenever it is false.
            CloseCoinStorePopup();
            OpenPurchaseSuccessPopup(iapId);
        }

        /// <summary>
        /// The coin amount shown comes from the config for the product id. A zero or negative
        /// amount is logged but the popup still opens with that value.
        /// </summary>
        private void OpenPurchaseSuccessPopup(string iapId)
        {
            var purchasePopup = m_popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
            purchasePopup.CloseEvent -= CloseCoinPurchaseSuccessPopup;
            purchasePopup.CloseEvent += CloseCoinPurchaseSuccessPopup;

            var coinQuantity = GameConstants.GetCoinQuantityForIap(iapId);
            if (coinQuantity <= 0) {
                LogIt.Error(this, $"coinQuantity is {coinQuantity} for iapId {iapId}");
            }

            purchasePopup.quantity = coinQuantity;
            purchasePopup.productIcon = m_iconDatabase.GetIcon(BoosterType.CoinsSingle);
            m_popupService.OpenAndCloseOthers(purchasePopup);
        }

        /// <summary>
        /// Overload for callers that already know how many coins were granted. It shares the close
        /// handler that also resets InputLocker.
        /// </summary>
        public void OpenPurchaseSuccessPopup(int quantityRewarded)
        {
            var purchasePopup = m_popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
            purchasePopup.CloseEvent -= CloseCoinPurchaseSuccessPopup;
            purchasePopup.CloseEvent += CloseCoinPurchaseSuccessPopup;

            purchasePopup.quantity = quantityRewarded;
            purchasePopup.productIcon = m_iconDatabase.GetIcon(BoosterType.CoinsSingle);
            m_popupService.OpenAndCloseOthers(purchasePopup);
        }

        private void CloseCoinPurchaseSuccessPopup()
        {
            var purchasePopup = m_popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
            purchasePopup.CloseEvent -= CloseCoinPurchaseSuccessPopup;
            m_popupService.ClosePopup(purchasePopup);
            InputLocker.Reset();
        }

        /// <summary>
        /// Reuses the purchase success popup with its own close handler, which does not reset
        /// InputLocker. The booster reward is added to the inventory when the popup opens, so
        /// closing it does not affect the grant.
        /// </summary>
        public void OpenBoosterGrantedPopup(BoosterType rewardType, int rewardAmount)
        {
            var purchasePopup = m_popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
            purchasePopup.CloseEvent -= CloseBoosterGrantedPopup;
            purchasePopup.CloseEvent += CloseBoosterGrantedPopup;

            purchasePopup.quantity = rewardAmount;
            purchasePopup.productIcon = m_iconDatabase.GetIcon(rewardType);
            m_popupService.OpenAndCloseOthers(purchasePopup);
            saveService.playerData.boosterInventory.Add(rewardType, rewardAmount);
        }

        private void CloseBoosterGrantedPopup()
        {
            var popup = m_popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
            popup.CloseEvent -= CloseBoosterGrantedPopup;
            m_popupService.ClosePopup(popup);
        }

        /// <summary>
        /// Sends the analytics FAIL event and closes the store before showing the failure popup.
        /// didMakePurchaseInCoinStore stays false, so the store close also reports a close without
        /// purchase.
        /// </summary>
        private void HandlePurchaseFailed(string iapId, string failReason)
        {
            LogIt.Log($"CollectionHudManager was told that purchasing iapId {iapId} failed because {failReason}");
            Sony.Analytics.Store_Event(StoreEffectorEnum.FAIL, iapId, GameConstants.GetCoinQuantityForIap(iapId), null);
            CloseCoinStorePopup();
            OpenPurchaseFailedPopup();
        }

        public void OpenPurchaseFailedPopup()
        {
            var purchasePopup = m_popupService.GetPopup<ExtraClosePopup>("PurchaseFailPopup");
            purchasePopup.CloseEvent -= ClosePurchaseFailedPopup;
            purchasePopup.CloseEvent += ClosePurchaseFailedPopup;
            m_popupService.OpenAndCloseOthers(purchasePopup);
        }

        private void ClosePurchaseFailedPopup()
        {
            var popup = m_popupService.GetPopup<ExtraClosePopup>("PurchaseFailPopup");
            popup.CloseEvent -= ClosePurchaseFailedPopup;
            m_popupService.ClosePopup(popup);
            InputLocker.Reset();
        }

        /// <summary>
        /// Refuses to close while the store reports a transaction in progress and leaves all
        /// handlers attached in that case.
        /// </summary>
        private void CloseCoinStorePopup()
        {
            var coinStorePopup = m_popupService.GetPopup<CoinStorePopup>("CoinStorePopup");
            if (coinStorePopup.isInTransaction) {
                LogIt.Error(this, "Should not be able to request closing the CoinStorePopup while a transaction is occuring.");
                return;
            }

            // The store may have been opened through the plain, no-hearts or heart refill route,
            // so the handlers of all of them are removed whichever route was used.
            coinStorePopup.CloseEvent -= CloseCoinStorePopup;
            coinStorePopup.CloseEvent -= HandleCoinStoreNoHeartsCloseEvent;
            coinStorePopup.CloseEvent -= HandleCoinStoreBuyHeartRefillCloseEvent;
            coinStorePopup.PurchaseSuccessful -= HandlePurchaseSuccessful;
            coinStorePopup.PurchaseFailed -= HandlePurchaseFailed;

            m_popupService.ClosePopup(coinStorePopup);
            Sony.Deeplinks.deeplinkPopupOpen = false;
            if (!didMakePurchaseInCoinStore) {
                Sony.IAM.Request("iam.shop.closedWithoutPurchase", null, null);
                Sony.Analytics.Store_Event(StoreEffectorEnum.CLOSE, null, 0, null);
            }
        }

        public void DisableMissionsPlayButton()
        {
            m_playButtonHud.DisableButton();
        }

        /// <summary>
        /// The checks run in a fixed order: input lock, then the max level (shows "coming soon"
        /// before any heart check), then an active in-app message (ignored silently), then hearts.
        /// </summary>
        public void HandleGameplayRequested()
        {
            if (InputLocker.IsLocked(InputLocker.Inputs.PLAY_LEVEL)) {
                return;
            }

            // For example, with a MaxLevelNumber of 300, a play button level of 301 opens the
            // coming soon popup and nothing is launched.
            if (m_playButtonHud.level > MaxPlayableLevel.MaxLevelNumber) {
                m_comingSoonPopup = m_popupService.GetPopup<LannodexComingSoonPopup>("ComingSoonPopup");
                m_comingSoonPopup.CloseEvent -= HandleCloseComingSoonEvent;
                m_comingSoonPopup.CloseEvent += HandleCloseComingSoonEvent;
                m_popupService.OpenAndCloseOthers(m_comingSoonPopup);
                return;
            }

            if (Sony.IAM.InAppMessageStatus != Sony.IAMState.INACTIVE) {
                return;
            }

            if (m_ftuePlayPopup != null) {
                m_ftuePlayPopup.ConfirmEvent -= HandleGameplayRequested;
            }

            // Unlimited hearts allow play even with zero hearts remaining. The configuration
            // stores the 0-based index, so level 6 becomes levelIndex 5.
            if (m_heartService.heartsRemaining > 0 || m_heartService.isUnlimitedHeartsActive) {
                GoingToGameplayStarted?.Invoke();
                m_isGameLaunching = true;
                BaseGameInitializer.SetLevelConfiguration("levelIndex", m_playButtonHud.level - 1);
                BaseGameInitializer.SetLevelConfiguration("isInfinity", false);
                BaseGameInitializer.SetLevelConfiguration("isMiniMapLevel", false);
                // Saves before PlayLevel so the state is written before the scene changes.
                if (saveService != null) {
                    saveService.Save();
                }
                BaseGameInitializer.PlayLevel(gameplaySceneName: gameplaySceneName);
                Sony.Analytics.Basic_Event("collection_play");
                Sony.Analytics.BeginTrackLoadTime(LoadTimeTrackType.COLLECTION_GAME);
            } else {
                OpenNoHeartsPopup();
                Sony.Analytics.Basic_Event("collection_play_noHearts");
            }
        }

        /// <summary>
        /// Infinity play path. It has no max-level or in-app message check, and it picks and saves
        /// the infinity level before it checks hearts.
        /// </summary>
        public void HandleHeftysChallengeGameplayRequested()
        {
            if (InputLocker.IsLocked(InputLocker.Inputs.PLAY_LEVEL)) {
                return;
            }

            if (m_ftuePlayPopup != null) {
                m_ftuePlayPopup.ConfirmEvent -= HandleGameplayRequested;
            }

            // The played list is passed by ref, so GetInfinityLevel can update it in save data
            // directly. A null result stops the launch after logging.
            var infLevelData = InfinityModeLevelDatabase.GetInfinityLevel(
                saveService.playerData.highestInfinityLevelCompleted,
                ref saveService.playerData.infinityLevelsPlayed,
                saveService.playerData.currentInfinityLevelInfo);
            if (infLevelData == null) {
                LogIt.Error("CollectionHudManager", "Infinity Leveldata is null");
                return;
            }

            // The chosen level info is taken from the database's loaded info and saved, so the
            // selection persists even if the heart check below fails.
            saveService.playerData.currentInfinityLevelInfo = InfinityModeLevelDatabase.loadedInfinityLevelInfo;
            saveService.Save();

            if (m_heartService.heartsRemaining > 0 || m_heartService.isUnlimitedHeartsActive) {
                GoingToGameplayStarted?.Invoke();
                BaseGameInitializer.SetLevelConfiguration("isInfinity", true);
                BaseGameInitializer.SetLevelConfiguration("isMiniMapLevel", false);
                // Here levelIndex is the highest completed index itself, not the next level's
                // index as on the regular play path.
                BaseGameInitializer.SetLevelConfiguration("levelIndex", saveService.playerData.highestLevelCompletedIndex);
                BaseGameInitializer.PlayLevel(gameplaySceneName: gameplaySceneName);
                Sony.Analytics.Basic_Event("collection_play");
            } else {
                OpenNoHeartsPopup();
                Sony.Analytics.Basic_Event("collection_play_noHearts");
            }
        }

        private void HandleCloseComingSoonEvent()
        {
            m_comingSoonPopup.CloseEvent -= HandleCloseComingSoonEvent;
            m_popupService.ClosePopup(m_comingSoonPopup);
        }

        /// <summary>
        /// Builds a new Facebook handler on each open. The handler captures this popup instance: it
        /// logs out a logged-in user, and otherwise it locks the popup and runs the shared login
        /// flow.
        /// </summary>
        public void OpenNoHeartsPopup()
        {
            var noHeartsPopup = m_popupService.GetPopup<NoHeartsPopup>("NoHeartsPopup");
            Action facebookLoginClicked = ()=>
            {
                if (FbService.instance.IsLoggedIn) {
                    FbService.instance.LogOut();
                } else {
                    noHeartsPopup.interactable = false;
                    Action<FacebookLoginFlowController> finish = null;
                    finish = (controller) => {
                        // Unsubscribes on finish so a later login flow does not also run this.
                        m_facebookLoginFlowController.FinishEvent -= finish;
                        noHeartsPopup.interactable = true;
                        // On a successful login the popup's listeners are cleared and the active
                        // scene is reloaded. On failure the popup is only made interactive again.
                        if (controller.isFacebookLoginSuccessful) {
                            noHeartsPopup.ClearListeners();
                            LoadingScreen.LoadLevel(SceneManager.GetActiveScene().name);
                        }
                    };

                    m_facebookLoginFlowController.FinishEvent -= finish;
                    m_facebookLoginFlowController.FinishEvent += finish;
                    m_facebookLoginFlowController.StartFlow();
                }
            };

            // The handler from the previous open is removed by reference before the new one is
            // stored and added, so the event keeps one Facebook handler.
            noHeartsPopup.FacebookButtonClickedEvent -= m_noHeartsFacebookLoginClicked;
            m_noHeartsFacebookLoginClicked = facebookLoginClicked;
            noHeartsPopup.FacebookButtonClickedEvent += facebookLoginClicked;

            noHeartsPopup.ConfirmEvent -= HandleNoHeartsConfirmHeartSale;
            noHeartsPopup.ConfirmEvent += HandleNoHeartsConfirmHeartSale;

            noHeartsPopup.CancelEvent -= HandleNoHeartsCancelEvent;
            noHeartsPopup.CancelEvent += HandleNoHeartsCancelEvent;

            // The popup gets a delegate rather than a string so it can ask for the remaining time
            // whenever it redraws.
            noHeartsPopup.prettyHeartTimerDelegate = PrettyHeartTime;
            noHeartsPopup.playerCoinCount = m_inventory.coinCount;
            noHeartsPopup.EarnedFacebookIncent = saveService.playerData.earnedFacebookIncent;

            m_popupService.OpenAndCloseOthers(noHeartsPopup);

            // The video button is attached only when an out-of-hearts video is ready.
            // CloseNoHeartsPopup detaches it and removes the watched handler.
            if (Sony.Advertising.IsVideoReadyAndAvailable(Sony.AdLocation.OUTOFHEARTS)) {
                rewardedVideoAttachment.onVideoWatched += HandleRewardedVideoWatched;
                rewardedVideoAttachment.placement = Sony.AdLocation.OUTOFHEARTS;
                rewardedVideoAttachment.Attach(noHeartsPopup.attachPoint, "HEART");
            }
        }

        /// <summary>
        /// Set by the video-watched handler just before it calls the confirm handler, so that call
        /// grants one heart instead of charging coins. The confirm handler clears it afterwards.
        /// </summary>
        private bool isRewardingFreeHeart = false;

        private void HandleRewardedVideoWatched()
        {
            isRewardingFreeHeart = true;
            HandleNoHeartsConfirmHeartSale();
        }

        private void HandleNoHeartsCancelEvent()
        {
            CloseNoHeartsPopup();
        }

        private void CloseNoHeartsPopup()
        {
            var noHeartsPopup = m_popupService.GetPopup<NoHeartsPopup>("NoHeartsPopup");
            noHeartsPopup.ConfirmEvent -= HandleNoHeartsConfirmHeartSale;
            noHeartsPopup.CancelEvent -= HandleNoHeartsCancelEvent;
            noHeartsPopup.prettyHeartTimerDelegate = null;
            rewardedVideoAttachment.onVideoWatched -= HandleRewardedVideoWatched;
            rewardedVideoAttachment.Detach();
            m_popupService.ClosePopup(noHeartsPopup);
        }

        /// <summary>
        /// Closes the no-hearts popup first, which also detaches the video button. For example,
        /// with a price of 900 and 500 coins (no video), the store opens; with 1000 coins, 900 are
        /// removed and the hearts are filled.
        /// </summary>
        private void HandleNoHeartsConfirmHeartSale()
        {
            CloseNoHeartsPopup();

            // The store branch is reached only when the free-heart flag is false, so the flag
            // never needs clearing on that path.
            if (m_inventory.coinCount < m_refillHeartCoinPrice && !isRewardingFreeHeart) {
                OpenCoinStorePopupForNoHearts();
                Sony.IAM.Request("iam.shop.noCoinsPopup", null, null);
            } else {
                if (!isRewardingFreeHeart) {
                    Sony.Analytics.Lives_Event(LifeEffector.PURCHASED);
                    MivilinInventory.RemoveCoins(m_refillHeartCoinPrice, CoinEffector.BUYHEARTS);
                    m_heartService.FillHearts();
                } else {
                    Sony.Analytics.Lives_Event(LifeEffector.VIDEO);
                    m_heartService.AddHeart();
                }
                isRewardingFreeHeart = false;
                saveService.Save();
            }
        }

        /// <summary>
        /// Checks reachability first. With no internet, the generic no-internet event fires and the
        /// store is not opened.
        /// </summary>
        private void OpenCoinStorePopupForNoHearts()
        {
            try {
                var reachability = Application.internetReachability;
                var noInternet = reachability == NetworkReachability.NotReachable;
                LogIt.Log($"{Time.frameCount} Got noInternet: {noInternet}. internetReachability: {reachability}. ConstantsLoaded: {GameConstants.ConstantsLoaded}");
                if (noInternet) {
                    NetworkServiceErrorHandler.CallGenericNoInternetEvent(null);
                    return;
                }

                if (m_popupService == null) {
                    LogIt.Error(this, "OpenCoinStorePopupForNoHearts received a null m_popupService");
                    return;
                }

                var coinStorePopup = m_popupService.GetPopup<CoinStorePopup>("CoinStorePopup");
                if (coinStorePopup == null) {
                    LogIt.Error(this, "Received a null coinStorePopup from the m_popupService.");
                    return;
                }

                // Closing the store on this route reopens the no-hearts popup, and purchases go to
                // the no-hearts success and failure handlers.
                coinStorePopup.CloseEvent -= HandleCoinStoreNoHeartsCloseEvent;
                coinStorePopup.CloseEvent += HandleCoinStoreNoHeartsCloseEvent;
                coinStorePopup.inventory = m_inventory;
                coinStorePopup.PurchaseFailed -= HandleCoinStoreNoHeartsPurchaseFailed;
                coinStorePopup.PurchaseFailed += HandleCoinStoreNoHeartsPurchaseFailed;
                coinStorePopup.PurchaseSuccessful -= HandleCoinStoreNoHeartsPurchaseSuccessful;
                coinStorePopup.PurchaseSuccessful += HandleCoinStoreNoHeartsPurchaseSuccessful;
                didMakePurchaseInCoinStore = false;
                m_popupService.OpenAndCloseOthers(coinStorePopup);

                var playerData = new Dictionary<string, string>();
                if (saveService != null && saveService.playerData != null) {
                    playerData["coins"] = saveService.playerData.GetCoins().ToString();
                }
                Sony.IAM.Request("iam.shop.opened_noHearts", playerData, null);
            } catch (Exception e) {
                LogIt.Error(this, $"OpenCoinStorePopupForNoHearts received {e}: {e.Message}");
            }
        }

        /// <summary>
        /// Same as the no-hearts route except the close handler reopens the heart refill popup and
        /// the in-app message request uses a different event name. Success and failure handlers are
        /// shared with the no-hearts route.
        /// </summary>
        private void OpenCoinStorePopupForHeartRefill()
        {
            try {
                var reachability = Application.internetReachability;
                var noInternet = reachability == NetworkReachability.NotReachable;
                LogIt.Log($"{Time.frameCount} Got noInternet: {noInternet}. internetReachability: {reachability}. ConstantsLoaded: {GameConstants.ConstantsLoaded}");
                if (noInternet) {
                    NetworkServiceErrorHandler.CallGenericNoInternetEvent(null);
                    return;
                }

                if (m_popupService == null) {
                    LogIt.Error(this, "OpenCoinStorePopupForNoHearts received a null m_popupService");
                    return;
                }

                var coinStorePopup = m_popupService.GetPopup<CoinStorePopup>("CoinStorePopup");
                if (coinStorePopup == null) {
                    LogIt.Error(this, "Received a null coinStorePopup from the m_popupService.");
                    return;
                }

                coinStorePopup.CloseEvent -= HandleCoinStoreBuyHeartRefillCloseEvent;
                coinStorePopup.CloseEvent += HandleCoinStoreBuyHeartRefillCloseEvent;
                coinStorePopup.inventory = m_inventory;
                coinStorePopup.PurchaseFailed -= HandleCoinStoreNoHeartsPurchaseFailed;
                coinStorePopup.PurchaseFailed += HandleCoinStoreNoHeartsPurchaseFailed;
                coinStorePopup.PurchaseSuccessful -= HandleCoinStoreNoHeartsPurchaseSuccessful;
                coinStorePopup.PurchaseSuccessful += HandleCoinStoreNoHeartsPurchaseSuccessful;
                didMakePurchaseInCoinStore = false;
                m_popupService.OpenAndCloseOthers(coinStorePopup);

                var playerData = new Dictionary<string, string>();
                if (saveService != null && saveService.playerData != null) {
                    playerData["coins"] = saveService.playerData.GetCoins().ToString();
                }
                Sony.IAM.Request("iam.shop.opened_buyhearts", playerData, null);
            } catch (Exception e) {
                LogIt.Error(this, $"OpenCoinStorePopupForNoHearts received {e}: {e.Message}");
            }
        }

        /// <summary>
        /// Sets the purchase flag before closing the store so no close-without-purchase events are
        /// sent. The coin success popup then replaces the store.
        /// </summary>
        private void HandleCoinStoreNoHeartsPurchaseSuccessful(string iapKey)
        {
            didMakePurchaseInCoinStore = true;
            CloseCoinStorePopup();
            OpenPurchaseSuccessPopup(iapKey);
        }

        private void HandleCoinStoreNoHeartsPurchaseFailed(string iapId, string failReason)
        {
            OpenPurchaseFailedPopup();
        }

        /// <summary>
        /// Reopening the no-hearts popup reads m_inventory.coinCount again, so it shows the coin
        /// count after any store purchase.
        /// </summary>
        private void HandleCoinStoreNoHeartsCloseEvent()
        {
            CloseCoinStorePopup();
            OpenNoHeartsPopup();
        }

        private void HandleCoinStoreBuyHeartRefillCloseEvent()
        {
            CloseCoinStorePopup();
            OpenBuyHeartRefillPopup();
        }

        /// <summary>
        /// Returns "MAX" when the heart service reports no time until the next heart; otherwise it
        /// formats the remaining time.
        /// </summary>
        private string PrettyHeartTime()
        {
            if (m_heartService.timeUntilNextHeart != null) {
                return m_heartService.timeUntilNextHeart.Value.ToPrettyString();
            }
            return "MAX";
        }

        #region Buy Hearts

        /// <summary>
        /// An active unlimited hearts event takes priority over an active unlimited hearts booster.
        /// The refill popup opens only when neither is active.
        /// </summary>
        private void OnHeartCounterPlusClicked()
        {
            if (m_heartService.isUnlimitedHeartsEventActive) {
                OpenUnlimitedHeartsEventPopup();
            } else if (m_heartService.isUnlimitedHeartsBoosterActive) {
                OpenUnlimitedHeartsBoosterPopup();
            } else {
                OpenBuyHeartRefillPopup();
            }
        }

        private void OpenUnlimitedHeartsBoosterPopup()
        {
            var popup = m_popupService.GetPopup<UnlimitedHeartsBoosterPopup>("UnlimitedHeartsBoosterPopup");
            popup.Init(m_heartService);
            popup.ConfirmEvent += OnUnlimitedHeartsBoosterPopupConfirmClicked;
            m_popupService.OpenAndGoToFrontOfQueue(popup);
        }

        private void OnUnlimitedHeartsBoosterPopupConfirmClicked()
        {
            CloseUnlimitedHeartsBoosterPopup();
        }

        private void CloseUnlimitedHeartsBoosterPopup()
        {
            var popup = m_popupService.GetPopup<UnlimitedHeartsBoosterPopup>("UnlimitedHeartsBoosterPopup");
            popup.ConfirmEvent -= OnUnlimitedHeartsBoosterPopupConfirmClicked;
            m_popupService.ClosePopup(popup);
        }

        /// <summary>
        /// Without current event data, the popup gets a 0-hour duration and the UH_EventDesc
        /// message key.
        /// </summary>
        private void OpenUnlimitedHeartsEventPopup()
        {
            var popup = m_popupService.GetPopup<UnlimitedHeartsEventPopup>("UnlimitedHeartsEventPopup");

            var eventData = UnlimitedHeartsEventManager.GetCurrentEvent();
            var duration = eventData == null ? 0 : eventData.hourDuration;
            var message = eventData == null ? "UH_EventDesc" : eventData.messageLocalizationId;

            popup.Init(m_heartService, duration, message);
            popup.ConfirmEvent += OnUnlimitedHeartsEventPopupConfirmClicked;
            m_popupService.OpenAndGoToFrontOfQueue(popup);
        }

        private void OnUnlimitedHeartsEventPopupConfirmClicked()
        {
            CloseUnlimitedHeartsEventPopup();
        }

        private void CloseUnlimitedHeartsEventPopup()
        {
            var popup = m_popupService.GetPopup<UnlimitedHeartsEventPopup>("UnlimitedHeartsEventPopup");
            popup.ConfirmEvent -= OnUnlimitedHeartsEventPopupConfirmClicked;
            m_popupService.ClosePopup(popup);
        }

        /// <summary>
        /// Opening is skipped when OTHER input is locked or when the popup service, popup or player
        /// data is missing. Any exception is logged instead of thrown.
        /// </summary>
        private void OpenBuyHeartRefillPopup()
        {
            try {
                if (InputLocker.IsLocked(InputLocker.Inputs.OTHER)) {
                    return;
                }

                if (m_popupService == null) {
                    LogIt.Error(this, "OpenBuyHeartRefillPopup has a null m_popupService");
                    return;
                }

                var buyHeartPopup = m_popupService.GetPopup<BuyHeartRefillPopup>("BuyHeartRefillPopup");
                if (buyHeartPopup == null) {
                    LogIt.Error(this, $"OpenBuyHeartRefullPopup received a null {buyHeartPopup}");
                    return;
                }

                if (saveService == null || saveService.playerData == null) {
                    LogIt.Error(this, "OpenBuyHeartRefullPopup could not find any playerData");
                    return;
                }

                // Same login handler shape as in OpenNoHeartsPopup, bound to this popup instance:
                // log out if logged in; otherwise lock the popup, run the flow, unlock, and reload
                // the scene on success.
                Action facebookLoginClicked = () => {
                    if (FbService.instance.IsLoggedIn) {
                        FbService.instance.LogOut();
                    } else {
                        buyHeartPopup.interactable = false;

                        Action<FacebookLoginFlowController> finish = null;
                        finish = (controller) => {
                            // Unsubscribes on finish so a later login flow does not also run this.
                            m_facebookLoginFlowController.FinishEvent -= finish;
                            buyHeartPopup.interactable = true;
                            if (controller.isFacebookLoginSuccessful) {
                                buyHeartPopup.ClearListeners();
                                LoadingScreen.LoadLevel(SceneManager.GetActiveScene().name);
                            }
                        };

                        m_facebookLoginFlowController.FinishEvent -= finish;
                        m_facebookLoginFlowController.FinishEvent += finish;
                        m_facebookLoginFlowController.StartFlow();
                    }
                };

                // Swaps out the previous Facebook handler by its stored reference, so repeated
                // opens leave one handler on the event.
                buyHeartPopup.FacebookButtonClickedEvent -= m_buyHeartRefillFacebookLoginClicked;
                m_buyHeartRefillFacebookLoginClicked = facebookLoginClicked;
                buyHeartPopup.FacebookButtonClickedEvent += facebookLoginClicked;

                buyHeartPopup.ConfirmEvent -= AttemptBuyHearts;
                buyHeartPopup.ConfirmEvent += AttemptBuyHearts;

                buyHeartPopup.RequestEvent -= HandleHeartRefillRequestClicked;
                buyHeartPopup.RequestEvent += HandleHeartRefillRequestClicked;

                buyHeartPopup.SendEvent -= HandleHeartRefillSendClicked;
                buyHeartPopup.SendEvent += HandleHeartRefillSendClicked;

                buyHeartPopup.AcceptEvent -= HandleHeartRefillAcceptClicked;
                buyHeartPopup.AcceptEvent += HandleHeartRefillAcceptClicked;

                buyHeartPopup.CancelEvent -= CloseBuyHeartRefillPopup;
                buyHeartPopup.CancelEvent += CloseBuyHeartRefillPopup;

                // The coins, the heart price and the Facebook incentive flag are read fresh on
                // every open.
                buyHeartPopup.UpdatePopupData(saveService.playerData.GetCoins(), GameConstants.GetInt("HEART_COST"), saveService.playerData.earnedFacebookIncent);
                m_popupService.OpenAndCloseOthers(buyHeartPopup);
            } catch (Exception e) {
                LogIt.Error(this, $"OpenBuyHeartRefillPopup received {e}: {e}");
            }
        }

        /// <summary>
        /// Removes every handler added on open except the Facebook one, which the next open
        /// replaces through m_buyHeartRefillFacebookLoginClicked.
        /// </summary>
        private void CloseBuyHeartRefillPopup()
        {
            var buyHeartPopup = m_popupService.GetPopup<BuyHeartRefillPopup>("BuyHeartRefillPopup");
            buyHeartPopup.AcceptEvent -= HandleHeartRefillAcceptClicked;
            buyHeartPopup.SendEvent -= HandleHeartRefillSendClicked;
            buyHeartPopup.RequestEvent -= HandleHeartRefillRequestClicked;
            buyHeartPopup.ConfirmEvent -= AttemptBuyHearts;
            buyHeartPopup.CancelEvent -= CloseBuyHeartRefillPopup;
            m_popupService.ClosePopup(buyHeartPopup);
        }

        /// <summary>
        /// The fullness check uses the saved heart count. The refill amount is based on the heart
        /// service's count.
        /// </summary>
        private void AttemptBuyHearts()
        {
            if (saveService.playerData.hearts >= m_heartService.maxHearts) {
                LogIt.Log("Player already has max hearts. No need to refill");
                CloseBuyHeartRefillPopup();
                return;
            }

            var heartCost = GameConstants.GetInt("HEART_COST");
            if (m_inventory.coinCount >= heartCost) {
                MivilinInventory.RemoveCoins(heartCost, CoinEffector.BUYHEARTS);
                // Adds only the missing hearts but charges the full HEART_COST. For example, with
                // max 5 and 2 remaining, 3 hearts are added one at a time.
                var heartReward = Mathf.Min(m_heartService.maxHearts, m_heartService.maxHearts - m_heartService.heartsRemaining);
                for (var i = 0; i < heartReward; i++) {
                    m_heartService.AddHeart();
                }
                saveService.Save();
                CloseBuyHeartRefillPopup();
                OpenPurchaseSuccessForHeartsPopup(heartReward);
            } else {
                LogIt.Warn("Not enough coins! Need to show coin store popup!");
                OpenCoinStorePopupForHeartRefill();
            }
        }

        /// <summary>
        /// Asks friends for hearts only when logged in to Facebook; otherwise the click does
        /// nothing.
        /// </summary>
        private void HandleHeartRefillRequestClicked()
        {
            if (FbService.instance.IsLoggedIn) {
                FbService.instance.AskFriendsForHearts();
            }
        }

        private void HandleHeartRefillSendClicked()
        {
            CloseBuyHeartRefillPopup();
            OpenSendLivesPopup();
        }

        private void HandleHeartRefillAcceptClicked()
        {
            OpenMailboxPopup();
        }
        
        /// <summary>
        /// Shows the number of hearts added with the extra-hearts icon. It shares the close handler
        /// that also resets InputLocker.
        /// </summary>
        public void OpenPurchaseSuccessForHeartsPopup(int quantityRewarded)
        {
            var purchasePopup = m_popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
            purchasePopup.CloseEvent -= CloseCoinPurchaseSuccessPopup;
            purchasePopup.CloseEvent += CloseCoinPurchaseSuccessPopup;

            purchasePopup.quantity = quantityRewarded;
            purchasePopup.productIcon = m_iconDatabase.GetIcon(BoosterType.ExtraHearts);
            m_popupService.OpenAndCloseOthers(purchasePopup);
        }

        #endregion

        #region Mailbox

        private void OnMailButtonClicked()
        {
            OpenMailboxPopup();
        }

        /// <summary>
        /// The popup reads the static inbox. Handlers are added on each open and removed in
        /// CloseMailboxPopup.
        /// </summary>
        public void OpenMailboxPopup()
        {
            var popup = m_popupService.GetPopup<MailboxPopup>("MailboxPopup");
            popup.Init(s_inbox, saveService.playerData.earnedFacebookIncent);
            popup.CloseEvent += OnMailboxPopupCloseClicked;
            popup.SendLivesClicked += OnMailboxPopupSendLivesClicked;
            popup.FacebookClickEvent += OnMailboxPopupFacebookClicked;
            popup.MailItemAcceptClickEvent += OnMailboxItemAcceptClicked;
            popup.MailItemSendClickEvent += OnMailboxItemSendClicked;

            m_popupService.OpenAndGoToFrontOfQueue(popup);
            Sony.Analytics.Basic_Event("collection_inboxOpened");
        }

        private void OnMailboxPopupCloseClicked()
        {
            CloseMailboxPopup();
        }

        private void OnMailboxPopupSendLivesClicked()
        {
            CloseMailboxPopup();
            OpenSendLivesPopup();
        }

        /// <summary>
        /// A logged-in click logs out. Otherwise the popup is locked and the shared login flow runs
        /// with a named handler that removes itself when the flow finishes.
        /// </summary>
        private void OnMailboxPopupFacebookClicked()
        {
            if (FbService.instance.IsLoggedIn) {
                FbService.instance.LogOut();
            } else {
                var popup = m_popupService.GetPopup<MailboxPopup>("MailboxPopup");
                popup.interactable = false;

                m_facebookLoginFlowController.FinishEvent += OnFacebookMailboxLoginFlowEnd;
                m_facebookLoginFlowController.StartFlow();
            }
        }

        /// <summary>
        /// Unlocks the popup whatever the result. Only a successful login closes the mailbox and
        /// reloads the active scene.
        /// </summary>
        private void OnFacebookMailboxLoginFlowEnd(FacebookLoginFlowController controller)
        {
            m_facebookLoginFlowController.FinishEvent -= OnFacebookMailboxLoginFlowEnd;
            var popup = m_popupService.GetPopup<MailboxPopup>("MailboxPopup");
            popup.interactable = true;

            if (controller.isFacebookLoginSuccessful) {
                CloseMailboxPopup();
                LoadingScreen.LoadLevel(SceneManager.GetActiveScene().name);
            }
        }

        private void OnMailboxItemAcceptClicked(MailItem mailItem)
        {
            var popup = m_popupService.GetPopup<MailboxPopup>("MailboxPopup");

            if (m_heartService.heartsRemaining >= m_heartService.maxHearts) {
                // player already has max hearts. No need to accept the message. Keep it in the mailbox
                return;
            }

            // One accepted message gives one heart and lowers the static mailbox heart count by
            // one. The message is then deleted from the inbox and its row removed.
            m_heartService.AddHeart();
            MailboxPopup.HeartsInMailbox--;

            Sony.Analytics.Lives_Event(LifeEffector.RECEIVED);

            s_inbox.DeleteMessage(mailItem.mailId);
            popup.RemoveMailItem(mailItem);
        }

        /// <summary>
        /// The popup stays locked until the send callback runs. The callback unlocks it in every
        /// case, and the message is removed only when there is no error and the send was not
        /// cancelled.
        /// </summary>
        private void OnMailboxItemSendClicked(MailItem mailItem)
        {
            var popup = m_popupService.GetPopup<MailboxPopup>("MailboxPopup");
            popup.interactable = false;

            List<string> listOfFriendUserIds = new List<string>();
            listOfFriendUserIds.Add(mailItem.friendUserId);

            FbService.instance.SendHeartsToListOfFriends(listOfFriendUserIds, (result) => {
                popup.interactable = true;
                if (string.IsNullOrEmpty(result.Error) && !result.Cancelled) {
                    // sent successfully, so delete the mail item and update the ui
                    s_inbox.DeleteMessage(mailItem.mailId);
                    popup.RemoveMailItem(mailItem);
                }
            });
        }

        /// <summary>
        /// Marking every message read happens before the badge update, so the badge count reflects
        /// the messages just viewed.
        /// </summary>
        private void CloseMailboxPopup()
        {
            var popup = m_popupService.GetPopup<MailboxPopup>("MailboxPopup");
            popup.CloseEvent -= OnMailboxPopupCloseClicked;
            popup.SendLivesClicked -= OnMailboxPopupSendLivesClicked;
            popup.FacebookClickEvent -= OnMailboxPopupFacebookClicked;
            popup.MailItemAcceptClickEvent -= OnMailboxItemAcceptClicked;
            popup.MailItemSendClickEvent -= OnMailboxItemSendClicked;

            m_popupService.ClosePopup(popup);

            MarkInboxMessagesAsRead();
            UpdateMailboxBadge();

            Sony.Analytics.Basic_Event("collection_inboxClosed");
        }

        /// <summary>
        /// Marks every message, read or not, by its id.
        /// </summary>
        private void MarkInboxMessagesAsRead()
        {
            var inboxMessages = s_inbox.GetMessages();

            foreach(var message in inboxMessages) {
                s_inbox.MarkMessageAsRead(message.id);
            }
        }

        public void OpenSendLivesPopup()
        {
            var popup = m_popupService.GetPopup<SendLivesPopup>("SendLivesPopup");
            popup.CloseEvent += OnSendLivesPopupCloseClicked;
            m_popupService.OpenAndGoToFrontOfQueue(popup);
        }

        private void OnSendLivesPopupCloseClicked()
        {
            CloseSendLivesPopup();
        }

        private void CloseSendLivesPopup()
        {
            var popup = m_popupService.GetPopup<SendLivesPopup>("SendLivesPopup");
            popup.CloseEvent -= OnSendLivesPopupCloseClicked;
            m_popupService.ClosePopup(popup);
        }

        #endregion

        #region Leaderboards

        /// <summary>
        /// Returns silently unless the age compliance flag says the player is thirteen or over.
        /// </summary>
        public void HandleLeaderboardButtonClicked()
        {
            if (!CoppaCompliance.thirteenOrOver) {
                return;
            }
            OpenLeaderboardPopup();
            Sony.Analytics.Basic_Event("collection_leaderboard");
        }

        /// <summary>
        /// Waits four end-of-frame yields so the leaderboard opens a few frames after Start rather
        /// than during it. It goes through the button handler, so the age check and analytics still
        /// apply.
        /// </summary>
        System.Collections.IEnumerator WaitThenOpenLeaderboard()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            HandleLeaderboardButtonClicked();
        }

        private void OpenLeaderboardPopup()
        {
            var popup = m_popupService.GetPopup<LannodexLeaderboardPopup>("LeaderboardPopup");
            popup.FacebookButtonClicked += OnLeaderboardPopupFacebookButtonClicked;
            popup.CloseEvent += OnLeaderboardPopupCloseClicked;
            popup.OpenSecondLeaderBoardPopupEvent += HandleOpenLeaderBoardInfoPopupEvent;
            // The popup is initialised with the database singleton.
            popup.Init(LannodexDynamoDB.Instance);
            m_popupService.OpenAndGoToFrontOfQueue(popup);
        }

        private void OnLeaderboardPopupFacebookButtonClicked()
        {
            var popup = m_popupService.GetPopup<LannodexLeaderboardPopup>("LeaderboardPopup");
            popup.interactable = false;

            m_facebookLoginFlowController.FinishEvent += OnLeaderboardPopupFacebookLoginFlowFinished;
            m_facebookLoginFlowController.StartFlow();
        }

        private void OnLeaderboardPopupFacebookLoginFlowFinished(FacebookLoginFlowController controller)
        {
            m_facebookLoginFlowController.FinishEvent -= OnLeaderboardPopupFacebookLoginFlowFinished;

            var popup = m_popupService.GetPopup<LannodexLeaderboardPopup>("LeaderboardPopup");
            popup.interactable = true;

            if (controller.isFacebookLoginSuccessful) {
                CloseLeaderboardPopup();
                LoadingScreen.LoadLevel(SceneManager.GetActiveScene().name);
            }
        }

        /// <summary>
        /// Closes the list before opening the player info popup. Closing the info popup reopens the
        /// list.
        /// </summary>
        private void HandleOpenLeaderBoardInfoPopupEvent(LeaderboardUserInfoData data)
        {
            CloseLeaderboardPopup();
            OpenLeaderboardUserInfoPopup(data);
        }

        private void OnLeaderboardPopupCloseClicked()
        {
            CloseLeaderboardPopup();
        }

        private void CloseLeaderboardPopup()
        {
            var popup = m_popupService.GetPopup<LannodexLeaderboardPopup>("LeaderboardPopup");
            popup.FacebookButtonClicked -= OnLeaderboardPopupFacebookButtonClicked;
            popup.CloseEvent -= OnLeaderboardPopupCloseClicked;
            popup.OpenSecondLeaderBoardPopupEvent -= HandleOpenLeaderBoardInfoPopupEvent;
            m_popupService.ClosePopup(popup);
        }

        private void OpenLeaderboardUserInfoPopup(LeaderboardUserInfoData data)
        {
            var popup = m_popupService.GetPopup<LannodexLeaderboardUserInfoPopup>("LeaderboardUserInfoPopup");
            popup.CloseEvent += OnLeaderboardUserInfoPopupCloseClicked;
            popup.OpenCollectionFriendsEvent += HandleOpenFriendsCollectionScreen;
            popup.Init(data);
            m_popupService.OpenAndGoToFrontOfQueue(popup);
        }

        /// <summary>
        /// The selected player's data is saved to prefs before the scene load, because the friends
        /// collection scene loads separately from this one.
        /// </summary>
        private void HandleOpenFriendsCollectionScreen(LeaderboardUserInfoData playerData)
        {
            CloseLeaderboardUserInfoPopup();

            LeaderboardUserInfoData.SaveDataToPref(playerData);

            Sony.Analytics.BeginTrackLoadTime(LoadTimeTrackType.COLLECTION_FRIEND);
            LoadingScreen.LoadLevel(collectionFriendsSceneName);
        }

        private void OnLeaderboardUserInfoPopupCloseClicked()
        {
            CloseLeaderboardUserInfoPopup();
            OpenLeaderboardPopup();
        }

        private void CloseLeaderboardUserInfoPopup()
        {
            var popup = m_popupService.GetPopup<LannodexLeaderboardUserInfoPopup>("LeaderboardUserInfoPopup");
            popup.CloseEvent -= OnLeaderboardUserInfoPopupCloseClicked;
            popup.OpenCollectionFriendsEvent -= HandleOpenFriendsCollectionScreen;
            m_popupService.ClosePopup(popup);
        }
        #endregion

        /// <summary>
        /// Opening is skipped while OTHER input is locked or while another popup is active and a
        /// transition is in progress.
        /// </summary>
        public void OpenSettingsPopup()
        {
            if (InputLocker.IsLocked(InputLocker.Inputs.OTHER)) {
                return;
            }

            // if it's different then the last opened popup we don't open another one while transitioning
            if (m_popupService.activePopup != null && m_popupService.isTransitioning) {
                return;
            }

            var settingsPopup = m_popupService.GetPopup<MivilinSettingsPopup>("SettingsPopup");
            // this is needed because NewPopup isOn is not reliable when the popup is transitioning
            if (!settingsPopup.isOn) {
                settingsPopup.CloseEvent -= CloseSettingsPopup;
                settingsPopup.CloseEvent += CloseSettingsPopup;
                settingsPopup.BgmToggleEvent -= ToggleBgm;
                settingsPopup.BgmToggleEvent += ToggleBgm;
                settingsPopup.SfxToggleEvent -= ToggleSfx;
                settingsPopup.SfxToggleEvent += ToggleSfx;
                settingsPopup.SupportClickEvent -= HandleSupportClickEvent;
                settingsPopup.SupportClickEvent += HandleSupportClickEvent;
                settingsPopup.AboutButtonClicked -= ShowAboutPopup;
                settingsPopup.AboutButtonClicked += ShowAboutPopup;
                settingsPopup.FacebookClickEvent += OnFacebookButtonClickedFromSettings;

                m_popupService.OpenAndCloseOthers(settingsPopup);

                Sony.Analytics.Basic_Event("collection_settingsOpened");
            }
        }

        /// <summary>
        /// Same login pattern as the mailbox: log out when logged in; otherwise lock the settings
        /// popup and run the flow with a handler that removes itself.
        /// </summary>
        private void OnFacebookButtonClickedFromSettings()
        {
            if (FbService.instance.IsLoggedIn) {
                FbService.instance.LogOut();
            } else {
                var popup = m_popupService.GetPopup<MivilinSettingsPopup>("SettingsPopup");
                popup.interactable = false;
                m_facebookLoginFlowController.FinishEvent += OnFacebookLoginFlowEnd;
                m_facebookLoginFlowController.StartFlow();
            }
        }

        /// <summary>
        /// Unlocks the popup whatever the result. On success, it clears the popup's listeners
        /// before reloading the active scene.
        /// </summary>
        private void OnFacebookLoginFlowEnd(FacebookLoginFlowController controller)
        {
            m_facebookLoginFlowController.FinishEvent -= OnFacebookLoginFlowEnd;
            var popup = m_popupService.GetPopup<MivilinSettingsPopup>("SettingsPopup");
            popup.interactable = true;

            if (controller.isFacebookLoginSuccessful) {
                popup.ClearListeners();
                LoadingScreen.LoadLevel(SceneManager.GetActiveScene().name);
            }
        }

        /// <summary>
        /// Closes settings (unsubscribing its handlers) before opening the about popup. Handlers
        /// are attached only when the about popup is not already on.
        /// </summary>
        private void ShowAboutPopup()
        {
            CloseSettingsPopup();
            var aboutPopup = m_popupService.GetPopup<AboutPopup>("AboutPopup");

            if (!aboutPopup.isOn) {
                aboutPopup.CloseEvent -= CloseAboutPopup;
                aboutPopup.CloseEvent += CloseAboutPopup;

                aboutPopup.NewDailyGiftRequested -= HandleNewDailyGiftRequested;
                aboutPopup.NewDailyGiftRequested += HandleNewDailyGiftRequested;

                aboutPopup.SupportClickEvent -= HandleSupportClickEvent;
                aboutPopup.SupportClickEvent += HandleSupportClickEvent;

                aboutPopup.DialogueDebugMenuRequested -= HandleDialogueDebugMenu;
                aboutPopup.DialogueDebugMenuRequested += HandleDialogueDebugMenu;

                aboutPopup.ABTestingCheatClickedEvent -= HandleABTestingCheatClicked;
                aboutPopup.ABTestingCheatClickedEvent += HandleABTestingCheatClicked;

                m_popupService.OpenAndCloseOthers(aboutPopup);
            }
        }

        private void CloseAboutPopup()
        {
            var aboutPopup = m_popupService.GetPopup<AboutPopup>("AboutPopup");
            aboutPopup.CloseEvent -= CloseAboutPopup;

            aboutPopup.NewDailyGiftRequested -= HandleNewDailyGiftRequested;
            aboutPopup.SupportClickEvent -= HandleSupportClickEvent;
            aboutPopup.DialogueDebugMenuRequested -= HandleDialogueDebugMenu;
            aboutPopup.ABTestingCheatClickedEvent -= HandleABTestingCheatClicked;

            m_popupService.ClosePopup(aboutPopup);
        }

        private void HandleABTestingCheatClicked()
        {
            CloseAboutPopup();
            OpenABTestingCheatPopup();
        }

        private void OpenABTestingCheatPopup()
        {
            var popup = m_popupService.GetPopup<ABTestingCheatPopup>("ABTestingCheatPopup");
            popup.CloseEvent -= CloseABTestingCheatPopup;
            popup.CloseEvent += CloseABTestingCheatPopup;
            m_popupService.OpenAndCloseOthers(popup);
        }

        /// <summary>
        /// Closing the cheat popup returns to the about popup.
        /// </summary>
        private void CloseABTestingCheatPopup()
        {
            var popup = m_popupService.GetPopup<ABTestingCheatPopup>("ABTestingCheatPopup");
            popup.CloseEvent -= CloseABTestingCheatPopup;
            m_popupService.ClosePopup(popup);
            ShowAboutPopup();
        }

        /// <summary>
        /// Opens the cinematic debug popup initialised with 0. Its done handler removes itself and
        /// closes it.
        /// </summary>
        private void HandleDialogueDebugMenu()
        {
            var cinematicDebugPopup = m_popupService.GetPopup<CinematicDebugPopup>("CinematicDebugPopup");
            cinematicDebugPopup.DoneEvent -= HandleDoneCinematicDebugEvent;
            cinematicDebugPopup.DoneEvent += HandleDoneCinematicDebugEvent;
            cinematicDebugPopup.InitPopup(0);
            m_popupService.OpenAndCloseOthers(cinematicDebugPopup);
        }

        private void HandleDoneCinematicDebugEvent()
        {
            var cinematicDebugPopup = m_popupService.GetPopup<CinematicDebugPopup>("CinematicDebugPopup");
            cinematicDebugPopup.DoneEvent -= HandleDoneCinematicDebugEvent;
            m_popupService.ClosePopup(cinematicDebugPopup);
        }

        private void HandleNewDailyGiftRequested()
        {
        }

        /// <summary>
        /// Opens the help-center UI when the USE_ZENDESK_CLIENT constant is 1; otherwise it builds
        /// a mailto link with a prefilled subject and body.
        /// </summary>
        private void HandleSupportClickEvent()
        {
            if (GameConstants.GetInt("USE_ZENDESK_CLIENT") == 1) {
                zdkUI.DisplayHelpCenter(true);
            } else {
                var game = WWW.EscapeURL("Lannodex Bubble Story");
                game = game.Replace("+", "%20");

                // The body's Facebook field has three cases: the live user id marked logged in,
                // the saved id marked not logged in, or just "(Not Logged In)".
                string fbIdForEmail = string.Empty;
                if (FbService.instance.IsLoggedIn) {
                    fbIdForEmail = FbService.instance.UserID + " (Logged In)";
                } else if (!string.IsNullOrEmpty(LannodexSaveService.Instance.playerData.facebookId)) {
                    fbIdForEmail = LannodexSaveService.Instance.playerData.facebookId + " (Not Logged In)";
                } else {
                    fbIdForEmail = "(Not Logged In)";
                }

                var auto = "Add any additional details of the issue here" +
                    "\n\nDevice ID: " + SystemInfo.deviceUniqueIdentifier +
                    "\nFacebook ID: " + fbIdForEmail +
                    "\nDevice Version: " + SystemInfo.deviceModel +
                    "\nOS: " + SystemInfo.operatingSystem;
                auto = WWW.EscapeURL(auto);
                auto = auto.Replace("+", "%20");

                var email = "support@gamehelp.example";
                var mailURL = "mailto:" + email + "?subject=" + game + "&body=" + auto;
                Application.OpenURL(mailURL);
            }
        }

        /// <summary>
        /// Creates the static inbox only once. The badge is drawn from the current inbox contents
        /// right away and again when the fetch completes.
        /// </summary>
        private void InitializeInbox()
        {
            if (s_inbox == null) {
                s_inbox = new Inbox(FbService.instance);
            }

            UpdateMailboxBadge();

            s_inbox.FetchMessages(OnInboxFetchMessagesDone);
        }

        private void OnInboxFetchMessagesDone()
        {
            UpdateMailboxBadge();
        }

        /// <summary>
        /// Counts unread messages by enumerating them. The text is set even when the badge is
        /// hidden, for example to "0".
        /// </summary>
        private void UpdateMailboxBadge()
        {
            var unreadMessages = s_inbox.GetUnreadMessages();
            var count = 0;
            foreach (var message in unreadMessages) {
                count++;
            }

            m_mailboxBadgeObject.SetActive(count > 0);
            m_mailboxBadgeText.text = count.ToString();
        }

        /// <summary>
        /// Maps the toggle to full volume when on and silence when off.
        /// </summary>
        void ToggleSfx(bool on)
        {
            AudioManager.instance.SetSoundEffectsVolume(!on ? 0 : 1.0f);
        }

        void ToggleBgm(bool on)
        {
            AudioManager.instance.SetBackgroundMusicVolume(!on ? 0 : 1.0f);
        }

        private void CloseSettingsPopup()
        {
            var settingsPopup = m_popupService.GetPopup<MivilinSettingsPopup>("SettingsPopup");
            settingsPopup.CloseEvent -= CloseSettingsPopup;
            settingsPopup.AboutButtonClicked -= ShowAboutPopup;
            settingsPopup.BgmToggleEvent -= ToggleBgm;
            settingsPopup.SfxToggleEvent -= ToggleSfx;
            settingsPopup.FacebookClickEvent -= OnFacebookButtonClickedFromSettings;
            m_popupService.ClosePopup(settingsPopup);
            Sony.Analytics.Basic_Event("collection_settingsClosed");
        }

        /// <summary>
        /// Unsubscribes through m_exitPopup, the instance ProcessBackButton attached these handlers
        /// to, then closes it.
        /// </summary>
        private void HandleCancelExitPopup()
        {
            m_exitPopup.ConfirmEvent -= HandleConfirmExitPopup;
            m_exitPopup.CancelEvent -= HandleCancelExitPopup;
            m_popupService.ClosePopup(m_exitPopup);
        }

        /// <summary>
        /// Unsubscribes and closes the popup before quitting. Application.Quit is ignored when
        /// running in the Unity editor.
        /// </summary>
        private void HandleConfirmExitPopup()
        {
            m_exitPopup.ConfirmEvent -= HandleConfirmExitPopup;
            m_exitPopup.CancelEvent -= HandleCancelExitPopup;
            m_popupService.ClosePopup(m_exitPopup);

            Application.Quit();
        }

        /// <summary>
        /// Ignores the back key while a scene is loading, while an in-app message is displayed or
        /// while the help-center UI is shown.
        /// </summary>
        void OnBackButton()
        {
            if (LoadingScreen.isLoading) {
                return;
            }
            Debug.LogError("when here: "+Sony.IAM.InAppMessageStatus.ToString());
            if (Sony.IAM.InAppMessageStatus == Sony.IAMState.DISPLAYED) {
                return;
            }

            if (ZDKUI.IsDisplayed) {
                return;
            }
            
            
            // The flag lets only one back press be processed at a time; presses during the wait
            // are dropped.
            if (!backButtonProcessing) {
                backButtonProcessing = true;
                StartCoroutine(ProcessBackButton());
            }

        }

        /// <summary>
        /// After two end-of-frame waits, the exit popup opens only if no popup is active and none
        /// is transitioning; otherwise the press has no effect here. The flag is cleared in both
        /// cases.
        /// </summary>
        private IEnumerator ProcessBackButton()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            if (m_popupService.activePopup == null && !m_popupService.isTransitioning) {
                m_exitPopup = m_popupService.GetPopup<ExitPopup>("ExitPopup");
                m_exitPopup.ConfirmEvent -= HandleConfirmExitPopup;
                m_exitPopup.ConfirmEvent += HandleConfirmExitPopup;
                m_exitPopup.CancelEvent -= HandleCancelExitPopup;
                m_exitPopup.CancelEvent += HandleCancelExitPopup;
                m_popupService.OpenAndCloseOthers(m_exitPopup);
            }

            backButtonProcessing = false;
        }
    }
}

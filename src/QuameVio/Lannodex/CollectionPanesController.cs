using DG.Tweening;
using Newtonsoft.Json.Utilities;
using System.Collections;
using System.Collections.Generic;
using QuameVio.Lannodex.Collection;
using QuameVio.ToolTips;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Handles the logic for opening/closing the panes, we can open only one at a time so this also handles that logic
    /// 
    /// NOTE: This handles only what happens when we open/close the current tab, we still need something else to 
    /// tell us which pane should be opened next time, that is done by the CollectionHudManager as of this writing
    /// </summary>
    public class CollectionPanesController : MonoBehaviour
    {
        const string PANESLIDINGKEY = "SlideIn";

        enum Tabs
        {
            MISSION,
            LANNODEX,
            DECORATION,
            LOCATION,
            NONE
        }

        #region tabsAndPanes

        [Header("Tabs & Their Panes")]
        // exposed tabs buttons
        [SerializeField]
        Button m_lannodexTabButton;

        [SerializeField]
        LannodexPaneView m_lannodexPaneView;

        [SerializeField]
        Button m_decorationsTabButton;

        [SerializeField]
        DecorationsPaneView m_decorationsPaneView;

        [SerializeField]
        Button m_locationsTabButton;

        [SerializeField]
        LocationsPaneView m_locationsPaneView;

        [SerializeField]
        Button m_missionTabButton;

        [SerializeField]
        MissionPaneView m_missionPaneView;

        #endregion

        #region variables
        [Header("Variables")]
        // the main animator that controls sliding the panel in
        [SerializeField]
        Animator m_paneAnimator;

        [SerializeField]
        Button m_closeButton;

        [SerializeField]
        Button m_closeScrimButton;

        [SerializeField]
        CollectionHudManager m_collectionHudManager;

        [SerializeField]
        GameObject m_lannodexTabBadge;

        [SerializeField]
        Text m_lannodexBadgeValue;

        [SerializeField]
        GameObject m_decorationsTabBadge;

        [SerializeField]
        Text m_decorationBadgeValue;

        [SerializeField]
        GameObject m_locationsTabBadge;

        [SerializeField]
        Text m_locationBadgeValue;

        [SerializeField]
        GameObject m_FTUEPurchase_DecorationObject;

        [SerializeField]
        Button m_FTUEPurchase_DecorationButton;

        // The last opened tab, starts as NONE
        Tabs m_lastOpenedTab = Tabs.NONE;

        // is the pane open?
        bool m_isPaneOpen;

        // the pending WaitForPaneClose, stopped when the pane opens again before it ends
        Coroutine m_paneCloseRoutine;

        [SerializeField]
        AudioClip m_npcDropSFX;

        PlayMakerFSM m_collectionFsm;

        bool m_shouldShowLocationFTUE = false;

        #endregion

        public bool ShouldShowLocationFTUE {
            get {
                return m_shouldShowLocationFTUE;
            }
            set {
                m_shouldShowLocationFTUE = value;
            }
        }

        // Determines # of BADGES
        public int LannodexBadgeCount { get; set; }
        public int DecorationsBadgeCount { get; set; }
        public int LocationsBadgeCount { get; set; }


        public CollectionPanesController()
        {
            LannodexBadgeCount = 0;
            DecorationsBadgeCount = 0;
        }

        public event System.Action DecorationsPaneLoadedEvent;

        // yikes!  
        #region Getters for various bits to deal with a very special FTUE!!!

        public Transform GetTransformOfLannodexTab()
        {
            return m_lannodexTabButton.transform;
        }

        public Transform GetTransformOfMissionTab()
        {
            return m_missionTabButton.transform;
        }

        public Transform GetTransformOfDecorationsTab()
        {
            return m_decorationsTabButton.transform;
        }

        public Transform GetTransformOfLocationsTab()
        {
            return m_locationsTabButton.transform;
        }

        public GameObject GetGameObjectOfFTUEPurchase_DecorationTab()
        {
            return m_FTUEPurchase_DecorationObject;
        }

        public Button GetButtonOfFTUEPurchase_DecorationTab()
        {
            return m_FTUEPurchase_DecorationButton;
        }

        public DecorationsPaneView GetPaneOfFTUEPurchase_DecorationTab()
        {
            return m_decorationsPaneView;
        }
        #endregion

        private void OnEnable()
        {

            // hook up the close button
            if (m_lannodexTabButton)
            {
                m_lannodexTabButton.onClick.AddListener(HandleLannodexTabClick);
            }

            if (m_decorationsTabButton)
            {
                m_decorationsTabButton.onClick.AddListener(HandleDecorationsTabClick);
            }

            if (m_FTUEPurchase_DecorationButton)
            {
                m_FTUEPurchase_DecorationButton.onClick.AddListener(HandleDecorationsTabClick);
            }

            if (m_locationsTabButton)
            {
                m_locationsTabButton.onClick.AddListener(HandleLocationsTabClick);
            }

            if (m_missionTabButton)
            {
                m_missionTabButton.onClick.AddListener(HandleMissionTabClick);
            }

            if (m_closeButton)
            {
                m_closeButton.onClick.AddListener(HandleCloseButtonClick);
            }

            if (m_closeScrimButton)
            {
                m_closeScrimButton.onClick.AddListener(HandleCloseButtonClick);
            }

        }

        private void OnDisable()
        {
            // unhook up the close button

            if (m_lannodexTabButton)
            {
                m_lannodexTabButton.onClick.RemoveListener(HandleLannodexTabClick);
            }

            if (m_decorationsTabButton)
            {
                m_decorationsTabButton.onClick.RemoveListener(HandleDecorationsTabClick);
            }

            if (m_FTUEPurchase_DecorationButton)
            {
                m_FTUEPurchase_DecorationButton.onClick.RemoveListener(HandleDecorationsTabClick);
            }

            if (m_locationsTabButton)
            {
                m_locationsTabButton.onClick.RemoveListener(HandleLocationsTabClick);
            }

            if (m_missionTabButton)
            {
                m_missionTabButton.onClick.RemoveListener(HandleMissionTabClick);
            }

            if (m_closeButton)
            {
                m_closeButton.onClick.RemoveListener(HandleCloseButtonClick);
            }

            if (m_closeScrimButton)
            {
                m_closeScrimButton.onClick.RemoveListener(HandleCloseButtonClick);
            }
        }

        private void Start()
        {
            InitBadges();
        }

        // It is likely that at app start up if the player is entitled to any new lannodex, then we need to update the badge
        private void InitBadges()
        {
            // I'm only extracting the model to external variables so I can read them below
            List<string> unlockedNpcList = LannodexSaveService.Instance.playerData.unlockedNPCs;

            // stop overwriting previously unlocked NPCs
            unlockedNpcList.AddRangeDistinct(MivilinDatabase.Instance.GetCollectedNpcIds(
                LannodexSaveService.Instance.playerData.highestLevelCompletedIndex + 1));

            var unlockedLocationsList = CollectionLocationDatabase.Instance.GetAllUnlockedLocationIds(
                LannodexSaveService.Instance.playerData);
            // add the NPCs that can be bought in the unlocked locations
            unlockedNpcList.AddRangeDistinct(MivilinDatabase.Instance.GetBuyableNpcIds(unlockedLocationsList));

            List<MivilinData> allDecorations = new List<MivilinData>(MivilinDatabase.Instance.GetAllDecorations());
            List<MivilinData> allLannodex = new List<MivilinData>(MivilinDatabase.Instance.GetAllLannodex());

            LannodexBadgeCount = 0;
            DecorationsBadgeCount = 0;

            // The counts stay 0 when no NPC is unlocked.
            if (unlockedNpcList != null && unlockedNpcList.Count > 0)
            {
                for (int i = 0; i < allLannodex.Count; i++)
                {
                    if (unlockedNpcList.Contains(allLannodex[i].mivilinId)
                        && !LannodexSaveService.Instance.playerData.lannodexSeenInventory.Contains(allLannodex[i].mivilinId))
                    {
                        // I have lannodex unseen
                        LannodexBadgeCount += 1;
                    }
                }

                for (int i = 0; i < allDecorations.Count; i++)
                {
                    if (unlockedNpcList.Contains(allDecorations[i].mivilinId)
                        && !LannodexSaveService.Instance.playerData.decorationsSeenInventory.Contains(allDecorations[i].mivilinId))
                    {
                        // I have decorations unseen
                        DecorationsBadgeCount += 1;
                    }
                }
            }

            // This can go negative if more locations are marked seen than are unlocked now. The
            // refresh treats any value of 0 or less as no badge.
            LocationsBadgeCount = unlockedLocationsList.Count
                - LannodexSaveService.Instance.playerData.locationsSeenInventory.Count;

            RefreshLannodexBadge();
            RefreshDecorationsBadge();
            RefreshLocationsBadge();
        }

        #region openCloseLogic

        private void OpenPane()
        {
            m_paneAnimator.SetBool(PANESLIDINGKEY, true);
            m_isPaneOpen = true;
            if (m_paneCloseRoutine != null)
            {
                StopCoroutine(m_paneCloseRoutine);
            }
        }

        private void ClosePane()
        {
            m_paneAnimator.SetBool(PANESLIDINGKEY, false);

            m_isPaneOpen = false;

            m_paneCloseRoutine = StartCoroutine(WaitForPaneClose());
        }

        /// <summary>
        /// This must match the full state path in the pane's animator controller, or the wait below
        /// only ends by timeout.
        /// </summary>
        static int idleOutState = Animator.StringToHash("Base Layer.IdleOut");

        /// <summary>
        /// Resets m_lastOpenedTab to NONE once the close animation reaches IdleOut, so the next tab
        /// click opens the pane again instead of closing it.
        /// </summary>
        IEnumerator WaitForPaneClose()
        {
            // wait for a frame to let it transition
            yield return new WaitForEndOfFrame();

            // travel through the animation statemachines until you find your state
            bool isInIdleState = false;
            // if the state doesn't contain our layer, wait until it does, as it might be transitioning in right now

            float time = Time.time;

            // The animator state is checked once per frame until IdleOut is reached.
            while (!isInIdleState)
            {
                AnimatorStateInfo currentBaseState = m_paneAnimator.GetCurrentAnimatorStateInfo(0);

                if (currentBaseState.fullPathHash == idleOutState)
                {
                    isInIdleState = true;
                }

                // try to break if it has been more than 3 seconds - something is wrong, just bail out and hide it
                if (Time.time - time > 3)
                {
                    HideLastOpenedTab();
                    m_lastOpenedTab = Tabs.NONE;
                    yield break;
                }

                yield return null;
            }

            HideLastOpenedTab();
            m_lastOpenedTab = Tabs.NONE;

            yield break;
        }

        #endregion

        #region panel logic

        /// <summary>
        /// Should be fired by the tabs pretty much each time they are clicked
        /// it will open or close the respective tab, and unload the previous one
        /// if it is different from the one that was opened 
        /// 
        /// We assume that the notification badge is already animated away on the collection button to release the interaction lock
        /// </summary>
        /// <param name="tab"></param>
        private void SwitchOrOpenPane(Tabs tab)
        {
            // Clicking the tab that is already open closes the pane; the view itself is hidden
            // later, by WaitForPaneClose.
            if (m_lastOpenedTab == tab)
            {
                // close the pane since the last opened tab is same as the one being selected
                ClosePane();
                return;
            }

            if (!m_isPaneOpen)
            {
                // pane is not open currently, we need to open it
                OpenPane();
            }

            // The previous pane must be hidden while m_lastOpenedTab still names it. Each case
            // below overwrites the field.
            HideLastOpenedTab();

            switch (tab)
            {
                case Tabs.MISSION:
                    // Mission tab selected, however the pane is open
                    m_lastOpenedTab = tab;
                    ShowMissionPane();
                    break;
                case Tabs.LANNODEX:
                    // Lannodex tab selected, however the pane is open
                    m_lastOpenedTab = Tabs.LANNODEX;
                    ShowLannodexPane();
                    break;
                case Tabs.DECORATION:
                    // Decorations tab selected, however the pane is open
                    m_lastOpenedTab = Tabs.DECORATION;
                    ShowDecorationsPane();
                    break;
                case Tabs.LOCATION:
                    // Locations tab selected, however the pane is open
                    m_lastOpenedTab = tab;
                    ShowLocationsPane();
                    break;
            }
        }

        // It HINGES on *lastOpenedTab*
        private void HideLastOpenedTab()
        {
            if (m_lastOpenedTab == Tabs.LANNODEX)
            {
                HideLannodexPane();
            }
            else if (m_lastOpenedTab == Tabs.DECORATION)
            {
                HideDecorationsPane();
            }
            else if (m_lastOpenedTab == Tabs.LOCATION)
            {
                HideLocationsPane();
            }
            else if (m_lastOpenedTab == Tabs.MISSION)
            {
                HideMissionPane();
            }
        }

        #region ShowHidePanes

        private void ShowLannodexPane()
        {
            if (m_lannodexPaneView)
            {
                m_lannodexPaneView.gameObject.SetActive(true);

                // The view model gets the current badge visibility, read before any recount.
                var vm = new LannodexPaneViewModel(m_collectionHudManager.MivilinDB,
                    m_lannodexTabBadge.activeSelf, LannodexPaneViewOnNpcPlaceEvent);

                m_lannodexPaneView.ViewModel = vm;
            }
        }

        private void HideLannodexPane()
        {
            if (m_lannodexPaneView)
            {
                m_lannodexPaneView.HidePane();
                m_lannodexPaneView.gameObject.SetActive(false);
            }

            // update badge only after manually closing pane
            InitBadges();
        }

        private void ShowDecorationsPane()
        {
            if (m_decorationsPaneView)
            {
                m_decorationsPaneView.gameObject.SetActive(true);

                var vm = new DecorationsPaneViewModel(m_collectionHudManager.MivilinDB,
                    m_collectionHudManager.PlacematPresenterRef,
                    m_decorationsTabBadge.activeSelf, DecorationsPaneViewOnNpcPlaceEvent, DecorationsPaneOpenCoinShopEvent, InitBadges,
                    DecorationsPaneLoadedEvent);

                m_decorationsPaneView.ViewModel = vm;
            }
        }

        private void HideDecorationsPane()
        {
            if (m_decorationsPaneView)
            {
                m_decorationsPaneView.HidePane();
                m_decorationsPaneView.gameObject.SetActive(false);
            }

            // update badge only after manually closing pane
            InitBadges();
        }

        private void ShowLocationsPane()
        {
            if (m_locationsPaneView)
            {
                // The lookup result is kept for later calls. If no FSM named "FSM" exists, null is
                // passed to the view model.
                if (m_collectionFsm == null)
                {
                    List<PlayMakerFSM> fsmList = PlayMakerFSM.FsmList;
                  
                    for (int i = 0; i < fsmList.Count; i++)
                    {
                        if (fsmList[i].FsmName == "FSM")
                        {
                            m_collectionFsm = fsmList[i];
                            break;
                        }
                    }
                }

                m_locationsPaneView.gameObject.SetActive(true);

                var vm = new LocationsPaneViewModel(
                    m_collectionFsm, ShouldShowLocationFTUE, LocationsPaneViewModelOnLocationClickedEvent);

                m_locationsPaneView.ViewModel = vm;
                // The FTUE flag is used for a single opening and then cleared.
                m_shouldShowLocationFTUE = false;
            }
        }

        private void LocationsPaneViewModelOnLocationClickedEvent()
        {
            m_collectionHudManager.PlacematPresenterRef.StopRepositioning();
            // The placemat stops repositioning before the pane closes.
            ClosePane();
        }

        private void HideLocationsPane()
        {
            if (m_locationsPaneView)
            {
                m_locationsPaneView.HidePane();
                m_locationsPaneView.gameObject.SetActive(false);
            }

            // update badge only after manually closing pane
            InitBadges();
        }

        private void ShowMissionPane()
        {
            if (m_missionPaneView)
            {
                // Once the next level index reaches MaxLevelNumber, no mission info is passed and
                // the view gets null.
                MissionInfo missionInfo = (LannodexSaveService.Instance.playerData.highestLevelCompletedIndex + 1) <
                                  MaxPlayableLevel.MaxLevelNumber ?
                    m_collectionHudManager.MissionServiceRef.GetCurrentMissionInfo() : null;

                // This is the one-based number of the next level: highest completed index 4 gives
                // 6.
                int levelIndex = LannodexSaveService.Instance.playerData.highestLevelCompletedIndex + 2;

                var vm = new MissionPaneViewModel(m_collectionHudManager.IconDB, m_collectionHudManager.MivilinDB,
                    missionInfo, levelIndex, MissionPaneViewModelOnMissionPlayButtonClick,
                    MissionPaneViewModelOnHeftysPlayButtonClick);

                m_missionPaneView.gameObject.SetActive(true);

                m_missionPaneView.ViewModel = vm;
            }
        }

        private void MissionPaneViewModelOnHeftysPlayButtonClick()
        {
            if (m_collectionHudManager)
            {
                m_collectionHudManager.challengeModeHud.OpenHeftysChallengeLeaderboard();
            }            
        }

        private void MissionPaneViewModelOnMissionPlayButtonClick()
        {
            if (m_collectionHudManager)
            {
                m_collectionHudManager.HandleGameplayRequested();
            }
        }

        private void HideMissionPane()
        {
            if (m_missionPaneView)
            {
                m_missionPaneView.HidePane();

                m_missionPaneView.gameObject.SetActive(false);
            }
        }
        #endregion
        #endregion

        #region panePopulationAfterDrop

        /// <summary>
        /// This is the event we hook up to the first tab exposed pane (the lannodex tab) to handle the logic
        /// when a mivilin is dropped.  For the first tab, we close the panel and let the animation take over
        /// to populate a mivilin on the main collection pane
        /// </summary>
        /// <param name="position"></param>
        /// <param name="npcId"></param>
        private void LannodexPaneViewOnNpcPlaceEvent(Vector3 position, string npcId)
        {
            // At 30 or more NPCs already in the current location the drop is refused with a
            // tooltip at the drop point, and the pane stays open.
            if (m_collectionHudManager.PlacematPresenterRef.GetNpcCountFromCurrentLocation()
                >= CollectionController.MAXSMURFSONLOCATION)
            {
                ToolTipText tt = ToolTipService.instance.GetToolTip<ToolTipText>("MaxMivilinText");
                tt.toolTipText.id = "ToolTip_No_Space";
                ToolTipService.instance.OpenAt(tt, position);
            }
            else
            {
                ClosePane();
                StartCoroutine(TweenAnimToPlacemat(npcId));
            }
        }

        /// <summary>
        /// This is the event we hook up to the other tabs exposed panes 
        /// to handle the logic when a mivilin is dropped.  
        /// For the other tabs, we close the panel 
        /// and let the animation take over to populate a mivilin on the main collection pane
        /// </summary>
        /// <param name="position"></param>
        /// <param name="npcId"></param>
        private void DecorationsPaneViewOnNpcPlaceEvent(Vector3 position, string npcId, bool isShowingFtue)
        {
            if (m_collectionHudManager.PlacematPresenterRef.GetNpcCountFromCurrentLocation()
                >= CollectionController.MAXSMURFSONLOCATION)
            {
                ToolTipText tt = ToolTipService.instance.GetToolTip<ToolTipText>("MaxMivilinText");
                tt.toolTipText.id = "ToolTip_No_Space";
                ToolTipService.instance.OpenAt(tt, position);
            }
            else
            {
                ClosePane();
                StartCoroutine(TweenAnimToPlacemat(npcId, isShowingFtue));
            }
        }

        #endregion

        private void DecorationsPaneOpenCoinShopEvent()
        {
            // internal checks regarding permanence of pane already exist within this method
            m_collectionHudManager.HandleCoinShopRequested();
        }

        /// <summary>
        /// This meaty function will handle populating the new npc after an animation is finished (dropping an npc in a tab)
        /// </summary>
        /// <param name="npcId"></param>
        /// <param name="isShowingFtue"></param>
        IEnumerator TweenAnimToPlacemat(string npcId , bool isShowingFtue = false)
        {
            var npcAnimationData = m_collectionHudManager.MivilinDB.GetAnimData(npcId);
            if (!npcAnimationData.HasValue) {
                LogIt.Error(this, "null npcAnimationData");
                yield break;
            }
            CollectionNpcAnimationLoader animLoader = new CollectionNpcAnimationLoader(this);
            AnimationResourceRequest animRequest = animLoader.GetAnimInstanceAsync(npcId , npcAnimationData.Value , null);
            if (animRequest == null) {
                LogIt.Error("MivilinUnlockPopup", "null animRequest");
                yield break;
            }
            yield return animRequest;
            CollectNpcAnimController animInstance = animRequest.anim;

            if (animInstance == null) {
                LogIt.Error(this, "error getting anim instance");
                yield break;
            }
            
            // The instance starts at quarter size at the world origin. startScale below is read
            // right after this line, so it is 0.25, giving targetScale 0.1425 and maxScale 0.3925.
            animInstance.transform.localScale = Vector3.one * 0.25f;
            animInstance.transform.position = Vector3.zero;
            animInstance.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack);
            animInstance.gameObject.SetLayerForChildren(gameObject.layer);
            Transform originalParent = m_collectionHudManager.MivilinPlacematPositionTransform.parent;
            // The placemat position marker is moved under the placemat presenter for the flight so
            // its position follows the scene. It is put back under originalParent at the end of
            // this routine.
            m_collectionHudManager.MivilinPlacematPositionTransform.SetParent(m_collectionHudManager.PlacematPresenterRef.transform);
            // Dragging stays off until the NPC is stored. Every early exit above happens before
            // this point, so none of them leaves dragging disabled.
            m_collectionHudManager.PlacematPresenterRef.DisableScrollRectDragging();
            m_collectionHudManager.PlacematPresenterRef.StopRepositioning();

            float elapsedTime = 0.0f; // Local variable to track elapsed time
            float totalTime = 1.25f; // Total time for the Lerp function
            Vector3 startPosition = animInstance.transform.position;  //Bottom Center
            Vector3 animOffset = Vector3.zero;
            Vector3 endPosition = m_collectionHudManager.MivilinPlacematPositionTransform.position;

            // Set z to the start z, so that it's painted into position
            endPosition.z = startPosition.z;

            Vector3 startScale = animInstance.transform.localScale;
            Vector3 targetScale = startScale * 0.57f;
            Vector3 maxScale = startScale + targetScale;

            while (elapsedTime < totalTime)
            {
                // Scale out size over ease out time, then retract it over ease in time
                float easeOutTime = (1f / 3f) * totalTime;

                if (elapsedTime < easeOutTime)
                {
                    // ease out over a third of total transition time
                    float easeOutSizingPercentage = Interpolate.EaseOutQuad(0, 1, elapsedTime, easeOutTime);

                    // rescale to a % of transition size (while scaling out!)
                    animInstance.transform.localScale = Vector3.Lerp(startScale, maxScale, easeOutSizingPercentage);
                }
                else
                {
                    // take away remaining ease out time
                    float remainingEaseInTime = (2f / 3f) * totalTime;
                    // Shrink progress is measured from the end of the grow phase, so it runs from
                    // 0 to 1 over the remaining two thirds.
                    float easeInElapsedTime = elapsedTime - ((1f / 3f) * totalTime);

                    float easeInSizingPercentage = Interpolate.EaseInQuad(0, 1, easeInElapsedTime, remainingEaseInTime);

                    animInstance.transform.localScale = Vector3.Lerp(maxScale, targetScale, easeInSizingPercentage);
                }

                // position is always LERPing while in the total transition time
                float positionPercentage = Interpolate.Linear(0, 1, elapsedTime, totalTime);

                // Lerp back to position
                Vector3 updatedPosition = Vector3.Lerp(startPosition, endPosition, positionPercentage) + animOffset;

                animInstance.transform.position = updatedPosition;
                // Time is added after this frame's pose is set, so the last frame in the loop can
                // stop short of the end pose. The line after the loop snaps it there.
                elapsedTime += Time.deltaTime;

                // Put a YIELD here to ensure there's a framestep..before exiting the while loop
                // Otherwise, neither the above OR below step might be valid...
                yield return null;
            }

            animInstance.transform.position = endPosition + animOffset;

            // PLaced on placemat now

            // before moving the animController, back it up onto the Placemat Default's SORTING LAYER so they are displayed correctly 
            animInstance.SetSortingLayer("Default");
            // instanceId is read before the object is destroyed below.
            string instanceId = animInstance.GetInstanceID().ToString();

            // Keep constant parental object/anim object findable by FIND() methods
            // Also avoids this error: 
            /* NullReferenceException: Object reference not set to an instance of an object
                        at QuameVio.Lannodex.CollectionPaneController.TweenAnimToPlacemat () [0x0033f] in <filename unknown>:0 
                        UnityEngine.Debug:LogException(Exception)
                        UnityEngine.EventSystems.ExecuteEvents:Execute(GameObject, BaseEventData, EventFunction`1)
                        UnityEngine.EventSystems.EventSystem:Update()
            */
            yield return null;

            // The instance is reparented and destroyed one frame later. The NPC is then recreated
            // on the placemat from the saved data set below.
            animInstance.transform.SetParent(m_collectionHudManager.PlacematPresenterRef.transform, true);

            Destroy(animInstance.gameObject);
            animInstance = null; // ensure it's dereferenced

            NpcType mivilinType = MivilinDatabase.Instance.GetNpcType(npcId);

            string uniqueNpcId = npcId;
            // Decorations resolve to an id already stored in the model. Lannodex are added here with
            // uniqueNpcId equal to npcId, so the swapped argument order in that call has no
            // effect.
            if (mivilinType == NpcType.DECORATION)
            {
                /*
                 * The last row of the store has its npcId equal to the unique Id.
                 * But we always want to use the global unique NpcId. To do this, We can use the instanceId, which
                 * is always unique, or we can check if the placemat already contains the npcId..since when an npcId
                 * is purchased, we also save a uniqueGlobalId to the placemat. The uniqueGlobalID is the same as the 
                 * instanceId.
                 * 
                 */
                
                // decorations only exist once per mat
                uniqueNpcId = FindUniqueIdStored(npcId);
            }
            else
            {
                // for lannodex we must add them into the placemat BEFORE moving this because it needs to be within
                // the snapping boundaries in order to be then automatically sorted
                AddNpcToPlacemat(npcId, uniqueNpcId, false, m_collectionHudManager.MivilinPlacematPositionTransform.localPosition);
            }

            // play the mivilin drop sound in audio
            m_collectionHudManager.PlacematPresenterRef.PlayNpcDroppedSFX();

            // The location is saved against the marker's localPosition. This must happen before
            // the marker is returned to originalParent, because that changes its local space.
            m_collectionHudManager.PlacematPresenterRef.SetNpcLocationInData(uniqueNpcId,
                        m_collectionHudManager.PlacematPresenterRef.CurrentLocationId,
                        m_collectionHudManager.MivilinPlacematPositionTransform.localPosition);
            m_collectionHudManager.MivilinPlacematPositionTransform.SetParent(originalParent);
            m_collectionHudManager.PlacematPresenterRef.AllowScrollRectDragging();

            // This runs after dragging is re-enabled, with the id that was just stored.
            m_collectionHudManager.PlacematPresenterRef.RepositionAfterPlacing(uniqueNpcId);
        }

        /// <summary>
        /// Handles creating a new NpcPlacematData and saving it to PlacematModel.  For adding new npcs to the placemat
        /// after the drag and drop is completed, in place of using Placemat.Model.AddNewNpc since that doesn't even
        /// exist in the codebase at this time and isn't able to be implemented as a pure MVP function.
        /// </summary>
        /// <param name="uniqueNpcId"></param>
        /// <param name="npcId"></param>
        /// <param name="toInventory"></param>
        /// <param name="positionNpc"></param>
        private void AddNpcToPlacemat(string uniqueNpcId, string npcId, bool toInventory , Vector2 positionNpc)
        {
            PlacematModel savedModel = m_collectionHudManager.PlacematPresenterRef.Model;
            NpcPlacematData[] newNpcData = null;
            // if the npc array is null, initialize it, otherwise increase the size by one while copying the current data
            if (savedModel.npcs == null)
            {
                newNpcData = new NpcPlacematData[1];
            }
            else
            {
                newNpcData = new NpcPlacematData[savedModel.npcs.Length + 1];
                savedModel.npcs.CopyTo(newNpcData, 0);
            }

            // The return value is ignored. mivilinData is only read to set the MIVILIN flag below.
            m_collectionHudManager.MivilinDB.TryGetData(npcId, out var mivilinData);

            // create a new NpcPlacematData object from the parameteres and save it into the model
            if (!ModelContainsId(uniqueNpcId, savedModel))
            {
                // friendly floating point reminder about the units: centimeters from the center of the placemat - the world is actually bigger than the screen...
                Vector2 startingPosition = positionNpc;
                string dataPlacematId = LannodexSaveService.Instance.playerData.CurrentCollectionLocationId;
                if (toInventory)
                {
                    // put the npc in the inventory
                    dataPlacematId = "INVENTORY";
                }
                newNpcData[newNpcData.Length - 1] = new NpcPlacematData(uniqueNpcId, npcId, mivilinData.npcType == NpcType.MIVILIN, startingPosition, dataPlacematId);
                savedModel.npcs = newNpcData;
            }

            // reassign the updated model
            m_collectionHudManager.PlacematPresenterRef.Model = savedModel;

            m_collectionHudManager.PlacematPresenterRef.RepositionAfterPlacing(npcId);
        }

        /// <summary>
        // Find the unique Id for the null prefab by searching through the savedModel 
        // for the real global unique id with the proper location name
        /// </summary>
        /// <param name="npcId"></param>
        /// <returns></returns>
        private string FindUniqueIdStored(string npcId)
        {
            // Null npcs, or no matching inventory entry, falls back to the plain npcId.
            PlacematModel savedModel = m_collectionHudManager.PlacematPresenterRef.Model;
            if (savedModel.npcs == null)
            {
                //This will run if there are no lannodex in the inventory yet.
                return npcId;
            }
            for (int i = 0; i <= savedModel.npcs.Length - 1; i++)
            {
                // A match must be in the inventory and have a unique id that differs from its
                // npcId, meaning an id that was generated at purchase.
                if (savedModel.npcs[i].npcId == npcId
                    && savedModel.npcs[i].npcId != savedModel.npcs[i].uniqueNpcId
                    && savedModel.npcs[i].location == "INVENTORY")
                {
                    return savedModel.npcs[i].uniqueNpcId;
                }
            }
            // Only purchase-only NPCs are expected to have a stored unique id, so only they log
            // when none is found.
            if (MivilinDatabase.Instance.GetNpcUnlockType(npcId) != UnlockType.PURCHASEONLY)
            {
                return npcId;
            }

            LogIt.Error(this, "Not able to find unique npc id for :" + npcId);
            return npcId;
        }

        /// <summary>
        // Check if a npcID is already in the savedModel so that the same npcId isn't added twice.
        /// </summary>
        /// <param name="idToCheck"></param>
        /// <param name="savedModel"></param>
        /// <returns></returns>
        private bool ModelContainsId(string idToCheck, PlacematModel savedModel)
        {
            if (savedModel.npcs == null)
            {
                //This will run if no npcs have been "Collected" by dropping them into the collecogm cards yet.
                return false;
            }
            for (int i = 0; i <= savedModel.npcs.Length - 1; i++)
            {
                if (savedModel.npcs[i].npcId == idToCheck)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This gets called from the tabs themselves when they are clicked (or the first tab that is not tied to the clickability of the badges)
        /// Should get called by the "Tab" buttons
        /// </summary>
        public void HandleLannodexTabClick()
        {
            // Clicks are ignored while the placemat reports scrolling is off.
            if(m_collectionHudManager.PlacematPresenterRef.IsScrollEnabled)
            {
                SwitchOrOpenPane(Tabs.LANNODEX);
            }
        }

        public void HandleDecorationsTabClick()
        {
            if (m_collectionHudManager.PlacematPresenterRef.IsScrollEnabled)
            {
                SwitchOrOpenPane(Tabs.DECORATION);
            }
        }

        public void HandleLocationsTabClick()
        {
            if (m_collectionHudManager.PlacematPresenterRef.IsScrollEnabled)
            {
                SwitchOrOpenPane(Tabs.LOCATION);
            }
        }

        public void HandleMissionTabClick()
        {
            if (m_collectionHudManager.PlacematPresenterRef.IsScrollEnabled)
            {
                SwitchOrOpenPane(Tabs.MISSION);
            }
        }

        public void RefreshLannodexBadge()
        {
            if (m_lannodexTabBadge)
            {
                m_lannodexTabBadge.SetActive(LannodexBadgeCount > 0);
            }
            // The text is only written for a positive count. A zero count hides the badge and
            // leaves its old text in place.
            if (m_lannodexBadgeValue != null && LannodexBadgeCount > 0) {
                m_lannodexBadgeValue.text = LannodexBadgeCount.ToString();
            }
            
        }

        public void RefreshDecorationsBadge()
        {
            if (m_decorationsTabBadge)
            {
                m_decorationsTabBadge.SetActive(DecorationsBadgeCount > 0);
            }
            if (m_decorationBadgeValue != null && DecorationsBadgeCount > 0) {
                m_decorationBadgeValue.text = DecorationsBadgeCount.ToString();
            }
        }

        public void RefreshLocationsBadge()
        {
            if (m_locationsTabBadge)
            {
                m_locationsTabBadge.SetActive(LocationsBadgeCount > 0);
            }
            if (m_locationBadgeValue != null && LocationsBadgeCount > 0) {
                m_locationBadgeValue.text = LocationsBadgeCount.ToString();
            }
            
        }


        // called off of the event from the close button
        private void HandleCloseButtonClick()
        {
            ClosePane();
        }
    }
}

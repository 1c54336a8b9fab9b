/*
 * Drives the collection scene. On start it refreshes level and localization data, timestamps
 * booster inventory changes, requests screen-opened messaging, starts music and refreshes quest
 * and play-button state. Level progress is checked against the maximum playable level number to
 * disable the missions play button and flag the all-levels-completed popup in the collection FSM.
 * Arrow handlers move the saved current location through the location database and tell the FSM to
 * change the background.
 */
using System;
using DG.Tweening;
using FacebookMini.Common;
using SwrveUnity;
using QuameVio.BubbleShooter;
using QuameVio.Frontier_Reward_Alerts.Scripts.Util;
using QuameVio.Lannodex.Collection;
using QuameVio.Lannodex.Mission;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


namespace QuameVio.Lannodex
{
    /// <summary>
    /// Handle All the logic of opening,closing and managing around all the missions,booster etc.
    /// </summary>
    public class CollectionController : MonoBehaviour
    {
        public const int MAXSMURFSONLOCATION = 30;

        [SerializeField] private PapaQuestService m_papaQuestService;
        [SerializeField] private AudioClip m_defaultMusic;
        [SerializeField] private CollectionHudManager m_hud;
        [SerializeField] private PlayMakerFSM m_collectionFSM;
        [SerializeField] private PlayMakerFSM m_npcUnlockDialogueFSM;
        [SerializeField] private ChallengeModeHUD m_challengeModeHUD;


        const string missionProgressPopupKey = "MissionProgressPopup";
        private LannodexSaveService SaveService
        {
            get { return LannodexSaveService.Instance; }
        }

        public PlayMakerFSM CollectionFSM
        {
            get { return m_collectionFSM; }
        }

        public PlayMakerFSM NpcUnlockDialogueFSM
        {
            get { return m_npcUnlockDialogueFSM; }
        }

        // On awake, disable the Challenge Mode HUD
        private void Awake()
        {
            m_challengeModeHUD.gameObject.SetActive(false);
        }

        void Start()
        {
            LevelDatabase.SyncLevelsFromServer();
            Frameworks.Localization.Localization.CdnRefresh();
            // This callback watches for any changes to the player's Booster Inventory, and notes
            // the current time on the save data if so.
            SaveService.playerData.boosterInventory.onInventoryUpdated = () =>
            {
                // Stores whole seconds since the Unix epoch in UTC, cast to int; 90.7 seconds
                // after the epoch is stored as 90.
                SaveService.playerData.boosterInventoryUpdatedOn =
                    (int) DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            };

            // A failure in the messaging request is only logged, so the rest of Start still runs.
            try
            {
                Sony.IAM.Request("iam.screen.collectionOpened", null, null);
            }
            catch (Exception e)
            {
                LogIt.Error(this, "Received " + e + ": " + e.Message);
            }

            // The clip arrives through a callback; a null clip falls back to the default track in
            // HandleMusicDownload.
            GameMusicAudioClips.GetMusicForCollectionScene(HandleMusicDownload);

            m_papaQuestService.RerollPapaQuestIfNull();

            Frameworks.Localization.Localization.CdnRefresh();
            CheckPlayButtonStatus();
            Sony.Analytics.Funnel_event(FunnelEvents.COLLECTION_SCREEN_LOADED);

            //For overall consistency, always make sure we have the facebook data for the friends when loading collection scene.
            if (FbService.instance.IsLoggedIn)
            {
                SaveService.LoadAllFacebookFriendsData();
            }
        }

        void Update()
        {
            // Releasing the R key reloads the collection scene through the loading screen.
            if (Input.GetKeyUp(KeyCode.R))
            {
                LoadingScreen.LoadLevel("Collection");
            }
        }

        public void InitializeChallengesMode()
        {
            if (SaveService == null)
            {
                LogIt.Error("CollectionController", "Save Service is null when checking for challenges mode");
                return;
            }

            // Adds one to the index before comparing; with a maximum of 50, an index of 49 already
            // counts as all levels completed.
            if (SaveService.playerData.highestLevelCompletedIndex + 1 >= MaxPlayableLevel.MaxLevelNumber)
            {
                //Activate the all levels completed popup.
                if (!SaveService.playerData.allLevelsCompletedPopupShown)
                {
                    // The saved flag is set before the FSM is told, so the popup is requested only
                    // once per completion.
                    SaveService.playerData.allLevelsCompletedPopupShown = true;
                    this.CollectionFSM.FsmVariables.FindFsmBool("ShowAllLevelsCompletedPopup").Value = true;
                }
            }
            else
            {
                // Clearing the flag lets the popup show again if the player later reaches the
                // maximum.
                SaveService.playerData.allLevelsCompletedPopupShown = false;
            }

            ChallengeManager.CheckWhichChallengeIsActive();
        }

        public void CheckPlayButtonStatus()
        {
            if (SaveService.playerData.highestLevelCompletedIndex + 1 >= MaxPlayableLevel.MaxLevelNumber)
            {
                // The button is only disabled here, never re-enabled.
                m_hud.DisableMissionsPlayButton();
            }
        }

        public void HandleRightArrowLocationClick()
        {
            var saveData = SaveService.playerData;
            var oldLocationKey = saveData.CurrentCollectionLocationId;

            // The next-location lookup takes the save data, unlike the previous-location lookup
            // below.
            var newLocationKey = CollectionLocationDatabase.Instance.GetNextLocation(oldLocationKey, saveData);

            // Only change the location when a change of data will happen.
            if (newLocationKey != oldLocationKey)
            {
                saveData.CurrentCollectionLocationId = newLocationKey;
            }
            // The background-change event is sent even when the location key stayed the same.
            CollectionFSM.SendEvent("LocationBackgroundChange");
        }

        public void HandleLeftArrowLocationClick()
        {
            var saveData = SaveService.playerData;
            var oldLocationKey = saveData.CurrentCollectionLocationId;

            var newLocationKey = CollectionLocationDatabase.Instance.GetPrevLocation(oldLocationKey);
            // A null or empty previous key means no location change and no FSM event.
            if (string.IsNullOrEmpty(newLocationKey))
            {
                return;
            }

            saveData.CurrentCollectionLocationId = newLocationKey;
            CollectionFSM.SendEvent("LocationBackgroundChange");
        }


        [ContextMenu("Revert Location Data")]
        public void ResetLocationData()
        {
            LannodexSaveService.Instance.playerData.locationsSeenInventory.Clear();
            LannodexSaveService.Instance.playerData.UnlockedCollectionLocations.Clear();
        }

        private void HandleMusicDownload(AudioClip clip)
        {
            AudioManager.instance.PlayBackgroundMusic(clip == null ? m_defaultMusic : clip);
        }
    }
}

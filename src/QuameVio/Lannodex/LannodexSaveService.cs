/*
 * Keeps the game's player save in sync with a cloud store and loads the signed-in player's
 * Facebook friends' saves. Save validates the in-memory data, hands it to the base service and
 * then starts a sync. The sync coroutine chooses an id, loads the remote record, merges it with
 * local data field by field, writes the result back and then merges once more into playerData.
 * MergePlayerData and MergePlacematPositions hold the conflict rules. isSyncingPlayerData and
 * m_isLoadingFriendsData make sure only one sync and one friends load run at a time.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Utilities;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex {

    /// <summary>
    /// A single instance is created at startup by CreateInstance and kept across scene loads. Its
    /// playerData and SetUser come from BaseSaveService and are used here as the local copy that
    /// every merge starts from.
    /// </summary>
    public class LannodexSaveService : BaseSaveService<LannodexPlayerData> {

        /// <summary>
        /// Filled by the friends-load coroutine as each friend's record arrives. It is replaced
        /// with an empty list at the start of each load, so callers may see it partly filled while
        /// a load is running.
        /// </summary>
        public List<LannodexPlayerData> friendsData = new List<LannodexPlayerData>();

        /// <summary>
        /// Set by CreateInstance before the first scene loads. It stays null if the prefab can't be
        /// loaded or instantiated.
        /// </summary>
        public static LannodexSaveService Instance { get; private set; }

        [SerializeField]
        private MissionDatabase m_missionDatabase;

        private LannodexDynamoDB m_dynamo;

        /// <summary>
        /// True from the start of a friends load until the last friend callback arrives, or until
        /// the coroutine finds no friends. It blocks a second load from starting in the meantime.
        /// </summary>
        private bool m_isLoadingFriendsData = false;

        private bool m_isSavingRemotely;

        /// <summary>
        /// Finds the LannodexDynamoDB in the scene the first time it is needed, and again whenever
        /// the cached one has been destroyed. Unity's null check on a destroyed object's gameObject
        /// is what triggers the new search. If no object is found it logs an error and returns
        /// null, so callers get null back instead of an exception here.
        /// </summary>
        LannodexDynamoDB Dynamo {
            get {
                if (m_dynamo == null || m_dynamo.gameObject == null) {
                    m_dynamo = GameObject.FindObjectOfType<LannodexDynamoDB>();
                    if (m_dynamo == null) {
                        LogIt.Error(this, "null m_dynamo");
                    }
                }
                return m_dynamo;
            }
        }

        /// <summary>
        /// Static and set to true only at the end of a successful sync. Nothing shown here sets it
        /// back to false.
        /// </summary>
        public static bool cloudSyncSuccessful {
            get;
            set;
        }

        /// <summary>
        /// True while SyncPlayerDataCoroutine is running. SyncPlayerData checks it to refuse a
        /// second sync. Every exit from the coroutine clears it.
        /// </summary>
        public bool isSyncingPlayerData {
            get;
            private set;
        }

        /// <summary>
        /// Stamped onto playerData by Save. MergePlayerData keeps the higher of the two sides'
        /// versions and checks the remote version against 2 and 3 to decide which fields it merges.
        /// </summary>
        private int saveVersionOfThisBuild = 3;

        public LannodexSaveService()
        {
        }

        /// <summary>
        /// Unity calls this before the first scene loads. It instantiates the "LannodexSaveService"
        /// prefab from a Resources folder and marks it DontDestroyOnLoad. If Instance is already
        /// set, it logs an error but goes on and replaces Instance with a new copy.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void CreateInstance()
        {
            if (Instance != null)
            {
                LogIt.Error("MbIapServiceInitializer", "CreateInstance is running twice!");
            }
            LannodexSaveService prefabFromResources = Resources.Load<LannodexSaveService>("LannodexSaveService");
            if (prefabFromResources == null)
            {
                LogIt.Error("LannodexSaveService", "null prefab");
                return;
            }
            Instance = GameObject.Instantiate(prefabFromResources);
            if (Instance == null)
            {
                LogIt.Error("LannodexSaveService", "null Instance");
                return;
            }
            GameObject.DontDestroyOnLoad(Instance.gameObject);
            LogIt.Log("LannodexSaveService", "LannodexSaveService Instance created.");
        }

        /// <summary>
        /// Builds the default save. It is also the starting point for each merge, so any field that
        /// MergePlayerData doesn't assign keeps these defaults: 5 hearts, install time now, no
        /// level completed (-1) and an empty NPC placemat.
        /// </summary>
        public override LannodexPlayerData GetNewSave() {
            return new LannodexPlayerData {
                hearts = 5,
                timeOfInstall = DateTimeOffset.Now,
                highestLevelCompletedIndex = -1,
                missionNpcNotYetAwarded = "",
                placematPositions = new PlacematModel {
                    npcs = new NpcPlacematData[0]
                }
            };
        }

        /// <summary>
        /// Replaces the in-memory save with defaults. Nothing is written locally or remotely here;
        /// the next Save or sync decides that.
        /// </summary>
        public void ClearLocalPlayerData() {
            playerData = GetNewSave();
        }

        /// <summary>
        /// The Facebook id becomes the playerId only if the save has no playerId yet. A save that
        /// already holds a device-id playerId keeps it for now, and the next sync moves it over to
        /// the Facebook id.
        /// </summary>
        public void SetFacebookUser( string facebookId )
		{
            SetUser(facebookId);
            playerData.facebookId = facebookId;
            if (String.IsNullOrEmpty(playerData.playerId))
            {
                playerData.playerId = facebookId;
            }
        }

        /// <summary>
        /// Validation runs first so NaN placemat positions are reset before base.Save stores the
        /// data.
        /// </summary>
        public override void Save() {
            Validate(playerData);
            base.Save();

            // The version is set after base.Save has run, so base.Save still sees the value from
            // before this call. The sync that follows sees the new value.
            playerData.saveVersion = saveVersionOfThisBuild;

            // The sync result is ignored. If a sync is already running, this call starts nothing.
            SyncPlayerData(isSuccessful => {
            });
        }

        /// <summary>
        /// Checks the data and repairs it in place; it never rejects a save. A missing NPC list is
        /// only reported once a level has been completed, because a brand-new save (index -1) has
        /// none. Any NaN coordinate in an NPC position is reset to Vector2.zero.
        /// </summary>
        public static void Validate(LannodexPlayerData playerData) {

            if (playerData == null) {
                LogIt.Error("LannodexSaveService", "Why are we validating a null playerData?");
                return;
            }

            // Reads placematPositions.npcs without checking placematPositions itself, so
            // placematPositions must not be null here.
            if (playerData.placematPositions.npcs == null || playerData.placematPositions.npcs.Length <= 0) {
                if (playerData.highestLevelCompletedIndex >= 0) {
                    LogIt.Error("LannodexSaveService", "Received playerData without any npcs positions.");
                }
            } else {
                int numCoinBags = 0;
                for (int i = 0; i < playerData.placematPositions.npcs.Length; i++) {
                    var pos = playerData.placematPositions.npcs[i].matPosition;
                    if (float.IsNaN(pos.x) || float.IsNaN(pos.y)) {
                        LogIt.Error("LannodexSaveService", "matPosition is " + pos + " so resetting to Vector2.zero");
                        playerData.placematPositions.npcs[i].matPosition = Vector2.zero;
                    }
                    if (playerData.placematPositions.npcs[i].HasCoinBag) {
                        numCoinBags++;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless the player is logged in to Facebook and no friends load is already
        /// running. Clearing friendsData first makes sure results from an earlier load are not
        /// mixed with this one.
        /// </summary>
        public void LoadAllFacebookFriendsData()
        {
            if (FbService.instance.IsLoggedIn && !m_isLoadingFriendsData)
            {
                m_isLoadingFriendsData = true;
                friendsData = new List<LannodexPlayerData>();
                StartCoroutine(LoadAllFacebookFriendsDataRoutine());
            }
        }

        /// <summary>
        /// Asks the store for one record per friend id. The replies arrive through callbacks,
        /// possibly after this coroutine has already ended.
        /// </summary>
        IEnumerator LoadAllFacebookFriendsDataRoutine() {
            // If the friends list was never fetched or is empty, the loading flag is cleared at
            // once, because no callback will ever arrive to clear it.
            if (FbService.instance.DidGetFriendsRun && FbService.instance.Friends.Count > 0) {
                int friendsCount = FbService.instance.Friends.Count;
                int loadedFriends = 0;
                // All requests are started in this single loop. The only yield comes after the
                // loop, so completion is tracked by counting callbacks, not by the coroutine.
                foreach (var pair in FbService.instance.Friends) {
                    Dynamo.LoadPlayerById(
                        delegate( bool success, bool notFound, bool isCorrupted, LannodexPlayerData friendData)
                        {
                            // The counter goes up for every reply, including failures and
                            // filtered-out records. For example, with 4 friends the flag clears
                            // and the NewFriendPlaying notification goes out on the 4th reply,
                            // whatever the outcome. That reply's own data is filtered and added
                            // only after the notification call.
                            loadedFriends += 1;
                            if (loadedFriends == friendsCount)
                            {
                                m_isLoadingFriendsData = false;
                                // Send the new friend playing notification then.
                                TransactionalManager.instance.SendNotifications
                                    (TransactionalManager.NotificationType.NewFriendPlaying);
                            }

                            // A record is added only if it loaded successfully, exists, isn't
                            // flagged corrupted, has a playerId that isn't the current player's
                            // own, and carries a swrveIds list.
                            if (success == false) return;
                            if (notFound) {
                                return;
                            }
							if (isCorrupted)
							{
                                return; // do not add supspicious facebook friend data !
							}
                            if (friendData == null || string.IsNullOrEmpty(friendData.playerId)) return;
                            if (friendData.playerId == playerData.playerId) return;

                            if (friendData.swrveIds == null) return; // swrveIds field is important

                            if (friendsData != null) {
                                friendsData.Add(friendData);
                            }
                        }, pair.Key, fromCache: true, preventNotFound: true);
                }
                // This single end-of-frame wait is the coroutine's only pause; it does not wait
                // for the callbacks.
                yield return new WaitForEndOfFrame();
            }
            else
            {
                m_isLoadingFriendsData = false;
            }
        }

        /// <summary>
        /// Refuses to start while a sync is running and reports false to the callback right away.
        /// Unity runs the coroutine at once up to its first yield, so isSyncingPlayerData is
        /// already true before this method returns, and a second call in the same frame is refused.
        /// </summary>
        public void SyncPlayerData(Action<bool> callback = null) {
            if (isSyncingPlayerData) {
                if (callback != null)
                {
                    callback(false);
                }
            } else {
                StartCoroutine(SyncPlayerDataCoroutine(callback));
            }
        }

        /// <summary>
        /// Runs one load–merge–save cycle against the store. Each failure exit clears
        /// isSyncingPlayerData and calls the callback with false. Only the full path sets
        /// cloudSyncSuccessful and calls the callback with true.
        /// </summary>
        IEnumerator SyncPlayerDataCoroutine(Action<bool> callback = null)
        {
            isSyncingPlayerData = true;
            LogIt.Log(this, "SyncPlayerDataCoroutine is starting. syncing " + playerData.playerId);

            // Chooses which remote record to load. A save with no playerId gets the device
            // identifier. A save with no facebookId is looked up by its playerId. A save with a
            // facebookId is looked up by that id, with isFacebookId true, whether or not playerId
            // already equals it. For example, playerId "dev1" with facebookId "fb9" queries "fb9"
            // as a Facebook id.
            string idToQuery;
            bool isFacebookId;
            if (String.IsNullOrEmpty(playerData.playerId))
            {
                playerData.playerId = SystemInfo.deviceUniqueIdentifier;
                idToQuery = SystemInfo.deviceUniqueIdentifier;
                isFacebookId = false;
            }
            else if (String.IsNullOrEmpty(playerData.facebookId) && !String.IsNullOrEmpty(playerData.playerId))
            {
                idToQuery = playerData.playerId;
                isFacebookId = false;
            }
            else if (!String.IsNullOrEmpty(playerData.facebookId) && playerData.playerId != playerData.facebookId)
            {
                idToQuery = playerData.facebookId;
                isFacebookId = true;
            }
            else if (!String.IsNullOrEmpty(playerData.facebookId) && playerData.facebookId == playerData.playerId)
            {
                idToQuery = playerData.facebookId;
                isFacebookId = true;
            }
            else
            {
                isSyncingPlayerData = false;
                if (callback != null)
                {
                    callback(false);
                }
                yield break;
            }

            // Captured after a device id may have been assigned above. It is the id whose server
            // record gets cleared if the sync moves the player over to a Facebook id.
            var originalPlayerId = playerData.playerId;

            LogIt.Mukul("Loading ID: " + idToQuery + " isFacebookId: " + isFacebookId);
            var getPlayerDataFromServerAsync = new LoadPlayerYieldable(Dynamo, idToQuery, isFacebookId);

            // "Not found" is not a failure. The sync goes on with local data only, which is how a
            // first upload for a new id happens.
            yield return getPlayerDataFromServerAsync;

            if (getPlayerDataFromServerAsync.isSuccessful == false && getPlayerDataFromServerAsync.notFound == false ) {
                isSyncingPlayerData = false;
                if (callback != null)
                {
                    callback(false);
                }
                yield break;
            }

            // When there is no remote record, mergedPlayerData is the playerData object itself,
            // not a copy. Any change made to playerData while the save is pending also changes
            // mergedPlayerData.
            LannodexPlayerData remotePlayerData = 
                getPlayerDataFromServerAsync.playerData;
            LannodexPlayerData mergedPlayerData;
            if (remotePlayerData != null)
            {
                mergedPlayerData = MergePlayerData(playerData, remotePlayerData);
            }
            else
            {
                mergedPlayerData = playerData;
            }

            LogIt.Log(this, "mergedPlayerData.playerId: " + mergedPlayerData.playerId);

            // The Facebook id is taken from local data if it has one, otherwise from the remote
            // record. The playerId is then set to it, or to the device identifier if neither side
            // has one. For example, local without a Facebook id and remote with "fb9" gives
            // playerId "fb9".
            string facebookId = null;
            if (!String.IsNullOrEmpty(playerData.facebookId))
            {
                facebookId = playerData.facebookId;
            }
            else if (remotePlayerData != null && !String.IsNullOrEmpty(remotePlayerData.facebookId))
            {
                facebookId = remotePlayerData.facebookId;
            }

            mergedPlayerData.facebookId = facebookId;
            mergedPlayerData.playerId = String.IsNullOrEmpty(facebookId) ? SystemInfo.deviceUniqueIdentifier : facebookId;

            LogIt.Log(this, "Checked facebookId: " + facebookId + ". mergedPlayerData.playerId is now: " + mergedPlayerData.playerId);

            var savePlayerDataToServerAsync = new SavePlayerYieldable(Dynamo, mergedPlayerData);

            // Remembered so that, after the save, the sync can tell whether something changed the
            // id of the object being saved while the save was pending.
            string playerIdBeforeYield = mergedPlayerData.playerId;
            LogIt.Log(this, "playerIdBeforeYield: " + playerIdBeforeYield);
            yield return savePlayerDataToServerAsync;

            // The sync fails if the save failed, or if the saved object's playerId changed during
            // the yield. In that case local state is left as it was before the final merge.
            if (savePlayerDataToServerAsync.isSuccessful == false ||
                (!String.IsNullOrEmpty(playerIdBeforeYield) && mergedPlayerData.playerId != playerIdBeforeYield)) {
                isSyncingPlayerData = false;
                if (callback != null) {
                    callback(false);
                }
                yield break;
            }

            LogIt.Log("Finished yield. mergedPlayerData.playerId: " + mergedPlayerData.playerId + " mergedPlayerData.facebookId: " + mergedPlayerData.facebookId);

            LogIt.Log("Finished yield. originalPlayerId: " + originalPlayerId);
            // The old record is cleared only when there was an earlier id, the merged save is
            // keyed by a Facebook id, and that id differs from the earlier one. The clear is sent
            // without a callback and is not waited on.
            if (!String.IsNullOrEmpty(originalPlayerId) &&
                !String.IsNullOrEmpty(mergedPlayerData.facebookId) &&
                mergedPlayerData.facebookId == mergedPlayerData.playerId &&
                mergedPlayerData.facebookId != originalPlayerId)
            {
                // Here the player is moving from Device Identifier to Facebook Id, we are going to do a manual delete, cause the device Identifier
                // can't be changed.
                LogIt.Warn("Deleting Save Data of playerId: " + originalPlayerId);
                ClearPlayerDataInServer(originalPlayerId);
            }
            // Merges again, because playerData may have changed during the two yields. Treating
            // what was just saved as the remote side keeps local progress made meanwhile, and the
            // ids are then taken from the saved record. When no remote record existed, this merges
            // playerData with itself.
            playerData = MergePlayerData(playerData, mergedPlayerData);
            playerData.playerId = mergedPlayerData.playerId;
            playerData.facebookId = mergedPlayerData.facebookId;

            // Falls back to the id from before the sync if the final id came out empty.
            if (String.IsNullOrEmpty(playerData.playerId))
            {
                playerData.playerId = originalPlayerId;
            }
            LogIt.Log(this, "playerId after final merge " + playerData.playerId);

            // Flags are cleared before the callback runs, so a callback that starts another sync
            // is not refused.
            isSyncingPlayerData = false;
            cloudSyncSuccessful = true;
            if (callback != null) {
                callback(true);
            }
        }

        /// <summary>
        /// Builds a new save from defaults and fills each field by a rule. Flags are OR'ed, so a
        /// flag set on either side stays set. Counters and progress take the maximum. Grouped
        /// values are copied together from the side with the newer timestamp. Lists are joined
        /// without repeats, local entries first. Active event and quest ids stay local. It sets
        /// neither playerId nor facebookId; the sync does that. coinTransactions on both sides and
        /// placematPositions on both sides must be non-null.
        /// </summary>
        LannodexPlayerData MergePlayerData( LannodexPlayerData localData, LannodexPlayerData remoteData) {
            var playerData = GetNewSave();

            // The higher version is kept, so a record written by a newer build keeps its version
            // through a merge with older data.
            playerData.saveVersion = Mathf.Max( localData.saveVersion, remoteData.saveVersion);

            playerData.isTester = localData.isTester || remoteData.isTester;
            
            playerData.placematPositions = MergePlacematPositions(localData.placematPositions, remoteData.placematPositions);

            playerData.earnedFacebookIncent = remoteData.earnedFacebookIncent || localData.earnedFacebookIncent;

            playerData.highestLevelCompletedIndex = Mathf.Max(localData.highestLevelCompletedIndex, remoteData.highestLevelCompletedIndex);

            playerData.shopFTUEPopupShown = localData.shopFTUEPopupShown || remoteData.shopFTUEPopupShown;
            playerData.mivilinLilyUnlocked = localData.mivilinLilyUnlocked || remoteData.mivilinLilyUnlocked;
            playerData.papaQuestFtueSeen = localData.papaQuestFtueSeen || remoteData.papaQuestFtueSeen;
            playerData.usedFreebeeSecondChance = localData.usedFreebeeSecondChance || remoteData.usedFreebeeSecondChance;
            playerData.seenFTUESecondChance = localData.seenFTUESecondChance || remoteData.seenFTUESecondChance;
            // If the remote version is 2 or more, this OR is replaced below by the value from the
            // side with the later rewarded-video view.
            playerData.rvLastBoosterUsed = localData.rvLastBoosterUsed || remoteData.rvLastBoosterUsed;
            playerData.UnlockedInfinityMode = localData.UnlockedInfinityMode || remoteData.UnlockedInfinityMode;
            playerData.papaQuestFirstQuestPlayed = localData.papaQuestFirstQuestPlayed | remoteData.papaQuestFirstQuestPlayed;

            playerData.lastLevelCompleted = Mathf.Max(localData.lastLevelCompleted, remoteData.lastLevelCompleted);

            // Attempts, the current mission and mission progress follow whichever side has
            // completed more levels. Remote wins ties: at local 10 and remote 10, the remote
            // values are used, except the current mission, which local keeps on a tie (a mission
            // is accepted at the level the cloud already holds).
            playerData.currentLevelAttempts = localData.highestLevelCompletedIndex <= remoteData.highestLevelCompletedIndex ? remoteData.currentLevelAttempts : localData.currentLevelAttempts;
            playerData.currentMissionId = localData.highestLevelCompletedIndex < remoteData.highestLevelCompletedIndex ? remoteData.currentMissionId : localData.currentMissionId;
            playerData.missionProgress = localData.highestLevelCompletedIndex <= remoteData.highestLevelCompletedIndex ? remoteData.missionProgress : localData.missionProgress;

            // here we merge
            if (remoteData.heartReplenishStartTime > localData.heartReplenishStartTime) {
                // remote is newer so we use remote values
                playerData.hearts = remoteData.hearts;
                playerData.extraHearts = remoteData.extraHearts;
                playerData.heartReplenishStartTime = remoteData.heartReplenishStartTime;
            } else {
                // local is newer so we use local values
                playerData.hearts = localData.hearts;
                playerData.extraHearts = localData.extraHearts;
                playerData.heartReplenishStartTime = localData.heartReplenishStartTime;
            }

            // Hearts above follow the side with the later replenish start time, local on a tie.
            // The unlimited-hearts booster end is simply the later of the two times.
            playerData.unlimitedHeartsBoosterEndTime = localData.unlimitedHeartsBoosterEndTime > remoteData.unlimitedHeartsBoosterEndTime ? localData.unlimitedHeartsBoosterEndTime : remoteData.unlimitedHeartsBoosterEndTime;

            // Streak and award time move together from the side that awarded later. Remote wins
            // ties.
            playerData.dailyGiftStreak = localData.dailyGiftLastTimeAwarded > remoteData.dailyGiftLastTimeAwarded ? localData.dailyGiftStreak : remoteData.dailyGiftStreak;
            playerData.dailyGiftLastTimeAwarded = localData.dailyGiftLastTimeAwarded > remoteData.dailyGiftLastTimeAwarded ? localData.dailyGiftLastTimeAwarded : remoteData.dailyGiftLastTimeAwarded;

            // Joined by key, with local first, so on a duplicate key the local amount is kept. For
            // example, local {a:10} and remote {a:20, b:5} give {a:10, b:5}.
            Dictionary<string, int> coinTransactions = new Dictionary<string, int>();
            foreach (var coinTxPair in localData.coinTransactions) {
                if (!coinTransactions.ContainsKey(coinTxPair.Key)) {
                    coinTransactions.Add(coinTxPair.Key, coinTxPair.Value);
                }
            }
            foreach (var coinTxPair in remoteData.coinTransactions) {
                if (!coinTransactions.ContainsKey(coinTxPair.Key)) {
                    coinTransactions.Add(coinTxPair.Key, coinTxPair.Value);
                }
            }
            playerData.coinTransactions = coinTransactions;

            playerData.smurfetteFtueLevelPlayed = localData.smurfetteFtueLevelPlayed || remoteData.smurfetteFtueLevelPlayed;
            // Only local data can set this. Otherwise it stays at the empty default from
            // GetNewSave, and the remote value is not used.
            if (!String.IsNullOrEmpty(localData.missionNpcNotYetAwarded)) {
                playerData.missionNpcNotYetAwarded = localData.missionNpcNotYetAwarded;
            }

            // The booster inventory is taken as a whole, with its update stamp, from the side with
            // the newer stamp. Local wins ties.
            playerData.boosterInventory = remoteData.boosterInventoryUpdatedOn <= localData.boosterInventoryUpdatedOn ? localData.boosterInventory : remoteData.boosterInventory;
            playerData.boosterInventoryUpdatedOn = Mathf.Max(localData.boosterInventoryUpdatedOn, remoteData.boosterInventoryUpdatedOn);
            // This is the larger of the two counts. On equal counts it takes remote, which has the
            // same value.
            playerData.totalBoostersUsed = localData.totalBoostersUsed <= remoteData.totalBoostersUsed ? remoteData.totalBoostersUsed : localData.totalBoostersUsed;

            // The local list is copied as it is, including any repeats, and then only remote
            // entries not already present are added.
            playerData.completedFtues = new List<string>();
            if (localData.completedFtues != null) {
                playerData.completedFtues.AddRange(localData.completedFtues);
            }
            if (remoteData.completedFtues != null) {
                foreach (var remoteFtue in remoteData.completedFtues) {
                    if (!playerData.completedFtues.Contains(remoteFtue)) {
                        playerData.completedFtues.Add(remoteFtue);
                    }
                }
            }

            // Adds this device's id to the new save's list before the version-dependent fields are
            // merged.
            AddLocalSwrveID(playerData);

            // Fields added in save version 2 are merged only when the remote record is version 2
            // or newer. Otherwise they keep GetNewSave's defaults. Install time takes the earlier
            // of the two, and the rewarded-video fields move together from the side with the later
            // view time, local on a tie.
            if (remoteData.saveVersion >= 2) {
                playerData.timeOfInstall = remoteData.timeOfInstall < localData.timeOfInstall ? remoteData.timeOfInstall : localData.timeOfInstall;

                if (remoteData.rvLastViewTime > localData.rvLastViewTime)
                {
                    playerData.rvLastViewTime = remoteData.rvLastViewTime;
                    playerData.rvLastBoosterType = remoteData.rvLastBoosterType;
                    playerData.rvLastBoosterUsed = remoteData.rvLastBoosterUsed;
                    playerData.rvViewsToday = remoteData.rvViewsToday;
                }
                else
                {
                    playerData.rvLastViewTime = localData.rvLastViewTime;
                    playerData.rvLastBoosterType = localData.rvLastBoosterType;
                    playerData.rvLastBoosterUsed = localData.rvLastBoosterUsed;
                    playerData.rvViewsToday = localData.rvViewsToday;
                }
                // Rebuilt as local ids followed by remote ids not already present.
                playerData.swrveIds = new List<string>(); // keep track of swrve ids that have logged in using this save
                if (localData.swrveIds != null)
                {
                    playerData.swrveIds.AddRange(localData.swrveIds);
                }
                if (remoteData.swrveIds != null)
                {
                    foreach (var swrveId in remoteData.swrveIds)
                    {
                        if (!playerData.swrveIds.Contains(swrveId))
                        {
                            playerData.swrveIds.Add(swrveId);
                        }
                    }
                }
            }

            if (remoteData.saveVersion >= 3)
            {
                // The longer history is the base, and local is the base when the counts are equal.
                // Entries from the other history are added only if no base entry has the same
                // date. The base is one of the input lists itself, so the added entries also
                // change that side's list. For example, local 2 and remote 3 entries use remote as
                // the base.
                var mergedPurchaseHistory = localData.iapPurchaseHistory.Count < remoteData.iapPurchaseHistory.Count ? remoteData.iapPurchaseHistory : localData.iapPurchaseHistory;
                var purchasesToAdd = localData.iapPurchaseHistory.Count >= remoteData.iapPurchaseHistory.Count ? remoteData.iapPurchaseHistory : localData.iapPurchaseHistory;
                for (int i = 0; i < purchasesToAdd.Count; i++)
                {
                    var existingDate = mergedPurchaseHistory.Find(t => t.date == purchasesToAdd[i].date);
                    if (existingDate == null)
                    {
                        mergedPurchaseHistory.Add(purchasesToAdd[i]);
                    }
                }

                playerData.iapPurchaseHistory = mergedPurchaseHistory;
            }

            // The levels-played value follows the side with the higher-or-equal best infinity
            // level, so remote wins ties.
            playerData.highestInfinityLevelCompleted = Mathf.Max(localData.highestInfinityLevelCompleted, remoteData.highestInfinityLevelCompleted);
            playerData.infinityLevelsPlayed = localData.highestInfinityLevelCompleted <= remoteData.highestInfinityLevelCompleted ? remoteData.infinityLevelsPlayed : localData.infinityLevelsPlayed;

            playerData.oneTimeRewardsCollected = new List<String>();
            if (localData.oneTimeRewardsCollected != null)
            {
                playerData.oneTimeRewardsCollected.AddRange(localData.oneTimeRewardsCollected);
            }
            if (remoteData.oneTimeRewardsCollected != null)
            {
                foreach (var remoteOneTimeReward in remoteData.oneTimeRewardsCollected)
                {
                    if (!playerData.oneTimeRewardsCollected.Contains(remoteOneTimeReward))
                    {
                        playerData.oneTimeRewardsCollected.Add(remoteOneTimeReward);
                    }
                }
            }

            // Joined through the Newtonsoft AddRangeDistinct and AddDistinct helpers instead of
            // the Contains checks used for the other lists.
            playerData.unlockedNPCs = new List<string>();
            if (localData.unlockedNPCs != null)
            {
                playerData.unlockedNPCs.AddRangeDistinct(localData.unlockedNPCs);
            }
            if (remoteData.unlockedNPCs != null)
            {
                foreach (var remoteUnlockedNpcId in remoteData.unlockedNPCs)
                {
                    playerData.unlockedNPCs.AddDistinct(remoteUnlockedNpcId);
                }
            }

            // Progress is merged only if both sides are on the same challenge. Otherwise local
            // progress and reward state stand and remote progress for the other challenge is
            // dropped.
            if (localData.activeChallengeId == remoteData.activeChallengeId)
            {
                playerData.challengeProgress = Mathf.Max(localData.challengeProgress, remoteData.challengeProgress);
                playerData.challengeRewardCollected = localData.challengeRewardCollected || remoteData.challengeRewardCollected;
            }
            else
            {
                playerData.challengeProgress = localData.challengeProgress;
                playerData.challengeRewardCollected = localData.challengeRewardCollected;
            }

            // Crowns are kept across challenges, so they take the maximum regardless of which
            // challenge is active.
            playerData.challengeCrownsAcquired = Mathf.Max(localData.challengeCrownsAcquired, remoteData.challengeCrownsAcquired);

            // Local decides which seasonal event and cohort are active. Remote values count only
            // when they belong to the same event, and then the earliest start time is kept.
            playerData.activeSeasonalEventId = localData.activeSeasonalEventId;
            playerData.activeSeasonalEventCohort = localData.activeSeasonalEventCohort;
            playerData.activeSeasonalEventCohortName = localData.activeSeasonalEventCohortName;
            if (localData.activeSeasonalEventId == remoteData.activeSeasonalEventId)
            {
                playerData.activeSeasonalEventProgress = Mathf.Max(localData.activeSeasonalEventProgress, remoteData.activeSeasonalEventProgress);
                playerData.activeSeasonalEventSeenProgress = Mathf.Max(localData.activeSeasonalEventSeenProgress, remoteData.activeSeasonalEventSeenProgress);
                playerData.activeSeasonalEventPlayerHasSeen = localData.activeSeasonalEventPlayerHasSeen || remoteData.activeSeasonalEventPlayerHasSeen;
                playerData.activeSeasonalEventPaidToWin = localData.activeSeasonalEventPaidToWin || remoteData.activeSeasonalEventPaidToWin;
                playerData.activeSeasonalEventPlayerStartTime = localData.activeSeasonalEventPlayerStartTime < remoteData.activeSeasonalEventPlayerStartTime ? localData.activeSeasonalEventPlayerStartTime : remoteData.activeSeasonalEventPlayerStartTime;
            }
            else
            {
                playerData.activeSeasonalEventProgress = localData.activeSeasonalEventProgress;
                playerData.activeSeasonalEventSeenProgress = localData.activeSeasonalEventSeenProgress;
                playerData.activeSeasonalEventPlayerHasSeen = localData.activeSeasonalEventPlayerHasSeen;
                playerData.activeSeasonalEventPaidToWin = localData.activeSeasonalEventPaidToWin;
                playerData.activeSeasonalEventPlayerStartTime = localData.activeSeasonalEventPlayerStartTime;
            }

            playerData.seasonalEventsPlayed = new List<String>();
            if (localData.seasonalEventsPlayed != null)
            {
                playerData.seasonalEventsPlayed.AddRange(localData.seasonalEventsPlayed);
            }
            if (remoteData.seasonalEventsPlayed != null)
            {
                foreach (var remoteEventPlayed in remoteData.seasonalEventsPlayed)
                {
                    if (!playerData.seasonalEventsPlayed.Contains(remoteEventPlayed))
                    {
                        playerData.seasonalEventsPlayed.Add(remoteEventPlayed);
                    }
                }
            }


            // For the same minimap event, progress, last outcome and its date move together from
            // the side with the later outcome date. Remote wins ties.
            if (localData.activeMinimapEventId == remoteData.activeMinimapEventId)
            {
                if( localData.activeMinimapLastLevelOutcomeDate > remoteData.activeMinimapLastLevelOutcomeDate)
                {
                    playerData.activeMinimapEventProgress = localData.activeMinimapEventProgress;
                    playerData.activeMinimapEventLastLevelOutcome = localData.activeMinimapEventLastLevelOutcome;
                    playerData.activeMinimapLastLevelOutcomeDate = localData.activeMinimapLastLevelOutcomeDate;
                }
                else
                {
                    playerData.activeMinimapEventProgress = remoteData.activeMinimapEventProgress;
                    playerData.activeMinimapEventLastLevelOutcome = remoteData.activeMinimapEventLastLevelOutcome;
                    playerData.activeMinimapLastLevelOutcomeDate = remoteData.activeMinimapLastLevelOutcomeDate;
                }
                // On the same minimap event, each one-time flag is OR'ed, so a popup or reward
                // shown on either device stays marked.
                playerData.activeMinimapEventFTUEPopupShown = localData.activeMinimapEventFTUEPopupShown || remoteData.activeMinimapEventFTUEPopupShown;
                playerData.activeMinimapEventIntroAnimShown = localData.activeMinimapEventIntroAnimShown || remoteData.activeMinimapEventIntroAnimShown;
                playerData.activeMinimapEventTimeOutPopupShown = localData.activeMinimapEventTimeOutPopupShown || remoteData.activeMinimapEventTimeOutPopupShown;
                playerData.activeMinimapEventRewardsGiven = localData.activeMinimapEventRewardsGiven || remoteData.activeMinimapEventRewardsGiven;
            }
            else
            {
                playerData.activeMinimapEventProgress = localData.activeMinimapEventProgress;
                playerData.activeMinimapEventIntroAnimShown = localData.activeMinimapEventIntroAnimShown;
                playerData.activeMinimapEventFTUEPopupShown = localData.activeMinimapEventFTUEPopupShown;
                playerData.activeMinimapEventTimeOutPopupShown = localData.activeMinimapEventTimeOutPopupShown;
                playerData.activeMinimapEventLastLevelOutcome = localData.activeMinimapEventLastLevelOutcome;
                playerData.activeMinimapLastLevelOutcomeDate = localData.activeMinimapLastLevelOutcomeDate;
                playerData.activeMinimapEventRewardsGiven = localData.activeMinimapEventRewardsGiven;
                playerData.activeMinimapEventStartTime = localData.activeMinimapEventStartTime;
            }
            // The active minimap event and challenge ids always come from local, matching the
            // local-fallback branches above.
            playerData.activeMinimapEventId = localData.activeMinimapEventId;
            playerData.activeChallengeId = localData.activeChallengeId;
            // On the same event the start time is the earlier of the two sides; on different events
            // it stays local's.
            playerData.activeMinimapEventStartTime = localData.activeMinimapEventId != remoteData.activeMinimapEventId || localData.activeMinimapEventStartTime < remoteData.activeMinimapEventStartTime ? localData.activeMinimapEventStartTime : remoteData.activeMinimapEventStartTime;

            playerData.minimapEventsPlayed = new List<String>();
            if (localData.minimapEventsPlayed != null)
            {
                playerData.minimapEventsPlayed.AddRange(localData.minimapEventsPlayed);
            }
            if (remoteData.minimapEventsPlayed != null)
            {
                foreach (var remoteEventPlayed in remoteData.minimapEventsPlayed)
                {
                    if (!playerData.minimapEventsPlayed.Contains(remoteEventPlayed))
                    {
                        playerData.minimapEventsPlayed.Add(remoteEventPlayed);
                    }
                }
            }

            // The papa quest id is set from local first. The comparison below therefore checks
            // local against remote. On a match, the later expiry, the higher counts and the OR'ed
            // flags are kept, and the planned reward comes from local unless it is empty.
            playerData.activePapaQuestId = localData.activePapaQuestId;
            playerData.activePapaQuestCohort = localData.activePapaQuestCohort;
            playerData.activePapaQuestCohortName = localData.activePapaQuestCohortName;
            if (playerData.activePapaQuestId == remoteData.activePapaQuestId) {
                playerData.activePapaQuestExpiration =
                    localData.activePapaQuestExpiration > remoteData.activePapaQuestExpiration ? localData.activePapaQuestExpiration : remoteData.activePapaQuestExpiration;
                playerData.activePapaQuestProgress = Mathf.Max(localData.activePapaQuestProgress, remoteData.activePapaQuestProgress);
                playerData.activePapaQuestSeenProgress = Mathf.Max(localData.activePapaQuestSeenProgress, remoteData.activePapaQuestSeenProgress);
                playerData.activePapaQuestExtentions = Mathf.Max(localData.activePapaQuestExtentions, remoteData.activePapaQuestExtentions);
                playerData.activePapaQuestPlayerHasSeen = localData.activePapaQuestPlayerHasSeen || remoteData.activePapaQuestPlayerHasSeen;
                playerData.activePapaQuestPlannedReward = !string.IsNullOrEmpty(localData.activePapaQuestPlannedReward) ? localData.activePapaQuestPlannedReward : remoteData.activePapaQuestPlannedReward;
                playerData.activePapaQuestPaidToWin = localData.activePapaQuestPaidToWin || remoteData.activePapaQuestPaidToWin;
            }
            else {
                playerData.activePapaQuestExpiration = localData.activePapaQuestExpiration;
                playerData.activePapaQuestProgress = localData.activePapaQuestProgress;
                playerData.activePapaQuestSeenProgress = localData.activePapaQuestSeenProgress;
                playerData.activePapaQuestExtentions = localData.activePapaQuestExtentions;
                playerData.activePapaQuestPlayerHasSeen = localData.activePapaQuestPlayerHasSeen;
                playerData.activePapaQuestPlannedReward = localData.activePapaQuestPlannedReward;
                playerData.activePapaQuestPaidToWin = localData.activePapaQuestPaidToWin;
                
            }

            // These three fields (the current infinity level, the all-levels popup flag and the
            // current collection location) are taken only from local.
            playerData.currentInfinityLevelInfo = localData.currentInfinityLevelInfo;

            playerData.allLevelsCompletedPopupShown = localData.allLevelsCompletedPopupShown;

            playerData.lannodexSeenInventory = new List<string>();
            if (localData.lannodexSeenInventory != null)
            {
                playerData.lannodexSeenInventory.AddRange(localData.lannodexSeenInventory);
            }
            if (remoteData.lannodexSeenInventory != null)
            {
                foreach(var remoteSeenMivilinId in remoteData.lannodexSeenInventory)
                {
                    if (!playerData.lannodexSeenInventory.Contains(remoteSeenMivilinId))
                    {
                        playerData.lannodexSeenInventory.Add(remoteSeenMivilinId);
                    }
                }
            }

            playerData.decorationsSeenInventory = new List<string>();
            if (localData.decorationsSeenInventory != null)
            {
                playerData.decorationsSeenInventory.AddRangeDistinct( localData.decorationsSeenInventory);
            }
            if (remoteData.decorationsSeenInventory != null)
            {
                foreach (var remoteSeenDecoId in remoteData.decorationsSeenInventory)
                {
                    if (!playerData.decorationsSeenInventory.Contains(remoteSeenDecoId))
                    {
                        playerData.decorationsSeenInventory.AddDistinct( remoteSeenDecoId);
                    }
                }
            }

            playerData.locationsSeenInventory = new List<string>();
            if (localData.locationsSeenInventory != null)
            {
                playerData.locationsSeenInventory.AddRange(localData.locationsSeenInventory);
            }
            if (remoteData.locationsSeenInventory != null)
            {
                foreach (var remoteSeenLocationId in remoteData.locationsSeenInventory)
                {
                    if (!playerData.locationsSeenInventory.Contains(remoteSeenLocationId))
                    {
                        playerData.locationsSeenInventory.Add(remoteSeenLocationId);
                    }
                }
            }

            playerData.locationsSeenFirstTimeInventory = new List<string>();
            if (localData.locationsSeenFirstTimeInventory != null)
            {
                playerData.locationsSeenFirstTimeInventory.AddRange(localData.locationsSeenFirstTimeInventory);
            }
            if (remoteData.locationsSeenFirstTimeInventory != null)
            {
                foreach (var remoteSeenFirstTimeLocationId in remoteData.locationsSeenFirstTimeInventory)
                {
                    if (!playerData.locationsSeenFirstTimeInventory.Contains(remoteSeenFirstTimeLocationId))
                    {
                        playerData.locationsSeenFirstTimeInventory.Add(remoteSeenFirstTimeLocationId);
                    }
                }
            }

            // Worked out from the merged list, so the count matches the NPC ids it holds.
            playerData.unlockedNpcCount = playerData.unlockedNPCs.Count;

            playerData.UnlockedCollectionLocations = new List<String>();
            if (localData.UnlockedCollectionLocations != null)
            {
                playerData.UnlockedCollectionLocations.AddRange(localData.UnlockedCollectionLocations);
            }
            if (remoteData.UnlockedCollectionLocations != null)
            {
                foreach (var remoteUnlockedLocationId in remoteData.UnlockedCollectionLocations)
                {
                    if (!playerData.UnlockedCollectionLocations.Contains(remoteUnlockedLocationId))
                    {
                        playerData.UnlockedCollectionLocations.Add(remoteUnlockedLocationId);
                    }
                }
            }

            playerData.CurrentCollectionLocationId = localData.CurrentCollectionLocationId;

            // The event id and its end time move together with their timestamp from the newer
            // side. Remote wins ties.
            if (localData.unlimitedHeartsEventTimeStamp > remoteData.unlimitedHeartsEventTimeStamp)
            {
                playerData.unlimitedHeartsEventTimeStamp = localData.unlimitedHeartsEventTimeStamp;
                playerData.currentUnlimitedHeartsEvent = localData.currentUnlimitedHeartsEvent;
                playerData.unlimitedHeartsEventEndTime = localData.unlimitedHeartsEventEndTime;
            }
            else
            {
                playerData.unlimitedHeartsEventTimeStamp = remoteData.unlimitedHeartsEventTimeStamp;
                playerData.currentUnlimitedHeartsEvent = remoteData.currentUnlimitedHeartsEvent;
                playerData.unlimitedHeartsEventEndTime = remoteData.unlimitedHeartsEventEndTime;
            }

            return playerData;
        }

		/// <summary>
		/// Makes sure the save lists this device's analytics user id, prefixed with "android:"
		/// whatever the platform. Running it again on the same save adds nothing.
		/// </summary>
		void AddLocalSwrveID(LannodexPlayerData playerData)
		{
            if (playerData.swrveIds == null)
            {
                playerData.swrveIds = new List<string>();
            }
            var localId = "android:" + SwrveComponent.Instance.SDK.UserId;
            if (!playerData.swrveIds.Contains(localId))
            {
                playerData.swrveIds.Add(localId);
            }
		}

        /// <summary>
        /// Merges the two NPC lists by uniqueNpcId. Entries missing an id or a location are filled
        /// in on the input arrays themselves, so both inputs change. Local entries go in first, and
        /// a repeated local id is logged and skipped.
        /// </summary>
        PlacematModel MergePlacematPositions ( PlacematModel localPlacematPositions, PlacematModel remotePlacematPositions) {
            // Despite its name, this flag is true when either list is null or empty, and also when
            // local has fewer entries than remote. When it is true, remote entries replace local
            // ones with the same id. When it is false, remote adds only ids that local lacks.
            bool localOrRemoteIsEmpty = localPlacematPositions.npcs == null || localPlacematPositions.npcs.Length <= 0 || remotePlacematPositions.npcs == null || remotePlacematPositions.npcs.Length <= 0 || localPlacematPositions.npcs.Length < remotePlacematPositions.npcs.Length;
            // True for equal-length lists, including two empty ones. It is used for a copy by
            // index in the remote pass.
            bool localAndRemotePlacematPositionsMatch = localPlacematPositions.npcs != null && remotePlacematPositions.npcs != null && localPlacematPositions.npcs.Length == remotePlacematPositions.npcs.Length;
            Dictionary<string, NpcPlacematData> uniqueNpcs = new Dictionary<string, NpcPlacematData>();

            // Add localNpcs that are unique
            if (localPlacematPositions.npcs != null)
            {
                for (int i = 0; i < localPlacematPositions.npcs.Length; i++)
                {
                    // An entry without uniqueNpcId falls back to its npcId, and one without a
                    // location gets "villageLocation". This happens before the id is used as a
                    // key.
                    if (String.IsNullOrEmpty( localPlacematPositions.npcs[i].uniqueNpcId))
                    {
                        localPlacematPositions.npcs[i].uniqueNpcId = localPlacematPositions.npcs[i].npcId;
                    }
                    string npcId = localPlacematPositions.npcs[i].uniqueNpcId;
                    if( String.IsNullOrEmpty( localPlacematPositions.npcs[i].location )) {
                        localPlacematPositions.npcs[i].location = "villageLocation";
                    }
                    if (String.IsNullOrEmpty(npcId)) {
                        LogIt.Error(this, "Encountered a null or empty npcId");
                    } else {
                        if (uniqueNpcs.ContainsKey(npcId)) {
                            LogIt.Error(this, "Encountered duplicate npcIds.");
                        }
                        else {
                            uniqueNpcs[npcId] = localPlacematPositions.npcs[i];
                        }
                    }
                }
            }

            // Merge and overwrite from remote npcs.
            if (remotePlacematPositions.npcs != null) {
                for (int i = 0; i < remotePlacematPositions.npcs.Length; i++) {
                    if (String.IsNullOrEmpty(remotePlacematPositions.npcs[i].uniqueNpcId))
                    {
                        remotePlacematPositions.npcs[i].uniqueNpcId = remotePlacematPositions.npcs[i].npcId;
                    }
                    string npcId = remotePlacematPositions.npcs[i].uniqueNpcId;
                    if (String.IsNullOrEmpty(remotePlacematPositions.npcs[i].location)) {
                        remotePlacematPositions.npcs[i].location = "villageLocation";
                    }
                    if (String.IsNullOrEmpty(npcId)) {
                        LogIt.Error(this, "Encountered a null or empty npcId");
                    } else {
                        // For example, local [A,B,C,E] and remote [A,B,D] keep local A and B and
                        // add D. Local [A,B,C] and remote [A,B,C,D] use remote's version of all
                        // four.
                        if (localOrRemoteIsEmpty == false && uniqueNpcs.ContainsKey(npcId)) {
                            continue;
                        }
                        else {
                            // This runs only for entries that reach this branch while the lengths
                            // are equal. That means a remote id missing from local, since an
                            // equal-length non-empty pair never sets the flag above. Such an entry
                            // takes location and position from the local entry at the same index,
                            // not the same id.
                            if( localAndRemotePlacematPositionsMatch) {
                                remotePlacematPositions.npcs[i].location = localPlacematPositions.npcs[i].location;
                                remotePlacematPositions.npcs[i].matPosition = localPlacematPositions.npcs[i].matPosition;
                            }
                            uniqueNpcs[npcId] = remotePlacematPositions.npcs[i];
                        }
                    }
                }
            }

            // Each id appears once in the result. When both lists are non-empty and local is at
            // least as long, every local entry is kept.
            return new PlacematModel {
                npcs = uniqueNpcs.Values.ToArray()
            };
        }

        /// <summary>
        /// Overwrites the record for playerId with a fresh default save instead of deleting it. The
        /// sync uses this to reset the record under a player's old device id.
        /// </summary>
        public void ClearPlayerDataInServer( string playerId, Action<bool> callback = null )
        {
            LannodexPlayerData newPlayerData = GetNewSave();
            newPlayerData.playerId = playerId;
            // Goes through the static LannodexDynamoDB.Instance, not the Dynamo property, so it
            // skips the scene lookup that the property does.
            LannodexDynamoDB.Instance.SavePlayer(callback, newPlayerData);
        }
    }
}

/*
 * Holds one player's saved game state as a serializable record built on the shared PlayerData
 * base, plus IapPurchaseInfo for purchase history entries. The constructor sets every list and
 * dictionary and the default location, so later code can use them without creating them first. The
 * coin balance is not stored; it is worked out by adding up a ledger of keyed transactions.
 * AddCoinTransaction puts a balancing entry into that ledger when the balance is negative.
 * GetDailyGiftDay reads the last claim time and the streak, and GetDataHashCode folds chosen
 * fields into one number so two copies can be compared.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;

namespace QuameVio.Lannodex
{
    [Serializable]
    public class LannodexPlayerData : QuameVio.ExampleProject.PlayerData
    {
        public string playerId;

        public int saveVersion;
        public bool isTester;

        /// <summary>
        /// Because of error: true, any code that names this field fails to compile, but the field
        /// stays declared on the serialized type.
        /// </summary>
        [Obsolete("Stop using this. Coins is calculated using coinTransactions now. Use GetCoins(), GetUnadjustedCoins() instead.", error: true)]
        public int coins;

        public DateTimeOffset unlimitedHeartsEventTimeStamp;

        public string currentUnlimitedHeartsEvent;

        /// <summary>
        /// Coin ledger: each entry is a signed amount under a unique transaction id. The balance is
        /// the sum of all values, so changes are made by adding entries, never by overwriting one.
        /// </summary>
        public Dictionary<string, int> coinTransactions;

        public string currentMissionId;
        public int lastLevelCompleted;
        public int currentLevelAttempts;

        /// <summary>
        /// Whole seconds since the Unix epoch, first set in the constructor.
        /// </summary>
        public int boosterInventoryUpdatedOn;
        public QuameVio.ExampleProject.Inventory<BoosterType> boosterInventory;

        public Dictionary<string, MissionProgress> missionProgress;

        public string facebookId;
        public bool earnedFacebookIncent;

        public bool papaQuestFtueSeen;
        public string activePapaQuestId;
        [Obsolete("Use activePapaQuestCohortName instead. We should use a string instead of an index because the index order got changed.")]
        public int activePapaQuestCohort = 1;
        public string activePapaQuestCohortName;
        public DateTimeOffset activePapaQuestExpiration;
        public int activePapaQuestProgress;
        public int activePapaQuestSeenProgress;
        public int activePapaQuestExtentions;
        public bool activePapaQuestPlayerHasSeen;
        public string activePapaQuestPlannedReward;
        public bool activePapaQuestPaidToWin;
        public bool papaQuestFirstQuestPlayed;

        public List<string> oneTimeRewardsCollected;

        public DateTimeOffset dailyGiftLastTimeAwarded;

        public List<string> completedFtues;
        public bool usedFreebeeSecondChance;
        public bool seenFTUESecondChance;

        public int dailyGiftStreak;
        public int totalBoostersUsed;
        public DateTimeOffset timeOfInstall;

        public int rvViewsToday;
        public DateTimeOffset rvLastViewTime;
        public BoosterType rvLastBoosterType;
        public bool rvLastBoosterUsed;

        // Infinity Mode
        public bool UnlockedInfinityMode;
        public int highestInfinityLevelCompleted;
        public string currentInfinityLevelInfo;
        public string activeChallengeId;
        public int challengeProgress;
        public bool challengeRewardCollected;
        public bool allLevelsCompletedPopupShown;
        public int challengeCrownsAcquired;
        public Dictionary<InfinityLevelDifficulty, List<int>> infinityLevelsPlayed;


        //seasonal events
        public List<string> seasonalEventsPlayed;
        public string activeSeasonalEventId;
        public int activeSeasonalEventCohort;
        public string activeSeasonalEventCohortName;
        public int activeSeasonalEventProgress;
        public int activeSeasonalEventSeenProgress;
        public bool activeSeasonalEventPlayerHasSeen;
        public bool activeSeasonalEventPaidToWin;
        public DateTime activeSeasonalEventPlayerStartTime;

        //Mivilin Cards Collection

        public List<string> lannodexSeenInventory;
        public List<string> decorationsSeenInventory;
        public List<string> locationsSeenInventory;
        public List<string> locationsSeenFirstTimeInventory;
        public int unlockedNpcCount;

        //New Minimap Mission
        public string activeMinimapEventId;
        public int activeMinimapEventProgress;
        public bool shopFTUEPopupShown;
        public bool activeMinimapEventFTUEPopupShown;
        public bool activeMinimapEventTimeOutPopupShown;
        public DateTimeOffset activeMinimapEventStartTime;
        public string activeMinimapEventLastLevelOutcome;
        public DateTimeOffset activeMinimapLastLevelOutcomeDate;
        public bool activeMinimapEventIntroAnimShown;
        public bool activeMinimapEventRewardsGiven;
        public List<string> minimapEventsPlayed;

        //Collection Locations
        public string CurrentCollectionLocationId;
        public List<string> UnlockedCollectionLocations;

        //Decorations
        public PlacematModel placematPositions;

        //Purchase History
        public List<IapPurchaseInfo> iapPurchaseHistory;
        public int totalPurchasesMade;

        //NPC Mission not yet awarded
        public string missionNpcNotYetAwarded;
        public bool mivilinLilyUnlocked;
        public List<string> unlockedNPCs;

        public List<string> swrveIds;

        private LannodexPlayerData playerData;

        //Smurfette FTUE
        public bool smurfetteFtueLevelPlayed;

        //Hotfix 1.28 for share all
        public bool SecondChanceHotfixRefundDone;

        //Hotfix 1.29 for negative coins
        public bool NegativeCoinHotfixRefundDone;

        public LannodexPlayerData()
        {
            // GetUnadjustedCoins and AddCoinTransaction use this dictionary without a null check,
            // so it must be non-null before either is called; Dump and GetDataHashCode do handle
            // null.
            coinTransactions = new Dictionary<string, int>();
            lastLevelCompleted = -1;
            DateTime utcNow = DateTime.UtcNow;
            // Subtracting the 1970-01-01 date from UTC now gives the Unix time span; the cast to
            // int drops the fractional seconds.
            TimeSpan tsSinceUnixEpoch = utcNow.Subtract(new DateTime(1970, 1, 1));
            boosterInventoryUpdatedOn = (int)tsSinceUnixEpoch.TotalSeconds;
            boosterInventory = new QuameVio.ExampleProject.Inventory<BoosterType>();
            missionProgress = new Dictionary<string, MissionProgress>();

            oneTimeRewardsCollected = new List<string>();
            // MinValue has zero ticks, and GetDailyGiftDay reads that as no gift ever claimed.
            dailyGiftLastTimeAwarded = DateTimeOffset.MinValue;
            completedFtues = new List<string>();
            // Local time with its offset, taken when this object is created.
            timeOfInstall = DateTimeOffset.Now;

            currentInfinityLevelInfo = string.Empty;
            activeChallengeId = string.Empty;
            // All three difficulties get an empty list up front, so code can look up a difficulty
            // key and add to its list without checking first.
            infinityLevelsPlayed = new Dictionary<InfinityLevelDifficulty, List<int>>
            {
                {InfinityLevelDifficulty.Easy, new List<int>()},
                {InfinityLevelDifficulty.Medium, new List<int>()},
                {InfinityLevelDifficulty.Hard, new List<int>()}
            };
            seasonalEventsPlayed = new List<string>();
            lannodexSeenInventory = new List<string>();
            decorationsSeenInventory = new List<string>();
            // Both seen-location lists start with the same id that CurrentCollectionLocationId
            // defaults to further down.
            locationsSeenInventory = new List<string> { "villageLocation" };
            locationsSeenFirstTimeInventory = new List<string> { "villageLocation" };
            activeMinimapEventId = string.Empty;
            activeMinimapEventLastLevelOutcome = string.Empty;
            minimapEventsPlayed = new List<string>();

            CurrentCollectionLocationId = "villageLocation";
            UnlockedCollectionLocations = new List<string>() { };

            placematPositions = new PlacematModel();

            iapPurchaseHistory = new List<IapPurchaseInfo>();

            unlockedNPCs = new List<string>();

            swrveIds = new List<string>();
        }

        /// <summary>
        /// Reports "0.3" as the data version through the base class's overridable property.
        /// </summary>
        public override string version
        {
            get
            {
                return "0.3";
            }
        }

        /// <summary>
        /// Adds up the quantities of exactly these five booster types; any other type in the
        /// inventory is left out of the total.
        /// </summary>
        public int GetTotalBoosters()
        {
            int totalCount = 0;
            totalCount += boosterInventory.GetQuantity(BoosterType.Aimline);
            totalCount += boosterInventory.GetQuantity(BoosterType.MoreBubbles);
            totalCount += boosterInventory.GetQuantity(BoosterType.QueueExtend);
            totalCount += boosterInventory.GetQuantity(BoosterType.RainbowBubble);
            totalCount += boosterInventory.GetQuantity(BoosterType.SuperFill);
            return totalCount;
        }

        /// <summary>
        /// Builds a readable text summary with one "name: value" line per field. hearts,
        /// heartReplenishStartTime and highestLevelCompletedIndex come from the base class.
        /// </summary>
        public string Dump()
        {
            StringBuilder playerDataString = new StringBuilder();

            playerDataString.Append(Dump("playerId", playerId));
            playerDataString.Append(Dump("facebookId", facebookId));
            playerDataString.Append(Dump("highestLevelCompletedIndex", highestLevelCompletedIndex));

            // The ledger is written as "(id, amount), " pairs, so an empty ledger gives an empty
            // value and a non-empty one ends with a trailing comma.
            string transactionsString = string.Empty;
            if (coinTransactions == null)
            {
                transactionsString = "null";
            }
            else
            {
                foreach (KeyValuePair<string, int> kvp in coinTransactions)
                {
                    transactionsString += "(" + kvp.Key + ", " + kvp.Value + "), ";
                }
            }

            playerDataString.Append(Dump("coinTransactions", transactionsString));
            playerDataString.Append(Dump("hearts", hearts));
            playerDataString.Append(Dump("heartReplenishStartTime", heartReplenishStartTime));
            // The placemat line is written only when the npcs array exists, and it shows just the
            // array length.
            if (placematPositions.npcs != null)
            {
                playerDataString.Append(Dump("Placemat positions count:", placematPositions.npcs.Length.ToString()));	
            }

            return playerDataString.ToString();
        }

        /// <summary>
        /// string.Format turns a null value into an empty string, so a missing id prints as
        /// "playerId: ".
        /// </summary>
        private string Dump(string name, object value)
        {
            return string.Format("{0}: {1}\n", name, value);
        }

        /// <summary>
        /// Returns the streak day for the next claim: 0 if no gift was ever awarded, null if one
        /// was already claimed today (local date), the streak plus one if the last claim was
        /// yesterday, and 1 otherwise. For example, with dailyGiftStreak 3 and a claim yesterday it
        /// returns 4; with a claim two days ago it returns 1.
        /// </summary>
        public int? GetDailyGiftDay()
        {
            if (dailyGiftLastTimeAwarded.Ticks == 0)
            {
                return 0;
            }

            // Both times are turned into local clock time, so "today" and "yesterday" follow the
            // device's calendar and not UTC.
            DateTime lastClaimTime = dailyGiftLastTimeAwarded.LocalDateTime;
            DateTime now = DateTimeOffset.Now.LocalDateTime;

            // A claim dated later than today, such as after the device clock was moved back, also
            // counts as already claimed.
            if (lastClaimTime.Date >= now.Date)
            {
                return null;
            }
            else
            {
                DateTime yesterday = now - new TimeSpan(1, 0, 0, 0);
                if (lastClaimTime.Date == yesterday.Date)
                {
                    return dailyGiftStreak + 1;
                }
                else
                {
                    return 1;
                }
            }
        }

        //Use this to find when two players were not synchronized.
        public int GetDataHashCode()
        {
            // Each step multiplies by 397 and XORs in the next field, so field order matters, and
            // overflow wraps because the arithmetic is unchecked. Only these scalar fields and the
            // ledger's entry count are used, so two copies whose coin amounts or lists differ can
            // still hash the same. Hashes should be compared only when produced by the same
            // runtime, because string hashes come from string.GetHashCode.
            int hash = (playerId == null) ? 0 : playerId.GetHashCode();
            hash = (hash * 397) ^ saveVersion;
            hash = (hash * 397) ^ ((coinTransactions == null) ? 0 : coinTransactions.Count);
            hash = (hash * 397) ^ ((currentMissionId == null) ? 0 : currentMissionId.GetHashCode());
            hash = (hash * 397) ^ lastLevelCompleted;
            hash = (hash * 397) ^ currentLevelAttempts;
            hash = (hash * 397) ^ boosterInventoryUpdatedOn;
            hash = (hash * 397) ^ ((facebookId == null) ? 0 : facebookId.GetHashCode());
            hash = (hash * 397) ^ earnedFacebookIncent.GetHashCode();
            hash = (hash * 397) ^ papaQuestFtueSeen.GetHashCode();
            hash = (hash * 397) ^ ((activePapaQuestId == null) ? 0 : activePapaQuestId.GetHashCode());
            hash = (hash * 397) ^ ((activePapaQuestCohortName == null) ? 0 : activePapaQuestCohortName.GetHashCode());
            hash = (hash * 397) ^ activePapaQuestExpiration.GetHashCode();
            hash = (hash * 397) ^ activePapaQuestProgress;
            hash = (hash * 397) ^ activePapaQuestSeenProgress;
            hash = (hash * 397) ^ activePapaQuestExtentions;
            hash = (hash * 397) ^ activePapaQuestPlayerHasSeen.GetHashCode();
            hash = (hash * 397) ^ ((activePapaQuestPlannedReward == null) ? 0 : activePapaQuestPlannedReward.GetHashCode());
            hash = (hash * 397) ^ activePapaQuestPaidToWin.GetHashCode();
            hash = (hash * 397) ^ papaQuestFirstQuestPlayed.GetHashCode();
            hash = (hash * 397) ^ dailyGiftLastTimeAwarded.GetHashCode();
            hash = (hash * 397) ^ usedFreebeeSecondChance.GetHashCode();
            hash = (hash * 397) ^ seenFTUESecondChance.GetHashCode();
            hash = (hash * 397) ^ dailyGiftStreak;
            hash = (hash * 397) ^ totalBoostersUsed;
            hash = (hash * 397) ^ timeOfInstall.GetHashCode();
            hash = (hash * 397) ^ rvViewsToday;
            hash = (hash * 397) ^ rvLastViewTime.GetHashCode();
            hash = (hash * 397) ^ ((int)rvLastBoosterType);
            hash = (hash * 397) ^ rvLastBoosterUsed.GetHashCode();
            hash = (hash * 397) ^ UnlockedInfinityMode.GetHashCode();
            hash = (hash * 397) ^ highestInfinityLevelCompleted;
            hash = (hash * 397) ^ ((currentInfinityLevelInfo == null) ? 0 : currentInfinityLevelInfo.GetHashCode());
            hash = (hash * 397) ^ ((activeChallengeId == null) ? 0 : activeChallengeId.GetHashCode());
            hash = (hash * 397) ^ challengeProgress;
            hash = (hash * 397) ^ challengeRewardCollected.GetHashCode();
            hash = (hash * 397) ^ allLevelsCompletedPopupShown.GetHashCode();
            hash = (hash * 397) ^ challengeCrownsAcquired;
            hash = (hash * 397) ^ ((activeSeasonalEventId == null) ? 0 : activeSeasonalEventId.GetHashCode());
            hash = (hash * 397) ^ activeSeasonalEventCohort;
            hash = (hash * 397) ^ activeSeasonalEventProgress;
            hash = (hash * 397) ^ activeSeasonalEventSeenProgress;
            hash = (hash * 397) ^ activeSeasonalEventPlayerHasSeen.GetHashCode();
            hash = (hash * 397) ^ activeSeasonalEventPaidToWin.GetHashCode();
            hash = (hash * 397) ^ totalPurchasesMade;
            hash = (hash * 397) ^ ((missionNpcNotYetAwarded == null) ? 0 : missionNpcNotYetAwarded.GetHashCode());
            hash = (hash * 397) ^ mivilinLilyUnlocked.GetHashCode();

            return hash;
        }

        /// <summary>
        /// Raw ledger total, which can be negative. For example, entries +100 and -130 give -30.
        /// </summary>
        public int GetUnadjustedCoins()
        {
            int sum = 0;
            foreach (KeyValuePair<string, int> kvp in coinTransactions)
            {
                sum += kvp.Value;
            }

            return sum;
        }

        /// <summary>
        /// Clamps the raw total at zero for display and spending, so a ledger summing to -30
        /// reports 0.
        /// </summary>
        public int GetCoins()
        {
            return Mathf.Max(0, GetUnadjustedCoins());
        }

        /// <summary>
        /// If the balance is negative and a new credit arrives under an unused id, a pardon entry
        /// equal to the deficit is added first. For example, with a ledger at -30, adding ("buy1",
        /// 100) first adds +30, then +100, for a total of 100. Debits, and credits while the
        /// balance is not negative, are added as they are.
        /// </summary>
        public void AddCoinTransaction(string transactionId, int value)
        {
            var unadjustedCoinsTotal = GetUnadjustedCoins();
            if (unadjustedCoinsTotal < 0)
            {
                if (value > 0 && !coinTransactions.ContainsKey(transactionId))
                {
                    // The pardon id is built from the current UTC tick count plus a fixed suffix.
                    string pardonTransactionId = DateTimeOffset.UtcNow.UtcTicks + "-NEGATIVECOINSPARDON";
                    coinTransactions.Add(pardonTransactionId, -unadjustedCoinsTotal);
                }
            }

            // Throws if transactionId is already present; no pardon is added for it then.
            coinTransactions.Add(transactionId, value);
        }
    }

    /// <summary>
    /// Plain record of one in-app purchase: when it happened, the product sku, the price paid and
    /// the reward amount granted.
    /// </summary>
    public class IapPurchaseInfo
    {
        public DateTime date;
        public string sku;
        public float price;
        public int rewardAmount;

        public IapPurchaseInfo(DateTime date, string sku, float price, int rewardAmount)
        {
            this.date = date;
            this.sku = sku;
            this.price = price;
            this.rewardAmount = rewardAmount;
        }
    }
}

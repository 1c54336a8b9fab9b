/*
 * Picks and grants rewards through static references that RewardSystemService fills in during
 * Awake. A weighted draw copies candidate rewards into a shared static list, filters them by pool,
 * level, earned oneshots and guaranteed entries, and then raffles the rest by weight. It draws at
 * most ten times, rejecting a winner for an NPC that is already unlocked, or one holding only
 * hearts during an unlimited-hearts event. Granting routes each booster of a reward to the booster
 * inventory, coins, the heart service or the unlocked-NPC list. Smaller helpers map a streak day
 * to a box tier, a challenge rank to a reward id, and a group name to the current cohort.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using QuameVio.Lannodex;
using UnityEngine;

public static class RewardSystem
{
    public static RewardDatabase rewardDatabase;
    public static CollectionController collectionController;
    public static QuameVio.ExampleProject.HeartService heartService;
    public static MivilinInventory coinInventory;

    public static LannodexSaveService saveService
    {
        get { return LannodexSaveService.Instance; }
    }

    /// <summary>
    /// Every draw reuses this working list, and each attempt clears and refills it. Draws must
    /// therefore not overlap, and after a draw the list holds only that draw's leftovers.
    /// </summary>
    private static List<RewardData> options = new List<RewardData>();

    public static RewardData GetWeightedRandomRewardFromPools(int highestLevel,
        int[] pools, int cohort = -1)
    {
        // Ten is the draw budget: each re-roll passes one less, and the call that receives zero
        // returns null, so at most ten draws happen.
        return GetWeightedRandomRewardFromPoolHelper(highestLevel, pools, 10,
            cohort);
    }

    //NOTE: I made a helper b/c this system goes through levels, this
    // way I could regenerate a value if the level it picked out wasn't kosher.
    private static RewardData GetWeightedRandomRewardFromPoolHelper(
        int highestLevel, int[] pools, int retries, int cohort = -1)
    {
        //In the event we fail to get a valid pool, return null.
        if (retries == 0)
            return null;

        options.Clear();
        // Candidates start with cohort 0's rewards, and GetRefinedRewards then appends the
        // requested cohort's rewards before filtering, so both tables compete in the same raffle.
        options.AddRange(rewardDatabase.cohorts[0].rewards);

        // The bound is one above the caller's level: with highestLevel 4, rewards that require up
        // to level 5 stay in.
        GetRefinedRewards(highestLevel + 1, pools, cohort);

        Raffle<RewardData> raffle = new Raffle<RewardData>();
        for (int i = 0; i < options.Count; ++i)
        {
            raffle.SetWeight(options[i], options[i].weight);
        }

        // Nothing is left to draw when filtering removed every option. A single option skips the
        // raffle.
        if (options.Count == 0)
            return null;
        RewardData picked = options[0];
        if (options.Count > 1)
        {
            picked = raffle.PickWinner();
        }

        // The first booster is read without a check, so every candidate that reaches this point
        // must have at least one booster. A reward for the LilyMivilin NPC is drawn again once the
        // player has already unlocked that NPC.
        if (picked.boosters[0].NPCID == "LilyMivilin" &&
            saveService.playerData.mivilinLilyUnlocked)
        {
            return GetWeightedRandomRewardFromPoolHelper(highestLevel, pools,
                retries - 1, cohort);
        }

        //check if the unlimited hearts event is active
        if (heartService.isUnlimitedHeartsEventActive)
        {
            //if so, remove any hearts from any booster reward
            RewardData noHeart = RemoveHeartBooster(picked);
            //if this new reward has no boosters, re-roll
            if (noHeart == null || noHeart.boosters == null ||
                noHeart.boosters.Count == 0)
            {
                // A reward made only of unlimited-hearts boosters is drawn again and uses up one
                // retry; otherwise the caller receives a modified copy rather than the database
                // entry.
                return GetWeightedRandomRewardFromPoolHelper(highestLevel,
                    pools, retries - 1, cohort);
            }
            //otherwise pick a broster with atleast 1 non-hearts booster
            return noHeart;
        }
        return picked;
    }

    private static RewardData RemoveHeartBooster(RewardData rewardData)
    {
        if (rewardData == null || rewardData.boosters == null)
            return rewardData;

        // Working on a copy keeps the database entry intact, and because the copy's booster list
        // is new, RemoveAt never touches the original list.
        RewardData newDataBasedOnRewardData = new RewardData(rewardData);

        // Walking backward keeps the remaining indices valid as matches are removed.
        for (int i = newDataBasedOnRewardData.boosters.Count - 1; i >= 0; --i)
        {
            if (newDataBasedOnRewardData.boosters[i].booster ==
                BoosterType.UnlimitedHearts)
            {
                newDataBasedOnRewardData.boosters.RemoveAt(i);
            }
        }
        return newDataBasedOnRewardData;
    }

    public static PrizeBoxType GetBoxTypeForDay(int streakDay)
    {
        //find nice wrap point for days
        streakDay--;
        // Shifting to zero-based before the modulo wraps the streak into 1..7: day 8 becomes 1
        // (Bronze), day 12 becomes 5 (Silver) and day 14 becomes 7 (Gold). Day 0 gives -1 % 7 =
        // -1, because C# keeps the sign in %. It then becomes 0 and lands in the default branch
        // with PrizeBoxType.None.
        streakDay %= 7;
        streakDay++;
        switch (streakDay)
        {
            case 1:
            case 2:
            case 3:
            case 4:
                return PrizeBoxType.Bronze;
            case 5:
            case 6:
                return PrizeBoxType.Silver;
            case 7:
                return PrizeBoxType.Gold;
            default:
                LogIt.Error("DailyGiveCalculator",
                    "GetBoxTypeForDay(" + streakDay + ") got a bad streak");
                return PrizeBoxType.None;
        }
    }

    /// <summary>
    /// Each box tier reads from its own pool: Bronze 0, Silver 1, Gold 2, MivilinLily 3.
    /// </summary>
    public static RewardData GetGiftsForRewardTier(int highestLevel,
        PrizeBoxType rewardTier)
    {
        switch (rewardTier)
        {
            // No box means no draw, so None returns null without logging, unlike the unknown tiers
            // handled below.
            case PrizeBoxType.None:
                return null;
            case PrizeBoxType.Gold:
                return GetWeightedRandomRewardFromPools(highestLevel,
                    new int[] { 2 });
            case PrizeBoxType.Silver:
                return GetWeightedRandomRewardFromPools(highestLevel,
                    new int[] { 1 });
            case PrizeBoxType.Bronze:
                return GetWeightedRandomRewardFromPools(highestLevel,
                    new int[] { 0 });
            case PrizeBoxType.MivilinLily:
                return GetWeightedRandomRewardFromPools(highestLevel,
                    new int[] { 3 });
            default:
                LogIt.Error("DailyGiveCalculator",
                    "Cannot get reward for rewardTier " + rewardTier);
                return null;
        }
    }

    public static void UpdateRewardDataInInventory(RewardData data,
        RewardSequenceType rewardSequenceType =
            RewardSequenceType.HEFTYSCHALLENGE)
    {
        // Recording the id in oneTimeRewardsCollected is what lets RemoveEarnedOneshotRewards drop
        // this reward from later draws.
        if (data.oneshot)
        {
            saveService.playerData.oneTimeRewardsCollected.Add(data.id);
        }

        for (int i = 0; i < data.boosters.Count; ++i)
        {
            var booster = data.boosters[i];
            UpdateInventory(booster, rewardSequenceType);
        }
    }
    
    /// <summary>
    /// The sequence type only chooses which coin source a CoinsSingle booster credits; every other
    /// case ignores it.
    /// </summary>
    public static void UpdateInventory(BoosterTouple reward,
        RewardSequenceType type = RewardSequenceType.HEFTYSCHALLENGE)
    {
        if (reward == null)
        {
            LogIt.Error("RewardSystemService", "null reward");
            return;
        }

        switch (reward.booster)
        {
            case BoosterType.Aimline:
                saveService.playerData.boosterInventory.Add(BoosterType.Aimline,
                    reward.quantity);
                break;
            case BoosterType.CoinsSingle:
                // Any sequence type other than HEFTYSCHALLENGE and SEASONAL credits the coins as a
                // daily gift.
                if (type == RewardSequenceType.HEFTYSCHALLENGE)
                {
                    //Add coins...
                    MivilinInventory.AddCoins(reward.quantity,
                        CoinEffector.HEFTYCHALLENGE);
                }
                else if (type == RewardSequenceType.SEASONAL)
                {
                    //add coins
                    MivilinInventory.AddCoins(reward.quantity,
                        CoinEffector.GIFTSEASONAL);
                }
                else
                {
                    //add coins
                    MivilinInventory.AddCoins(reward.quantity,
                        CoinEffector.DAILYGIFT);
                }
                break;
            case BoosterType.CoinsPapaReward:
                MivilinInventory.AddCoins(reward.quantity, CoinEffector.GIFTPAPA);
                break;
            case BoosterType.MoreBubbles:
                saveService.playerData.boosterInventory.Add(
                    BoosterType.MoreBubbles, reward.quantity);
                break;
            case BoosterType.QueueExtend:
                saveService.playerData.boosterInventory.Add(
                    BoosterType.QueueExtend, reward.quantity);
                break;
            case BoosterType.RainbowBubble:
                saveService.playerData.boosterInventory.Add(
                    BoosterType.RainbowBubble, reward.quantity);
                break;
            case BoosterType.SuperFill:
                saveService.playerData.boosterInventory.Add(
                    BoosterType.SuperFill, reward.quantity);
                break;
            case BoosterType.UnlimitedHearts:
                // The quantity is read as hours, so a quantity of 3 becomes a TimeSpan of 3 hours.
                heartService.GrantUnlimitedHeartsBooster(
                    new TimeSpan(reward.quantity, 0, 0));
                break;
            case BoosterType.ExtraHearts:
                heartService.AddExtraHeart(reward.quantity);
                break;
            case BoosterType.NPCUnlock:
                // The Contains check keeps a repeated unlock from adding the same NPC id twice.
                if (!saveService.playerData.unlockedNPCs.Contains(reward.NPCID))
                {
                    saveService.playerData.unlockedNPCs.Add(reward.NPCID);
                }
                break;
            // These two types are only logged as errors and grant nothing.
            case BoosterType.MivilinLilyBoosterOnce:
                LogIt.Error("RewardSystemService", "Unexpected BoosterType.MivilinLilyBoosterOnce");
                break;
            case BoosterType.None:
                LogIt.Error("RewardSystemService", "Unexpected BoosterType.None");
                break;
            default:
                LogIt.Error("DailyGiftAction",
                    "Did not recognize award " + reward.ToString());
                break;
        }
    }

    /// <summary>
    /// The cohort with the group's name; cohort 1 when none has it.
    /// </summary>
    public static void SetCohort(string group)
    {
        // Index 1 is set before scanning, and the loop has no break, so when several cohorts share
        // the name the last one wins. The fallback 1 is not checked against the cohort count; with
        // fewer than two cohorts, RewardDatabase.GetReward then warns and returns null.
        rewardDatabase.currentCohort = 1;
        for (int i = 0; i < rewardDatabase.cohorts.Count; ++i)
        {
            if (rewardDatabase.cohorts[i].name == group)
            {
                rewardDatabase.currentCohort = i;
            }
        }
    }

    //NOTE: Based on pools, unlocked levels, and weight,
    //      takes out the Rewards that wouldn't be available to the user.
    //      Also picks out things that have already been obtained
    //      if the Reward is marked oneshot.
    private static void GetRefinedRewards(int highestLevel, int[] pools,
        int cohort)
    {
        // A negative cohort, which is the default, means the database's currentCohort.
        if (cohort < 0)
        {
            options.AddRange(
                rewardDatabase.cohorts[rewardDatabase.currentCohort].rewards);
        }
        else
        {
            options.AddRange(rewardDatabase.cohorts[cohort].rewards);
        }
        // Order matters: guaranteed rewards are chosen last, so only a guaranteed reward that
        // survived the pool, level and oneshot filters can replace the whole list.
        RemoveRewardsOutsidePools(pools);
        RemoveRewardsAboveLevel(highestLevel);
        RemoveEarnedOneshotRewards();
        PrioritizeGuaranteedRewards();
    }

    private static void RemoveRewardsOutsidePools(int[] pools)
    {
        bool remove = true;

        // Backward iteration lets RemoveAt run without skipping the next element. A reward stays
        // when its pool equals any listed pool, so an empty pools array removes everything and the
        // draw returns null.
        for (int i = options.Count - 1; i >= 0; --i)
        {
            remove = true;

            for (int j = 0; j < pools.Length; ++j)
            {
                if (options[i].pool == pools[j])
                {
                    remove = false;
                }
            }
            if (remove)
            {
                options.RemoveAt(i);
            }
        }
    }

    private static void RemoveRewardsAboveLevel(int level)
    {
        for (int i = options.Count - 1; i >= 0; --i)
        {
            // The comparison is strict, so a reward whose required level equals the bound stays
            // in.
            if (options[i].requiredLevel > level)
            {
                options.RemoveAt(i);
            }
        }
    }

    private static void RemoveEarnedOneshotRewards()
    {
        for (int i = options.Count - 1; i >= 0; --i)
        {
            if (options[i].oneshot)
            {
                bool alreadyAwardedOneshot = false;

                for (int j = 0;
                    j < saveService.playerData.oneTimeRewardsCollected.Count;
                    ++j)
                {
                    // string.Equals is ordinal and case-sensitive, so an id must match exactly to
                    // count as collected.
                    if (saveService.playerData.oneTimeRewardsCollected[j]
                        .Equals(options[i].id))
                    {
                        alreadyAwardedOneshot = true;
                    }
                }

                if (alreadyAwardedOneshot)
                {
                    options.RemoveAt(i);
                }
            }
        }
    }

    private static void PrioritizeGuaranteedRewards()
    {
        //@NOTE: The system is pretty strict, so I won't build in
        //  a way to alert designers if they added in too many items in
        //  the pool, cause they can change the weight, and that's the
        //  point of the weight value.
        RewardData first = null;
        int firstWeight = -1;
        for (int i = 0; i < options.Count; ++i)
        {
            if (options[i].guaranteed)
            {
                // Among guaranteed rewards the lowest weight wins, and ties go to the earliest:
                // weights 5, 3, 3 pick the first 3. The list is then cut down to that one reward,
                // so the draw skips the raffle.
                if (firstWeight < 0 || firstWeight > options[i].weight)
                {
                    firstWeight = options[i].weight;
                    first = options[i];
                }
            }
        }

        if (first != null)
        {
            options.Clear();
            options.Add(first);
        }
    }

    public static RewardData GetRewardDataBasedOnRankForHeftysChallenge(int rank)
    {
        RewardData rewardData;
        // Ranks map to fixed reward ids in bands, and any rank not matched, including 0 or a
        // negative rank, falls to the 201-plus id. For example, rank 7 reads ChallengeReward_4_10
        // and rank 250 reads ChallengeReward_201_plus.
        if (rank == 1)
        {
            rewardData = rewardDatabase.GetReward("ChallengeReward_1");
        }
        else if (rank == 2)
        {
            rewardData = rewardDatabase.GetReward("ChallengeReward_2");
        }
        else if (rank == 3)
        {
            rewardData = rewardDatabase.GetReward("ChallengeReward_3");
        }
        else if (rank >= 4 && rank <= 10)
        {
            rewardData = rewardDatabase.GetReward("ChallengeReward_4_10");
        }
        else if (rank >= 11 && rank <= 25)
        {
            rewardData = rewardDatabase.GetReward("ChallengeReward_11_25");
        }
        else if (rank >= 26 && rank <= 50)
        {
            rewardData = rewardDatabase.GetReward("ChallengeReward_26_50");
        }
        else if (rank >= 51 && rank <= 100)
        {
            rewardData = rewardDatabase.GetReward("ChallengeReward_51_100");
        }
        else if (rank >= 101 && rank <= 200)
        {
            rewardData = rewardDatabase.GetReward("ChallengeReward_101_200");
        }
        else
        {
            rewardData = rewardDatabase.GetReward("ChallengeReward_201_plus");
        }
        return rewardData;
    }

    public static RewardData GetRewardDataBasedOnId(string rewardId)
    {
        // A missing database and an unknown id both log an error and return null.
        if(rewardDatabase == null)
        {
            LogIt.Error("RewardSystemService", "null rewardDatabase");
            return null;
        }

        var rewardData = rewardDatabase.GetReward(rewardId);
        if (rewardData == null)
        {
            LogIt.Error("Rewardsystem", "Reward data not found for id :" + rewardId);
            return null;
        }

        return rewardData;
    }
}

/*
 * Checks the reward table loaded from Resources and the grants the reward service makes. The
 * constructor adds the heart, inventory and reward services to one inactive object and injects the
 * database and the two services with chained Set calls. It then activates the object and steps one
 * frame. The tests work through the static RewardSystem, which reaches the heart service that was
 * injected here.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using QuameVio.ExampleProject;
using QuameVio.Lannodex;
using UnityEngine;
using Xunit;

namespace Lannodex.Tests
{
    /// <summary>The reward table (src/Resources/RewardDatabase.json) and granting rewards, as the reward service sets them up.</summary>
    public class RewardTests : World
    {
        readonly RewardSystemService m_service;

        public RewardTests()
        {
            Host.Start(null);
            GameObject services = Build.Object("RewardServices");
            // Unity holds back Awake and OnEnable for components added to an inactive object until
            // it is activated, so the Set calls take effect first.
            services.SetActive(false);
            var hearts = services.AddComponent<HeartService>();
            var inventory = services.AddComponent<MivilinInventory>();
            m_service = services.AddComponent<RewardSystemService>()
                .Set("m_rewardDatabase", Resources.Load<RewardDatabase>("RewardDatabase"))
                .Set("m_heartService", hearts)
                .Set("m_coinInventory", inventory);
            services.SetActive(true);
            EngineHost.Step(Host.FrameTime);
        }

        /// <summary>
        /// Single throws unless the reward has exactly one coin entry, so a reward with no coins or
        /// with two fails loudly.
        /// </summary>
        static int Coins(RewardData reward) { return reward.boosters.Single(b => b.booster == BoosterType.CoinsSingle).quantity; }

        [Fact]
        public void TheTableTakesItsCohortFromTheConstantsFindsFixedRewardsAndDrawsWithItsFilters()
        {
            RewardSystem.rewardDatabase.currentCohort = 2;
            // The cohort is set to 2 before CohortCallback runs, and the bronze coin reward then
            // reads 50; SetCohort("A") changes it to 80.
            m_service.CohortCallback();
            Assert.Equal(50, Coins(RewardSystem.GetRewardDataBasedOnId("Bronze_Coins")));
            RewardSystem.SetCohort("A");
            Assert.Equal(80, Coins(RewardSystem.GetRewardDataBasedOnId("Bronze_Coins")));
            Assert.Equal(500, Coins(RewardSystem.GetRewardDataBasedOnId("ChallengeReward_1")));
            // Rank 40 in the challenge maps to a 100-coin reward, and an unknown id returns null.
            Assert.Equal(100, Coins(RewardSystem.GetRewardDataBasedOnRankForHeftysChallenge(40)));
            Assert.Null(RewardSystem.GetRewardDataBasedOnId("NoSuchReward"));

            var drawn = new HashSet<string>();
            // Two hundred tier-5 draws over pools 0 and 1 must hit exactly these five rewards, no
            // more and no fewer.
            for (int i = 0; i < 200; i++) drawn.Add(RewardSystem.GetWeightedRandomRewardFromPools(5, new[] { 0, 1 }).id);
            Assert.Equal(new[] { "Bronze_Aimline", "Bronze_Coins", "Bronze_Hearts", "Silver_Extra", "Silver_Rainbow" }, drawn.OrderBy(id => id));

            // Pool 2 first gives Gold_Hefty; once it has been granted it is not drawn again, and
            // the next draw is Gold_Coins.
            RewardData gold = RewardSystem.GetWeightedRandomRewardFromPools(5, new[] { 2 });
            Assert.Equal("Gold_Hefty", gold.id);
            RewardSystem.UpdateRewardDataInInventory(gold);
            Assert.Equal("Gold_Coins", RewardSystem.GetWeightedRandomRewardFromPools(5, new[] { 2 }).id);
            RewardSystem.UpdateRewardDataInInventory(RewardSystem.GetGiftsForRewardTier(5, PrizeBoxType.MivilinLily));
            Assert.Null(RewardSystem.GetGiftsForRewardTier(5, PrizeBoxType.MivilinLily));   // its one reward collected
        }

        [Fact]
        public void GrantingARewardFillsTheInventoriesHeartsAndCharacters()
        {
            // Coins are read before the grant because the player may already hold some; the other
            // values are checked as absolute amounts.
            LannodexPlayerData player = LannodexSaveService.Instance.playerData;
            int coins = player.GetCoins();
            // One grant with five entries reaches the booster inventory, the coin count, extra
            // hearts, the heart service's unlimited booster and the unlocked characters, the last
            // keyed by "Hefty".
            RewardSystem.UpdateRewardDataInInventory(new RewardData
            {
                boosters = new List<BoosterTouple>
                {
                    new BoosterTouple(BoosterType.Aimline, 2, null, null),
                    new BoosterTouple(BoosterType.CoinsSingle, 50, null, null),
                    new BoosterTouple(BoosterType.ExtraHearts, 1, null, null),
                    new BoosterTouple(BoosterType.UnlimitedHearts, 2, null, null),
                    new BoosterTouple(BoosterType.NPCUnlock, 1, "Hefty", null),
                },
            }, RewardSequenceType.DAILYGIFT);
            Assert.Equal(2, player.boosterInventory.GetQuantity(BoosterType.Aimline));
            Assert.Equal(coins + 50, player.GetCoins());
            Assert.Equal(1, player.extraHearts);
            Assert.True(RewardSystem.heartService.isUnlimitedHeartsBoosterActive);
            Assert.Contains("Hefty", player.unlockedNPCs);
        }
    }
}

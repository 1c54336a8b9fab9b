/*
 * Exercises the timed quest service, the challenge and seasonal progress it shares with the
 * shooter, and the mini-map event service. StartQuests builds a QuestServices object while it is
 * inactive, fills the reward and quest components' private fields through Set, and only then
 * activates it, so the components start with their fields in place. A short wait follows, after
 * which the catalogue is found in the downloads folder. m_quests keeps the quest service for the
 * test. Player reads the save service's live player data, so the tests steer the service by
 * writing its fields (progress, expiration, level index) and read its results back the same way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using QuameVio.MinimapEvent;
using UnityEngine;
using Xunit;

namespace Lannodex.Tests
{
    /// <summary>The timed quest, the challenge, the seasonal and mini-map events, from the catalogues on the CDN (src/Resources/Cdn).</summary>
    public class LiveEventTests : ShooterWorld
    {
        /// <summary>
        /// Set by StartQuests; tests that skip StartQuests must not touch it.
        /// </summary>
        PapaQuestService m_quests;

        LannodexPlayerData Player { get { return LannodexSaveService.Instance.playerData; } }

        void StartQuests()
        {
            Host.Start(null);
            GameObject services = Build.Object("QuestServices");
            // Inactive while components are added, so Unity defers their Awake until the Set calls
            // below have run.
            services.SetActive(false);
            var rewards = services.AddComponent<RewardSystemService>()
                .Set("m_rewardDatabase", Resources.Load<RewardDatabase>("RewardDatabase"))
                .Set("m_heartService", services.AddComponent<QuameVio.ExampleProject.HeartService>());
            m_quests = services.AddComponent<PapaQuestService>()
                .Set("m_iconDatabase", Resources.Load<IconDatabase>("IconDatabase"))
                .Set("m_coinInventory", services.AddComponent<MivilinInventory>());
            services.SetActive(true);
            Host.Wait(0.1f);
        }

        [Fact]
        public void TheQuestCatalogueLoadsFromTheDownloadedJson()
        {
            StartQuests();
            // The catalogue served from the cdn folder ends up under downloads once the service
            // has started.
            Assert.True(File.Exists(Path.Combine(DataFolder, "downloads", "PapaQuestDatabase.json")));
            m_quests.RerollPapaQuestIfNull();
            Assert.Equal("first_papas_quest", m_quests.GetCurrentQuestState().papaQuestId);
            Assert.Equal(20, ActivePapaQuest.quest.amount);
        }

        [Fact]
        public void NoQuestIsDrawnWhenTheCatalogueDownloadFailed()
        {
            // Removing the source before start makes the download fail, and RerollPapaQuestIfNull
            // then leaves no current quest.
            File.Delete(Path.Combine(DataFolder, "cdn", "PapaQuestDatabase.json"));
            StartQuests();
            m_quests.RerollPapaQuestIfNull();
            Assert.Null(m_quests.GetCurrentQuestState());
        }

        [Fact]
        public void TheFirstQuestComesFirstThenQuestsAreDrawnFromTheCohortsPoolAndSaved()
        {
            StartQuests();
            // The very first roll always gives the first quest and records that it has been
            // played.
            m_quests.RerollQuest();
            Assert.Equal("first_papas_quest", Player.activePapaQuestId);
            Assert.True(Player.papaQuestFirstQuestPlayed);
            var drawn = new HashSet<string>();
            // Forty rolls give each id in the pool a good chance to show up; at the starting level
            // index only the two pop quests are drawn.
            for (int i = 0; i < 40; i++)
            {
                m_quests.RerollQuest();
                drawn.Add(Player.activePapaQuestId);
            }
            Assert.Equal(new[] { "pop_greens", "pop_reds" }, drawn.OrderBy(id => id));
            // drawn keeps its earlier ids, so the next check is the union over both stages; level
            // index 5 opens use_supers and win_levels.
            Player.highestLevelCompletedIndex = 5;
            for (int i = 0; i < 40; i++)
            {
                m_quests.RerollQuest();
                drawn.Add(Player.activePapaQuestId);
            }
            Assert.Equal(new[] { "pop_greens", "pop_reds", "use_supers", "win_levels" }, drawn.OrderBy(id => id));
            Assert.Equal("CONTROL", Player.activePapaQuestCohortName);
            // The saved file already holds the latest id, so each roll is written to disk.
            Assert.Contains(Player.activePapaQuestId, File.ReadAllText(Path.Combine(DataFolder, "save_" + LannodexSaveService.Instance.userId + ".json")));
            Player.activePapaQuestId = "pop_blues";
            m_quests.RerollQuest("A");   // cohort A's pool holds no other quest than the first one
            Assert.Equal("", Player.activePapaQuestId);
        }

        [Fact]
        public void TheQuestReportsItsStateAndAnExpiredQuestIsReplaced()
        {
            StartQuests();
            m_quests.RerollQuest();
            Assert.True(m_quests.missionIsInProgress);
            Assert.True(m_quests.hasMissionUpdates);
            Player.activePapaQuestPlayerHasSeen = true;
            Assert.False(m_quests.hasMissionUpdates);
            Player.activePapaQuestProgress = 5;
            m_quests.UpdateUserViewedProgress();
            // Progress 5 against the catalogue amount of 20 gives 0.25; the viewed value changes
            // only after UpdateUserViewedProgress.
            Assert.Equal(0.25f, m_quests.GetUserViewedProgress());
            Player.activePapaQuestProgress = 20;
            // Progress equal to the amount (20) counts as completed and no longer in progress.
            Assert.True(m_quests.hasCompletedQuest);
            Assert.False(m_quests.missionIsInProgress);

            Player.activePapaQuestProgress = 0;
            // An expiration a minute in the past ends the quest and flags an update; the next roll
            // sets a deadline more than a day ahead.
            Player.activePapaQuestExpiration = DateTimeOffset.UtcNow.AddMinutes(-1);
            Assert.False(m_quests.missionIsInProgress);
            Assert.True(m_quests.hasMissionUpdates);
            m_quests.RerollQuest();
            Assert.True(m_quests.missionIsInProgress);
            Assert.True(Player.activePapaQuestExpiration > DateTimeOffset.UtcNow.AddDays(1));
        }

        [Fact]
        public void TheQuestRollsItsRewardExtendsItsDeadlineAndSpendsCoins()
        {
            StartQuests();
            m_quests.RerollQuest();
            Assert.Equal("Quest_Small", m_quests.GetReward().id);
            m_quests.ExtendTime(24f);
            Assert.Equal(1, Player.activePapaQuestExtentions);
            // The new deadline lands about 24 hours from now, even though the rolled deadline was
            // already more than a day away.
            Assert.InRange((Player.activePapaQuestExpiration - DateTimeOffset.UtcNow).TotalHours, 23.9, 24.1);
            MivilinInventory.AddCoins(100, CoinEffector.GIFTPAPA);
            int coins = Player.GetCoins();
            Assert.True(m_quests.SpendCoins(30, CoinEffector.BUYHEARTS));
            Assert.Equal(coins - 30, Player.GetCoins());
            // After spending 30 the balance is 30 below coins, so a spend of coins must be
            // refused.
            Assert.False(m_quests.SpendCoins(coins, CoinEffector.BUYHEARTS));
        }

        [Fact]
        public void PopsSupersAndWinsAdvanceTheQuestTheChallengeAndTheSeasonalEventWhichSaveTheirProgress()
        {
            StartQuests();
            // The quest is set directly to pop_reds in the CONTROL cohort, bypassing the draw.
            m_quests.SetCurrentQuestState(new ActivePapaQuest("pop_reds", "CONTROL", DateTimeOffset.UtcNow.AddDays(1)));
            ChallengeManager.CheckWhichChallengeIsActive();
            StartLevel(22, true);
            var shooter = (LannodexBubbleShooter)Shooter;
            shooter.SetupPapaQuests(m_quests);
            shooter.SetupDataForModes();
            // This shot pops three red bubbles, which moves the quest to 3 and leaves the seasonal
            // event at 0.
            ShootAt(5, 4);
            Assert.Equal(3, shooter.papaQuest.progress);
            Assert.Equal(0, shooter.activeSeasonalEventData.progress);
            shooter.ActivateSuper();
            // Using a super does not advance the challenge.
            Assert.Equal(0, shooter.challengeData.progress);
            // The game initialises a shooter again when it reuses it; the win still counts once.
            shooter.Init();
            shooter.Win();
            // After the second Init and the win, the player data holds the quest's 3 and a
            // challenge progress of 1.
            Assert.Equal(3, Player.activePapaQuestProgress);
            Assert.Equal(1, Player.challengeProgress);
            Assert.Equal("hefty_winter", Player.activeChallengeId);
            Assert.Equal("winter", Player.activeSeasonalEventId);
        }

        [Fact]
        public void TheMiniMapEventRecordsWinsAndLossesGivesItsRewardAndCompletes()
        {
            Host.Start(null);
            LannodexMinimapEventService events = LannodexMinimapEventService.Instance;
            // The first recorded win starts the forest event with progress 3.
            events.RecordLevelWin(3);
            Assert.Equal("forest", Player.activeMinimapEventId);
            Assert.Equal(3, Player.activeMinimapEventProgress);
            events.RecordLevelLoss();
            Assert.Equal(LannodexMinimapEventService.Lost, Player.activeMinimapEventLastLevelOutcome);
            // After the reset no reward is due; the next win makes one due, and RewardsGivenToUser
            // clears it again.
            events.ResetLevelWinStatus();
            Assert.False(MinimapEventManager.Instance.ShouldRewardUserForTheCurrentEvent());
            events.RecordLevelWin(5);
            Assert.True(MinimapEventManager.Instance.ShouldRewardUserForTheCurrentEvent());
            Assert.Equal("MinimapReward_Forest", events.GetRewardIdForCurrentEvent());
            events.RewardsGivenToUser();
            Assert.False(MinimapEventManager.Instance.ShouldRewardUserForTheCurrentEvent());
            events.CompleteCurrentEvent();
            Assert.Null(MinimapEventManager.Instance.GetActiveEvent());
        }
    }
}

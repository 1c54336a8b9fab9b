/*
 * Drives the gameplay scene through a test host: it starts levels, taps named UI objects, shoots
 * at grid cells and steps frames, then asserts on player data, open popups, the active scene and
 * boss state. The helpers Play, Shoot, LoseAllShots, ClearPairs, Touch and OpensNext wrap those
 * host calls so each test reads as a player's path. Shooter, Boss, Hearts, BossAnimations and
 * Tutorial look up live objects on every read, so they always report on whichever scene is loaded
 * at that moment. Tests that need a particular save set it through SaveBeforeStart before the
 * scene starts, and later steps depend on the order of taps, because each tap acts only on the
 * popup then on screen.
 */
using System;
using System.IO;
using System.Linq;
using QuameVio.BubbleShooter;
using QuameVio.ExampleProject;
using QuameVio.Lannodex;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Host = Example.Host;

namespace Lannodex.Tests
{
    /// <summary>The gameplay scene as the example starts it: level info, play, win and lose flows.</summary>
    public class GameplayTests : World
    {
        /// <summary>
        /// Looked up again on every read, so after a scene reload it returns the new scene's
        /// shooter; FindObjectOfType yields null when no shooter exists.
        /// </summary>
        static LannodexBubbleShooter Shooter { get { return UnityEngine.Object.FindObjectOfType<LannodexBubbleShooter>(); } }
        /// <summary>
        /// Regular and extra hearts are summed, so the asserts of 5 and 4 below compare the total,
        /// for example 4 regular plus 0 extra reads 4.
        /// </summary>
        static int Hearts { get { return Data.hearts + Data.extraHearts; } }


        /// <summary>Runs frames until the popup is open (5 game seconds at most).</summary>
        static bool OpensNext(string popup)
        {
            // Stops stepping as soon as the popup is open and gives up after 150 frames, returning
            // false so the caller's Assert reports the failure.
            for (int i = 0; i < 150 && !IsOpen(popup); i++) EngineHost.Step(Host.FrameTime);
            return IsOpen(popup);
        }


        /// <summary>
        /// Fires at the given column and row, then lets half a game second pass so the shot plays
        /// out before the caller reads the board or the queue.
        /// </summary>
        static void Shoot(int column, int row)
        {
            // A shot the host refuses fails the test here, at the shot, rather than at some later
            // assertion.
            Assert.True(Host.Shoot(column, row));
            Host.Wait(0.5f);
        }

        /// <summary>Starts the scene on the level ("N", "challenge", "minimap N") and taps Play.</summary>
        static void Play(string level, int seed = 1, params string[] boosters)
        {
            // Boosters are tapped on the level info popup before Play, in the order given, so they
            // go into the level with it.
            Host.Start("gameplay", level);
            foreach (string booster in boosters) Tap(booster);
            Tap("playButton");
            // Loading the level seeds Random from the clock; the rest of the deal follows the seed.
            UnityEngine.Random.InitState(seed);
        }

        /// <summary>
        /// Shoots at cell (10, 5) until the queue is empty, which assumes those shots never win the
        /// level; the 2 s wait gives the out-of-shots flow time to open its popup.
        /// </summary>
        static void LoseAllShots()
        {
            while (Shooter.bubbleQueue.bubbleCount > 0) Shoot(10, 5);
            Host.Wait(2f);
        }

        /// <summary>
        /// Plays level 12 with all four pre-level boosters and checks their effects, stock, music
        /// and background.
        /// </summary>
        [Fact]
        public void PlayAppliesTheChosenBoostersTakesThemFromTheInventoryAndSetsMusicAndBackground()
        {
            SaveBeforeStart(p =>
            {
                // Index 11 counts twelve levels done, since index 0 is level 1, so level 12 can be
                // started.
                p.highestLevelCompletedIndex = 11;
                // Two of each are stocked, so using one leaves exactly 1, as the assertion below
                // expects.
                foreach (var b in new[] { BoosterType.Aimline, BoosterType.QueueExtend, BoosterType.SuperFill, BoosterType.MoreBubbles }) p.boosterInventory.Add(b, 2);
            });
            Host.Start("gameplay", "12");
            Assert.True(IsOpen("LevelInfoPopup"));
            Assert.Equal("12", GameObject.Find("levelText").GetComponent<UnityEngine.UI.Text>().text);
            foreach (string booster in new[] { "aimlineButton", "queueExtendButton", "superFillButton", "moreBubblesButton" }) Tap(booster);
            Tap("playButton");

            Assert.False(IsOpen("LevelInfoPopup"));
            // MoreBubbles adds five shots to the level's own count, for example 20 becomes 25.
            Assert.Equal(LevelDatabase.GetLevelData(12).bubbleCount + 5, Shooter.bubbleQueue.bubbleCount);
            Assert.Equal(BubbleLauncher.AimLineMode.infinite, Shooter.bubbleLauncher.aimLineMode);
            Assert.Equal(3, Shooter.bubbleQueue.bubbles.Count());
            // Each booster was taken from stock once: 2 becomes 1.
            Assert.All(new[] { BoosterType.Aimline, BoosterType.QueueExtend, BoosterType.SuperFill, BoosterType.MoreBubbles }, b => Assert.Equal(1, Data.boosterInventory.GetQuantity(b)));
            // Music is taken as playing when any AudioSource in the scene is both playing and
            // looping.
            Assert.Contains(EngineHost.Objects().SelectMany(o => o.GetComponents<AudioSource>()), s => s.isPlaying && s.loop);
            Assert.NotNull(GameObject.Find("Background").GetComponent<SpriteRenderer>().sprite);
        }

        [Fact]
        public void PopsCountDownTheObjectiveAndShotsAndTheWinEndsOnTheMissionTallyWithTheLevelReward()
        {
            // Sets up an active quest that is already marked seen and expires a day from now, so
            // its victory step shows in the win flow.
            SaveBeforeStart(p =>
            {
                p.activePapaQuestId = "pop_greens";
                p.activePapaQuestCohortName = "CONTROL";
                p.activePapaQuestExpiration = DateTimeOffset.UtcNow.AddDays(1);
                p.activePapaQuestPlayerHasSeen = true;
            });
            Play("1");
            // The first shot on level 1 leaves 4 bubbles to the objective and 9 of 10 shots.
            Shoot(4, 0);
            Assert.Equal("4", GameObject.Find("BubbleObjective/BubblesLeft/Count").GetComponent<UnityEngine.UI.Text>().text);
            Assert.Equal(9, Shooter.bubbleQueue.bubbleCount);
            Shoot(0, 0);
            Shoot(8, 0);
            Host.Wait(3f);

            // Level 1 won is recorded as index 0, both in memory and in the save file on disk.
            Assert.Equal(0, Data.highestLevelCompletedIndex);
            // The match depends on the saved JSON writing a space after the colon.
            Assert.Contains("\"highestLevelCompletedIndex\": 0", File.ReadAllText(Path.Combine(DataFolder, "save_" + Data.playerId + ".json")));
            Assert.True(IsOpen("ClearAllBubblesWinPopup"));
            // Closing the win popup starts a chain of popups, each opening only after frames pass,
            // hence OpensNext.
            Tap("CloseButton");
            Assert.True(IsOpen("SeasonalEventVictoryFlowPopup"));
            Assert.True(OpensNext("PapaQuestVictoryFlowPopup"));
            Assert.Equal(3, Data.activePapaQuestProgress);
            Assert.True(OpensNext("MissionTallyPopup"));
            // The level reward shows as one Aimline in stock, up from none.
            Assert.Equal(1, Data.boosterInventory.GetQuantity(BoosterType.Aimline));
            Tap("shareButton");
            // NativeShare.shared records each text the share sent, which must carry the level
            // message and the icon file name.
            Assert.Contains(NativeShare.shared, s => s.Contains("I beat level 1!") && s.Contains("AppIcon_e.png"));
            Tap("playButton");
            // Without the tutorial flag set in the next test, Play on the tally goes to the
            // Collection scene.
            Assert.Equal("Collection", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void NextOnTheTallyPlaysTheNextLevelOnceTheFirstLevelsTutorialIsDone()
        {
            // With this PlayerPrefs flag at 1 before the level starts, Play on the tally loads the
            // next level instead of the Collection scene.
            PlayerPrefs.SetInt("MIVILIN_MOVE_FTUE_KEY", 1);
            Play("1");
            Shoot(4, 0);
            Shoot(0, 0);
            Shoot(8, 0);
            Host.Wait(3f);
            Tap("CloseButton");
            Host.Wait(3f);
            Tap("playButton");
            Host.Wait(1f);
            Assert.Equal("LannodexGameplay", SceneManager.GetActiveScene().name);
            // The level configuration is zero-based: index 1 is level 2, matching the level text
            // "2".
            Assert.Equal(1, BaseGameInitializer.GetLevelConfiguration("levelIndex", 0));
            Assert.Equal("2", GameObject.Find("levelText").GetComponent<UnityEngine.UI.Text>().text);
        }

        [Fact]
        public void InLevelBoostersAreUsedFromStockOrBoughtForCoinsOrEarnedWithAVideo()
        {
            // One Aimline and 100 gift coins; RainbowBubble has no stock, so its button must go
            // through the buy popup.
            SaveBeforeStart(p =>
            {
                p.highestLevelCompletedIndex = p.lastLevelCompleted = 11;
                p.boosterInventory.Add(BoosterType.Aimline, 1);
                p.coinTransactions["gift"] = 100;
            });
            Play("12");
            Host.Wait(3f);
            // Using a stocked booster in the level takes it from stock at once, 1 to 0.
            Tap("AimLine");
            Assert.Equal(BubbleLauncher.AimLineMode.infinite, Shooter.bubbleLauncher.aimLineMode);
            Assert.Equal(0, Data.boosterInventory.GetQuantity(BoosterType.Aimline));

            Tap("RainbowBubble");
            Assert.True(IsOpen("BuyBoosterPopup"));
            Tap("WatchVideo");
            // The host completes the rewarded video with success, which grants the booster.
            GoogleMobileAds.Api.RewardBasedVideoAd.Instance.HostFinish(true);
            Host.Wait(1f);
            Assert.True(IsOpen("PurchaseSuccessPopup"));
            Tap("CloseButton");
            Assert.IsType<RainbowBubble>(Shooter.bubbleQueue.bubbles.First());
            // A booster earned in the level goes straight into the queue, so stock stays at 0.
            Assert.Equal(0, Data.boosterInventory.GetQuantity(BoosterType.RainbowBubble));
            // Firing the rainbow bubble clears the front of the queue before the coin purchase is
            // checked.
            Shoot(5, 3);

            Tap("RainbowBubble");
            Tap("ConfirmButton");
            // Buying for coins takes 80: 100 gift coins leave 20.
            Assert.Equal(20, Data.GetCoins());
            // A bought booster goes into stock rather than the queue, so the button must be tapped
            // again to use it.
            Assert.Equal(1, Data.boosterInventory.GetQuantity(BoosterType.RainbowBubble));
            Tap("CloseButton");
            Tap("RainbowBubble");
            Assert.IsType<RainbowBubble>(Shooter.bubbleQueue.bubbles.First());
            Assert.Equal(0, Data.boosterInventory.GetQuantity(BoosterType.RainbowBubble));
        }

        [Fact]
        public void DroppedItemsAndTheRescuedCharacterMeetTheGoalsAndWinWithTheirPopups()
        {
            // Seed 3 fixes the colours dealt, which the column choice below relies on.
            Play("3", 3);
            Assert.Equal("0/2", GameObject.Find("ItemObjectives/Item0/Count").GetComponent<UnityEngine.UI.Text>().text);
            for (int shot = 0; shot < 12 && !Shooter.isGameOver; shot++)
            {
                // Each shot goes to the group of its own colour that holds an item up.
                BubbleColorMask color = Shooter.bubbleQueue.bubbles.First().bubbleColorMask;
                // Green goes to column 3, red to column 6, any other colour to column 0, all on
                // row 1; at most 12 shots, stopping once the game is over.
                Shoot(color == BubbleColorMask.Green ? 3 : color == BubbleColorMask.Red ? 6 : 0, 1);
            }
            Host.Wait(3f);
            Assert.True(IsOpen("CollectItemsWinPopup"));

            // Level 4 with the default seed 1: blue goes to column 6, anything else to column 0.
            Play("4");
            for (int shot = 0; shot < 12 && !Shooter.isGameOver; shot++)
                Shoot(Shooter.bubbleQueue.bubbles.First().bubbleColorMask == BubbleColorMask.Blue ? 6 : 0, 1);
            Host.Wait(3f);
            Assert.True(IsOpen("CollectMivilinWinPopup"));
            Assert.Equal("Brainy", GameObject.Find("nameText").GetComponent<UnityEngine.UI.Text>().text);
        }

        /// <summary>
        /// Reads a named Text's string; a missing object raises NullReferenceException because
        /// GameObject.Find returns null.
        /// </summary>
        static string Text(string name) { return GameObject.Find(name).GetComponent<UnityEngine.UI.Text>().text; }

        [Fact]
        public void OutOfShotsOffersAFreeSecondChanceOnceThenCoinTiersThenTheCoinStoreAndDecliningCostsAHeart()
        {
            // 150 coins: enough for one paid second chance at 100, not for two.
            SaveBeforeStart(p => p.coinTransactions["gift"] = 150);
            Play("2");
            LoseAllShots();
            Assert.True(IsOpen("SecondChancePopup"));
            // The free second chance adds 5 shots, and its button is gone on the next loss.
            Tap("freebeeButton");
            Assert.Equal(5, Shooter.bubbleQueue.bubbleCount);
            LoseAllShots();
            Assert.Null(GameObject.Find("freebeeButton"));
            Assert.Equal("100", Text("priceText"));
            Tap("ConfirmButton");
            // 150 less 100 leaves 50.
            Assert.Equal(50, Data.GetCoins());
            LoseAllShots();
            // The next tier's rainbow bubble is still locked for this player, so the price stays.
            Assert.Equal("100", Text("priceText"));
            // With 50 coins against a price of 100, Confirm opens the coin store instead of
            // buying.
            Tap("ConfirmButton");
            Assert.True(IsOpen("CoinStorePopup"));
            Tap("CloseButton");
            // Closing the store returns to the second chance offer rather than ending the level.
            Assert.True(IsOpen("SecondChancePopup"));

            Tap("CancelButton");
            // Declining the last offer costs one heart, 5 to 4, and opens the lose popup.
            Assert.Equal(4, Hearts);
            Assert.True(IsOpen("LosePopup"));
            Tap("CancelButton");
            Assert.Equal("Collection", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void WithoutHeartsReplayOpensTheNoHeartsPopupWhereCoinsRefillThemAndTheLevelReplays()
        {
            SaveBeforeStart(p =>
            {
                // A single heart, with the refill timer started just now, so no heart comes back
                // during the test.
                p.hearts = 1;
                p.heartReplenishStartTime = DateTimeOffset.Now;
                p.coinTransactions["gift"] = 120;
            });
            Play("2");
            LoseAllShots();
            // Declining the second chance spends the last heart.
            Tap("CancelButton");
            Assert.Equal(0, Hearts);
            // Replaying with no hearts opens NoHeartsPopup instead of the level.
            Tap("ConfirmButton");
            Assert.True(IsOpen("NoHeartsPopup"));
            Tap("ConfirmButton");
            Host.Wait(1f);
            // The refill costs 100 coins, 120 to 20, sets hearts back to 5 and returns to the
            // level info.
            Assert.Equal(5, Hearts);
            Assert.Equal(20, Data.GetCoins());
            Assert.True(IsOpen("LevelInfoPopup"));
        }

        [Fact]
        public void QuittingBeforeTheFirstShotRefundsTheBoostersAndAfterItAConfirmedQuitCostsAHeart()
        {
            SaveBeforeStart(p =>
            {
                p.highestLevelCompletedIndex = 11;
                p.boosterInventory.Add(BoosterType.MoreBubbles, 1);
            });
            Play("12", 1, "moreBubblesButton");
            // The chosen booster leaves stock as soon as the level starts.
            Assert.Equal(0, Data.boosterInventory.GetQuantity(BoosterType.MoreBubbles));
            Tap("Pause");
            Assert.True(IsOpen("PausePopup"));
            Tap("sfxToggle");
            // The sfx toggle in the pause popup sets the effects volume to 0.
            Assert.Equal(0f, AudioManager.instance.sfxVolume);
            Tap("quitButton");
            // Quitting before any shot gives the booster back and takes no heart.
            Assert.Equal(1, Data.boosterInventory.GetQuantity(BoosterType.MoreBubbles));
            Assert.Equal(5, Hearts);
            Assert.Equal("Collection", SceneManager.GetActiveScene().name);

            // Reloads the gameplay scene, then plays and takes one shot so the next quit is no
            // longer free.
            LoadingScreen.LoadLevel(GameplayScene);
            Host.Wait(1f);
            Tap("playButton");
            Shoot(0, 3);
            Tap("Pause");
            Tap("quitButton");
            // After a shot, quit asks for confirmation first, and confirming costs a heart, 5 to
            // 4.
            Assert.True(IsOpen("LoseHeartWarningPopup"));
            Tap("ConfirmButton");
            Assert.Equal(4, Hearts);
            Assert.True(IsOpen("LosePopup"));
        }

        [Fact]
        public void ATapReachesOnlyThePopupOnScreenAndTheBuyBoosterPopupCancelsBackToTheLevelInfo()
        {
            SaveBeforeStart(p => p.highestLevelCompletedIndex = 11);
            Host.Start("gameplay", "12");
            // The deeplink grants two Aimlines and opens its own popup over the level info.
            Host.Execute("deeplink grantBooster-aimLine-2");
            Assert.False(Host.Tap("playButton"));   // the level info is closing under the grant
            // Closing the grant popup brings the level info back, where queueExtend has no stock
            // and opens the buy popup.
            Tap("CloseButton");
            Tap("queueExtendButton");
            Assert.True(IsOpen("BuyBoosterPopup"));
            // CloseButton is not on the buy popup, so the host refuses the tap and nothing behind
            // it reacts.
            Assert.False(Host.Tap("CloseButton"));
            Tap("CancelButton");
            Assert.True(IsOpen("LevelInfoPopup"));
        }

        [Fact]
        public void CancellingTheQuitWarningBringsThePausePopupBack()
        {
            Play("2");
            Shoot(0, 3);
            // The Escape key opens the pause popup just as the Pause button does.
            Host.Execute("key Escape");
            Host.Wait(1f);
            Tap("quitButton");
            // Cancelling the quit warning returns to the pause popup rather than to play.
            Tap("CancelButton");
            Assert.True(IsOpen("PausePopup"));
        }

        /// <summary>
        /// Scene name passed to LoadingScreen.LoadLevel to reload the gameplay scene.
        /// </summary>
        const string GameplayScene = "LannodexGameplay";

        [Fact]
        public void LeavingTheAppMidLevelTakesAHeartAndComingBackReturnsIt()
        {
            Play("2");
            // Pausing the app before the first shot takes no heart.
            EngineHost.ApplicationPause(true);
            Assert.Equal(5, Hearts);
            EngineHost.ApplicationPause(false);
            Shoot(0, 3);
            // After a shot, pausing the app takes a heart and opens the pause popup; resuming
            // gives the heart back.
            EngineHost.ApplicationPause(true);
            Host.Wait(1f);
            Assert.Equal(4, Hearts);
            Assert.True(IsOpen("PausePopup"));
            EngineHost.ApplicationPause(false);
            Assert.Equal(5, Hearts);
        }

        /// <summary>Shoots each bubble at the pair of its colour on the first row (red 0, green 4, blue 8) until the level ends.</summary>
        static void ClearPairs()
        {
            // Relies on the level holding pairs at columns 0, 4 and 8 of row 0, with at most ten
            // shots.
            for (int shot = 0; shot < 10 && !Shooter.isGameOver; shot++)
            {
                BubbleColorMask color = Shooter.bubbleQueue.bubbles.First().bubbleColorMask;
                Shoot(color == BubbleColorMask.Red ? 0 : color == BubbleColorMask.Green ? 4 : 8, 0);
            }
            Host.Wait(3f);
        }

        [Fact]
        public void AChallengeStartedDirectlyWinsOnToItsLeaderboardThenAFreshChallengeLevelAndAMiniMapWinGoesBackToTheMiniMap()
        {
            SaveBeforeStart(p =>
            {
                p.highestLevelCompletedIndex = 11;
                // Marks Easy challenge level 2 as already played before the challenge starts.
                p.infinityLevelsPlayed = new System.Collections.Generic.Dictionary<InfinityLevelDifficulty, System.Collections.Generic.List<int>> { { InfinityLevelDifficulty.Easy, new System.Collections.Generic.List<int> { 2 } } };
            });
            Host.Start("gameplay", "challenge");
            Tap("playButton");
            ClearPairs();
            Assert.True(IsOpen("ClearAllBubblesWinPopup"));
            Tap("CloseButton");
            Host.Wait(3f);
            Assert.True(IsOpen("HeftysChallengeLeaderboardPopup"));
            // Rank 1 on the leaderboard and one challenge level completed, while regular progress
            // stays at index 11.
            Assert.Equal("1", Text("rankText"));
            Assert.Equal(1, Data.highestInfinityLevelCompleted);
            Assert.Equal(11, Data.highestLevelCompletedIndex);
            // Play on the leaderboard starts a fresh challenge level, whose saved info begins with
            // its difficulty.
            Tap("playButton");
            Assert.Equal("Challenge", Text("levelText"));
            Assert.StartsWith("Easy,", Data.currentInfinityLevelInfo);

            // Configures mini-map level 1, then reloads the scene so the level info shows it.
            Example.GameplayScene.Configure("minimap 1");
            LoadingScreen.LoadLevel(GameplayScene);
            Host.Wait(1f);
            Assert.Equal("Mini-map 1", Text("levelText"));
            Tap("playButton");
            ClearPairs();
            Assert.True(IsOpen("LannodexMinimapEventWinPopup"));
            // A mini-map win adds one to the event progress, returns to the mini-map scene and
            // leaves regular progress alone.
            Assert.Equal(1, Data.activeMinimapEventProgress);
            Tap("CloseButton");
            Assert.Equal("LannodexMiniMap", SceneManager.GetActiveScene().name);
            Assert.Equal(11, Data.highestLevelCompletedIndex);
        }

        [Fact]
        public void TheCoinStoreFailsWhileBillingIsUnpaidAndOnceATestAllowsItTheCoinsAreAddedAndSaved()
        {
            Play("2");
            LoseAllShots();
            // With no coins, the second chance's Confirm opens the coin store.
            Tap("ConfirmButton");
            Assert.True(IsOpen("CoinStorePopup"));
            Tap("coins_small");
            // Payments are not yet allowed on the host store, so the purchase fails and no coins
            // are added.
            Assert.True(IsOpen("PurchaseFailPopup"));
            Assert.Equal(0, Data.GetCoins());
            Tap("closeButtons0");
            Assert.True(IsOpen("SecondChancePopup"));

            // Lets the host store accept payments for the rest of this test.
            UnityEngine.Purchasing.StoreController.Instance.HostAllowPayments(true);
            Tap("ConfirmButton");
            Tap("coins_small");
            Assert.Equal(500, Data.GetCoins());
            Assert.True(IsOpen("PurchaseSuccessPopup"));
            // The store records the product as confirmed, and the new total reaches the save file.
            Assert.Equal(new[] { "coins_small" }, UnityEngine.Purchasing.StoreController.Instance.confirmed);
            Assert.Contains("500", File.ReadAllText(Path.Combine(DataFolder, "save_" + Data.playerId + ".json")));
        }

        static BossBubbleShooter Boss { get { return UnityEngine.Object.FindObjectOfType<BossBubbleShooter>(); } }

        /// <summary>
        /// Joins the animator's recorded states into one string; the true argument also searches
        /// inactive children.
        /// </summary>
        static string BossAnimations { get { return string.Join(", ", Boss.BossAnimController.GetComponentInChildren<Animator>(true).history); } }

        [Fact]
        public void ABubbleLandingOnRowTwelvePopsAndFreeingTheCentreCharacterWinsABossWithCharacterLevel()
        {
            // Level 26 loads its boss, HUD head and background, which are checked after 6 s of
            // intro.
            Play("26");
            Host.Wait(6f);
            Assert.Equal("Azrael(Clone)", Boss.BossAnimController.name);
            Assert.Equal("AzraelHead", GameObject.Find("BossHud/BossHead").GetComponent<UnityEngine.UI.Image>().sprite.name);
            Assert.Equal("Lair", GameObject.Find("Background").GetComponent<SpriteRenderer>().sprite.name);
            // The level deals red and blue in turn, so shots stacked towards the corner never match.
            for (int shot = 0; shot < 15; shot++) Shoot(9, 14);
            // The stack ends at row 11, five shots remain and the level is still running.
            Assert.Equal(11, Boss.board.lastOccupiedRow);
            Assert.Equal(5, Boss.bubbleQueue.bubbleCount);
            Assert.False(Boss.isGameOver);

            // Reloads level 26 for a fresh board on which two shots free the centre character.
            LoadingScreen.LoadLevel(GameplayScene);
            Host.Wait(1f);
            Tap("playButton");
            Host.Wait(6f);
            Shoot(0, 1);
            Shoot(3, 1);
            Host.Wait(3f);
            Assert.True(Boss.IsGameWon());
            Assert.Contains("DeathState", BossAnimations);
            Assert.True(IsOpen("BossBeatenPopup"));
            Tap("CloseButton");
            // After the boss popup, the character rescue popup follows.
            Assert.True(OpensNext("CollectMivilinWinPopup"));
        }

        [Fact]
        public void TheBossIsLoadedByLocationIntroducedCastsFreezeBallsEachSegmentIdlesLowAndDiesOnTheWin()
        {
            // Level 21 loads its boss, whose animation history must begin with exactly the intro
            // then the cast.
            Play("21");
            Host.Wait(6f);
            Assert.Equal("Gargamel(Clone)", Boss.BossAnimController.name);
            Assert.Equal("> Intro, CastState", BossAnimations);
            // Every freeze ball is stored in the board cell at its own column and row on layer 0.
            Assert.All(Boss.board.cells.OfType<FreezeBallBubble>(), f => Assert.Same(f, Boss.board.GetCell(f.col, f.row, 0)));

            // Seed 4 fixes the colours for the loop: red goes to column 0, anything else to column
            // 3.
            UnityEngine.Random.InitState(4);
            for (int shot = 0; shot < 16 && !Boss.isGameOver; shot++)
            {
                Shoot(Boss.bubbleQueue.bubbles.First().bubbleColorMask == BubbleColorMask.Red ? 0 : 3, 1);
            }
            Host.Wait(3f);
            Assert.True(Boss.IsGameWon());
            // The win ends with the boss on segment 1 and idling in the variant for it before
            // dying.
            Assert.Equal(1, Boss.segmentIndex);
            Assert.Contains("WhichIdle=1", BossAnimations);
            Assert.EndsWith("DeathState", BossAnimations);
            Assert.True(IsOpen("BossBeatenPopup"));
        }

        [Fact]
        public void EachHealthThresholdCrossedRaisesTheCounterAttackBubblesFromBelowAndTheHudMetersFollow()
        {
            Play("21");
            Host.Wait(6f);
            int counterEvents = 0;
            // Counts each counter attack the boss raises.
            Boss.BossCounterActivated += () => counterEvents++;
            Shoot(0, 1);
            // A first shot takes life to 0.75 without crossing a threshold, so no counter yet.
            Assert.Equal(0.75f, Boss.bossLife);
            Assert.Equal(0, counterEvents);
            // Board size before the counter attack, used in the tally at the end.
            int bubbles = Boss.board.cells.Length;

            UnityEngine.Random.InitState(2);
            // Shoots by pressing and releasing the mouse over cell (3, 1) instead of calling
            // Host.Shoot, so the test runs frames itself.
            Vector2 screen = Camera.main.WorldToScreenPoint(Boss.board.GetWorldPosition(VectorHex.FromColumnRowCoordinates(3, 1)));
            Input.HostMouse(screen, true);
            EngineHost.Step(Host.FrameTime);
            Input.HostMouse(screen, false);
            // Steps up to 300 frames until the counter fires, then one more so the new bubbles
            // have their art.
            for (int i = 0; i < 300 && counterEvents == 0; i++) EngineHost.Step(Host.FrameTime);
            EngineHost.Step(Host.FrameTime);
            // The new bubbles start tiny at the bottom of the view, and the turn goes on once they are in place.
            IBubble[] counters = Boss.board.cells.Where(b => b.bubbleArt != null && b.bubbleArt.transform.localScale.x < 0.01f).ToArray();
            Assert.NotEmpty(counters);
            // A viewport y of -1, to three decimals, puts them one view height below the bottom of
            // the screen.
            Assert.All(counters, b => Assert.Equal(-1f, Camera.main.WorldToViewportPoint(b.bubbleArt.transform.position).y, 3));
            PlayMakerFSM turn = Boss.GetComponent<PlayMakerFSM>();
            // Steps until the turn machine is back in Wait For Shot, at which point every counter
            // bubble is full size.
            for (int i = 0; i < 300 && turn.ActiveStateName != "Wait For Shot"; i++) EngineHost.Step(Host.FrameTime);
            Assert.All(counters, b => Assert.Equal(Vector3.one, b.bubbleArt.transform.localScale));
            Host.Wait(2f);
            Assert.Equal(0.5f, Boss.bossLife);
            // The HUD meter's fill matches the boss life of 0.5.
            Assert.Equal(0.5f, GameObject.Find("BossHud/BossLife/Fill").GetComponent<UnityEngine.UI.Image>().fillAmount);
            Assert.Equal(1, counterEvents);
            Assert.Contains("RaiseBubblesState", BossAnimations);
            // The blues and the freeze ball fell, the segment came back and the attack added two.
            Assert.Equal(bubbles - 5 + 10 + 2, Boss.board.cells.Length);

            // A boss whose art fails to load still plays, and its counter attack's bubbles still fly in.
            EngineHost.RegisterPrefab("BossAnims/Gargamel", null);
            Play("21");
            Host.Wait(6f);
            Shoot(0, 1);
            Shoot(3, 1);
            Host.Wait(2f);
            Assert.Equal(0.5f, Boss.bossLife);
            // No bubble is left at the tiny start scale, so the counter attack's bubbles finished
            // flying in.
            Assert.DoesNotContain(Boss.board.cells, b => b.bubbleArt != null && b.bubbleArt.transform.localScale.x < 0.01f);
        }

        static string Tutorial
        {
            get
            {
                // Returns the text of the one-panel tutorial popup while it is on, and null
                // otherwise, so null means no tutorial is showing.
                var popup = NewPopupService.Instance.GetPopup<FtueOnePanelPopup>("FtueOnePanelPopup");
                return popup.isOn ? popup.GetComponentInChildren<UnityEngine.UI.Text>().text : null;
            }
        }

        /// <summary>A tap on the screen, on no button.</summary>
        static void Touch()
        {
            // Runs the host's touch command, which taps the screen away from any button, and then
            // waits a second.
            Host.Execute("touch");
            Host.Wait(1f);
        }

        [Fact]
        public void ALevelsTutorialsShowAtTheirTriggersLockInputCompleteWhenClosedAndNeverShowAgain()
        {
            Play("1");
            Assert.Equal("Touch to aim, let go to shoot.", Tutorial);
            // While the aim tutorial shows, input is limited to OTHER.
            Assert.Equal(InputLocker.Inputs.OTHER, InputLocker.allowedInputs);
            Shoot(4, 0);
            Assert.Equal("Tap the queue to swap bubbles.", Tutorial);
            // The touch closes the swap tutorial and marks it done; the aim one stays open in the
            // data.
            Touch();
            Assert.Null(Tutorial);
            Assert.Contains("FTUE_Swap", Data.completedFtues);
            Assert.DoesNotContain("FTUE_Aim", Data.completedFtues);

            // The aim tutorial is kept for a win; the swap one, done, does not follow it again.
            Play("1");
            Assert.Equal("Touch to aim, let go to shoot.", Tutorial);
            Shoot(4, 0);
            Assert.Null(Tutorial);

            Play("2");
            // Two shots on level 2 bring the count low enough for the low-bubbles tutorial.
            for (int shot = 0; shot < 2; shot++) Shoot(0, 3);
            Assert.Equal("Only a few bubbles left!", Tutorial);
            Touch();

            Play("5");
            Assert.Equal("A cover locks the bubble under it.", Tutorial);
            Touch();

            // Levels 1 to 3 done: the queue extend the tutorial asks for is unlocked on level 4.
            Data.highestLevelCompletedIndex = 2;
            LannodexSaveService.Instance.Save();
            Host.Wait(0.5f);
            Host.Start("gameplay", "4");
            Host.Wait(1f);
            Assert.Equal("Take a booster into the level.", Tutorial);
            // The booster tutorial limits input to BOOST until the booster is tapped.
            Assert.Equal(InputLocker.Inputs.BOOST, InputLocker.allowedInputs);
            Tap("queueExtendButton");
            Assert.Null(Tutorial);

            // Constants that name no tutorial cohort keep the player in the default one, whose tutorial shows.
            var constants = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, string>>(File.ReadAllText(Path.Combine(EngineHost.resourcesPath, "GameConstants.json")));
            constants.Remove("FTUE_DATA_GROUP");
            EngineHost.RegisterPrefab("GameConstants", new TextAsset(Newtonsoft.Json.JsonConvert.SerializeObject(constants)));
            Host.Start("gameplay", "4");
            Host.Wait(1f);
            Assert.Equal("Take a booster into the level.", Tutorial);
        }

        [Fact]
        public void BossAndSuperLevelsShowTheFreezeFullMeterAndSuperTutorials()
        {
            SaveBeforeStart(p =>
            {
                p.highestLevelCompletedIndex = 21;
                p.boosterInventory.Add(BoosterType.SuperFill, 2);
            });
            // The freeze tutorial shows after the first shot on boss level 21.
            Play("21");
            Host.Wait(6f);
            Shoot(0, 1);
            Host.Wait(3f);
            Assert.Equal("Drop the freeze balls to hurt the boss.", Tutorial);
            Touch();

            Play("22");
            // Filling the super with the booster shows the meter tutorial, and tapping the meter
            // shows the shoot one.
            Tap("SuperFill");
            Host.Wait(1f);
            Assert.Equal("The super is ready: tap the meter.", Tutorial);
            Tap("SuperMeter");
            Host.Wait(1f);
            Assert.Equal("Shoot the super bubble!", Tutorial);

            // Left unshown on a level and done in the save since, the super's tutorial stays away on the next level.
            LoadingScreen.LoadLevel(GameplayScene);
            Host.Wait(1f);
            // Marked done in memory between reloads; the next level then shows no super tutorial.
            Data.completedFtues.Add("FTUE_SuperActivated");
            LoadingScreen.LoadLevel(GameplayScene);
            Host.Wait(1f);
            Tap("playButton");
            Tap("SuperFill");
            Host.Wait(1f);
            Tap("SuperMeter");
            Host.Wait(1f);
            Assert.Null(Tutorial);
        }

        [Fact]
        public void TutorialsAreNotShownOnChallengeAndMiniMapLevelsInTheEditorOrAfterAWinHasStarted()
        {
            SaveBeforeStart(p =>
            {
                p.highestLevelCompletedIndex = 11;
                p.completedFtues.Add("FTUE_Aim");
                p.completedFtues.Add("FTUE_Swap");
            });
            Host.Start("gameplay", "challenge");
            Tap("playButton");
            // Three shots on a challenge level bring up no tutorial.
            for (int shot = 0; shot < 3; shot++) Shoot(10, 5);
            Assert.Null(Tutorial);

            Example.GameplayScene.Configure("minimap 2");
            LoadingScreen.LoadLevel(GameplayScene);
            Host.Wait(1f);
            Tap("playButton");
            for (int shot = 0; shot < 3; shot++) Shoot(10, 5);
            Assert.Null(Tutorial);

            Example.GameplayScene.Configure("1");
            // isTesting is set for this one load and cleared afterwards, so the loads that follow
            // show their tutorials again.
            BaseGameInitializer.SetLevelConfiguration("isTesting", true);
            LoadingScreen.LoadLevel(GameplayScene);
            Host.Wait(1f);
            Tap("playButton");
            Assert.Null(Tutorial);
            BaseGameInitializer.SetLevelConfiguration("isTesting", false);

            // Level 1 won with shots left: they count down past the low-bubbles mark, and no tutorial shows.
            LoadingScreen.LoadLevel(GameplayScene);
            Host.Wait(1f);
            Tap("playButton");
            // The three shots that win level 1 leave shots over, and no tutorial opens once the
            // win has started.
            Shoot(4, 0);
            Shoot(0, 0);
            Shoot(8, 0);
            Host.Wait(3f);
            Assert.True(Shooter.IsGameWon());
            Assert.Null(Tutorial);
        }
    }
}

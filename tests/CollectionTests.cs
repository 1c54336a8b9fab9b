/*
 * Each test sets up a player's save before start, starts the collection scene, taps named objects
 * and waits simulated seconds, then checks the collection state machine's active state, the open
 * popups, the player data, the active scene and the files in the data folder. Returning builds a
 * player who is past the opening steps, and StartAndSettle closes popups until the flow is idle.
 * Host.Boot on the same data folder followed by a new start stands for a relaunch, which is how
 * tests check that a change was saved. Signed-in users and friend requests are given as JSON files
 * written into the data folder before start.
 */
using System;
using System.Linq;
using QuameVio.BubbleShooter;
using QuameVio.ExampleProject;
using QuameVio.Lannodex;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Host = Example.Host;

namespace Lannodex.Tests
{
    /// <summary>The collection scene (the home screen) as the example starts it, with its state machine.</summary>
    public class CollectionTests : World
    {
        /// <summary>
        /// Looked up again on each read, so it follows a reloaded scene; tests compare it to state
        /// names such as "Idle", "Daily Gift" or "Mission Complete".
        /// </summary>
        static string FlowState { get { return GameObject.Find("CollectionController").GetComponent<PlayMakerFSM>().ActiveStateName; } }


        /// <summary>A player who has played: levels done, the play-button tutorial, the first coins and today's gift behind them.</summary>
        void Returning(int levelsDone, Action<LannodexPlayerData> more = null)
        {
            SaveBeforeStart(p =>
            {
                // The index is zero-based: Returning(3) stores 2, and Play then starts level index
                // 3 (see the checks on levelIndex).
                p.highestLevelCompletedIndex = p.lastLevelCompleted = levelsDone - 1;
                // Marks the play-button and first-location tutorials done so the flow does not
                // stop on them; one test removes the location one again to get its tutorial back.
                p.completedFtues.Add("lannodex_initial_ftue_play_button");
                p.completedFtues.Add("INITIAL_LOCATION_FTUE");
                // Starting the heart timer and the day's gift now keeps the daily gift popup from
                // opening at start.
                p.heartReplenishStartTime = DateTimeOffset.Now;
                p.dailyGiftLastTimeAwarded = DateTimeOffset.Now;
                // Runs after the defaults above, so a test can override any of them, such as the
                // daily gift time.
                more?.Invoke(p);
            });
        }

        /// <summary>Starts the scene and closes the popups its flow opens until it idles.</summary>
        static void StartAndSettle()
        {
            // Three seconds let the flow open its first popups before any is closed.
            Host.Start("collection");
            Host.Wait(3f);
            // At most eight close rounds, one second apart, keep the loop from running on when the
            // flow never idles; Host.Tap returns a result instead of failing, so a round with no
            // CloseButton does not fail the test, and the assertion after the loop reports a flow
            // that is still busy.
            for (int i = 0; i < 8 && FlowState != "Idle"; i++)
            {
                Host.Tap("CloseButton");
                Host.Wait(1f);
            }
            Assert.Equal("Idle", FlowState);
        }

        [Fact]
        public void ANewPlayerGetsTheFirstCoinsOnceTheMissionAndThePlacematTheStartPopupsInTurnAndThePlayButtonTutorial()
        {
            Host.Start("collection");
            Host.Wait(3f);
            // With no save set up, the new player starts at 200 coins, with the first character
            // placed and the first mission current.
            Assert.Equal(200, Data.GetCoins());
            Assert.Contains(LannodexSaveService.Instance.playerData.placematPositions.npcs, n => n.npcId == "Papa");
            Assert.Equal("FindSmurfette", UnityEngine.Object.FindObjectOfType<MissionService>().GetCurrentMissionInfo().missionId);
            // The starter's mission popup stays first; the flow's popups follow it, each in turn (the day's gift is collected).
            foreach (string popup in new[] { "MissionPopup", "RewardsSequencePopup", "HeftysChallengeLeaderboardPopup", "PapaQuestIntroPopup" })
            {
                Assert.True(IsOpen(popup), popup + " is not open");
                // The gift popup is closed through its collect button, which collects the day's
                // gift; the others close with CloseButton.
                Tap(popup == "RewardsSequencePopup" ? "collectButton" : "CloseButton");
            }
            Assert.False(IsOpen("MissionPopup"));
            // Taken after the gift is collected, so the second start below must add no coins: the
            // first coins are granted once.
            int coins = Data.GetCoins();
            Assert.Equal("Play Button Tutorial", FlowState);
            Assert.True(IsOpen("PressPlayFTUE"));
            // During the tutorial the input locker allows only the play-level input.
            Assert.Equal(InputLocker.Inputs.PLAY_LEVEL, InputLocker.allowedInputs);
            Assert.NotNull(GameObject.Find("PlayButtonArrow(Clone)"));

            // Started again without a relaunch.
            Host.Start("collection");
            Host.Wait(3f);
            Assert.Equal(coins, Data.GetCoins());
            // The second visit does not show the challenge's leaderboard again and goes on.
            Assert.NotEqual("Challenge Leaderboard", FlowState);
        }

        [Fact]
        public void AnInAppMessageTheDataFolderNamesShowsAndHoldsPlayUntilBackClosesIt()
        {
            Returning(3);
            // The message list names the collection-opened trigger, so a message is shown when the
            // scene opens.
            System.IO.File.WriteAllText(System.IO.Path.Combine(DataFolder, "swrve-messages.json"), "[ \"iam.screen.collectionOpened\" ]");
            StartAndSettle();
            Assert.Equal(Sony.IAMState.DISPLAYED, Sony.IAM.InAppMessageStatus);
            // While the message is shown, Play does not leave the scene.
            Tap("Play");
            Assert.Equal("Collection", SceneManager.GetActiveScene().name);

            // Back closes the message and opens no popup; with nothing on screen the same key
            // opens the exit popup (see the settings test).
            Host.Execute("key Escape");
            Host.Wait(0.5f);
            Assert.Equal(Sony.IAMState.INACTIVE, Sony.IAM.InAppMessageStatus);
            Assert.Null(NewPopupService.Instance.activePopup);
            // Once the message is gone, Play loads the gameplay scene.
            Tap("Play");
            Host.Wait(1f);
            Assert.Equal("LannodexGameplay", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void TheMissionAcceptedAtTheFirstStartIsInProgressAtTheNext()
        {
            Host.Start("collection");
            Host.Wait(3f);
            // Booting on the same data folder reads back what the first start saved, as a relaunch
            // would.
            Host.Boot(DataFolder);
            Host.Start("collection");
            Host.Wait(3f);
            // The first mission shows no goal on the HUD; it is in progress and no popup offers it again.
            Assert.True(UnityEngine.Object.FindObjectOfType<MissionService>().missionIsInProgress);
            Assert.False(IsOpen("MissionPopup"));
        }

        [Fact]
        public void PlayStartsTheNextLevelAndWithoutHeartsOffersARefillThatThePlusButtonAlsoBuys()
        {
            // No hearts, plus a 500-coin entry so the refill is affordable.
            Returning(3, p => { p.hearts = 0; p.coinTransactions["gift"] = 500; });
            StartAndSettle();
            // Without hearts, Play opens the no-hearts popup instead of starting a level.
            Tap("Play");
            Assert.True(IsOpen("NoHeartsPopup"));
            Tap("CancelButton");
            Tap("HeartPlus");
            Assert.True(IsOpen("BuyHeartRefillPopup"));
            int coins = Data.GetCoins();
            Tap("ConfirmButton");
            // The refill sets hearts to 5 and charges HEART_COST from the game constants.
            Assert.Equal(5, Data.hearts);
            Assert.Equal(coins - GameConstants.GetInt("HEART_COST"), Data.GetCoins());

            Tap("Play");
            Host.Wait(1f);
            Assert.Equal("LannodexGameplay", SceneManager.GetActiveScene().name);
            // Three levels done, so the next level is index 3.
            Assert.Equal(3, BaseGameInitializer.GetLevelConfiguration("levelIndex", 0));
        }

        [Fact]
        public void ShortOfCoinsTheNoHeartsAndRefillPopupsOpenTheStoreWhoseCloseReturnsToThatPopupWhereFacebookSignsInOnce()
        {
            // A 50-coin entry only, short of the refill's price, so confirming opens the coin
            // store instead.
            Returning(3, p => { p.hearts = 0; p.coinTransactions["NewGame"] = 50; });
            StartAndSettle();
            // The log is captured to count failed sign-ins below.
            var log = new System.IO.StringWriter();
            EngineHost.log = log;
            // Both ways into a refill are checked: Play opens the no-hearts popup, the heart plus
            // button the refill popup.
            foreach (var (button, popup) in new[] { ("Play", "NoHeartsPopup"), ("HeartPlus", "BuyHeartRefillPopup") })
            {
                Tap(button);
                Tap("ConfirmButton");
                Assert.True(IsOpen("CoinStorePopup"));
                Tap("CloseButton");
                // Back on the popup, opened a second time: one sign-in is tried (none is on this device).
                Assert.True(IsOpen(popup));
                // No Facebook user file is written in this test, so this sign-in fails.
                Tap("facebookButton");
                Tap("CancelButton");
            }
            // Two failures, one per popup: each popup tries a single sign-in per tap.
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(log.ToString(), "Facebook login failed").Count);
            // Each store closed without buying sends one closed-without-purchase event, two in
            // all.
            Assert.Equal(2, SwrveComponent.Instance.SDK.events.Count(e => e.StartsWith("iam.shop.closedWithoutPurchase")));
        }

        [Fact]
        public void OutOfHeartsASignedInPlayerAsksFriendsForHeartsFromTheNoHeartsPopup()
        {
            FacebookUserAnnWithFriendBob();
            Returning(3, p => p.hearts = 0);
            // Starting with no scene loads the services, so the sign-in can happen before the
            // collection scene starts.
            Host.Start(null);
            FbService.instance.Login(new[] { "public_profile", "user_friends" });
            StartAndSettle();
            Tap("Play");
            Assert.True(IsOpen("NoHeartsPopup"));
            // The ask-for-heart request is written to the request file, addressed to the friend
            // fb-2 and carrying the ask-for-heart data.
            Tap("heartRequestButton");
            string requests = System.IO.File.ReadAllText(System.IO.Path.Combine(DataFolder, "facebook-requests.json"));
            Assert.Contains("\"to\": \"fb-2\"", requests);
            Assert.Contains(FbService.AskForHeartData, requests);
        }

        [Fact]
        public void TheArrowsSwitchTheLocationWithAFadeAndThePlacematFollows()
        {
            // Eight levels done, so the second location is available.
            Returning(8);
            StartAndSettle();
            Tap("LocationRight");
            // Two seconds cover the fade; the saved location and the placemat both switch, and the
            // flow returns to Idle.
            Host.Wait(2f);
            Assert.Equal("forestLocation", Data.CurrentCollectionLocationId);
            Assert.Equal("forestLocation", UnityEngine.Object.FindObjectOfType<PlacematPresenter>().CurrentLocationId);
            Assert.Equal("Idle", FlowState);
            Tap("LocationLeft");
            Host.Wait(2f);
            Assert.Equal("villageLocation", Data.CurrentCollectionLocationId);
        }

        [Fact]
        public void WithASecondLocationTheLocationTutorialOpensTheLocationsTabAndTheChoiceShowsAtTheNextStart()
        {
            // Removing the location tutorial's flag makes the flow run that tutorial again.
            Returning(6, p => p.completedFtues.Remove("INITIAL_LOCATION_FTUE"));
            Host.Start("collection");
            Host.Wait(3f);
            // Up to five closes, stopping once the flow reaches the location tutorial.
            for (int i = 0; i < 5 && FlowState != "Location Tutorial"; i++) Tap("CloseButton");
            Assert.NotNull(GameObject.Find("LocationHint"));
            // Choosing the forest in the locations tab ends the tutorial.
            Tap("forestLocation");
            Host.Wait(2f);
            Assert.Equal("Idle", FlowState);
            // After a relaunch the placemat opens on the chosen location.
            Host.Boot(DataFolder);
            Host.Start("collection");
            Host.Wait(3f);
            Assert.Equal("forestLocation", UnityEngine.Object.FindObjectOfType<PlacematPresenter>().CurrentLocationId);
        }

        /// <summary>
        /// Read afresh from the scene's placemat presenter on each access.
        /// </summary>
        static PlacematModel Model { get { return UnityEngine.Object.FindObjectOfType<PlacematPresenter>().Model; } }

        [Fact]
        public void PanesPlaceACollectedCharacterBuyAndPlaceADecorationAndSwitchTheLocationEachOpeningListingItsRows()
        {
            Returning(8, p =>
            {
                // 500 coins pay for the 100-coin decoration bought below.
                p.coinTransactions["gift"] = 500;
                // The second character sits in INVENTORY, not yet placed at a location.
                p.placematPositions = new PlacematModel { npcs = new[]
                {
                    new NpcPlacematData("Papa", "Papa", true, Vector2.zero, "villageLocation"),
                    new NpcPlacematData("Brainy", "Brainy", true, Vector2.zero, "INVENTORY"),
                } };
                // An empty id sits between the unlocked characters, ahead of the one that must
                // still be placed.
                p.unlockedNPCs.AddRange(new[] { "", "Clumsy" });
            });
            StartAndSettle();
            // An empty id among the unlocked characters is skipped; the ones after it still join the placemat.
            Assert.Contains(Model.npcs, n => n.npcId == "Clumsy");
            // A tab clicked while the pane closes opens its pane.
            Host.Tap("MissionTab");
            Host.Tap("MissionTab");
            Tap("LannodexTab");
            // Tapping the unplaced character in the characters pane places it at the current
            // location, the village.
            Tap("Brainy");
            Host.Wait(1f);
            Assert.Equal("villageLocation", Model.npcs.Single(n => n.npcId == "Brainy").location);

            // A pane opened just after another closed keeps its rows.
            Assert.NotNull(GameObject.Find("DecorationsBadge"));
            Tap("DecorationsTab");
            Host.Wait(3f);
            int coins = Data.GetCoins();
            Tap("Mushroom");
            Host.Wait(1f);
            // The decoration costs 100 coins and joins the placemat as an entry at the current
            // location.
            Assert.Equal(coins - 100, Data.GetCoins());
            Assert.Contains(Model.npcs, n => n.npcId == "Mushroom" && n.location == "villageLocation");

            Tap("LocationsTab");
            Host.Wait(3f);
            // Switching location from its pane also opens the new-location popup.
            Tap("forestLocation");
            Host.Wait(2f);
            Assert.Equal("forestLocation", Data.CurrentCollectionLocationId);
            Assert.True(IsOpen("NewLocationPopup"));
        }

        [Fact]
        public void ACharactersCoinBagShowsOnItAndTappingItAddsItsCoinsToTheCounterOnce()
        {
            // The first character carries a bag of 12 coins; the two characters stand 600 units
            // apart.
            var papa = new NpcPlacematData("Papa", "Papa", true, new Vector2(-300f, 0f), "villageLocation") { HasCoinBag = true, CoinsInBag = 12 };
            Returning(6, p => p.placematPositions = new PlacematModel { npcs = new[]
            {
                papa,
                new NpcPlacematData("Brainy", "Brainy", true, new Vector2(300f, 0f), "villageLocation"),
            } });
            StartAndSettle();
            CoinBag bag = UnityEngine.Object.FindObjectOfType<CoinBag>();
            Assert.Equal("Papa", bag.NpcId);
            Assert.Equal(12, bag.coinCount);
            int before = Data.GetCoins();

            // The log is captured to check that the second tap logs no error.
            var log = new System.IO.StringWriter();
            EngineHost.log = log;
            // The second tap, five seconds later, must add nothing: the total rises by 12 once.
            Tap("CoinBag(Clone)");
            Host.Wait(5f);
            Tap("CoinBag(Clone)");
            Assert.Equal(before + 12, Data.GetCoins());
            Assert.DoesNotContain("[error]", log.ToString());
            // No placemat entry keeps a bag after the collection.
            Assert.DoesNotContain(Model.npcs, n => n.HasCoinBag);
            // The on-screen counter shows the new total, before plus 12.
            Assert.Equal((before + 12).ToString(), GameObject.Find("CoinCount(Clone)").GetComponent<Text>().text);
        }

        [Fact]
        public void SettingsToggleSoundOpenSupportAndAboutAndBackOpensTheExitPopup()
        {
            Returning(3);
            StartAndSettle();
            Tap("Settings");
            Assert.True(IsOpen("SettingsPopup"));
            // The sound-effects toggle turns their volume to 0.
            Tap("sfxToggle");
            Assert.Equal(0f, AudioManager.instance.sfxVolume);
            // The support button opens the help center; the back key, released, closes it in the
            // help center's LateUpdate.
            Tap("supportButton");
            Assert.True(ZDKUI.IsDisplayed);
            Host.Execute("key Escape");
            Assert.False(ZDKUI.IsDisplayed);
            Tap("aboutButton");
            Assert.True(IsOpen("AboutPopup"));
            Tap("CloseButton");
            // After the about popup closes, no popup is left open.
            Assert.Null(NewPopupService.Instance.activePopup);

            // Back with no popup on screen opens the exit popup.
            Host.Execute("key Escape");
            Host.Wait(0.5f);
            Assert.True(IsOpen("ExitPopup"));
        }

        [Fact]
        public void LinksGrantCoinsAndBoostersOpenTheShopAndSettingsAndBuyCoins()
        {
            Returning(3);
            StartAndSettle();
            int coins = Data.GetCoins();
            // The link's number is the coin amount: 150 coins, shown with the purchase success
            // popup.
            Sony.Deeplinks.Process("grantCoins-150");
            Host.Wait(1f);
            Assert.Equal(coins + 150, Data.GetCoins());
            Assert.True(IsOpen("PurchaseSuccessPopup"));
            Tap("CloseButton");
            // The last part is the count: two rainbow bubbles.
            Sony.Deeplinks.Process("grantBooster-rainbowBubble-2");
            Host.Wait(1f);
            Assert.Equal(2, Data.boosterInventory.GetQuantity(BoosterType.RainbowBubble));
            Tap("CloseButton");
            // With no count, one booster is granted.
            Sony.Deeplinks.Process("grantBooster-superFill");
            Host.Wait(1f);
            Assert.Equal(1, Data.boosterInventory.GetQuantity(BoosterType.SuperFill));
            Tap("CloseButton");
            Sony.Deeplinks.Process("showShop");
            Host.Wait(1f);
            Assert.True(IsOpen("CoinStorePopup"));
            Tap("CloseButton");
            // Payments are allowed so the in-app purchase link completes.
            UnityEngine.Purchasing.StoreController.Instance.HostAllowPayments(true);
            Sony.Deeplinks.Process("iap-coins_small-500");
            Host.Wait(1f);
            Assert.True(IsOpen("PurchaseSuccessPopup"));
            // 150 from the first link plus 500 from the purchase: 650 above the starting coins.
            Assert.Equal(coins + 650, Data.GetCoins());
            Tap("CloseButton");
            Sony.Deeplinks.Process("showSettings");
            Host.Wait(1f);
            Assert.True(IsOpen("SettingsPopup"));
        }

        [Fact]
        public void TheCurrentMissionIsAcceptedWithItsGoalShownAndItsGiverMarkedAndTheStarterShowsItsPopupWhosePlayPlaysTheNextLevel()
        {
            Returning(3);
            Host.Start("collection");
            Host.Wait(3f);
            // The mission popup's animator recorded isOn set to true.
            Assert.Contains("isOn=True", NewPopupService.Instance.GetPopup<AnimatorPopup>("MissionPopup").GetComponent<Animator>().history);
            var missions = UnityEngine.Object.FindObjectOfType<MissionService>();
            // With three levels done the current mission is FindBrainy.
            Assert.Equal("FindBrainy", missions.GetCurrentMissionInfo().missionId);
            Assert.True(GameObject.Find("MissionGoal").activeSelf);
            // The goal shows level 4, the next level, one past the stored index 2.
            Assert.Equal("4", GameObject.Find("GoalLevel").GetComponent<Text>().text);

            Tap("playButton");
            Assert.Equal("LannodexGameplay", SceneManager.GetActiveScene().name);
            // The popup's play starts level index 3, the goal's level.
            Assert.Equal(3, BaseGameInitializer.GetLevelConfiguration("levelIndex", 0));
        }

        [Fact]
        public void TheMissionPopupsPlayWaitsWhileTheMapPansToTheMissionGiver()
        {
            Host.Start("collection");
            Host.Wait(1f);
            // One second in, playing a level is still locked.
            Assert.True(InputLocker.IsLocked(InputLocker.Inputs.PLAY_LEVEL));
            // Tapped too early, play leaves the mission popup open and the scene unchanged.
            Tap("playButton");
            Assert.True(IsOpen("MissionPopup"));
            Assert.Equal("Collection", SceneManager.GetActiveScene().name);

            // After two more seconds the same tap loads the gameplay scene.
            Host.Wait(2f);
            Tap("playButton");
            Assert.Equal("LannodexGameplay", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void WinningTheMissionsLevelShowsTheMissionCompleteHudWhoseTapCompletesItAndTheNextMissionStarts()
        {
            Returning(4, p =>
            {
                p.smurfetteFtueLevelPlayed = true;
                p.currentMissionId = "FindBrainy";
                // A mission character not yet awarded sends the flow to the mission-complete step.
                p.missionNpcNotYetAwarded = "Brainy";
            });
            Host.Start("collection");
            Host.Wait(2f);
            Assert.Equal("Mission Complete", FlowState);
            Assert.True(GameObject.Find("MissionComplete").activeSelf);
            Tap("MissionCompleteButton");
            // GameObject.Find returns null for an inactive or destroyed object, so the HUD is
            // gone.
            Assert.Null(GameObject.Find("MissionComplete"));
            // Completing FindBrainy makes FindHefty current.
            Assert.Equal("FindHefty", UnityEngine.Object.FindObjectOfType<MissionService>().GetCurrentMissionInfo().missionId);
        }

        [Fact]
        public void TheMissionCompleteStepShowsOnceAtTheStartAfterTheWinThatRescuesTheMissionsCharacter()
        {
            // Without a character waiting to be awarded, there is no mission-complete step.
            Returning(3, p => { p.smurfetteFtueLevelPlayed = true; p.currentMissionId = "FindBrainy"; });
            Host.Start("collection");
            Host.Wait(3f);
            Assert.NotEqual("Mission Complete", FlowState);

            // Level 4 rescues Brainy.
            Host.Start("gameplay", "4");
            Tap("playButton");
            LannodexBubbleShooter shooter = UnityEngine.Object.FindObjectOfType<LannodexBubbleShooter>();
            // Aims by the color of the next bubble in the queue, and stops at game over or after
            // twelve shots.
            for (int shot = 0; shot < 12 && !shooter.isGameOver; shot++)
                Host.Shoot(shooter.bubbleQueue.bubbles.First().bubbleColorMask == BubbleColorMask.Blue ? 6 : 0, 1);
            // The relaunch reads the win that gameplay saved.
            Host.Boot(DataFolder);
            Host.Start("collection");
            Host.Wait(3f);
            Assert.Equal("Mission Complete", FlowState);
            // The icon shows the rescued character's sprite.
            Assert.Equal("BrainyBubble", GameObject.Find("CompleteIcon").GetComponent<Image>().sprite.name);
            Tap("MissionCompleteButton");

            // After its tap the step is not shown again at the next launch.
            Host.Boot(DataFolder);
            Host.Start("collection");
            Host.Wait(3f);
            Assert.NotEqual("Mission Complete", FlowState);
        }

        [Fact]
        public void TheMailboxAcceptsAFriendsHeartAndSendsOneBack()
        {
            FacebookUserAnnWithFriendBob();
            // Two requests from fb-2 to fb-1: req-1 sends a heart, req-2 asks for one.
            System.IO.File.WriteAllText(System.IO.Path.Combine(DataFolder, "facebook-requests.json"),
                "[ { \"id\": \"req-1\", \"from\": \"fb-2\", \"to\": \"fb-1\", \"data\": \"" + FbService.SendHeartData + "\", \"message\": \"A heart\" }," +
                "  { \"id\": \"req-2\", \"from\": \"fb-2\", \"to\": \"fb-1\", \"data\": \"" + FbService.AskForHeartData + "\", \"message\": \"A heart\" } ]");
            // Three hearts, so accepting the sent heart gives 4.
            Returning(3, p => p.hearts = 3);
            Host.Start(null);
            FbService.instance.Login(new[] { "public_profile", "user_friends" });
            StartAndSettle();
            Tap("Mail");
            Assert.True(IsOpen("MailboxPopup"));
            MailItem[] mail = UnityEngine.Object.FindObjectsOfType<MailItem>();
            Assert.Equal(2, mail.Length);
            // HostClick is expected to report true, meaning the click went through.
            Assert.True(mail[0].transform.Find("acceptButton").GetComponent<Button>().HostClick());
            Host.Wait(0.5f);
            Assert.Equal(4, Data.hearts);
            Assert.True(mail[1].transform.Find("sendButton").GetComponent<Button>().HostClick());
            Host.Wait(0.5f);
            // Both handled requests leave the file, and a new request goes to fb-2 for the heart
            // sent back.
            string requests = System.IO.File.ReadAllText(System.IO.Path.Combine(DataFolder, "facebook-requests.json"));
            Assert.DoesNotContain("req-1", requests);
            Assert.DoesNotContain("req-2", requests);
            Assert.Contains("\"to\": \"fb-2\"", requests);
        }

        [Fact]
        public void AskingFriendsForHeartsAndSendingOneBackPushToThoseFriends()
        {
            FacebookUserAnnWithFriendBob();
            System.IO.File.WriteAllText(System.IO.Path.Combine(DataFolder, "facebook-requests.json"),
                "[ { \"id\": \"req-1\", \"from\": \"fb-2\", \"to\": \"fb-1\", \"data\": \"" + FbService.AskForHeartData + "\", \"message\": \"A heart\" } ]");
            Returning(3, p => p.hearts = 3);
            Host.Start(null);
            // The friend's save, stored in the remote player store with a push id, is what lets
            // pushes reach that friend.
            LannodexPlayerData friend = LannodexSaveService.Instance.GetNewSave();
            friend.playerId = friend.facebookId = "fb-2";
            friend.swrveIds.Add("swrve-fb-2");
            LannodexDynamoDB.Instance.SavePlayer(null, friend);
            FbService.instance.Login(new[] { "public_profile", "user_friends" });
            StartAndSettle();
            // Pushes sent during start are cleared so only the ones below are counted.
            var pushes = SwrveComponent.Instance.SDK.pushes;
            pushes.Clear();

            Tap("HeartPlus");
            Tap("requestButton");
            // The push goes to the friend's push id and names the sender by first name.
            Assert.Equal(new[] { "swrve-fb-2 heart_requested from=Ann" }, pushes);
            Tap("CancelButton");
            Tap("Mail");
            Assert.True(UnityEngine.Object.FindObjectOfType<MailItem>().transform.Find("sendButton").GetComponent<Button>().HostClick());
            // Sending a heart from the mailbox pushes heart_sent to the same friend.
            Assert.Equal("swrve-fb-2 heart_sent from=Ann", pushes.Last());
        }

        [Fact]
        public void TheLeaderboardOpensAFriendsVillageReadOnlyAndBackReturnsHome()
        {
            FacebookUserAnnWithFriendBob();
            Returning(3);
            Host.Start(null);
            // Marks the age question answered, as the under-thirteen test does before its own
            // answer.
            PlayerPrefs.SetInt("Coppa_AgeSet", 1);
            LannodexPlayerData friend = LannodexSaveService.Instance.GetNewSave();
            friend.playerId = friend.facebookId = "fb-2";
            // Index 9, so the leaderboard row shows level 10.
            friend.highestLevelCompletedIndex = 9;
            friend.swrveIds.Add("swrve-fb-2");
            friend.placematPositions = new PlacematModel { npcs = new[] { new NpcPlacematData("Hefty", "Hefty", true, new Vector2(100f, 50f), "villageLocation") } };
            LannodexDynamoDB.Instance.SavePlayer(null, friend);
            FbService.instance.Login(new[] { "public_profile", "user_friends" });
            StartAndSettle();
            // Loads the friends' saves and waits for them before the leaderboard opens.
            LannodexSaveService.Instance.LoadAllFacebookFriendsData();
            Host.Wait(0.5f);

            Tap("Leaderboard");
            Assert.True(IsOpen("LeaderboardPopup"));
            Button bob = NewPopupService.Instance.GetPopup<LannodexLeaderboardPopup>("LeaderboardPopup").GetComponentsInChildren<Button>()
                .Single(b => b.GetComponentInChildren<Text>() != null && b.GetComponentInChildren<Text>().text.Contains("Bob Ray"));
            // The row reads rank, name, then level: the friend ranks first at level 10.
            Assert.Equal("1 Bob Ray 10", bob.GetComponentInChildren<Text>().text);
            Assert.True(bob.HostClick());
            Host.Wait(1f);
            Assert.True(IsOpen("LeaderboardUserInfoPopup"));
            Tap("collectionButton");
            Host.Wait(3f);
            // The user info popup's collection button opens the friend's village in its own scene.
            Assert.Equal("CollectionFriend", SceneManager.GetActiveScene().name);
            PlacematPresenter village = UnityEngine.Object.FindObjectOfType<PlacematPresenter>();
            Assert.Equal(new[] { "Hefty" }, village.GetPlacematNpcs().Select(n => n.npcId));
            // Only the friend's single placemat entry shows, and its characters cannot be
            // interacted with.
            Assert.False(village.AreNPCsInteractable);
            Tap("Back");
            Host.Wait(2f);
            // Back returns to the player's own collection.
            Assert.Equal("Collection", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void ThePlayerUnderThirteenDoesNotSeeTheLeaderboardButton()
        {
            Returning(3);
            Host.Start(null);
            PlayerPrefs.SetInt("Coppa_AgeSet", 1);
            PlayerPrefs.SetInt("Coppa_UnderThirteen", 1);
            StartAndSettle();
            // An under-thirteen player gets no tappable leaderboard button, so Host.Tap returns
            // false.
            Assert.False(Host.Tap("Leaderboard"));
            Assert.False(IsOpen("LeaderboardPopup"));
        }

        /// <summary>A returning player's collection, on the quest of that cohort with that many hours left.</summary>
        void StartOnQuest(string id, string cohort, int hoursLeft)
        {
            Returning(3, p =>
            {
                p.activePapaQuestId = id;
                p.activePapaQuestCohortName = cohort;
                // A negative hoursLeft gives an expiry already past.
                p.activePapaQuestExpiration = DateTimeOffset.UtcNow.AddHours(hoursLeft);
            });
            Host.Start("collection");
            Host.Wait(1f);
        }

        [Fact]
        public void AnExpiredQuestIsReplacedByTheNextOne()
        {
            // Expired an hour ago, the quest is replaced and the new one is in progress.
            StartOnQuest("pop_greens", "CONTROL", -1);
            Assert.NotEqual("pop_greens", Data.activePapaQuestId);
            Assert.True(PapaQuestService.instance.missionIsInProgress);
        }

        [Fact]
        public void AQuestOfAnotherCohortKeepsItsCohortThroughTheSaveMerge()
        {
            // The cohort "A" survives the merge of the stored save.
            StartOnQuest("pop_blues", "A", 24);
            Assert.Equal("A", Data.activePapaQuestCohortName);
            Assert.True(PapaQuestService.instance.missionIsInProgress);
        }

        [Fact]
        public void ACompletedQuestPopsItsRewardSequenceWhichGrantsTheRewardsAndANewDailyGiftReloadsTheScene()
        {
            Returning(3, p =>
            {
                p.activePapaQuestId = "pop_greens";
                p.activePapaQuestCohortName = "CONTROL";
                p.activePapaQuestExpiration = DateTimeOffset.UtcNow.AddDays(1);
                p.activePapaQuestPlayerHasSeen = true;
                // A seen quest with progress 30 is complete, so the flow shows its reward.
                p.activePapaQuestProgress = 30;
            });
            Host.Start("collection");
            Host.Wait(3f);
            for (int i = 0; i < 4 && !IsOpen("RewardsSequencePopup"); i++) Tap("CloseButton");
            Assert.Equal("Quest Reward", FlowState);
            Assert.True(IsOpen("RewardsSequencePopup"));
            // The rewards are not known here, so the check is only that coins, boosters or hearts
            // went up.
            int coins = Data.GetCoins();
            int boosters = Data.GetTotalBoosters();
            int hearts = Data.hearts + Data.extraHearts;
            Tap("collectButton");
            Host.Wait(3f);
            Assert.NotEqual("Quest Reward", FlowState);
            Assert.True(Data.GetCoins() > coins || Data.GetTotalBoosters() > boosters || Data.hearts + Data.extraHearts > hearts);

            for (int i = 0; i < 6 && FlowState != "Idle"; i++) Tap("CloseButton");
            Assert.Equal("Idle", FlowState);
            GameObject scene = GameObject.Find("CollectionController");
            // Setting the last gift to yesterday while the scene is open makes a new gift due.
            Data.dailyGiftStreak = 0;
            Data.dailyGiftLastTimeAwarded = DateTimeOffset.Now.AddDays(-1);
            Host.Wait(2f);
            Assert.Equal("Collection", SceneManager.GetActiveScene().name);
            // The same scene name with a new controller object shows the scene was reloaded.
            Assert.NotSame(scene, GameObject.Find("CollectionController"));
        }

        [Fact]
        public void AFinishedMiniMapEventWhoseRewardIsACharacterUnlocksItThroughTheUnlockDialogueGraph()
        {
            string events = System.IO.Path.Combine(DataFolder, "cdn", "MinimapEventDatabase.json");
            // Edits the data folder's event database so the forest event's reward becomes a
            // character.
            System.IO.File.WriteAllText(events, System.IO.File.ReadAllText(events).Replace("MinimapReward_Forest", "Gold_Hefty"));
            // Progress 5 on the forest event counts as finished.
            Returning(3, p => { p.activeMinimapEventId = "forest"; p.activeMinimapEventProgress = 5; });
            StartAndSettle();
            Assert.Contains("Hefty", Data.unlockedNPCs);
            Assert.Contains("forest", Data.minimapEventsPlayed);
            string dialogue = GameObject.Find("NpcUnlockDialogue").GetComponent<PlayMakerFSM>().FsmVariables.FindFsmString("unlockNPCDialog").Value;
            // The unlock dialogue's state machine holds an id that the cinematic database knows.
            Assert.NotNull(Resources.Load<CinematicDatabase>("CinematicDatabase").GetCinematicData(dialogue));
        }

        [Theory]
        [InlineData(1, 1, 2)] // claimed yesterday: the streak goes on
        [InlineData(3, 5, 1)] // a missed day: the streak restarts, and the sync keeps the restart
        public void TheDailyGiftGivesTheDaysBoxOnceADayAndItsClaimIsSaved(int daysSinceClaim, int streak, int newStreak)
        {
            // Overrides the gift defaults Returning sets, since the extra setup runs after them.
            Returning(3, p => { p.dailyGiftStreak = streak; p.dailyGiftLastTimeAwarded = DateTimeOffset.Now.AddDays(-daysSinceClaim); });
            Host.Start("collection");
            Host.Wait(3f);
            for (int i = 0; i < 4 && !IsOpen("RewardsSequencePopup"); i++) Tap("CloseButton");
            Assert.Equal("Daily Gift", FlowState);
            int coins = Data.GetCoins();
            int boosters = Data.GetTotalBoosters();
            Tap("collectButton");
            // The gift may be coins, boosters or unlimited hearts, so any one of them rising
            // passes.
            Assert.True(Data.GetCoins() > coins || Data.GetTotalBoosters() > boosters || Data.unlimitedHeartsBoosterEndTime > DateTimeOffset.Now);
            Host.Wait(1f);
            Assert.Equal(newStreak, Data.dailyGiftStreak);
            // After the claim, no gift day is due.
            Assert.Null(Data.GetDailyGiftDay());

            // After a relaunch the saved streak stands.
            Host.Boot(DataFolder);
            StartAndSettle();
            Assert.Equal(newStreak, Data.dailyGiftStreak);
        }

        [Fact]
        public void TheMissionPanesChallengeOpensItsLeaderboardWhosePlayStartsAChallengeLevel()
        {
            // Fourteen levels done, so the challenge is available.
            Returning(14);
            StartAndSettle();
            Tap("MissionTab");
            Tap("ChallengePlay");
            Assert.True(IsOpen("HeftysChallengeLeaderboardPopup"));
            Tap("playButton");
            Host.Wait(1f);
            Assert.Equal("LannodexGameplay", SceneManager.GetActiveScene().name);
            // A challenge level runs as an infinity level, and the level label says Challenge.
            Assert.True(BaseGameInitializer.GetLevelConfiguration("isInfinity", false));
            Assert.Equal("Challenge", GameObject.Find("levelText").GetComponent<Text>().text);
        }

        /// <summary>Ann (fb-1), who has a friend Bob (fb-2), is the Facebook user on this device.</summary>
        void FacebookUserAnnWithFriendBob()
        {
            // The signed-in user fb-1 with one friend, fb-2; without this file a sign-in fails, as
            // the store test shows.
            System.IO.File.WriteAllText(System.IO.Path.Combine(DataFolder, "facebook-user.json"),
                "{ \"id\": \"fb-1\", \"first_name\": \"Ann\", \"last_name\": \"Lee\", \"friends\": [ { \"id\": \"fb-2\", \"name\": \"Bob Ray\" } ] }");
        }

        /// <summary>A player after level five, with a Facebook user on the device, starts and closes the popups up to the Facebook prompt.</summary>
        void StartAtTheFacebookPrompt()
        {
            FacebookUserAnnWithFriendBob();
            Returning(5);
            Host.Start("collection");
            Host.Wait(3f);
            // Up to four closes, stopping once the flow reaches the Facebook step.
            for (int i = 0; i < 4 && FlowState != "Facebook"; i++) Tap("CloseButton");
        }

        [Fact]
        public void AfterLevelFiveTheFacebookPromptConnectsAndTheConnectLinkRewardsTheLogin()
        {
            StartAtTheFacebookPrompt();
            Assert.True(IsOpen("FacebookConnectPopup"));
            Tap("CancelButton");
            // Cancelling the prompt leaves the player signed out.
            Assert.False(FbService.instance.IsLoggedIn);

            int coins = Data.GetCoins();
            // The link signs in and adds the 50 coins its number names.
            Sony.Deeplinks.Process("connectFacebook-50");
            Host.Wait(2f);
            Assert.True(FbService.instance.IsLoggedIn);
            Assert.Equal(coins + 50, Data.GetCoins());
        }

        [Fact]
        public void TheFacebookSignInFromThePromptLastsToTheNextLaunchWithOneSave()
        {
            StartAtTheFacebookPrompt();
            Tap("ConfirmButton");
            Host.Wait(3f);

            Host.Boot(DataFolder);
            StartAndSettle();
            Assert.True(FbService.instance.IsLoggedIn);
            Assert.Equal("Bob Ray", FbService.instance.Friends["fb-2"]);
            Assert.Equal("fb-1", Data.facebookId);
            // The save is named after the signed-in id, and no other save file remains.
            Assert.Equal(new[] { "save_fb-1.json" }, System.IO.Directory.GetFiles(DataFolder, "save_*").Select(System.IO.Path.GetFileName));
        }

        [Fact]
        public void AfterTheLastLevelTheAllLevelsCompletedPopupShowsAndPlayIsOff()
        {
            Returning(3);
            // Starting with no scene loads the data so it can be edited and saved before the
            // collection scene starts.
            Host.Start(null);
            // The stored index is the last level's, MaxLevelNumber - 1.
            Data.highestLevelCompletedIndex = Data.lastLevelCompleted = MaxPlayableLevel.MaxLevelNumber - 1;
            LannodexSaveService.Instance.Save();
            Host.Start("collection");
            Host.Wait(3f);
            for (int i = 0; i < 5 && FlowState != "All Levels Completed"; i++) Tap("CloseButton");
            Assert.True(IsOpen("AllLevelsCompletedPopup"));
            // The popup's flag is saved so it is shown once.
            Assert.True(Data.allLevelsCompletedPopupShown);
            Tap("CloseButton");
            // Play can no longer be tapped, so Host.Tap returns false.
            Assert.False(Host.Tap("Play"));
        }
    }
}

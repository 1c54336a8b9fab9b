/*
 * Builds a popup service over a new canvas for each test, fetches popups by key and opens them
 * through the service, then checks their texts, images, visibility and events, tapping buttons by
 * name. The service keeps one active popup. OpenAndCloseOthers replaces that popup, while
 * OpenAndGoToFrontOfQueue sets the interrupted popup aside and reopens it once the interrupter
 * closes. Opens, closes and outros finish within half a second of game time, so most tests wait
 * 0.5 s before asserting. Event handlers are attached before any button is tapped.
 */
using System;
using System.Linq;
using Example;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Lannodex.Tests
{
    /// <summary>Popups opened through the scene's popup service, with the prefabs the example builds; buttons are tapped by name.</summary>
    public class PopupTests : World
    {
        /// <summary>
        /// xUnit creates a new instance for each fact, so every test gets its own canvas and
        /// service.
        /// </summary>
        readonly NewPopupService m_popups;

        public PopupTests()
        {
            Host.Start(null);
            m_popups = PopupPrefabs.Service(Build.Object("Canvas").transform);
        }

        /// <summary>
        /// Fetches by key, opens the popup as the only one and waits 0.5 s so its opening
        /// transition has ended before the caller reads or taps it; T must match the type the key
        /// resolves to.
        /// </summary>
        T Open<T>(string key) where T : AnimatorPopup
        {
            T popup = m_popups.GetPopup<T>(key);
            m_popups.OpenAndCloseOthers(popup);
            Host.Wait(0.5f);
            return popup;
        }

        /// <summary>
        /// Transform.Find takes a child name or a slash-separated path and returns null for a
        /// missing part, so a wrong name ends in a NullReferenceException rather than an assertion
        /// failure.
        /// </summary>
        static string TextOf(Component popup, string part) { return popup.transform.Find(part).GetComponent<Text>().text; }

        [Fact]
        public void TheServiceOpensOnePopupQueuesTheOneItInterruptsAndShowsItWhenTheOtherCloses()
        {
            // An unknown key yields null instead of throwing.
            Assert.Null(m_popups.GetPopup<ExitPopup>("NoSuchPopup"));
            ExitPopup exit = m_popups.GetPopup<ExitPopup>("ExitPopup");
            m_popups.OpenAndCloseOthers(exit);
            Assert.Same(exit, m_popups.activePopup);
            // One frame after opening, the popup is mid-transition; half a second later the
            // transition has ended.
            Host.Wait(Host.FrameTime);
            Assert.True(m_popups.isTransitioning);
            Host.Wait(0.5f);
            Assert.False(m_popups.isTransitioning);

            ExtraClosePopup failed = m_popups.GetPopup<ExtraClosePopup>("PurchaseFailPopup");
            // The interrupter becomes active at once and switches exit off, but exit's object is
            // deactivated only after its outro has had 0.5 s.
            m_popups.OpenAndGoToFrontOfQueue(failed);
            Assert.Same(failed, m_popups.activePopup);
            Assert.False(exit.isOn);
            Host.Wait(0.5f);
            Assert.False(exit.gameObject.activeSelf);
            // While the interrupter plays its outro there is no active popup; only after that wait
            // is the set-aside exit popup reopened and switched back on.
            m_popups.ClosePopup(failed);
            Assert.Null(m_popups.activePopup);
            Host.Wait(0.5f);
            Assert.Same(exit, m_popups.activePopup);
            Assert.True(exit.isOn);

            MissionPopup mission = m_popups.GetPopup<MissionPopup>("MissionPopup");
            // This call turns exit off without setting it aside, and CloseAllPopups then leaves
            // neither object active.
            m_popups.OpenAndCloseOthers(mission);
            Assert.False(exit.isOn);
            m_popups.CloseAllPopups();
            Host.Wait(0.5f);
            Assert.Null(m_popups.activePopup);
            Assert.False(mission.gameObject.activeSelf || exit.gameObject.activeSelf);
        }

        [Fact]
        public void NoHeartsPopupShowsTheHeartTimerAndConfirmsOrCancels()
        {
            NoHeartsPopup popup = m_popups.GetPopup<NoHeartsPopup>("NoHeartsPopup");
            // The timer delegate and coin count are set before opening, and the texts read after
            // the wait show "12:34" and "75" exactly as given.
            popup.prettyHeartTimerDelegate = () => "12:34";
            popup.playerCoinCount = 75;
            int confirmed = 0, cancelled = 0;
            popup.ConfirmEvent += () => confirmed++;
            popup.CancelEvent += () => cancelled++;
            m_popups.OpenAndCloseOthers(popup);
            Host.Wait(0.5f);
            Assert.Equal("12:34", TextOf(popup, "heartTimerText"));
            Assert.Equal("75", TextOf(popup, "playerCoinText"));
            Host.Tap("ConfirmButton");
            Host.Tap("CancelButton");
            // Each tap raises its own event exactly once, giving (1, 1).
            Assert.Equal((1, 1), (confirmed, cancelled));
        }

        [Fact]
        public void NewBoosterUnlockedPopupShowsTheBooster()
        {
            NewBoosterUnlockedPopup popup = Open<NewBoosterUnlockedPopup>("NewBoosterUnlockedPopup");
            // UpdateInfo runs after the popup is open and fills the name, description and sprite
            // from the SuperFill booster.
            popup.UpdateInfo(BoosterType.SuperFill);
            Assert.Equal("Super Fill", TextOf(popup, "boosterText"));
            Assert.Equal("Fills the super meter.", TextOf(popup, "boosterDescriptionText"));
            Assert.Equal("superFillBoosterSprite", popup.transform.Find("boosterImage").GetComponent<Image>().sprite.name);
        }

        [Fact]
        public void MissionTallyPopupShowsTheLevelItsRewardAndTheBadgeAndItsButtonsAct()
        {
            // A quest service object is placed in the scene before the view model is built.
            new GameObject("Quests").AddComponent<PapaQuestService>();
            var reward = new RewardData { boosters = { new BoosterTouple(BoosterType.Aimline, 2, null, "Aimline") } };
            string done = "";
            MissionTallyPopupView popup = m_popups.GetPopup<MissionTallyPopupView>("MissionTallyPopup");
            // Level 5 becomes the header "Level 5 complete!" and the reward of two Aimline
            // boosters shows as quantity "2" with the "Aimline" sprite; each callback appends a
            // word to done so the order of taps can be checked.
            popup.ViewModel = new MissionTallyPopupViewModel(5, false, 3, reward, Resources.Load<IconDatabase>("IconDatabase"),
                () => done += "collection ", () => done += "share ", () => done += "next ");
            m_popups.OpenAndCloseOthers(popup);
            // This popup gets 1.5 s, not the usual 0.5 s, before its texts are read.
            Host.Wait(1.5f);
            Assert.Equal("Level 5 complete!", TextOf(popup, "subHeaderText"));
            Assert.Equal("2", TextOf(popup, "levelBonusQty"));
            Assert.Equal("Aimline", popup.transform.Find("levelBonusImage").GetComponent<Image>().sprite.name);
            Assert.True(popup.transform.Find("alertBadgeObject").gameObject.activeSelf);
            // Host.Tap returns false when the named button cannot be tapped.
            Assert.False(Host.Tap("collectButton"));   // no character rescued: home, share and play
            Host.Tap("playButton");
            Host.Tap("shareButton");
            Host.Tap("CloseButton");
            // The taps go play, share, close and the string reads "next share collection ", so
            // CloseButton invokes the first callback, the one that appends "collection".
            Assert.Equal("next share collection ", done);
        }

        [Fact]
        public void QuestVictoryPopupRaisesItsMeterFromBeforeTheLevelToNowThenClosesItself()
        {
            // The quest asks for 20, which is the denominator of the progress text and the scale
            // of the meter.
            ActivePapaQuest.quest = new PapaQuestData { ID = "pop_reds", amount = 20, questIcon = "Aimline", rewardIcon = "CoinsSingle" };
            new GameObject("Quests").AddComponent<PapaQuestService>().Set("m_iconDatabase", Resources.Load<IconDatabase>("IconDatabase"));
            PapaQuestVictoryFlowPopup popup = m_popups.GetPopup<PapaQuestVictoryFlowPopup>("PapaQuestVictoryFlowPopup");
            // Progress before the level is 4 and the quest holds 10, so the meter runs from 4/20 =
            // 0.2 to 10/20 = 0.5.
            popup.PopulateData(new ActivePapaQuest("pop_reds", "CONTROL", DateTimeOffset.UtcNow.AddDays(1), null, 10, 0, true, false), 4, false);
            bool closed = false;
            // The handler records the close and also hands the popup to the service to be closed.
            popup.CloseEvent += () => { closed = true; m_popups.ClosePopup(popup); };
            m_popups.OpenAndCloseOthers(popup);
            // A single frame shows the meter's starting value before the animation moves it.
            EngineHost.Step(Host.FrameTime);
            Image fill = popup.transform.Find("progressMeter/Fill").GetComponent<Image>();
            Assert.Equal(0.2f, fill.fillAmount, 3);
            Assert.Equal("4/20", TextOf(popup, "progressText"));
            Host.Wait(1f);
            Assert.Equal(0.5f, fill.fillAmount, 3);
            Assert.Equal("10/20", TextOf(popup, "progressText"));
            // After one second the meter has reached 10/20 but the popup is still open; it closes
            // itself during the next second.
            Assert.False(closed);
            Host.Wait(1f);
            Assert.True(closed);
        }

        [Fact]
        public void FtuePopupsShowTheirPanelsAndClose()
        {
            FtueOnePanelPopup panel = m_popups.GetPopup<FtueOnePanelPopup>("FtueOnePanelPopup");
            // InitPopup fills the panel text even though this popup was never opened through the
            // service.
            panel.InitPopup(new Ftue { name = "FTUE_Second_Chance" });
            Assert.Equal("Out of bubbles? Buy a few more!", TextOf(panel, "PanelText"));
            FtueStoreMivilinPopUp store = Open<FtueStoreMivilinPopUp>("FtueStoreMivilinPopUp");
            bool closed = false;
            store.CloseEvent += () => closed = true;
            // The okay button raises CloseEvent immediately, with no wait after the tap.
            Host.Tap("okayButton");
            Assert.True(closed);
        }

        [Fact]
        public void ExitExtraCloseMissionAndDimPopupsDoWhatTheirButtonsAndOutrosSay()
        {
            ExitPopup exit = Open<ExitPopup>("ExitPopup");
            // Each handler appends a word, so the final string records which handlers ran and in
            // what order.
            string said = "";
            exit.ConfirmEvent += () => said += "quit ";
            exit.CancelEvent += () => said += "stay ";
            Host.Tap("ConfirmButton");
            Host.Tap("CancelButton");

            ExtraClosePopup failed = Open<ExtraClosePopup>("PurchaseFailPopup");
            failed.CloseEvent += () => said += "closed ";
            // Both close buttons raise the same CloseEvent, hence "closed" twice.
            Host.Tap("closeButtons0");
            Host.Tap("closeButtons1");

            MissionPopup mission = Open<MissionPopup>("MissionPopup");
            mission.PlayEvent += () => said += "play ";
            Host.Tap("playButton");
            Assert.Equal("quit stay closed closed play ", said);

            DimPopup dim = Open<DimPopup>("DimPopup");
            // Right after ClosePopup, with no wait, the dim popup is already off and playing its
            // outro.
            m_popups.ClosePopup(dim);
            Assert.False(dim.isOn);
            Assert.True(dim.isTransitioningOut);
        }
    
        [Fact]
        public void TheInputLockBlocksTheInputsItDoesNotAllowUntilReset()
        {
            // The booster button is built under an inactive parent that is activated afterwards;
            // Unity runs no Awake or OnEnable on components under an inactive object until it
            // becomes active.
            GameObject hud = Build.Object("Boosters");
            hud.SetActive(false);
            BoosterButton booster = PopupPrefabs.BoosterButton(hud.transform, "Booster");
            hud.SetActive(true);
            int clicks = 0;
            booster.Clicked += () => clicks++;
            // With only PLAY_LEVEL allowed, the booster tap is dropped and clicks stays 0 until
            // InputLocker.Reset lifts the restriction.
            InputLocker.allowedInputs = InputLocker.Inputs.PLAY_LEVEL;
            Host.Tap("Booster");
            Assert.Equal(0, clicks);
            InputLocker.Reset();
            Host.Tap("Booster");
            Assert.Equal(1, clicks);
        }
    }
}

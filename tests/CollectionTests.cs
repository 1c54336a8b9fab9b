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
        static LannodexPlayerData Data { get { return LannodexSaveService.Instance.playerData; } }
        static string FlowState { get { return GameObject.Find("CollectionController").GetComponent<PlayMakerFSM>().ActiveStateName; } }
        static bool IsOpen(string popup) { return NewPopupService.Instance.GetPopup<AnimatorPopup>(popup).isOn; }

        static void Tap(string name)
        {
            Assert.True(Host.Tap(name), "nothing to tap named " + name);
            Host.Wait(1f);
        }

        /// <summary>A player who has played: levels done, the play-button tutorial and the first coins behind them.</summary>
        void Returning(int levelsDone, Action<LannodexPlayerData> more = null)
        {
            SaveBeforeStart(p =>
            {
                p.highestLevelCompletedIndex = p.lastLevelCompleted = levelsDone - 1;
                p.completedFtues.Add("lannodex_initial_ftue_play_button");
                p.completedFtues.Add("INITIAL_LOCATION_FTUE");
                p.heartReplenishStartTime = DateTimeOffset.Now;
                more?.Invoke(p);
            });
        }

        /// <summary>Starts the scene and closes the popups its flow opens until it idles.</summary>
        static void StartAndSettle()
        {
            Host.Start("collection");
            Host.Wait(3f);
            for (int i = 0; i < 8 && FlowState != "Idle"; i++)
            {
                Host.Tap("CloseButton");
                Host.Wait(1f);
            }
            Assert.Equal("Idle", FlowState);
        }

        [Fact]
        public void ANewPlayerGetsTheFirstCoinsOnceTheMissionAndThePlacematAndThePlayButtonTutorial()
        {
            Host.Start("collection");
            Host.Wait(3f);
            Assert.Equal(200, Data.GetCoins());
            Assert.Contains(LannodexSaveService.Instance.playerData.placematPositions.npcs, n => n.npcId == "Papa");
            Assert.Equal("FindSmurfette", UnityEngine.Object.FindObjectOfType<MissionService>().GetCurrentMissionInfo().missionId);
            for (int i = 0; i < 4 && FlowState != "Play Button Tutorial"; i++) Tap("CloseButton");
            Assert.Equal("Play Button Tutorial", FlowState);
            Assert.True(IsOpen("PressPlayFTUE"));
            Assert.Equal(InputLocker.Inputs.PLAY_LEVEL, InputLocker.allowedInputs);
            Assert.NotNull(GameObject.Find("PlayButtonArrow(Clone)"));

            Host.Start("collection");
            Host.Wait(3f);
            Assert.Equal(200, Data.GetCoins());
        }

        [Fact]
        public void PlayStartsTheNextLevelAndWithoutHeartsOffersARefillThatThePlusButtonAlsoBuys()
        {
            Returning(3, p => { p.hearts = 0; p.coinTransactions["gift"] = 500; });
            StartAndSettle();
            Tap("Play");
            Assert.True(IsOpen("NoHeartsPopup"));
            Tap("CancelButton");
            Tap("HeartPlus");
            Assert.True(IsOpen("BuyHeartRefillPopup"));
            int coins = Data.GetCoins();
            Tap("ConfirmButton");
            Assert.Equal(5, Data.hearts);
            Assert.Equal(coins - GameConstants.GetInt("HEART_COST"), Data.GetCoins());

            Tap("Play");
            Host.Wait(1f);
            Assert.Equal("LannodexGameplay", SceneManager.GetActiveScene().name);
            Assert.Equal(3, BaseGameInitializer.GetLevelConfiguration("levelIndex", 0));
        }

        [Fact]
        public void TheArrowsSwitchTheLocationWithAFadeAndThePlacematFollows()
        {
            Returning(8);
            StartAndSettle();
            Tap("LocationRight");
            Host.Wait(2f);
            Assert.Equal("forestLocation", Data.CurrentCollectionLocationId);
            Assert.Equal("forestLocation", UnityEngine.Object.FindObjectOfType<PlacematPresenter>().CurrentLocationId);
            Assert.Equal("Idle", FlowState);
            Tap("LocationLeft");
            Host.Wait(2f);
            Assert.Equal("villageLocation", Data.CurrentCollectionLocationId);
        }

        static PlacematModel Model { get { return UnityEngine.Object.FindObjectOfType<PlacematPresenter>().Model; } }

        [Fact]
        public void PanesPlaceACollectedCharacterBuyAndPlaceADecorationAndSwitchTheLocation()
        {
            Returning(8, p =>
            {
                p.coinTransactions["gift"] = 500;
                p.placematPositions = new PlacematModel { npcs = new[]
                {
                    new NpcPlacematData("Papa", "Papa", true, Vector2.zero, "villageLocation"),
                    new NpcPlacematData("Brainy", "Brainy", true, Vector2.zero, "INVENTORY"),
                } };
            });
            StartAndSettle();
            Tap("LannodexTab");
            Tap("Brainy");
            Host.Wait(3f);
            Assert.Equal("villageLocation", Model.npcs.Single(n => n.npcId == "Brainy").location);

            Tap("DecorationsTab");
            int coins = Data.GetCoins();
            Tap("Mushroom");
            Host.Wait(3f);
            Assert.Equal(coins - 100, Data.GetCoins());
            Assert.Contains(Model.npcs, n => n.npcId == "Mushroom" && n.location == "villageLocation");

            Tap("LocationsTab");
            Tap("forestLocation");
            Host.Wait(2f);
            Assert.Equal("forestLocation", Data.CurrentCollectionLocationId);
        }
    }
}

/*
 * Checks the placemat scene's layout, dragging, carrying, idle animation and pinch zoom, and the
 * collection scene's opening pan to the mission giver. The helpers fetch the presenter again on
 * each call. Npc finds a character by unique id with Single, so a missing or duplicated id fails.
 * Shown returns the ids sorted, so the comparisons ignore display order. Positions are checked as
 * anchored positions in the placemat's map space, and draw order is checked through sibling
 * indices.
 */
using System.IO;
using System.Linq;
using Example;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;
using Xunit;
using Host = Example.Host;

namespace Lannodex.Tests
{
    /// <summary>The placemat scene: the game's PlacematTester lays out its model; the collection scene pans it to the mission giver.</summary>
    public class PlacematTests : World
    {
        static PlacematPresenter Placemat { get { return Object.FindObjectOfType<PlacematPresenter>(); } }

        static PlacematNpc Npc(string uniqueId) { return Placemat.GetPlacematNpcs().Single(n => n.uniqueNpcId == uniqueId); }

        static string[] Shown() { return Placemat.GetPlacematNpcs().Select(n => n.uniqueNpcId).OrderBy(id => id).ToArray(); }

        [Fact]
        public void TheModelIsLaidOutForTheCurrentLocationWithTheLowerCharactersInFront()
        {
            Host.Start("placemat");
            // The five characters of the starting model are shown, with brainy at (400, 300).
            Assert.Equal(new[] { "brainy-1", "clumsy-1", "hefty-1", "mushroom-1", "papa-1" }, Shown());
            Assert.Equal(new Vector2(400f, 300f), Npc("brainy-1").rectTransform.anchoredPosition);
            // A higher sibling index is drawn later, over the earlier siblings.
            Assert.True(Npc("clumsy-1").transform.GetSiblingIndex() > Npc("papa-1").transform.GetSiblingIndex());
            Assert.NotNull(Npc("papa-1").character);

            // Past thirty characters in the shown location, the next one is put away.
            var many = PlacematScene.Model().npcs.Concat(Enumerable.Range(2, 26).Select(i => new NpcPlacematData("mushroom-" + i, "Mushroom", false, new Vector2(i * 40f, -1200f), "villageLocation")));
            // The tester's model is replaced through its private field and pushed to the presenter
            // again.
            Object.FindObjectOfType<PlacematTester>().Set("m_model", new PlacematModel { npcs = many.ToArray() }).SendModelToPresenter();
            Assert.Equal(30, Shown().Length);
            // The last added mushroom is the one moved to INVENTORY.
            Assert.Equal("INVENTORY", Placemat.Model.npcs.Single(n => n.uniqueNpcId == "mushroom-27").location);
        }

        [Fact]
        public void ADroppedCharacterStaysInBoundsPushesItsNeighboursAwayAndTheLayoutIsSaved()
        {
            Host.Start("placemat");
            Assert.True(Host.Drag("papa-1", 350f, 250f));
            Host.Wait(3f);
            Vector2 papa = Npc("papa-1").rectTransform.anchoredPosition, brainy = Npc("brainy-1").rectTransform.anchoredPosition;
            Assert.Equal(new Vector2(350f, 250f), papa);
            // Brainy's offset from papa is scaled by the half-axes 225 and 165. A value of at
            // least 1 puts brainy on or outside that ellipse, for example an offset of (225, 0)
            // gives exactly 1.
            float x = (brainy.x - papa.x) / 225f, y = (brainy.y - papa.y) / 165f;
            Assert.True(x * x + y * y >= 1f);
            Assert.True(Npc("brainy-1").transform.GetSiblingIndex() < Npc("papa-1").transform.GetSiblingIndex());

            Assert.True(Host.Drag("clumsy-1", 5000f, 0f));
            // A drag far past the right edge stops at half the map width minus 150.
            Assert.Equal(PlacematScene.MapSize.x / 2f - 150f, Npc("clumsy-1").rectTransform.anchoredPosition.x);

            // Quitting writes the save, which then holds papa's x of 350.
            EngineHost.ApplicationQuit();
            string save = File.ReadAllText(Path.Combine(DataFolder, "save_" + LannodexSaveService.Instance.userId + ".json"));
            Assert.Contains("\"x\": 350.0", save);
        }

        [Fact]
        public void CarryingACharacterDrawsItOnTopAndTiltsIt()
        {
            Host.Start("placemat");
            PlacematNpc hefty = Npc("hefty-1");
            // A pointer with a 10-unit horizontal delta is fed straight into the character's
            // handlers, with no input system involved.
            var pointer = new UnityEngine.EventSystems.PointerEventData(null) { delta = new Vector2(10f, 0f) };
            hefty.OnPointerDown(pointer);
            hefty.OnDrag(pointer);
            EngineHost.Step(Host.FrameTime);
            // After one frame the carried character sits at z -5 and is marked as picked up;
            // releasing the pointer clears that mark.
            Assert.Equal(-5f, hefty.transform.localPosition.z);
            Assert.True(hefty.character.pickedUp);
            hefty.OnPointerUp(pointer);
            Assert.False(hefty.character.pickedUp);
        }

        [Fact]
        public void TheCollectionsStartPansToTheMissionGiverInTheShownLocationWithInputLockedMeanwhile()
        {
            Host.Start("collection");
            PlayMakerFSM flow = GameObject.Find("CollectionController").GetComponent<PlayMakerFSM>();
            // Steps at most 90 frames until the controller's state machine reaches the pan, which
            // keeps the test from hanging.
            for (int i = 0; i < 90 && flow.ActiveStateName != "Pan To Mission Giver"; i++) EngineHost.Step(Host.FrameTime);
            // All input is locked while the camera pans.
            Assert.Equal(InputLocker.Inputs.NONE, InputLocker.allowedInputs);
            Host.Wait(3f);
            Vector3 viewport = Camera.main.WorldToViewportPoint(Npc("Papa").transform.position);
            // After the pan, Papa sits at the horizontal centre of the view and about a third of
            // the way up, and play, boost and other input are allowed again.
            Assert.InRange(viewport.x, 0.495f, 0.505f);
            Assert.InRange(viewport.y, 0.345f, 0.355f);
            Assert.Equal(InputLocker.Inputs.OTHER | InputLocker.Inputs.PLAY_LEVEL | InputLocker.Inputs.BOOST, InputLocker.allowedInputs);
        }

        [Fact]
        public void TheCollectionsStartGoesOnWithoutPanningWhenTheMissionGiverIsInAnotherLocation()
        {
            // The saved model puts Papa in forestLocation, so the collection scene starts with no
            // mission giver in the shown location.
            SaveBeforeStart(p =>
            {
                p.highestLevelCompletedIndex = p.lastLevelCompleted = 2;
                p.completedFtues.Add("INITIAL_LOCATION_FTUE");
                p.placematPositions = new PlacematModel { npcs = new[] { new NpcPlacematData("Papa", "Papa", true, new Vector2(1000f, 900f), "forestLocation") } };
            });
            Host.Start("collection");
            Host.Wait(3f);
            Assert.NotEqual("Pan To Mission Giver", GameObject.Find("CollectionController").GetComponent<PlayMakerFSM>().ActiveStateName);
            var scroll = Placemat.GetComponent<UnityEngine.UI.ScrollRect>();
            // With no pan, the scroll view stays centred at (0.5, 0.5).
            Assert.Equal(new Vector2(0.5f, 0.5f), new Vector2(scroll.horizontalNormalizedPosition, scroll.verticalNormalizedPosition));
        }

        [Fact]
        public void AnimatedCharactersRotateTheirIdlesByWeightAndReactWithTheirOccasionalClip()
        {
            Host.Start("placemat");
            CollectNpcGraphicController papa = null;
            // The graphic arrives through the callback, so papa stays null until the load finishes
            // during the wait.
            new CollectionNpcGraphicLoader(Placemat).GetGraphicInstance("Papa", MivilinDatabase.Instance.GetAnimData("Papa").Value, loaded => papa = loaded);
            Host.Wait(0.5f);
            Assert.NotNull(papa);
            Spine.AnimationState state = papa.GetComponent<Spine.Unity.SkeletonGraphic>().AnimationState;
            papa.PlayLoopingAnimation("Idle");
            // A fixed seed makes the idle choices repeat from run to run.
            Random.InitState(3);
            var played = new System.Collections.Generic.List<string>();
            for (int i = 0; i < 40; i++)
            {
                Host.Wait(0.5f);
                played.Add(papa.GetCurrentAnimationName());
            }
            Assert.Contains("Idle", played);
            Assert.Contains("Idle2", played);
            // Forty samples half a second apart see both idles, with Idle more often than Idle2.
            Assert.True(played.Count(c => c == "Idle") > played.Count(c => c == "Idle2"));

            papa.Hit();
            // Hit switches to Wave at once, and papa is back on Idle after 1.5 seconds.
            Assert.Equal("Wave", papa.GetCurrentAnimationName());
            Host.Wait(1.5f);
            Assert.Equal("Idle", papa.GetCurrentAnimationName());
        }

        [Fact]
        public void PinchingZoomsTheMapWithinItsLimitsAndLeavingForALevelHalvesTheZoomAndRecentresTheMap()
        {
            Host.Start("placemat");
            var zoom = Object.FindObjectOfType<PinchToZoom>();
            Host.Pinch(1.5f);
            Host.Wait(2f);
            // A pinch of 1.5 gives a target scale between 1.05 and 3, and the content's actual
            // scale follows it within the same range.
            Assert.InRange(zoom.targetScale, 1.05f, 3f);
            Assert.InRange(Placemat.GetComponent<UnityEngine.UI.ScrollRect>().content.localScale.x, 1.05f, 3f);
            Host.Pinch(20f);
            // A pinch of 20 is clamped to the upper limit of 3.
            Assert.Equal(3f, zoom.targetScale);

            var scroll = Placemat.GetComponent<UnityEngine.UI.ScrollRect>();
            scroll.horizontalNormalizedPosition = 0.9f;
            Assert.True(GameObject.Find("Play").GetComponent<UnityEngine.UI.Button>().HostClick());
            // Pressing Play halves the zoom from 3 to 1.5 and moves the horizontal scroll from 0.9
            // back toward the centre.
            Assert.Equal(1.5f, zoom.targetScale);
            Assert.InRange(scroll.horizontalNormalizedPosition, 0.5f, 0.899f);
        }
    }
}

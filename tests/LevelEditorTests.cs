/*
 * Drives the level editor scene through its brush buttons and board clicks, checks what each click
 * leaves on the editor's board, then follows the editor's test play into the game. The helpers
 * look the editor up again on every access, so after each Host.Start they see whichever
 * LevelEditor is live, and every helper use depends on an editor scene having been started first.
 * Pick taps a named brush into the left or right slot, and Paint clicks a board cell with the
 * matching button. Both assert that the host accepted the input, so a missing brush or an ignored
 * click fails at that step.
 */
using System.Linq;
using Example;
using QuameVio.BubbleShooter;
using QuameVio.BubbleShooter.LevelEditor;
using QuameVio.Lannodex;
using QuameVio.Lannodex.Bubbles;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Host = Example.Host;

namespace Lannodex.Tests
{
    /// <summary>The level editor scene: brushes paint the board, and the test game plays the painted level.</summary>
    public class LevelEditorTests : World
    {
        /// <summary>
        /// Found anew on each access; with no LevelEditor in the scene this is null, and Cell and
        /// the GetCells calls then fail.
        /// </summary>
        static LevelEditor Editor { get { return Object.FindObjectOfType<LevelEditor>(); } }

        /// <summary>
        /// Reads a single layer. Overlay bubbles such as covers are not at layer 0, which is why
        /// the tests reach the topmost bubble of a cell through GetCells(...).Last().
        /// </summary>
        static IBubble Cell(int col, int row, int layer = 0) { return Editor.board.GetCell(col, row, layer); }

        /// <summary>
        /// The right flag puts the brush in the right-click slot, which Paint(…, true) then uses.
        /// </summary>
        static void Pick(string brush, bool right = false) { Assert.True(Host.Tap(brush, right), "no brush " + brush); }

        static void Paint(int col, int row, bool right = false) { Assert.True(LevelEditorScene.Click(col, row, right)); }

        [Fact]
        public void EachBrushPaintsItsBubbleAsItsCodeSays()
        {
            Host.Start("editor");
            Pick("RedBrush");
            Pick("BlueBrush", true);
            // Left clicks fill columns 0 to 7 of row 0 with red; the right click on column 8 uses
            // the blue brush held in the right slot.
            for (int col = 0; col < 8; col++) Paint(col, 0);
            Paint(8, 0, true);
            Assert.Equal(BubbleColorMask.Red, Cell(0, 0).bubbleColorMask);
            Assert.Equal(BubbleColorMask.Blue, Cell(8, 0).bubbleColorMask);

            Pick("ButterflyBrush");
            Paint(1, 0);
            // The butterfly goes over the red at column 1, so it is taken from the top of the
            // cell's stack rather than from layer 0.
            IBubble butterfly = Editor.board.GetCells(VectorHex.FromColumnRowCoordinates(1, 0)).Last();
            Assert.IsType<ButterflyBubble>(butterfly);
            Assert.Equal(BubbleColorMask.Green, butterfly.bubbleColorMask);
            Pick("CoverBrush");
            Paint(2, 0);
            Assert.IsType<CoverBubble>(Editor.board.GetCells(VectorHex.FromColumnRowCoordinates(2, 0)).Last());
            // The red underneath stays at layer 0 when the cover is painted over it.
            Assert.IsType<ColoredBubble>(Cell(2, 0, 0));
            Pick("MagicMirrorBrush");
            Paint(3, 0);
            Assert.IsType<LannodexMagicMirrorBubble>(Editor.board.GetCells(VectorHex.FromColumnRowCoordinates(3, 0)).Last());
            Pick("DuplicatorBrush");
            Paint(4, 0);
            Assert.IsType<LannodexDuplicatorBubble>(Editor.board.GetCells(VectorHex.FromColumnRowCoordinates(4, 0)).Last());
            Pick("FreeFloatingBrush");
            Paint(5, 0);
            // Contains rather than Last, so the free-floating bubble's place in the cell's stack
            // is left open.
            Assert.Contains(Editor.board.GetCells(VectorHex.FromColumnRowCoordinates(5, 0)), b => b is FreeFloatingBubble);
            Pick("PrimeExplodeBrush");
            Paint(9, 0);
            Assert.True(((PrimeExplodeBubble)Cell(9, 0)).primed);
            Pick("ThreeWayBlastBrush");
            Paint(10, 0);
            var blast = (ThreeWayBlastBubble)Cell(10, 0);
            // A freshly painted blast starts with BlastIndex 0 and RotationDirection -1.
            Assert.Equal(0, blast.BlastIndex);
            Assert.Equal(-1, blast.RotationDirection);

            // The double colour takes its halves from the two brushes picked before it.
            Pick("RandomComplementBrush", true);
            Pick("DoubleColorBrush");
            Paint(6, 1);
            var twoColours = (DoubleColorBubble)Cell(6, 1);
            // LeftColor is cast because it is not held as a BubbleColorMask.
            Assert.Equal(BubbleColorMask.Blue, (BubbleColorMask)twoColours.LeftColor);
            Assert.True(twoColours.isRightRandomizable);
        }

        [Fact]
        public void TheBlastArrowShowsOnlyInTheEditorAndFlipsWithTheRotation()
        {
            Host.Start("editor");
            Pick("ThreeWayBlastBrush");
            Paint(3, 0);
            // Lets a little time pass before the bubble's children are searched for the editor
            // script.
            Host.Wait(0.2f);
            var script = ((Component)Cell(3, 0)).GetComponentInChildren<ThreeWayBlastEditorScript>();
            GameObject arrow = script.transform.Find("Arrow").gameObject;
            Assert.True(arrow.activeSelf);
            Assert.Equal(180f, arrow.transform.localRotation.z);
            // The brush of the other rotation direction restyles the blast and flips its arrow back.
            Pick("ThreeWayBlastClockwiseBrush");
            Paint(3, 0);
            Assert.Equal(1, ((ThreeWayBlastBubble)Cell(3, 0)).RotationDirection);
            // The arrow fetched before the repaint is checked again, so the test also needs that
            // same arrow object to survive the restyle.
            Assert.Equal(Quaternion.identity, arrow.transform.localRotation);

            Host.Start("gameplay", "17");
            Host.Execute("tap playButton");
            Host.Wait(1f);
            // Copies of the script in inactive objects are skipped; only the one in the running
            // level's active hierarchy is checked.
            var inLevel = Object.FindObjectsOfType<ThreeWayBlastEditorScript>().First(s => s.gameObject.activeInHierarchy);
            Assert.False(inLevel.transform.Find("Arrow").gameObject.activeSelf);
        }

        [Fact]
        public void TestingPlaysThePaintedLevelAWinOpensTheProgressPopupAndNextLeaves()
        {
            // A level of blue bubbles: the queue deals the colours on the board.
            Host.Start("editor");
            Pick("BlueBrush");
            Paint(0, 0);
            Paint(1, 0);
            Editor.TestLevel();
            Host.Wait(1f);
            var shooter = Object.FindObjectOfType<LannodexBubbleShooter>();
            // The board holds exactly the two painted cells.
            Assert.Equal(2, shooter.board.cells.Length);
            // A plain editor start gives a normal shooter; the "BossOnly" start below gives a
            // BossBubbleShooter.
            Assert.IsNotType<BossBubbleShooter>(shooter);
            Assert.True(Host.Shoot(0, 1));
            Host.Wait(3f);
            Assert.True(NewPopupService.Instance.GetPopup<AnimatorPopup>("WinProgressPopup").isOn);
            Assert.True(Host.Tap("nextButton"));
            Host.Wait(1f);
            // The next button leaves the test play for the Collection scene rather than returning
            // to the editor.
            Assert.Equal("Collection", SceneManager.GetActiveScene().name);

            Host.Start("editor", "BossOnly");
            Pick("RedBrush");
            Paint(0, 0);
            Editor.TestLevel();
            Host.Wait(1f);
            Assert.IsType<BossBubbleShooter>(Object.FindObjectOfType<LannodexBubbleShooter>());
        }

        [Fact]
        public void ALostTestPlaysThePaintedLevelAgain()
        {
            Host.Start("editor");
            Pick("RedBrush");
            Pick("BlueBrush", true);
            // Odd columns take the right-slot brush, so row 0 alternates red and blue across eight
            // cells.
            for (int col = 0; col < 8; col++) Paint(col, 0, col % 2 == 1);
            Editor.TestLevel();
            Host.Wait(1f);
            var lost = Object.FindObjectOfType<LannodexBubbleShooter>();
            // Thirty shots at a spot away from the painted row are meant to use up the queue and
            // lose.
            for (int shot = 0; shot < 30; shot++) Assert.True(Host.Shoot(10, 0));
            Host.Wait(1f);
            var again = Object.FindObjectOfType<LannodexBubbleShooter>();
            // A destroyed Unity object compares as false, so this checks that the losing shooter
            // is gone. The replacement is back in the editor scene with the same eight cells and a
            // full queue of 30.
            Assert.False(lost);
            Assert.Equal(LevelEditorScene.Name, SceneManager.GetActiveScene().name);
            Assert.Equal(8, again.board.cells.Length);
            Assert.Equal(30, again.bubbleQueue.bubbleCount);
        }
    }
}

/*
 * Plays levels that each hold one kind of special bubble and checks how it reacts to shots, pops
 * and turns. Levels started with true run on the game's shooter. At reads layer 0 by default and
 * layer 1 for overlays such as covers, ghosts and a reloaded butterfly. StartLevel seeds Random
 * with the level number, so random colours and rolls repeat between runs, and rows are compared
 * letter for letter as BoardRows prints them.
 */
using System.Linq;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using QuameVio.Lannodex.Bubbles;
using UnityEngine;
using Xunit;

namespace Lannodex.Tests
{
    public class SpecialBubbleTests : ShooterWorld
    {
        [Fact]
        public void CoverLocksItsBubbleAndBreaksWhenANeighbourLandsOrPops()
        {
            StartLevel(5);
            // The cover sits on layer 1 over the bubble at (1, 0), and while the cover is there
            // that bubble cannot be popped.
            Assert.IsType<CoverBubble>(At(1, 0, 1));
            Assert.False(At(1, 0).isPoppable);
            // A shot landing next to the cover breaks it: layer 1 is empty again and the bubble
            // underneath can be popped.
            ShootAt(0, 1);
            Assert.Equal("board R R R . B c G G . . .", BoardRows()[0]);
            Assert.Null(At(1, 0, 1));
            Assert.True(At(1, 0).isPoppable);
            // A pop next to a cover breaks it too: the bubble at (6, 0) is gone and so is the
            // cover on (5, 0).
            ShootAt(7, 1);
            Assert.Null(At(6, 0));
            Assert.Null(At(5, 0, 1));
            Assert.True(At(5, 0).isPoppable);
        }

        [Fact]
        public void ChainBombPopsItsNeighboursAndSetsOffTheBombNextToIt()
        {
            StartLevel(6);
            ShootAt(2, 2);
            // Only board rows are compared: the bomb pops its neighbours and sets off the next
            // bomb, leaving two pairs of red in row 0.
            Assert.Equal(new[] { "board R R . . . R R . . . ." }, BoardRows().Where(r => r.StartsWith("board")).ToArray());
        }

        [Fact]
        public void GumPopsThreeOfAKindAndADroppedGumFliesIntoTheShotQueue()
        {
            StartLevel(18, true);
            ShootAt(3, 1);
            Assert.Equal("board . . . . . B B B . . .", BoardRows()[0]);
            Assert.Equal("board  . . . . . t t . . .", BoardRows()[1]);
            // Both queued bubbles are now gum, and a gum shot at (4, 1) pops the two bubbles
            // marked t at (5, 1) and (6, 1).
            Assert.Equal(new[] { Example.BubblePrefabs.TripleDentGum, Example.BubblePrefabs.TripleDentGum }, Shooter.bubbleQueue.bubbles.Select(b => b.bubbleType));
            ShootAt(4, 1);
            Assert.Null(At(5, 1));
            Assert.Null(At(6, 1));
        }

        [Fact]
        public void ButterflyFliesToAnotherPlainBubbleWhenANeighbourPops()
        {
            StartLevel(19, true);
            ShootAt(3, 1);
            // Single requires exactly one butterfly on the board; after the pop it has flown to
            // (0, 0), and the red it left at (1, 0) can be popped.
            IBubble butterfly = Shooter.board.cells.Single(b => b is ButterflyBubble);
            Assert.Equal(new VectorHex(0, 0), butterfly.Position);
            Assert.Equal("board b R . . B B G G . . .", BoardRows()[0]);
            Assert.True(At(1, 0).isPoppable);

            // Loaded again, the pooled butterfly comes back over its red bubble, on layer 1 until its first turn.
            Shooter.Load(LevelDatabase.GetLevelData(19), 18);
            // Load takes the zero-based index, 18 for level 19.
            Assert.Same(butterfly, At(1, 0, 1));
            Assert.Equal(BubbleColorMask.Red, At(1, 0).bubbleColorMask);
        }

        [Fact]
        public void DuplicatorAbsorbsAShotAndTakesItsColour()
        {
            // Level 20 with a second mirror, at column 7.
            string level = Resources.Load<TextAsset>("Levels/Level20").text;
            // The edited text is registered under the path StartLevel loads; if the fragment were
            // not found the text would stay unchanged and the Single lookup of the second mirror
            // would throw.
            EngineHost.RegisterPrefab("Levels/Level20", new TextAsset(level.Replace("\"Blue\"}}\n", "\"Blue\"}},\n    {\"bubbleType\": 100, \"bubbleData\": {\"col\": 7, \"row\": 0, \"layer\": 0}}\n")));
            StartLevel(20, true);
            IBubble duplicator = Shooter.board.cells.Single(b => b is LannodexDuplicatorBubble && b.col == 2);
            IBubble other = Shooter.board.cells.Single(b => b is LannodexDuplicatorBubble && b.col == 7);
            BubbleColorMask otherColour = other.bubbleColorMask;
            ShootAt(2, 0);
            // The shot into the mirror at (2, 0) turns it red and leaves it in its own cell, still
            // found at (2, 0) on its layer.
            Assert.Equal(BubbleColorMask.RedMask, duplicator.bubbleColorMask);
            Assert.Equal(duplicator, At(2, 0, duplicator.layer));
            // The other mirror took no shot, so it keeps its colour.
            Assert.Equal(otherColour, other.bubbleColorMask);
        }

        [Fact]
        public void SpikePopsAShotThatLandsNextToIt()
        {
            StartLevel(7);
            ShootAt(3, 1);
            // The shot at (3, 1) pops on landing, the spike stays at (3, 0), and the queue is down
            // to 9 shots.
            Assert.Null(At(3, 1));
            Assert.IsType<SpikeBubble>(At(3, 0));
            Assert.Equal("queue: B R (shots left 9)", BoardRows().Last().Substring(0, 6) + BoardRows().Last().Substring(6));
        }

        [Fact]
        public void WoodCannotBePoppedAndDropsOnceNothingHoldsIt()
        {
            StartLevel(8);
            IBubble wood = At(1, 1);
            // Wood cannot be popped, but once the shot at (3, 0) removes what held it, the wood
            // drops and leaves (1, 1) empty.
            Assert.False(wood.isPoppable);
            ShootAt(3, 0);
            Assert.True(wood.isDropped);
            Assert.Null(At(1, 1));
        }

        [Fact]
        public void DoubleColourChainsThroughTheHalfTheShotMatchesAndRollsItsRandomHalf()
        {
            StartLevel(9);
            var rolled = (DoubleColorBubble)At(6, 0);
            // The right half is rolled as green or yellow, and the left half is fixed blue.
            Assert.Contains(rolled.RightColor, new[] { BubbleColorMask.Green, BubbleColorMask.Yellow });
            Assert.Equal(BubbleColorMask.Blue, rolled.LeftColor);
            // The shot at (0, 1) pops (0, 0) and (1, 0), while the blue bubbles at (2, 0) and (3,
            // 0) remain.
            ShootAt(0, 1);
            Assert.Null(At(0, 0));
            Assert.Null(At(1, 0));
            Assert.Equal(BubbleColorMask.Blue, At(2, 0).bubbleColorMask);
            Assert.Equal(BubbleColorMask.Blue, At(3, 0).bubbleColorMask);
        }

        [Fact]
        public void FreeFloatingBubbleRisesWhenNothingHoldsIt()
        {
            StartLevel(10);
            // With nothing holding it, the free-floating bubble leaves (1, 1) and ends at (1, 0).
            ShootAt(3, 0);
            Assert.IsType<FreeFloatingBubble>(At(1, 0));
            Assert.Null(At(1, 1));
        }

        [Fact]
        public void GhostHidesItsBubbleEveryOtherTurnAndDiesWithIt()
        {
            StartLevel(11);
            IBubble ghost = At(1, 0, 1);
            Assert.IsType<GhostBubble>(ghost);
            Assert.NotNull(At(1, 0));
            // After one turn the ghost hides its bubble and layer 0 at (1, 0) reads null; after
            // the next turn the red bubble shows again.
            ShootAt(7, 0);
            Assert.Null(At(1, 0));
            ShootAt(0, 1);
            Assert.Equal(BubbleColorMask.Red, At(1, 0).bubbleColorMask);
            // The shot at (1, 1) pops the bubble under the ghost, the ghost goes with it, and
            // layer 1 is left empty.
            ShootAt(1, 1);
            Assert.True(ghost.isPopped);
            Assert.Null(At(1, 0, 1));
        }

        [Fact]
        public void GlassShattersAllTheConnectedGlassWhenTouched()
        {
            StartLevel(12);
            // One touch at (1, 2) shatters the glass at (0, 1), (1, 1) and (2, 1) together.
            ShootAt(1, 2);
            Assert.Null(At(0, 1));
            Assert.Null(At(1, 1));
            Assert.Null(At(2, 1));
            Assert.Equal("board R R R B B . . . . . .", BoardRows()[0]);
        }

        [Fact]
        public void IceTakesTheColourOfANeighbourPoppedByColour()
        {
            StartLevel(13);
            // Ice starts with no colour and takes red once the red at (0, 0) is popped by colour.
            Assert.Equal(BubbleColorMask.None, At(2, 0).bubbleColorMask);
            ShootAt(0, 1);
            Assert.Null(At(0, 0));
            Assert.Equal(BubbleColorMask.Red, At(2, 0).bubbleColorMask);
        }

        [Fact]
        public void CauldronShowsItsCloudsOnAlternateTurnsAndPopsOnContact()
        {
            StartLevel(14);
            var cauldron = (LannodexMagicCauldronBubble)At(3, 0);
            ShootAt(7, 0);
            Assert.True(cauldron.IsCauldronActive);
            // One cloud on each of its two bubbles, drawn again at the turn start over the old ones.
            Assert.Equal(2, Clouds());
            ShootAt(9, 0);
            // One more shot makes the cauldron inactive and leaves no clouds; the later shot at
            // (2, 1) touches it and pops it.
            Assert.False(cauldron.IsCauldronActive);
            Assert.Equal(0, Clouds());
            ShootAt(2, 1);
            Assert.True(cauldron.isPopped);
        }

        int Clouds()
        {
            // FindObjectsOfType returns only active objects, so deactivated clouds are not
            // counted.
            return Object.FindObjectsOfType<GameObject>().Count(o => o.name.StartsWith("BubbleBehindCloud"));
        }

        [Fact]
        public void MagicMirrorRerollsTheColourOfItsBubbleWhenAShotLandsNextToIt()
        {
            StartLevel(15);
            ShootAt(0, 1);
            // The new colour is a single colour other than the red the bubble had.
            BubbleColorMask rolled = At(1, 0).bubbleColorMask;
            Assert.NotEqual(BubbleColorMask.Red, rolled);
            Assert.True(rolled.IsSingleColor());

            // A mirror on a later board of red and green, rolled in its own first turn, picks green.
            Example.Host.Start("editor");
            Tap("GreenBrush");
            Example.LevelEditorScene.Click(6, 0, false);
            Tap("RedBrush");
            Example.LevelEditorScene.Click(1, 0, false);
            Tap("MagicMirrorBrush");
            Example.LevelEditorScene.Click(1, 0, false);
            Object.FindObjectOfType<QuameVio.BubbleShooter.LevelEditor.LevelEditor>().TestLevel();
            Example.Host.Wait(1f);
            // Seeding Random just before the shot fixes the mirror's roll, which lands on green.
            UnityEngine.Random.InitState(3);
            Assert.True(Example.Host.Shoot(1, 1));
            Assert.Equal(BubbleColorMask.Green, Object.FindObjectOfType<LannodexBubbleShooter>().board.GetCell(1, 0, 0).bubbleColorMask);
        }

        [Fact]
        public void PrimeExplodeTogglesEachTurnAndBlastsRadiusTwoWhenPrimed()
        {
            StartLevel(16);
            var prime = (PrimeExplodeBubble)At(4, 2);
            // The bubble is unprimed at the start and primed after one shot.
            Assert.False(prime.primed);
            ShootAt(0, 2);
            Assert.True(prime.primed);
            ShootAt(4, 3);
            VectorHex center = VectorHex.FromColumnRowCoordinates(4, 2);
            // Every cell within hex distance 2 of (4, 2) in rows 0 to 2 is cleared, while (0, 0)
            // and (8, 0) lie farther away and survive.
            for (int row = 0; row <= 2; row++)
                for (int col = 0; col < 9; col++)
                    if (VectorHex.Distance(center, VectorHex.FromColumnRowCoordinates(col, row)) <= 2)
                        Assert.Null(At(col, row));
            Assert.NotNull(At(0, 0));
            Assert.NotNull(At(8, 0));
        }

        [Fact]
        public void ThreeWayBlastTurnsEachTurnAndBlastsAFanOfRays()
        {
            StartLevel(17);
            var blast = (ThreeWayBlastBubble)At(5, 3);
            ShootAt(0, 3);
            Assert.Equal(0, blast.BlastIndex);
            ShootAt(5, 4);
            // The shot at (5, 4) sets off a fan from (5, 3) that widens upward, two cells in row
            // 2, three in row 1 and four in row 0, while (3, 0) and (8, 0) outside it remain.
            foreach (var cell in new[] { (5, 2), (6, 2), (4, 1), (5, 1), (6, 1), (4, 0), (5, 0), (6, 0), (7, 0) })
                Assert.Null(At(cell.Item1, cell.Item2));
            Assert.NotNull(At(3, 0));
            Assert.NotNull(At(8, 0));
        }
    }
}

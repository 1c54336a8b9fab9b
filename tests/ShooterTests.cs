/*
 * Plays levels on the core shooter prefab and checks the board, the shot queue, turns, winning and
 * losing, pausing and bubble save data. StartLevel loads a level, seeds Random with the level
 * number and runs frames until the turn graph waits for a shot, so each deal repeats from run to
 * run. Tap presses over a cell's world position, and WaitFor steps frames until a named state is
 * reached. BoardRows prints each board row, with odd rows indented half a cell, and then the queue
 * with its shots left.
 */
using System.Collections.Generic;
using System.Linq;
using QuameVio.BubbleShooter;
using UnityEngine;
using Xunit;
using Host = Example.Host;

namespace Lannodex.Tests
{
    public class ShooterTests : ShooterWorld
    {
        [Fact]
        public void LoadsTheLevelFileOntoTheBoardAndDealsTheQueue()
        {
            StartLevel(2);
            // Level 2 has two full rows, one green at (5, 2) and one blue at (5, 3), and deals
            // green then yellow with five shots.
            Assert.Equal(new[]
            {
                "board R R B B G G Y Y R R B",
                "board  R B B G G Y Y R R B",
                "board . . . . . G . . . . .",
                "board  . . . . . B . . . .",
                "queue: G Y (shots left 5)",
            }, BoardRows());
            // The ceiling is level with row 0.
            Assert.Equal(Cell(0, 0).y, Shooter.board.ceiling.position.y, 4);
            IBubble bubble = Shooter.board.GetCell(3, 1, 0);
            Assert.Equal((Vector2)bubble.gameObject.transform.position, Cell(3, 1));
            // The sorting order is (column + row × 11) × multiplier, so (3, 1) gets 14 ×
            // multiplier and every cell of an 11-column row gets its own slot.
            Assert.Equal((3 + 1 * 11) * SortingOrder.multiplier, bubble.bubbleArt.GetComponent<Renderer>().sortingOrder);
            Assert.Equal("Board", bubble.bubbleArt.GetComponent<Renderer>().sortingLayerName);
        }

        [Fact]
        public void AShotBouncesOffTheWallSnapsToACellAndJigglesItsNeighbours()
        {
            StartLevel(2);
            int firstActions = 0;
            Shooter.FirstActionEvent += () => firstActions++;
            List<Vector2> path;
            Vector2 launcher = Shooter.bubbleLauncher.transform.position;
            Assert.True(Shooter.bubbleLauncher.GetTrajectory(launcher, new Vector2(5, 2) - launcher, false, out path));
            // The second point of the path is the bounce, at x = 5.
            Assert.Equal(5f, path[1].x, 3);

            Tap(new Vector2(5, 2));
            EngineHost.Run(1f, Host.FrameTime);
            // The green from the front of the queue lands at (7, 2) after the bounce.
            Assert.Equal("G", Example.Show.Letter(Shooter.board.GetCell(7, 2, 0)));
            Assert.True(Shooter.isJiggling);
            IBubble neighbor = Shooter.board.GetCell(7, 1, 0);
            // During the jiggle the neighbour at (7, 1) is off its cell; once the turn is over and
            // two more seconds have run, it is back exactly.
            Assert.NotEqual(Cell(7, 1), (Vector2)neighbor.gameObject.transform.position);

            WaitFor("Wait For Shot");
            EngineHost.Run(2f, Host.FrameTime);
            Assert.False(Shooter.isJiggling);
            Assert.Equal(Cell(7, 1), (Vector2)neighbor.gameObject.transform.position);
            // The level starts with 11 + 10 + 1 + 1 = 23 bubbles, and the landed shot makes 24.
            Assert.Equal(24, Shooter.board.GetSize());
            Assert.Equal(1, firstActions);
        }

        [Fact]
        public void AMatchOfThreePopsAndWhatNoLongerHangsDropsThenAllGoBackToThePool()
        {
            StartLevel(2);
            IBubble hanging = Shooter.board.GetCell(5, 3, 0);
            IBubble matched = Shooter.board.GetCell(5, 2, 0);
            // The green shot at (4, 3) joins the greens of rows 0 to 2 into one group that pops,
            // and the blue at (5, 3), held only through them, drops.
            Tap(Cell(4, 3));
            WaitFor("Wait For Shot");
            // Yellow moves to the front, another yellow is dealt, and the shots left fall from 5
            // to 4.
            Assert.Equal(new[]
            {
                "board R R B B . . Y Y R R B",
                "board  R B B . . Y Y R R B",
                "queue: Y Y (shots left 4)",
            }, BoardRows());
            Assert.True(hanging.isDropped);
            Assert.True(matched.isPopped);
            // The dropped and the popped bubble both end with their objects inactive.
            Assert.False(hanging.gameObject.activeSelf);
            Assert.False(matched.gameObject.activeSelf);
        }

        [Fact]
        public void TappingTheQueueSwapsItsBubbles()
        {
            StartLevel(2);
            int swaps = 0;
            Shooter.bubbleQueue.BubbleSwapEvent += () => swaps++;
            // Tapping the second spawn point swaps the two queued bubbles without using a shot,
            // and within 0.3 s the new front bubble sits exactly on spawn point 0.
            Tap(Shooter.bubbleQueue.GetPositionOfSpawnPoint(1));
            EngineHost.Run(0.3f, Host.FrameTime);
            Assert.Equal("queue: Y G (shots left 5)", BoardRows().Last());
            Assert.Equal(1, swaps);
            Assert.Equal(Shooter.bubbleQueue.GetPositionOfSpawnPoint(0), Shooter.bubbleQueue.bubbles[0].gameObject.transform.position);
        }

        [Fact]
        public void EachShotIsATurnThatStartsAndEnds()
        {
            StartLevel(2);
            var events = new List<string>();
            Shooter.TurnStartEvent += () => events.Add("start " + Shooter.turnCount);
            Shooter.TurnEndEvent += () => events.Add("end " + Shooter.turnCount);
            Assert.Equal(1, Shooter.turnCount);
            Tap(Cell(0, 2));
            WaitFor("Wait For Shot");
            Tap(Cell(10, 2));
            WaitFor("Wait For Shot");
            // TurnEndEvent sees the old count and TurnStartEvent sees the new one: from a start of
            // 1, two shots give end 1, start 2, end 2, start 3.
            Assert.Equal(new[] { "end 1", "start 2", "end 2", "start 3" }, events);
        }

        [Fact]
        public void ClearingTheBoardWinsAndFiresTheShotsLeftAsFireworks()
        {
            StartLevel(1);
            var gameOver = new List<bool>();
            int shotsLeftAtWin = -1, fireworks = 0;
            Shooter.GameOverEvent += gameOver.Add;
            Shooter.WinEventStart += () => shotsLeftAtWin = Shooter.bubbleQueue.bubbleCount;
            Shooter.bubbleFireworkLauncher.BubbleLaunchedEvent += b => fireworks++;
            Tap(Cell(3, 0));
            WaitFor("Wait For Shot");
            Tap(Cell(2, 0));
            WaitFor("Wait For Shot");
            Tap(Cell(7, 0));
            WaitFor("Won");
            // The 7 shots still queued at the win are each launched as a firework, which empties
            // the queue, and GameOverEvent fires once with true.
            Assert.Equal(7, shotsLeftAtWin);
            Assert.Equal(7, fireworks);
            Assert.Equal(0, Shooter.bubbleQueue.bubbleCount);
            Assert.Equal(new[] { true }, gameOver);
            Assert.True(Shooter.isGameOver);
        }

        [Fact]
        public void RunningOutOfShotsLosesAndASecondChanceRefillsThemFromTheConstants()
        {
            StartLevel(2);
            var gameOver = new List<bool>();
            int secondChances = 0;
            Shooter.GameOverEvent += gameOver.Add;
            Shooter.SecondChanceEvent += () => secondChances++;
            // These four shots leave the board uncleared, and the fifth and last shot, at (1, 3),
            // sends the graph to Lost.
            foreach (var cell in new[] { (0, 2), (10, 2), (2, 2), (8, 2) })
            {
                Tap(Cell(cell.Item1, cell.Item2));
                WaitFor("Wait For Shot");
            }
            Tap(Cell(1, 3));
            WaitFor("Lost");
            // A loss fires GameOverEvent once, with false.
            Assert.Equal(new[] { false }, gameOver);
            Assert.True(Shooter.isGameOver);

            Shooter.SecondChance();
            WaitFor("Wait For Shot");
            // The second chance refills to 5 shots with two bubbles showing, clears game over and
            // turns input back on.
            Assert.Equal(5, Shooter.bubbleQueue.bubbleCount);
            Assert.Equal(2, Shooter.bubbleQueue.bubbles.Length);
            Assert.False(Shooter.isGameOver);
            Assert.Equal(1, secondChances);
            Assert.True(Shooter.inputEnabled);
        }

        [Fact]
        public void PauseStopsShootingUntilResumedAndOnlyWorksWhileInputIsOn()
        {
            StartLevel(2);
            var events = new List<string>();
            Shooter.PauseEvent += () => events.Add("pause");
            Shooter.ResumeEvent += () => events.Add("resume");
            Shooter.InputEnabledChangeEvent += on => events.Add("input " + on);

            // Pause first turns input off, so this tap is ignored and all 5 shots remain.
            Shooter.Pause();
            Tap(Cell(0, 2));
            Assert.Equal(5, Shooter.bubbleQueue.bubbleCount);
            Shooter.Resume();
            Tap(Cell(0, 2));
            // After Resume the tap fires at once: a shot is used within the two frames of Tap,
            // without waiting for the turn to end.
            Assert.Equal(4, Shooter.bubbleQueue.bubbleCount);
            Shooter.Pause();
            // The shot in flight has turned input off, so this Pause does nothing: paused stays
            // false and no second "pause" event is raised.
            Assert.False(Shooter.paused);
            Assert.Equal(new[] { "input False", "pause", "input True", "resume", "input False" }, events);
        }

        [Fact]
        public void BubbleDataLoadsAndSavesThroughTheKeyToPropertyMapping()
        {
            StartLevel(4);
            var center = (QuameVio.Lannodex.NpcBubble)Shooter.board.GetCell(4, 1, 0);
            Assert.True(center.isCenter);
            Assert.Equal("Brainy", center.npcId);
            Dictionary<string, object> saved = Shooter.board.GetCell(2, 0, 0).GetSaveData();
            // The save data holds col 2, row 0, the red mask as an int, and isRandomizable false.
            Assert.Equal(new object[] { 2, 0, (int)BubbleColorMask.Red, false }, new[] { saved["col"], saved["row"], saved["color"], saved["isRandomizable"] });
        }
    }
}

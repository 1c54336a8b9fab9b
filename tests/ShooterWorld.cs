using System;
using System.Linq;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;
using Example;

namespace Lannodex.Tests
{
    /// <summary>A world with the player started, a camera, and the shooter prefab playing a level from Resources.</summary>
    public abstract class ShooterWorld : World
    {
        protected PlaymakerBubbleShooter Shooter;
        protected PlayMakerFSM Fsm;

        /// <summary>Plays the level on the core shooter, or on the game's shooter (supers, heroes, the turn's special bubble actions).</summary>
        protected void StartLevel(int levelNumber, bool gameShooter = false)
        {
            Host.Start(null);
            Build.Camera();
            GameObject prefab = gameShooter ? ShooterPrefabs.GameShooter() : ShooterPrefabs.Shooter();
            Shooter = UnityEngine.Object.Instantiate(prefab).GetComponent<PlaymakerBubbleShooter>();
            Fsm = Shooter.GetComponent<PlayMakerFSM>();
            Shooter.Init();
            Shooter.Load(LevelDatabase.GetLevelData(levelNumber), levelNumber - 1);
            UnityEngine.Random.InitState(levelNumber);
            Shooter.StartGame();
            WaitFor("Wait For Shot");
        }

        /// <summary>Runs frames until the turn graph is in the state (10 game seconds at most).</summary>
        protected void WaitFor(string state)
        {
            for (int i = 0; i < 300 && Fsm.ActiveStateName != state; i++) EngineHost.Step(Host.FrameTime);
            if (Fsm.ActiveStateName != state) throw new TimeoutException("still in " + Fsm.ActiveStateName + ", not " + state);
        }

        /// <summary>Presses and releases at the screen point over a world point.</summary>
        protected void Tap(Vector2 world)
        {
            Vector2 screen = Camera.main.WorldToScreenPoint(world);
            Input.HostMouse(screen, true);
            EngineHost.Step(Host.FrameTime);
            Input.HostMouse(screen, false);
            EngineHost.Step(Host.FrameTime);
        }

        protected Vector2 Cell(int col, int row)
        {
            return Shooter.board.GetWorldPosition(VectorHex.FromColumnRowCoordinates(col, row));
        }

        protected IBubble At(int col, int row, int layer = 0) { return Shooter.board.GetCell(col, row, layer); }

        /// <summary>Shoots at the cell and runs the turn out.</summary>
        protected void ShootAt(int col, int row)
        {
            Tap(Cell(col, row));
            WaitFor("Wait For Shot");
        }

        protected string[] BoardRows() { return Example.Show.Board(Shooter).ToArray(); }
    }
}

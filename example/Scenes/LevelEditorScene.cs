// The host's part of the level editor scene ("LannodexLevelEditor"): the editor over a board, one
// button per brush (each a paintable, as the scene held them), and the test game that plays the
// edited level with the HUD and popups of the gameplay scene.
using System.Linq;
using QuameVio.BubbleShooter;
using QuameVio.BubbleShooter.LevelEditor;
using QuameVio.Lannodex;
using QuameVio.Lannodex.LevelEditor;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Builds the level editor scene: an editor board, a set of brush objects, and a test game that
    /// shares the gameplay HUD. Configure must run before the build for the chosen mode to reach
    /// the editor.
    /// </summary>
    public static class LevelEditorScene
    {
        public const string Name = "LannodexLevelEditor";

        /// <summary>The editor's game mode (its field m_gameMode), as the start names it: editor MODE.</summary>
        static string s_gameMode;

        public static void Configure(string gameMode)
        {
            // A null mode falls back to the PopBubbles name. Build reads this field, so a Build
            // without any Configure hands the editor null.
            s_gameMode = gameMode ?? GameMode.PopBubbles.ToString();
        }

        public static void Register()
        {
            EngineHost.RegisterScene(Name, Build);
        }

        static void Build()
        {
            Example.Build.Camera();
            Transform canvas = PopupPrefabs.PopupCanvas();
            BubbleDatabase database = EngineHost.Asset(BubblePrefabs.Database);

            GameObject boardObject = Example.Build.Object("EditorBoard");
            boardObject.transform.localPosition = new Vector3(-5.5f, 9f, 0f);
            Transform ceiling = Example.Build.Object("Ceiling", boardObject.transform).transform;
            MivilinBoard board = boardObject.AddComponent<MivilinBoard>()
                .Set("m_bubbleContainer", Example.Build.Object("Bubbles", boardObject.transform).transform)
                .Set("m_ceiling", ceiling);
            board.Resize(11, 20);

            Transform brushes = Example.Build.Object("Brushes").transform;
            BubbleColorMask[] colors = { BubbleColorMask.Red, BubbleColorMask.Blue, BubbleColorMask.Green, BubbleColorMask.Yellow };
            // Each name comes from the enum name plus "Brush", so Red gives "RedBrush". Each of
            // these four brushes paints one fixed colour.
            foreach (BubbleColorMask color in colors)
                Brush<ColoredBubblePaintable>(brushes, color.ToString().Replace("Mask", "") + "Brush", BubbleType.NormalColored).color = color;
            // The colour sets are flag masks joined with |, so the random brush draws from red,
            // blue and green.
            Brush<RandomBubblePaintable>(brushes, "RandomBrush", BubbleType.NormalColored).colorRandomizer =
                new ColorRandomizer { randomType = RandomType.R1, colors = BubbleColorMask.Red | BubbleColorMask.Blue | BubbleColorMask.Green };
            RandomComplementBubblePaintable complement = Brush<RandomComplementBubblePaintable>(brushes, "RandomComplementBrush", BubbleType.NormalColored);
            complement.colorRandomizer = new ColorRandomizer { randomType = RandomType.R2, colors = BubbleColorMask.Red | BubbleColorMask.Yellow };
            complement.randomComplementMethod = RandomComplementMethod.Once;
            Brush<ButterflyBubblePaintable>(brushes, "ButterflyBrush", BubbleType.ButterflyBubble).color = BubbleColorMask.Green;
            Brush<CoverBubblePaintable>(brushes, "CoverBrush", BubbleType.CoverBubble);
            Brush<FreeFloatingBubblePaintable>(brushes, "FreeFloatingBrush", BubblePrefabs.FreeFloating);
            Brush<LannodexDuplicatorBubblePaintable>(brushes, "DuplicatorBrush", BubbleType.DuplicatorBubble);
            Brush<LannodexMagicMirrorPaintable>(brushes, "MagicMirrorBrush", BubbleType.MorphBubble);
            Brush<PrimeExplodeBubblePaintable>(brushes, "PrimeExplodeBrush", BubbleType.PrimeExplodeBubble).Set("primed", true);
            // These two brushes differ only in m_rotationDirection: -1 for "ThreeWayBlastBrush"
            // and 1 for "ThreeWayBlastClockwiseBrush".
            Brush<ThreeWayBlastBubblePaintable>(brushes, "ThreeWayBlastBrush", BubblePrefabs.ThreeWayBlast).Set("m_blastIndex", 0).Set("m_rotationDirection", -1);
            Brush<ThreeWayBlastBubblePaintable>(brushes, "ThreeWayBlastClockwiseBrush", BubblePrefabs.ThreeWayBlast).Set("m_blastIndex", 0).Set("m_rotationDirection", 1);
            GameObject doubleColor = Example.Build.Object("DoubleColorBrush", brushes);
            doubleColor.SetActive(false);
            doubleColor.AddComponent<DoubleColorPaintable>()
                .Set("m_leftArtParent", Example.Build.Object("Left", doubleColor.transform).transform)
                .Set("m_rightArtParent", Example.Build.Object("Right", doubleColor.transform).transform)
                .Set("m_artPrefab", EngineHost.Asset(() => BubblePrefabs.Art("DoubleColorBrushArt").GetComponent<Animator>()))
                .bubbleType = BubbleType.DoubleColorBubble;
            doubleColor.SetActive(true);

            IconDatabase icons = Resources.Load<IconDatabase>("IconDatabase");
            GameObject tester = Example.Build.Object("TestGame");
            LannodexTestGame testGame = tester.AddComponent<LannodexTestGame>()
                .Set("bubbleShooterPrefab", ShooterPrefabs.GameShooter().GetComponent<LannodexBubbleShooter>())
                .Set("m_segmentedBubbleShooterPrefab", ShooterPrefabs.GameShooter(true).GetComponent<BossBubbleShooter>());
            // m_colorWeights gives each of the four brush colours a weight of 1.
            Example.Build.Object("LevelEditor").AddComponent<LevelEditor>()
                .Set("m_board", board)
                .Set("m_bubbleDatabase", database)
                .Set("m_testGame", testGame)
                .Set("m_hud", GameplayScene.Hud(canvas, icons, Resources.Load<BoosterDatabase>("BoosterDatabase")))
                .Set("m_gameMode", s_gameMode)
                .Set("m_colorWeights", colors.Select(color => new ColorWeightPair { color = color, weight = 1 }).ToArray());
        }

        /// <summary>
        /// Each brush is an object named name under parent. It is returned so that the caller can
        /// set its colour or other fields.
        /// </summary>
        static T Brush<T>(Transform parent, string name, int bubbleType) where T : BubblePaintable
        {
            T brush = Example.Build.Object(name, parent).AddComponent<T>();
            brush.bubbleType = bubbleType;
            return brush;
        }

        /// <summary>The player clicks the board's cell (a right click paints with paint 2).</summary>
        public static bool Click(int column, int row, bool right)
        {
            LevelEditor editor = Object.FindObjectOfType<LevelEditor>();
            // Without an editor in the scene, nothing is clicked and no frame is stepped.
            if (editor == null) return false;
            // The hex column and row go through the board's world position and then the main
            // camera, giving the screen point the editor expects.
            Vector2 screen = Camera.main.WorldToScreenPoint(editor.board.GetWorldPosition(VectorHex.FromColumnRowCoordinates(column, row)));
            editor.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null)
            {
                position = screen,
                button = right ? UnityEngine.EventSystems.PointerEventData.InputButton.Right : UnityEngine.EventSystems.PointerEventData.InputButton.Left,
            });
            // Advancing one frame lets the click's effects show before the caller checks the
            // board.
            EngineHost.Step(Host.FrameTime);
            return true;
        }
    }
}

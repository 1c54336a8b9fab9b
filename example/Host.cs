// The start: does the engine's part. It resets the engine stand-in, registers the scenes and prefabs
// as the game's build held them, starts a scene and runs the player loop on typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Example
{
    public static class Host
    {
        /// <summary>Every frame is this long, so that runs repeat.</summary>
        public const float FrameTime = 1f / 30f;

        /// <summary>The scene each start word opens.</summary>
        public static readonly Dictionary<string, string> Scenes = new Dictionary<string, string>
        {
            { "collection", CollectionScene.Name },
            { "bossanims", BossAnimationTestScene.Name },
            { "gameplay", GameplayScene.Name },
            { "placemat", PlacematScene.Name },
            { "editor", LevelEditorScene.Name },
        };

        /// <summary>The boot scene, the loading screen: it holds nothing of the game's.</summary>
        const string LoadingScene = "Loading";

        /// <summary>Scenes without the game's scripts: loading one only changes the scene's name.</summary>
        static readonly string[] EmptyScenes = { LoadingScene, "LannodexMiniMap", "LannodexMap", "EmptyScene" };

        static List<string> s_lastShown = new List<string>();

        /// <summary>A fresh world on the given screen, with player data under <paramref name="dataFolder"/>.</summary>
        public static void Boot(string dataFolder, int screenWidth = 1080, int screenHeight = 1920)
        {
            EngineHost.Reset(dataFolder);
            // A new launch: no cloud sync has run yet, no scene is loading, no input is locked, no pre-level booster is chosen and no edited level is tested.
            QuameVio.Lannodex.LannodexSaveService.cloudSyncSuccessful = false;
            QuameVio.BubbleShooter.LoadingScreen.isLoading = false;
            QuameVio.BubbleShooter.InputLocker.Reset();
            BaseGameInitializer.SetLevelConfiguration("startBoosters", new HashSet<string>());
            BaseGameInitializer.SetLevelConfiguration("isTesting", false);
            PublishContent(dataFolder);
            Screen.SetResolution(screenWidth, screenHeight, true);
            BossAnimationTestScene.Register();
            GameplayScene.Register();
            PlacematScene.Register();
            CollectionScene.Register();
            LevelEditorScene.Register();
            foreach (string scene in EmptyScenes) EngineHost.RegisterScene(scene, () => { });
            ServicePrefabs.Register();
            ServicePrefabs.CreatePersistent();
            s_lastShown = new List<string>();
        }

        /// <summary>
        /// The server's part: the content that the game downloads (src/Resources/Cdn) is put on the
        /// CDN, the folder that the constant CDN_FOLDER ("cdn") names; files already there stay.
        /// </summary>
        static void PublishContent(string dataFolder)
        {
            string cdn = System.IO.Path.Combine(dataFolder, "cdn");
            System.IO.Directory.CreateDirectory(cdn);
            foreach (string file in System.IO.Directory.GetFiles(System.IO.Path.Combine(EngineHost.resourcesPath, "Cdn")))
            {
                string target = System.IO.Path.Combine(cdn, System.IO.Path.GetFileName(file));
                if (!System.IO.File.Exists(target)) System.IO.File.Copy(file, target);
            }
        }

        /// <summary>Starts the player on the scene that the start word names, or on no scene when it is null.</summary>
        public static void Start(string startWord, string sceneArgument = null)
        {
            string scene = null;
            if (startWord != null && !Scenes.TryGetValue(startWord, out scene))
                throw new ArgumentException("unknown scene '" + startWord + "'; known: " + string.Join(", ", Scenes.Keys));
            if (scene == GameplayScene.Name) GameplayScene.Configure(sceneArgument ?? "1");
            if (scene == LevelEditorScene.Name) LevelEditorScene.Configure(sceneArgument);
            // The game boots on its loading screen; the start's cloud sync ends there, then the first scene loads.
            EngineHost.Start(typeof(LogIt).Assembly, scene == null ? null : LoadingScene);
            EngineHost.Step(FrameTime);
            for (int i = 0; i < 60 && QuameVio.Lannodex.LannodexSaveService.Instance != null && QuameVio.Lannodex.LannodexSaveService.Instance.isSyncingPlayerData; i++) EngineHost.Step(FrameTime);
            if (scene != null)
            {
                // A challenge level started here joins the running challenge, as the collection's start does.
                if (scene == GameplayScene.Name && sceneArgument == "challenge") QuameVio.Lannodex.ChallengeManager.CheckWhichChallengeIsActive();
                UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
                for (int i = 0; i < 3; i++) EngineHost.Step(FrameTime);
            }
            s_lastShown = Show.Lines();
        }

        public static void Wait(float seconds) { EngineHost.Run(seconds, FrameTime); }

        /// <summary>
        /// The player taps the button, toggle or clickable object of that name that is on screen (a
        /// right click when asked; not on a popup that is closing or closed), or the in-app message
        /// on screen ("InAppMessage", which closes it), and a frame runs; false when there is none.
        /// </summary>
        public static bool Tap(string name, bool right = false)
        {
            if (name == "InAppMessage" && SwrveComponent.Instance.SDK.IsMessageDisplaying())
            {
                SwrveComponent.Instance.SDK.HostDismissMessage();
                EngineHost.Step(FrameTime);
                return true;
            }
            List<GameObject> named = EngineHost.Objects().Where(o => o.name == name && o.activeInHierarchy
                && o.transform.GetComponentInParent<QuameVio.BubbleShooter.AnimatorPopup>()?.isOn != false).ToList();
            bool tapped = named.Select(o => o.GetComponent<UnityEngine.UI.Button>()).Any(b => b != null && b.HostClick())
                || named.Select(o => o.GetComponent<UnityEngine.UI.Toggle>()).Any(t => t != null && t.HostClick());
            if (!tapped)
            {
                var click = new UnityEngine.EventSystems.PointerEventData(null) { button = right ? UnityEngine.EventSystems.PointerEventData.InputButton.Right : UnityEngine.EventSystems.PointerEventData.InputButton.Left };
                foreach (var handler in named.SelectMany(o => o.GetComponents<UnityEngine.EventSystems.IPointerClickHandler>()))
                {
                    handler.OnPointerClick(click);
                    tapped = true;
                }
            }
            if (tapped) EngineHost.Step(FrameTime);
            return tapped;
        }

        /// <summary>
        /// The player aims at the board's cell (column, row as show prints them) and lets go; frames run
        /// until the shooter waits for the next shot again (10 game seconds at most). False when no shooter waits.
        /// </summary>
        public static bool Shoot(int column, int row)
        {
            var shooter = EngineHost.Objects().SelectMany(o => o.GetComponents<QuameVio.BubbleShooter.PlaymakerBubbleShooter>()).FirstOrDefault(s => s.board != null);
            PlayMakerFSM turn = shooter == null ? null : shooter.GetComponent<PlayMakerFSM>();
            if (turn == null || turn.ActiveStateName != "Wait For Shot") return false;
            Vector2 screen = Camera.main.WorldToScreenPoint(shooter.board.GetWorldPosition(QuameVio.BubbleShooter.VectorHex.FromColumnRowCoordinates(column, row)));
            Input.HostMouse(screen, true);
            EngineHost.Step(FrameTime);
            Input.HostMouse(screen, false);
            EngineHost.Step(FrameTime);
            for (int i = 0; i < 300 && turn.ActiveStateName != "Wait For Shot"; i++) EngineHost.Step(FrameTime);
            return true;
        }

        /// <summary>
        /// The player presses on the object of that name (or the placemat character of that unique id), drags it by (dx, dy) screen pixels over a
        /// few frames and lets go; false when there is none to drag.
        /// </summary>
        public static bool Drag(string name, float dx, float dy)
        {
            GameObject target = EngineHost.Objects().FirstOrDefault(o => o.activeInHierarchy && o.GetComponent<UnityEngine.EventSystems.IDragHandler>() != null
                && (o.name == name || o.GetComponent<QuameVio.Lannodex.PlacematNpc>()?.uniqueNpcId == name));
            if (target == null) return false;
            var pointer = new UnityEngine.EventSystems.PointerEventData(null);
            foreach (var down in target.GetComponents<UnityEngine.EventSystems.IPointerDownHandler>()) down.OnPointerDown(pointer);
            EngineHost.Step(FrameTime);
            const int steps = 5;
            pointer.delta = new Vector2(dx / steps, dy / steps);
            for (int i = 0; i < steps; i++)
            {
                foreach (var drag in target.GetComponents<UnityEngine.EventSystems.IDragHandler>()) drag.OnDrag(pointer);
                EngineHost.Step(FrameTime);
            }
            foreach (var up in target.GetComponents<UnityEngine.EventSystems.IPointerUpHandler>()) up.OnPointerUp(pointer);
            EngineHost.Step(FrameTime);
            return true;
        }

        /// <summary>
        /// Two fingers touch the screen's centre 300 pixels apart, move over ten frames until they
        /// are 300 times the factor apart (above 1 spreads, below 1 pinches), then lift.
        /// </summary>
        public static void Pinch(float factor)
        {
            var centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
            for (int i = 0; i <= 10; i++)
            {
                float half = 150f * (1f + (factor - 1f) * i / 10f);
                Input.HostTouches(new Touch { fingerId = 0, position = centre - new Vector2(half, 0f) }, new Touch { fingerId = 1, position = centre + new Vector2(half, 0f) });
                EngineHost.Step(FrameTime);
            }
            Input.HostTouches();
            EngineHost.Step(FrameTime);
        }

        /// <summary>Runs one typed command; returns what it prints: the whole view for "show", else what changed.</summary>
        public static string Execute(string line)
        {
            string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return "";
            switch (words[0])
            {
                case "wait":
                    Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
                    break;
                case "key":
                    var key = (KeyCode)Enum.Parse(typeof(KeyCode), words[1], true);
                    Input.HostKeyDown(key);
                    EngineHost.Step(FrameTime);
                    Input.HostKeyUp(key);
                    EngineHost.Step(FrameTime);
                    break;
                case "tap":
                    if (!Tap(words[1], words.Length > 2 && words[2] == "right")) return "nothing to tap named '" + words[1] + "'";
                    break;
                case "shoot":
                    if (!Shoot(int.Parse(words[1]), int.Parse(words[2]))) return "no shooter waits for a shot";
                    break;
                case "click":
                    if (!LevelEditorScene.Click(int.Parse(words[1]), int.Parse(words[2]), words.Length > 3 && words[3] == "right")) return "no level editor";
                    break;
                case "test":
                    var editor = UnityEngine.Object.FindObjectOfType<QuameVio.BubbleShooter.LevelEditor.LevelEditor>();
                    if (editor == null) return "no level editor";
                    editor.TestLevel();
                    Wait(1f);
                    break;
                case "touch":
                    // A tap on the screen's centre, on no button (a tutorial closes on it).
                    Input.HostMouse(new Vector2(Screen.width / 2f, Screen.height / 2f), true);
                    EngineHost.Step(FrameTime);
                    Input.HostMouse(new Vector2(Screen.width / 2f, Screen.height / 2f), false);
                    EngineHost.Step(FrameTime);
                    break;
                case "swap":
                    // A finger presses and lets go on the queue's second bubble: the queue swaps.
                    var queue = EngineHost.Objects().Select(o => o.GetComponent<QuameVio.BubbleShooter.BubbleQueue>()).FirstOrDefault(q => q != null && q.isActiveAndEnabled);
                    if (queue == null) return "no queue on screen";
                    Vector2 slot = Camera.main.WorldToScreenPoint(queue.GetPositionOfSpawnPoint(1));
                    Input.HostMouse(slot, true);
                    EngineHost.Step(FrameTime);
                    Input.HostMouse(slot, false);
                    EngineHost.Step(FrameTime);
                    break;
                case "pinch":
                    Pinch(float.Parse(words[1], CultureInfo.InvariantCulture));
                    break;
                case "drag":
                    if (!Drag(words[1], float.Parse(words[2], CultureInfo.InvariantCulture), float.Parse(words[3], CultureInfo.InvariantCulture))) return "nothing to drag named '" + words[1] + "'";
                    break;
                case "video":
                    GoogleMobileAds.Api.RewardBasedVideoAd.Instance.HostFinish(words[1] == "watched");
                    EngineHost.Step(FrameTime);
                    break;
                case "deeplink":
                    // The in-app message's button (or the link that opened the app) hands the link on.
                    Sony.Deeplinks.Process(words[1]);
                    EngineHost.Step(FrameTime);
                    break;
                case "pause":
                    EngineHost.ApplicationPause(words[1] == "on");
                    EngineHost.Step(FrameTime);
                    break;
                case "show":
                    s_lastShown = Show.Lines();
                    return string.Join("\n", s_lastShown);
                default:
                    return "unknown command '" + words[0] + "'; commands: wait SECONDS, key NAME, tap NAME [right], shoot COLUMN ROW, swap, drag NAME DX DY, touch, pinch FACTOR, video watched|closed, pause on|off, deeplink LINK, click COLUMN ROW [right], test, show, quit";
            }
            List<string> now = Show.Lines();
            string changed = string.Join("\n", now.Except(s_lastShown));
            s_lastShown = now;
            return changed;
        }
    }
}

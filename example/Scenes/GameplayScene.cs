// The host's part of the gameplay scene ("LannodexGameplay"): the objects the scene file held, with
// their serialized fields, the shooters and popups it uses, and the collection scene it leads to.
using QuameVio.BubbleShooter;
using QuameVio.ExampleProject;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Builds the gameplay scene in code for the host: Configure stores the level to play, Register
    /// lets the host build the scene by Name, and Hud is also called by the level editor scene so
    /// its test game gets the same HUD.
    /// </summary>
    public static class GameplayScene
    {
        public const string Name = "LannodexGameplay";

        /// <summary>
        /// Only hands Build to the host under Name, so no object is created until the host builds
        /// the scene.
        /// </summary>
        public static void Register()
        {
            EngineHost.RegisterScene(Name, Build);
        }

        /// <summary>
        /// The level that the gameplay scene plays first, as the collection's (or the mini-map's)
        /// play button sets it: "N" is level N, "challenge" the challenge's level, "minimap N" the
        /// mini-map event's level N.
        /// </summary>
        public static void Configure(string level)
        {
            // The level's last word is the number, so a bare "5" and "minimap 5" both give 5; null
            // throws here, and any last word that is not an integer throws in int.Parse unless the
            // first word is "challenge".
            string[] words = level.Split(' ');
            bool challenge = words[0] == "challenge", minimap = words[0] == "minimap";
            // A challenge always plays level 1 whatever follows, e.g. "challenge" gives
            // levelNumber 1 and isInfinity true, and "minimap 3" gives 3 with isMiniMapLevel true.
            int levelNumber = challenge ? 1 : int.Parse(words[words.Length - 1]);
            // The stored index is zero-based, so level 3 becomes 2; there is no range check, and
            // "0" would store -1.
            BaseGameInitializer.SetLevelConfiguration("levelIndex", levelNumber - 1);
            BaseGameInitializer.SetLevelConfiguration("isInfinity", challenge);
            BaseGameInitializer.SetLevelConfiguration("isMiniMapLevel", minimap);
        }

        /// <summary>
        /// Wires the scene in dependency order: services first, because the quest service and the
        /// hearts feed the game and the initializer; then the HUD and game, which the initializer
        /// takes; then the helpers, which each take the initializer.
        /// </summary>
        static void Build()
        {
            Example.Build.Camera();
            Transform canvas = PopupPrefabs.PopupCanvas();

            GameObject services = Example.Build.Object("GameServices");
            IconDatabase icons = Resources.Load<IconDatabase>("IconDatabase");
            BoosterDatabase boosters = Resources.Load<BoosterDatabase>("BoosterDatabase");
            PapaQuestService quests = ServicePrefabs.SceneServices(services, icons);
            // Reads the HeartService from the services object after SceneServices has run on it,
            // so this line must stay below the call above; GetComponent gives null if no such
            // component is there.
            HeartService hearts = services.GetComponent<HeartService>();

            LannodexGameplayHud hud = Hud(canvas, icons, boosters);
            // Two shooters are built: GameShooter(true) supplies the boss shooter and the plain
            // call the normal one. Each Set returns the component it was called on, which is why
            // the chain still yields the LannodexActualGame.
            LannodexActualGame game = Example.Build.Object("Game").AddComponent<LannodexActualGame>()
                .Set("m_mivilinDatabase", MivilinDatabase.Instance)
                .Set("m_bossBubbleShooterPrefab", ShooterPrefabs.GameShooter(true).GetComponent<BossBubbleShooter>())
                .Set("m_iconDatabase", icons)
                .Set("m_boosterDatabase", boosters)
                .Set("m_victorySFX", Example.Build.Clip("Victory"))
                .Set("bubbleShooterPrefab", ShooterPrefabs.GameShooter().GetComponent<LannodexBubbleShooter>());
            // Assigned directly as a field rather than through Set, after the chain has produced
            // the component.
            game.m_papaQuestService = quests;

            // One object carries the initializer and three helpers; every helper is handed the
            // same initializer, so they must be added after it exists.
            GameObject starter = Example.Build.Object("GameInitializer");
            MivilinGameInitializer initializer = starter.AddComponent<MivilinGameInitializer>()
                .Set("m_game", game)
                .Set("m_heartService", hearts)
                .Set("m_hud", hud);
            starter.AddComponent<PlayMusicInGameplay>()
                .Set("m_gameInitializer", initializer)
                .Set("m_defaultBossMusic", Example.Build.Clip("BossMusic", 60f))
                .Set("m_defaultLevelMusic", Example.Build.Clip("LevelMusic", 60f));
            starter.AddComponent<LocationBackgroundSetter>()
                .Set("m_gameInitializer", initializer)
                .Set("m_backgroundSpriteRenderer", Example.Build.Object("Background").AddComponent<SpriteRenderer>());
            starter.AddComponent<WinCelebrationBackground>()
                .Set("m_gameInitializer", initializer)
                .Set("m_scrimAnimator", Example.Build.Object("WinScrim").AddComponent<Animator>())
                .Set("m_winEffectPrefab", EngineHost.Asset(() => Example.Build.Object("WinEffect")));
        }

        /// <summary>The HUD over the level: pause, the super meter, the in-level boosters, the boss meters and the objectives.</summary>
        public static LannodexGameplayHud Hud(Transform canvas, IconDatabase icons, BoosterDatabase boosters)
        {
            GameObject root = Example.Build.Object("GameplayHud", canvas);
            root.AddComponent<GameplayHudSlide>().Set("m_slideAnimation", root.AddComponent<Animator>());
            Transform t = root.transform;

            GameObject meter = Example.Build.Object("SuperMeter", t);
            // The button and the animator sit on the meter object itself, while the orb location
            // and the fill are child objects.
            SuperMeterHud superMeter = meter.AddComponent<SuperMeterHud>()
                .Set("m_meterOrbLocation", Example.Build.Object("Orb", meter.transform).transform)
                .Set("m_meter", Meter(meter.transform, "Fill"))
                .Set("m_button", meter.AddComponent<Button>())
                .Set("m_animator", meter.AddComponent<Animator>());

            GameObject inGame = Example.Build.Object("InGameBoosters", t);
            // Three booster buttons are built by name under the same parent, and each is given to
            // its own field.
            InGameBoosterHud inGameBoosters = inGame.AddComponent<InGameBoosterHud>()
                .Set("m_boosterDatabase", boosters)
                .Set("m_rainbowBubbleButton", PopupPrefabs.BoosterButton(inGame.transform, "RainbowBubble"))
                .Set("m_superFillButton", PopupPrefabs.BoosterButton(inGame.transform, "SuperFill"))
                .Set("m_aimLineButton", PopupPrefabs.BoosterButton(inGame.transform, "AimLine"));

            GameObject boss = Example.Build.Object("BossHud", t);
            // The boss HUD gets a one-element meter array and two head sprites; only the head
            // Image object is created here.
            BossHud bossHud = boss.AddComponent<BossHud>()
                .Set("m_bossLifeMeters", new[] { Meter(boss.transform, "BossLife") })
                .Set("m_bossImage", Example.Build.Object("BossHead", boss.transform).AddComponent<Image>())
                .Set("m_gargamelHeadImage", Example.Build.Sprite("GargamelHead"))
                .Set("m_azraelHeadImage", Example.Build.Sprite("AzraelHead"));

            GameObject items = Example.Build.Object("ItemObjectives", t);
            GameplayItemObjectiveHud itemObjectives = items.AddComponent<GameplayItemObjectiveHud>();
            // Exactly two item slots, "Item0" and "Item1", are made, set through the public field
            // instead of Set.
            itemObjectives.m_objectiveHuds = new[] { ItemObjective(items.transform, "Item0", icons), ItemObjective(items.transform, "Item1", icons) };

            GameObject bubbles = Example.Build.Object("BubbleObjective", t);
            GameObject bubbleCount = Example.Build.Object("BubblesLeft", bubbles.transform);
            // The bubble objective has one SingleBubbleObjectiveHud, whose count text is a child
            // named "Count" under "BubblesLeft".
            GameplayBubbleObjectiveHud bubbleObjective = bubbles.AddComponent<GameplayBubbleObjectiveHud>()
                .Set("m_objectiveHud", bubbleCount.AddComponent<SingleBubbleObjectiveHud>().Set("m_quantityText", Example.Build.Object("Count", bubbleCount.transform).AddComponent<Text>()));

            // The pause button is only created here, as a child of the root.
            return root.AddComponent<LannodexGameplayHud>()
                .Set("pauseButton", Example.Build.Object("Pause", t).AddComponent<Button>())
                .Set("m_animator", root.GetComponent<Animator>())
                .Set("m_superMeter", superMeter)
                .Set("m_inGameBoosterHud", inGameBoosters)
                .Set("m_bossHud", bossHud)
                .Set("m_boosterDatabase", boosters)
                .Set("m_iconDatabase", icons)
                .Set("m_itemObjectiveHud", itemObjectives)
                .Set("m_bubbleObjectiveHud", bubbleObjective)
                .Set("m_superActivatedSFX", Example.Build.Clip("SuperActivated"))
                .Set("m_superChargingSFX", Example.Build.Clip("SuperCharging"));
        }

        static ImageFillMeter Meter(Transform parent, string name)
        {
            GameObject meter = Example.Build.Object(name, parent);
            return meter.AddComponent<ImageFillMeter>().Set("m_fillImage", Example.Build.Object("Fill", meter.transform).AddComponent<Image>());
        }

        static SingleItemObjectiveHud ItemObjective(Transform parent, string name, IconDatabase icons)
        {
            GameObject item = Example.Build.Object(name, parent);
            // The icon is made with a RectTransform from the start. SetParent with false keeps its
            // default local position, rotation and scale instead of preserving its world
            // placement.
            GameObject icon = new GameObject("Icon", typeof(RectTransform));
            icon.transform.SetParent(item.transform, false);
            return item.AddComponent<SingleItemObjectiveHud>()
                .Set("m_iconDatabase", icons)
                .Set("m_icon", icon.AddComponent<Image>())
                .Set("m_quantityText", Example.Build.Object("Count", item.transform).AddComponent<Text>())
                .Set("m_doneMark", Example.Build.Object("Done", item.transform));
        }
    }
}

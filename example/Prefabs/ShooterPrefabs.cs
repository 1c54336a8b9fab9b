// The host's part of the gameplay prefabs: the bubbles, their art and database, the launcher (with
// its queue and fireworks) and the shooters with their board and turn graph: the core shooter, and
// the game's shooter with its super meter and the super heroes on its board.
using System;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;

namespace Example
{
    public static class ShooterPrefabs
    {
        /// <summary>The core shooter prefab, made once per world with everything it holds.</summary>
        public static GameObject Shooter()
        {
            return EngineHost.Asset(() => Make<PlaymakerBubbleShooter>("BubbleShooter").gameObject);
        }

        /// <summary>
        /// The game's shooter prefab (or the boss levels' one): the core shooter's parts, its super
        /// meter, a hero for each super, and the game's turn graph (the pre-level boosters are taken
        /// from the inventory, and the level's hero idles, before the first turn); the boss levels'
        /// one also loads its boss and plays the boss's turns (segments, counter attacks, death).
        /// </summary>
        public static GameObject GameShooter(bool boss = false)
        {
            return EngineHost.Asset(() =>
            {
                LannodexBubbleShooter shooter = boss ? Make<BossBubbleShooter>("BossBubbleShooter") : Make<LannodexBubbleShooter>("LannodexBubbleShooter");
                shooter.Set("m_superManager", shooter.gameObject.AddComponent<SuperManager>().Set("m_superSfx", Build.Clip("SuperFull")));
                var heroes = new List<MivilinBoard.SuperMivilin>();
                foreach (string superType in new[] { SuperType.bomb, SuperType.north, SuperType.vSplit, SuperType.bounce })
                    heroes.Add(new MivilinBoard.SuperMivilin { superType = superType, anim = Hero("Hero " + superType, shooter.board.bubbleContainer.parent), superSfx = Build.Clip("Hero " + superType) });
                ((MivilinBoard)shooter.board).Set("m_superMivilins", heroes.ToArray());
                shooter.GetComponent<PlayMakerFSM>().template = Resources.Load<TextAsset>(boss ? "Graphs/BossTurns" : "Graphs/LannodexTurns");
                if (boss) Build.Object("BossAnimationLoader", shooter.transform).AddComponent<BossAnimationLoader>();
                return shooter.gameObject;
            });
        }

        /// <summary>A hero beside the board: a Spine skeleton with idle, super, win and lose clips.</summary>
        static NpcSkeletonAnimationController Hero(string name, Transform parent)
        {
            GameObject hero = Build.Object(name, parent);
            var data = ScriptableObject.CreateInstance<Spine.Unity.SkeletonDataAsset>();
            data.animationNames = new[] { "Idle", "Super", "Win", "Lose" };
            data.animationDurations = new[] { 1f, 1.5f, 1.5f, 1.5f };
            var skeleton = hero.AddComponent<Spine.Unity.SkeletonAnimation>();
            skeleton.skeletonDataAsset = data;
            return hero.AddComponent<NpcSkeletonAnimationController>()
                .Set("m_skeletonAnimation", skeleton)
                .Set("m_idleClips", new[] { new IdleClip { name = "Idle", weight = 1f } })
                .Set("m_winClipName", "Win");
        }

        static T Make<T>(string name) where T : PlaymakerBubbleShooter
        {
            {
                BubbleDatabase database = BubblePrefabs.Database();
                GameObject shooter = Build.Object(name);
                GameObject board = Build.Object("Board", shooter.transform);
                board.transform.localPosition = new Vector3(-5.5f, 9f, 0f);
                Transform container = Build.Object("Bubbles", board.transform).transform;
                Transform ceiling = Build.Object("Ceiling", board.transform).transform;
                Build.Object("CeilingArt", ceiling).AddComponent<MeshRenderer>();
                board.AddComponent<MivilinBoard>()
                    .Set("m_bubbleContainer", container)
                    .Set("m_ceiling", ceiling);
                PlayMakerFSM fsm = shooter.AddComponent<PlayMakerFSM>();
                fsm.template = Resources.Load<TextAsset>("Graphs/BubbleShooterTurns");
                T component = shooter.AddComponent<T>()
                    .Set("m_fsm", fsm)
                    .Set("bubbleDatabase", database)
                    .Set("bubbleLauncherPrefab", Launcher(database));
                component.board = board.GetComponent<MivilinBoard>();
                return component;
            }
        }

        /// <summary>The launcher with its queue slots, firework point and aim line.</summary>
        static BubbleLauncher Launcher(BubbleDatabase database)
        {
            GameObject launcher = Build.Object("BubbleLauncher");
            launcher.transform.position = new Vector3(0f, -7f, 0f);
            var slots = new[]
            {
                Build.Object("Slot0", launcher.transform).transform,
                Build.Object("Slot1", launcher.transform).transform,
                Build.Object("Slot2", launcher.transform).transform,
            };
            slots[1].localPosition = new Vector3(-1.5f, -0.8f, 0f);
            slots[2].localPosition = new Vector3(-2.7f, -0.8f, 0f);
            Transform fireworks = Build.Object("FireworkSpawnPoint", launcher.transform).transform;
            LineRenderer aimLine = Build.Object("AimLine", launcher.transform).AddComponent<LineRenderer>();
            BubbleLauncher bubbleLauncher = launcher.AddComponent<BubbleLauncher>()
                .Set("m_aimLine", aimLine)
                .Set("m_bubbleLayerMask", (1 << BubblePrefabs.BubblePhysicsLayer) | (1 << 9));
            launcher.AddComponent<BubbleQueue>()
                .Set("m_bubbleDatabase", database)
                .Set("m_spawnPoints", slots)
                .Set("m_bubbleFireworkSpawnPoint", fireworks);
            launcher.AddComponent<BubbleFireworkLauncher>()
                .Set("m_fireworkBubblePrefab", database.GetBubblePrefab(BubbleType.NormalColored));
            return bubbleLauncher;
        }
    }
}

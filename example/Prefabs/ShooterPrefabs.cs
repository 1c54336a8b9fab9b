// The host's part of the gameplay prefabs: the bubbles, their art and database, the launcher (with
// its queue and fireworks) and the shooter with its board and turn graph.
using System;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;

namespace Example
{
    public static class ShooterPrefabs
    {
        /// <summary>The shooter prefab, made once per world with everything it holds.</summary>
        public static GameObject Shooter()
        {
            return EngineHost.Asset(() =>
            {
                BubbleDatabase database = BubblePrefabs.Database();
                GameObject shooter = Build.Object("BubbleShooter");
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
                shooter.AddComponent<PlaymakerBubbleShooter>()
                    .Set("m_fsm", fsm)
                    .Set("bubbleDatabase", database)
                    .Set("bubbleLauncherPrefab", Launcher(database));
                return shooter;
            });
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

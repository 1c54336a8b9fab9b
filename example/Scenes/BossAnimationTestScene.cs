// The host's part of the boss-animation test scene and of the three boss prefabs under Resources/BossAnims.
using System.Collections.Generic;
using UnityEngine;

namespace Example
{
    public static class BossAnimationTestScene
    {
        public const string Name = "BossAnimationTest";

        public static void Register()
        {
            foreach (string boss in new[] { "Gargamel", "Azrael", "Monty" })
                EngineHost.RegisterPrefab("BossAnims/" + boss, EngineHost.Asset(() => BossPrefab(boss)));
            EngineHost.RegisterScene(Name, () =>
            {
                Build.Camera();
                GameObject runner = Build.Object("BossAnimationTestRunner");
                runner.AddComponent<BossAnimationLoader>();
                runner.AddComponent<BossAnimationTestRunner>();
            });
        }

        /// <summary>A boss: the renderer and sorting layer on the root, the animator on a child, and its sounds.</summary>
        public static GameObject BossPrefab(string boss)
        {
            GameObject root = Build.Object(boss);
            MeshRenderer renderer = root.AddComponent<MeshRenderer>();
            // The sorting layer and renderer stay on the root; only the animator moves to a child.
            SortingLayer sortingLayer = root.AddComponent<SortingLayer>().Set("m_sortingLayerName", "Foreground");
            Animator animator = Build.Object("Animator", root.transform).AddComponent<Animator>();
            // The boss starts in Intro. Each transition key leads to the state of that name, such
            // as "CastState" to "Cast".
            animator.runtimeAnimatorController = new RuntimeAnimatorController
            {
                name = boss + "Controller",
                defaultState = "Intro",
                transitions = new Dictionary<string, string>
                {
                    { "GetHitState", "Get Hit" }, { "CastState", "Cast" }, { "DeathState", "Death" }, { "RaiseBubblesState", "Raise Bubbles" },
                },
            };
            root.AddComponent<BossAnimationController>()
                .Set("m_bossAnimator", animator)
                .Set("m_sortingLayer", sortingLayer)
                .Set("m_renderer", renderer)
                .Set("m_bossHitSFX", Build.Clip(boss + "Hit"))
                .Set("m_bossIntroSFX", Build.Clip(boss + "Intro", 3f))
                .Set("m_bossCastSFX", Sound(boss + "Cast"))
                .Set("m_bossRaiseBubblesSFX", Sound(boss + "RaiseBubbles"));
            return root;
        }

        /// <summary>
        /// Only an English clip is given, so any other language has no coupling here.
        /// </summary>
        static LocalizedAudio Sound(string name)
        {
            return new LocalizedAudio { locationClips = new[] { new LocalizedAudio.AudioCoupling { language = "English", clip = Build.Clip(name) } } };
        }
    }
}

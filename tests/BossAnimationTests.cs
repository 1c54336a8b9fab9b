/*
 * Tests for the boss animation preview: one starts the "bossanims" scene and, by re-seeding the
 * random generator, predicts which animation the scene plays every two seconds, checking them
 * against the boss Animator's recorded history. The other drives BossAnimationLoader directly, one
 * engine frame at a time, to check its callback answers.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Host = Example.Host;

namespace Lannodex.Tests
{
    public class BossAnimationTests : World
    {
        /// <summary>
        /// The true argument lets the search reach an inactive child, so the Animator is found even
        /// before the boss is shown.
        /// </summary>
        static Animator BossAnimator() { return GameObject.Find("BossAnimationTestRunner/Gargamel(Clone)").GetComponentInChildren<Animator>(true); }

        [Fact]
        public void PreviewSceneLoadsTheBossAndPlaysARandomAnimationEveryTwoSeconds()
        {
            Host.Start("bossanims");
            // Seeding with 4 and drawing six picks in 0..5 (the int max of Random.Range is
            // exclusive) predicts the scene's draws; re-seeding with 4 then lets the scene draw
            // the same sequence.
            Random.InitState(4);
            int[] picks = Enumerable.Range(0, 6).Select(_ => Random.Range(0, 6)).ToArray();
            Random.InitState(4);

            var expected = new List<string>();
            bool shown = false;
            // At 1.9 s the first two-second tick has not fired, so nothing has played yet.
            Host.Wait(1.9f);
            Assert.Empty(BossAnimator().history);
            foreach (int pick in picks)
            {
                Host.Wait(2f);
                string entry = new[] { "CastState", "DeathState", "GetHitState", "> Intro", "WhichIdle=1", "RaiseBubblesState" }[pick];
                // Pick 3 is the intro, which is recorded only once: a repeat adds no entry.
                // Entries before the first intro carry " (inactive)" and later ones do not, e.g.
                // picks 0, 3, 1 give "CastState (inactive)", "> Intro", "GetHitState".
                if (pick == 3 && shown) continue;
                if (pick == 3) shown = true;
                expected.Add(shown || pick == 3 ? entry : entry + " (inactive)");
                Assert.Equal(expected, BossAnimator().history);
            }
            // Seed 4 must draw the intro at least once, and the boss's renderer is on afterwards.
            Assert.True(shown);
            Assert.True(GameObject.Find("BossAnimationTestRunner/Gargamel(Clone)").GetComponent<MeshRenderer>().enabled);
        }

        [Fact]
        public void LoaderAnswersNullToASecondLoadInFlightAndToAMissingBoss()
        {
            var loader = new GameObject("Loader").AddComponent<BossAnimationLoader>();
            var answers = new List<BossAnimationController>();
            // The first request is in flight, so the second is answered null at once, before any
            // frame runs.
            loader.LoadBossAnimation(answers.Add, BossAnimationLoader.Boss.Azrael);
            loader.LoadBossAnimation(answers.Add, BossAnimationLoader.Boss.Monty);
            Assert.Equal(new BossAnimationController[] { null }, answers);
            // One frame completes the first load: a clone parented under the loader.
            EngineHost.Step(Host.FrameTime);
            Assert.Equal("Azrael(Clone)", answers[1].name);
            Assert.Same(loader.transform, answers[1].transform.parent);

            // A null prefab for this path makes the next load find nothing, and the answer is
            // null.
            EngineHost.RegisterPrefab("BossAnims/Monty", null);
            loader.LoadBossAnimation(answers.Add, BossAnimationLoader.Boss.Monty);
            EngineHost.Step(Host.FrameTime);
            Assert.Null(answers[2]);
            // A failed load leaves the loader free, so the next request still succeeds.
            loader.LoadBossAnimation(answers.Add, BossAnimationLoader.Boss.Gargamel);
            EngineHost.Step(Host.FrameTime);
            Assert.Equal("Gargamel(Clone)", answers[3].name);
        }
    }
}

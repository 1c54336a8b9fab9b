/*
 * When the boss loses health, this PlayMaker action plays the low-health animation once health is
 * at or below 0.25. It then finds the configured counter attacks whose health threshold was
 * crossed since the last run and spawns their bubbles onto the board. CastCounters runs the steps
 * in order: it waits for bubbles that are dropping or popping, UpdateData places each attack's
 * bubbles and optional covers into the board data and queues them per attack, and Animate starts
 * one tween per bubble. Finish comes either from CastCounters, when nothing is tweening, or from
 * the last TweenBubble. The shared fields carry data between these coroutines, so they must run in
 * that order.
 */
using HutongGames.PlayMaker;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using QuameVio.Core;
using QuameVio.BubbleShooter;

using Random = UnityEngine.Random;

namespace QuameVio.Lannodex
{
    [ActionCategory("Bubble Shooter")]
    public class BubbleShooterBossOnHealthLoss : QuameVio.BubbleShooter.BubbleShooterAction
    {
        /// <summary>
        /// A neighbour buffer that CheckForNeighbors allocates once and reuses, so each call writes
        /// into it instead of allocating a new array.
        /// </summary>
        VectorHex[] m_neighborCheck;
        /// <summary>
        /// The number of TweenBubble coroutines still running. Animate sets it, each tween
        /// decrements it, and reaching zero finishes the action.
        /// </summary>
        int m_bubblesAnimating;
        /// <summary>
        /// Holds one list for each counter attack that produced bubbles. UpdateData fills it and
        /// Animate drains it.
        /// </summary>
        Queue<List<IBubble>> m_bubblesToAnimate;
        /// <summary>
        /// The result slot of the per-attack UpdateData coroutine, which cannot return a value; the
        /// list overload reads it after each yield.
        /// </summary>
        List<IBubble> m_singleCounterBubbles;

        /// <summary>
        /// Filled from the shooter the first time it is found and then reused on later entries.
        /// </summary>
        BossAnimationController m_bossAnimationController;

        public override void OnEnter()
        {
            base.OnEnter();

            BossBubbleShooter bossShooter = bubbleShooter as BossBubbleShooter;
            if (bossShooter == null)
            {
                LogIt.Error("BubbleShooterBossOnHealthLoss", "Null bossShooter");
                Finish();
                return;
            }

            if (m_bubblesToAnimate == null)
            {
                m_bubblesToAnimate = new Queue<List<IBubble>>();
            }
            m_bubblesToAnimate.Clear();

            // countersRunUpToBossHealth holds the health at the previous run. It is read before
            // being overwritten, so the next entry only counts thresholds crossed after this one.
            float previousBossHealth = bossShooter.countersRunUpToBossHealth;
            float currentBossHealth = bossShooter.bossLife;

            bossShooter.countersRunUpToBossHealth = bossShooter.bossLife;
            if (m_bossAnimationController == null && bubbleShooter as BossBubbleShooter != null)
            {
                m_bossAnimationController = (bubbleShooter as BossBubbleShooter).BossAnimController;
            }

            // A Unity object in a bool test is false when it is null or destroyed, so the
            // animation is skipped in either case.
            if (currentBossHealth <= 0.25f && m_bossAnimationController)
            {
                m_bossAnimationController.LowHealth();
            }

            StartCoroutine(CastCounters(previousBossHealth, currentBossHealth));
        }

        IEnumerator CastCounters(float previousBossHealth, float currentBossHealth)
        {
            List<CounterAttackSetting> counterAttacksToPerform = GetCounterAttacksToPerform(previousBossHealth, currentBossHealth);

            // The wait for the board to settle only happens when at least one attack will run, so
            // entries with no attacks are not delayed.
            if (counterAttacksToPerform != null && counterAttacksToPerform.Count > 0)
            {
                yield return StartCoroutine(WaitForDroppedBubblesToFinish());
            }

            // Runs even when the list is empty. It still waits one fixed update, replaces the
            // queue and repositions the board.
            yield return StartCoroutine(UpdateData(counterAttacksToPerform));

            yield return StartCoroutine(Animate(m_bubblesToAnimate));

            // With bubbles tweening, Finish comes from the last TweenBubble instead.
            if (m_bubblesAnimating == 0)
            {
                Finish();
            }
        }

        IEnumerator WaitForDroppedBubblesToFinish()
        {
            // Uses realtimeSinceStartup, which ignores timeScale, so the limit of about 2.333
            // seconds is wall-clock time. After that the loop gives up and logs a timeout, so the
            // counter attack is not held back for good.
            float startTime = Time.realtimeSinceStartup;
            while(bubbleShooter.areBubblesDropping || bubbleShooter.areBubblesPopping)
            {
                yield return null;
                float timeWaiting = Time.realtimeSinceStartup - startTime;
                if(timeWaiting > 2.333f)
                {
                    LogIt.Error(this, "Timed Out");
                    break;
                }
            }
        }

        IEnumerator Animate(Queue<List<IBubble>> bubblesToAnimate)
        {
            LogIt.Warn("Animate not implemented yet.");

            // The count is taken before the loop because each Dequeue shrinks Count.
            int queueCount = bubblesToAnimate.Count;

            // The counter event and RaiseBubbles fire once per run, and only when at least one
            // attack produced bubbles.
            if(queueCount > 0)
            {
                BossBubbleShooter bossShooter = bubbleShooter as BossBubbleShooter;
                if(bossShooter != null)
                {
                    bossShooter.RaiseBossCounterEvent();
                }

                if (m_bossAnimationController)
                {
                    m_bossAnimationController.RaiseBubbles();
                }
            }

            // No tween decrements before this total is complete: each TweenBubble yields on
            // WaitForSeconds before reaching its decrement, and StartCoroutine returns at that
            // first yield.
            m_bubblesAnimating = 0;

            for(int i = 0; i < queueCount; i++)
            {
                List<IBubble> bubbles = bubblesToAnimate.Dequeue();
                m_bubblesAnimating += bubbles.Count;

                for (int j = 0; j < bubbles.Count; j++)
                {
                    StartCoroutine(TweenBubble(bubbles[j]));
                }
            }

            // After this returns, CastCounters reads m_bubblesAnimating. With no bubbles it is
            // still 0, so CastCounters calls Finish itself.
            yield return null;
        }

        IEnumerator TweenBubble(IBubble bubble)
        {
            // The target is the spot where placement and RepositionBubbles left the art. The start
            // keeps the target's z, which ViewportToWorldPoint reads as distance from the camera.
            // Its x is random across the screen width and its y is -1, one screen height below the
            // bottom edge; for example, Random.value 0.5 gives a start below the centre. That
            // point is then converted into the parent's local space.
            Vector3 targetLocalPosition = bubble.bubbleArt.transform.localPosition;
            Vector3 startLocalPosition = targetLocalPosition;
            startLocalPosition.x = Random.value;
            startLocalPosition.y = -1.0f;
            startLocalPosition = Camera.main.ViewportToWorldPoint(startLocalPosition);
            startLocalPosition = bubble.bubbleArt.transform.parent.InverseTransformPoint(startLocalPosition);
            float elapsedTweenTime = 0.0f;

            bubble.bubbleArt.transform.localPosition = startLocalPosition;
            // A scale close to zero hides the art during the random delay, and it then grows with
            // the tween.
            bubble.bubbleArt.transform.localScale = 0.00001f * Vector3.one;

            // Each bubble waits a random 0 to about 0.333 seconds, so the bubbles rise in a
            // staggered way rather than all at once.
            yield return new WaitForSeconds(0.33333f * Random.value);

            // Runs for about 0.6666 seconds. The eased fraction t moves the art from start to
            // target and scales it from 0 to 1. The loop stops early if the bubble or its art has
            // become null.
            while(elapsedTweenTime < 0.6666f && bubble != null && bubble.bubbleArt != null)
            {
                float t = Interpolate.EaseOutExpo(0.0f, 1.0f, elapsedTweenTime, 0.6666f);

                bubble.bubbleArt.transform.localPosition = Vector3.Lerp(startLocalPosition, targetLocalPosition, t);
                bubble.bubbleArt.transform.localScale = t * Vector3.one;

                elapsedTweenTime += Time.deltaTime;
                yield return null;
            }

            // Snaps to the exact end values, because t on the last frame is still below 1.
            if(bubble != null && bubble.bubbleArt != null)
            {
                bubble.bubbleArt.transform.localPosition = targetLocalPosition;
                bubble.bubbleArt.transform.localScale = Vector3.one;
            }

            // The decrement happens even if the bubble vanished, so the count still reaches zero
            // and Finish still fires.
            m_bubblesAnimating--;

            if(m_bubblesAnimating <= 0)
            {
                Finish();
            }
        }

        IEnumerator UpdateData(List<CounterAttackSetting> counterAttacksToPerform)
        {
            // One fixed update passes before any placement. The queue is then replaced, so
            // anything enqueued earlier is dropped.
            yield return new WaitForFixedUpdate();

            m_bubblesToAnimate = new Queue<List<IBubble>>();

            for (int isetting = 0; isetting < counterAttacksToPerform.Count; isetting++)
            {
                m_singleCounterBubbles = null;
                yield return StartCoroutine(UpdateData(counterAttacksToPerform[isetting]));
                // Empty lists are not queued: a disabled attack, an invalid attack, or one where
                // every bubble failed produces no list. Animate therefore only sees attacks that
                // have bubbles.
                if (m_singleCounterBubbles != null && m_singleCounterBubbles.Count > 0)
                {
                    m_bubblesToAnimate.Enqueue(m_singleCounterBubbles);
                }
            }

			// Runs once after every attack has placed its bubbles.
			bubbleShooter.board.RepositionBubbles();
        }

        /// <summary>
        /// Fills m_singleCounterBubbles for one attack. Each invalid setting exits with the list
        /// still empty: disabled, healthPercent not strictly between 0 and 100, or no attacks.
        /// </summary>
        IEnumerator UpdateData(CounterAttackSetting counterAttack)
        {
            m_singleCounterBubbles = new List<IBubble>();

            if (!counterAttack.enabled)
            {
                LogIt.Warn("Cancelling counter attack because it is not enabled.");
                yield break;
            }

            if (counterAttack.healthPercent <= 0 || counterAttack.healthPercent >= 100)
            {
                LogIt.Warn("Cancelling counter attack because healthPercent is not a valid value. " + counterAttack.healthPercent);
                yield break;
            }

            if(counterAttack.numberOfAttacks <= 0)
            {
                LogIt.Warn("Canceling counter attack because numberOfAttacks is " + counterAttack.numberOfAttacks);
                yield break;
            }

            for(int ibubbles = 0; ibubbles < counterAttack.numberOfAttacks; ibubbles++)
            {
                IBubble newCounterBubble = GetCounterAttackBubble(counterAttack);

                if(newCounterBubble == null)
                {
                    LogIt.Error("BubbleShooterBossOnHealthLoss", "Null counterBubbles[n]");
                    continue;
                }

                m_singleCounterBubbles.Add(newCounterBubble);
                // The art is hidden right away; TweenBubble grows it back later.
                newCounterBubble.bubbleArt.transform.localScale = 0.00001f * Vector3.one;

                VectorHex? attackPosition = GetValidAttackPosition();

                // Each try picks a new random angle, so the first miss is followed by up to 10
                // more tries, 11 in all. If every try misses, the bubble is popped and removed
                // from the list so it is never tweened.
                if (!attackPosition.HasValue)
                {
                    LogIt.Error("BubbleShooterBossOnHealthLoss", "Null attackPosition");

                    for (int k = 0; k < 10; k++)
                    {
                        attackPosition = GetValidAttackPosition();
                        if (attackPosition.HasValue)
                        {
                            break;
                        }
                    }

                    if (!attackPosition.HasValue)
                    {
                        LogIt.Error("BubbleShooterBossOnHealthLoss", "Null attackPosition after 10 tries. Popping the bubble");
                        newCounterBubble.SchedulePop(0.0f, true);
                        m_singleCounterBubbles.Remove(newCounterBubble);
                        continue;
                    }
                }

                PlaceBubbleInData(newCounterBubble, attackPosition.Value);

                yield return new WaitForFixedUpdate();

                // A cover that is created joins the same list, so it is tweened with the counter
                // bubbles.
                IBubble coverBubble = CreateAndPlaceCoverIfNeeded(newCounterBubble, counterAttack);
                if(coverBubble != null)
                {
                    m_singleCounterBubbles.Add(coverBubble);
                }
            }

            if (m_singleCounterBubbles.Count <= 0)
            {
                LogIt.Error("BubbleShooterBossOnHealthLoss", "Counter ended up with zero counter bubbles.");
            }
        }

        /// <summary>
        /// Returns a cover only when the counter bubble has non-negative coordinates, is a
        /// ColoredBubble, has a neighbour, passes the random roll, and the cover's own cell and
        /// layer are empty; otherwise it returns null.
        /// </summary>
        IBubble CreateAndPlaceCoverIfNeeded(IBubble newCounterBubble, CounterAttackSetting counterAttack)
        {
            if(newCounterBubble.col < 0 || newCounterBubble.row < 0)
            {
                LogIt.Error("BubbleShooterBossOnHealthLoss", "Attempting to place cover over newCounterBubble which has col " + newCounterBubble.col + " and row " + newCounterBubble.row);
                return null;
            }

            ColoredBubble newCounterColoredBubble = newCounterBubble as ColoredBubble;
            if(newCounterColoredBubble == null)
            {
                return null;
            }

            bool hasNeighbors = CheckForNeighbors(VectorHex.FromColumnRowCoordinates(newCounterColoredBubble.col, newCounterColoredBubble.row));

            if(!hasNeighbors)
            {
                LogIt.Error("BubbleShooterBossOnHealthLoss", "CoverBubble is attempting to go where there are no neighbors.");
                return null;
            }

            // Range(0, 100) gives 0 to 99. With coverPercent 30, the values 0 to 29 pass, which is
            // 30 chances in 100.
            int ranInt = Random.Range(0, 100);
            if(ranInt < counterAttack.coverPercent)
            {
                CoverBubble cover = GetBubbleInstance(BubbleType.CoverBubble) as CoverBubble;
                if(cover != null)
                {
                    cover.col = newCounterBubble.col;
                    cover.row = newCounterBubble.row;

                    // Cover is not supposed to go on a space where there
                    // is already a bubble.
                    if(bubbleShooter.board.GetCell(cover.col, cover.row, cover.layer) != null)
                    {
                        // The unused cover goes back to the pool rather than being left in the
                        // scene.
                        PoolManager.PoolObject(cover.gameObject);
                        return null;
                    }

                    bubbleShooter.board.SetCell(cover.col, cover.row, cover, cover.layer);
                    cover.bubbleArt.transform.localScale = 0.00001f * Vector3.one;
					bubbleShooter.board.RepositionBubbles();

                    return cover;
                }
            }
            else
            {
                return null;
            }

            return null;
        }

        /// <summary>
        /// Writes the coordinates onto the bubble, records it in the board's cell on its own layer,
        /// and moves its GameObject to that cell's world position through bubbleContainer.
        /// </summary>
        private void PlaceBubbleInData(IBubble bubble, VectorHex attackPosition)
        {
            if (bubble == null)
            {
                LogIt.Error("BubbleShooterBossOnHealthLoss", "PlaceBubbleInData received a null bubble.");
                return;
            }

            bubble.col = attackPosition.col;
            bubble.row = attackPosition.row;

            bubbleShooter.board.SetCell(attackPosition, bubble, bubble.layer);

			Vector2 localPosition = bubbleShooter.board.GetLocalPosition(attackPosition);
			Vector3 worldPosition = bubbleShooter.board.bubbleContainer.TransformPoint(localPosition);
			bubble.gameObject.transform.position = worldPosition;
		}

        /// <summary>
        /// Simulates a shot from the viewport point (0.5, 0.25), which is centred horizontally and
        /// a quarter of the way up. The angle is random between 35 and 145 degrees measured from
        /// +x, so 90 points straight up. The end of the path is snapped to the nearest free cell.
        /// That cell is rejected if it has a negative coordinate, has no neighbour, or lies at or
        /// beyond BOTTOM_LINE_FOR_BUBBLES.
        /// </summary>
        private VectorHex? GetValidAttackPosition()
        {
			Vector2 shootPosition = Camera.main.ViewportToWorldPoint(new Vector3(0.5f, 0.25f, 0.0f));

            float minAngle = 35.0f;
            float maxAngle = 145.0f;
            float randomAngle = Random.Range(minAngle, maxAngle);
            randomAngle *= Mathf.Deg2Rad;
            Vector2 startDir = new Vector2(Mathf.Cos(randomAngle), Mathf.Sin(randomAngle));
            startDir = startDir.normalized;

            List<Vector2> trajectory = new List<Vector2>();

            if (bubbleShooter.bubbleLauncher.GetTrajectory(shootPosition, startDir, false, out trajectory))
            {
                // The last trajectory point is where the simulated bubble comes to rest.
                Vector2 lastPoint = trajectory[trajectory.Count - 1];
                VectorHex foundPosition;

                if (bubbleShooter.bubbleLauncher.board.GetNearestAvailableIndexFromWorldPoint(lastPoint, out foundPosition))
                {
                    if(foundPosition.col < 0 || foundPosition.row < 0)
                    {
                        LogIt.Error("BubbleShooterBossOnHealthLoss", "Trajectory gave us col " + foundPosition.col + " row " + foundPosition.row);
                        return null;
                    }

                    bool hasNeighbors = CheckForNeighbors(foundPosition);
                    
                    if(!hasNeighbors)
                    {
                        LogIt.Error("BubbleShooterBossOnHealthLoss", "Boss counter is trying to place a bubble at " + foundPosition.col + ", " + foundPosition.row + " where there are no neighbors.");
                        return null;
                    }

                    if(foundPosition.row >= BossBubbleShooter.BOTTOM_LINE_FOR_BUBBLES)
                    {
                        LogIt.Log("Found a place below the minimum line for bubbles on board. Cannot place bubbles here.");
                        return null;
                    }

                    return foundPosition;
                }
                else
                {
                    LogIt.Error("BubbleShooterBossOnHealthLoss", "Could not foundPosition from trajectory");
                    return null;
                }
            }
            else
            {
                LogIt.Error("BubbleShooterBossOnHealthLoss", "Failed to get trajectory");
                return null;
            }
        }

        /// <summary>
        /// A cell in row 0 always counts as attached. Any other cell needs at least one occupied
        /// neighbour on the default bubble layer. Each call overwrites the shared m_neighborCheck
        /// buffer.
        /// </summary>
        bool CheckForNeighbors(VectorHex foundPosition)
        {
            if(foundPosition.row == 0)
            {
                return true;
            }

            if(m_neighborCheck == null)
            {
                m_neighborCheck = new VectorHex[VectorHex.c_NEIGHBOR_COUNT];

                for(int n = 0; n < m_neighborCheck.Length; n++)
                {
                    m_neighborCheck[n] = new VectorHex();
                }
            }

            foundPosition.GetNeighborsNonAlloc(m_neighborCheck);

            for(int n = 0; n < m_neighborCheck.Length; n++)
            {
                if(bubbleShooter.board.GetCell(m_neighborCheck[n], (int)BubbleLayer.BUBBLE_LAYER_DEFAULT) != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A weighted draw picks a roll from 1 to the total weight, then subtracts the weights in a
        /// fixed order: blue, chompy, dragonFly, green, purple, red, stone, teal, yellow. The first
        /// weight that brings the roll to 0 or below wins. For example, with blue 2, dragonFly 3
        /// and all others 0, the total is 5. A roll of 3 gives 3 - 2 = 1, then 1 - 0 = 1, then 1 -
        /// 3 = -2, so the result is PrimeExplodeBubble; rolls 1 and 2 give blue.
        /// </summary>
        private IBubble GetCounterAttackBubble(CounterAttackSetting counterAttack)
        {
            int totalWeight = counterAttack.blueWeight + counterAttack.chompyWeight + counterAttack.dragonFlyWeight + counterAttack.greenWeight + counterAttack.purpleWeight
                + counterAttack.redWeight + counterAttack.stoneWeight + counterAttack.tealWeight + counterAttack.yellowWeight;

            int randomInt = Random.Range(1, totalWeight + 1);
            randomInt -= counterAttack.blueWeight;

            if (randomInt <= 0)
            {
                IBubble bubble = GetBubbleInstance(BubbleType.NormalColored);
                bubble.bubbleColorMask = BubbleColorMask.BLUE;

                return bubble;
            }

            randomInt -= counterAttack.chompyWeight;
            if (randomInt <= 0)
            {
                return GetBubbleInstance(BubbleType.ChompyBubble);
            }

            randomInt -= counterAttack.dragonFlyWeight;
            if (randomInt <= 0)
            {
                return GetBubbleInstance(BubbleType.PrimeExplodeBubble);
            }

            randomInt -= counterAttack.greenWeight;
            if (randomInt <= 0)
            {
                IBubble bubble = GetBubbleInstance(BubbleType.NormalColored);
                bubble.bubbleColorMask = BubbleColorMask.GREEN;

                return bubble;
            }

            randomInt -= counterAttack.purpleWeight;
            if (randomInt <= 0)
            {
                IBubble bubble = GetBubbleInstance(BubbleType.NormalColored);
                bubble.bubbleColorMask = BubbleColorMask.PURPLE;

                return bubble;
            }

            randomInt -= counterAttack.redWeight;
            if (randomInt <= 0)
            {
                IBubble bubble = GetBubbleInstance(BubbleType.NormalColored);
                bubble.bubbleColorMask = BubbleColorMask.RED;

                return bubble;
            }

            randomInt -= counterAttack.stoneWeight;
            if (randomInt <= 0)
            {
                return GetBubbleInstance(BubbleType.StoneBubble);
            }

            randomInt -= counterAttack.tealWeight;
            if (randomInt <= 0)
            {
                IBubble bubble = GetBubbleInstance(BubbleType.NormalColored);
                bubble.bubbleColorMask = BubbleColorMask.TEAL;

                return bubble;
            }

            randomInt -= counterAttack.yellowWeight;
            if (randomInt <= 0)
            {
                IBubble bubble = GetBubbleInstance(BubbleType.NormalColored);
                bubble.bubbleColorMask = BubbleColorMask.YELLOW;

                return bubble;
            }

            LogIt.Error("BubbleShooterBossOnHealthLoss", "Failed to GetCounterAttackBubble");
            return null;
        }

        /// <summary>
        /// Takes a pooled instance of the database prefab for this type and sets its board, its
        /// type and GameObject layer 9. Returns null when the shooter is not a BossBubbleShooter.
        /// </summary>
        private IBubble GetBubbleInstance(int bubbleType)
        {
            BossBubbleShooter bossShooter = bubbleShooter as BossBubbleShooter;
            if (bossShooter != null)
            {
                GameObject newGameObject = PoolManager.GetInstance(bossShooter.bubblesDatabase.GetBubblePrefab(bubbleType));
                IBubble newBubble = newGameObject.GetComponent<IBubble>();
                
                newBubble.board = bubbleShooter.board;
                newBubble.bubbleType = bubbleType;
                newBubble.gameObject.layer = 9;

                return newBubble;
            }

            return null;
        }

        /// <summary>
        /// Always returns a list, which may be empty. Disabled attacks are skipped. The chosen
        /// attacks are sorted using CounterAttackSetting's own ordering.
        /// </summary>
        private List<CounterAttackSetting> GetCounterAttacksToPerform(float previousBossHealth, float currentBossHealth)
        {
            List<CounterAttackSetting> counterAttacksToPerform = new List<CounterAttackSetting>();

            BossBubbleShooter bossShooter = bubbleShooter as BossBubbleShooter;
            if (bossShooter == null)
            {
                return counterAttacksToPerform;
            }

            ILevelData levelData = bossShooter.levelData;

            if (levelData.LannodexData.BossCounterAttacks == null || levelData.LannodexData.BossCounterAttacks.Length <= 0)
            {
                return counterAttacksToPerform;
            }

            for (int i = 0; i < levelData.LannodexData.BossCounterAttacks.Length; i++)
            {
                if (!levelData.LannodexData.BossCounterAttacks[i].enabled)
                {
                    continue;
                }

                var percentFloat = levelData.LannodexData.BossCounterAttacks[i].healthPercent / 100.0f;
                // A threshold counts as crossed when current <= threshold < previous. For example,
                // going from 0.8 to 0.45 triggers healthPercent 50 (0.5) but not 40 (0.4). Equal
                // or rising health triggers nothing.
                bool isNearThresholdPercent = currentBossHealth <= percentFloat && percentFloat < previousBossHealth;

                if (isNearThresholdPercent)
                {
                    counterAttacksToPerform.Add(levelData.LannodexData.BossCounterAttacks[i]);
                }
            }

            counterAttacksToPerform.Sort();

            return counterAttacksToPerform;
        }
    }
}

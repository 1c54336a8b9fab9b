using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// Gum bubble that pops its same-type cluster when there are three or more, and on drop flies
    /// into the shot queue, with at most two on the queue.
    /// </summary>
    public class TripleDentGumBubble : BaseBubble
    {
        [SerializeField]
        private GameObject artPrefab;

        const int maxAllowedOnQueue = 2;
        private BubbleQueue m_bubbleQueue;
        VectorHex[] neighborIndices = new[]
        {
            new VectorHex(),
            new VectorHex(),
            new VectorHex(),
            new VectorHex(),
            new VectorHex(),
            new VectorHex()
        };

        /// <summary>
        /// Static and shared by every gum bubble flying to the queue. The queue is repositioned
        /// only once the last one lands.
        /// </summary>
        public static int inTransitCount { get; private set; }

        public void ResolveDependency(BubbleQueue bubbleQueue)
        {
            this.m_bubbleQueue = bubbleQueue;
        }

        public override void Activate()
        {
            // The result includes this bubble, so a count of 3 means this one plus two connected
            // neighbours.
            List<BubbleDistance> bubblesToPop = GetConnectedBubblesWithSameType(this);
            // PopSequenceRoutine from PrimeExplodeBubble does what we want,
            // but it needs at leats 3 to activate
            if (bubblesToPop.Count >= 3)
            {
                m_wasPoppedBy = PopCondition.Rule;
                float startTime = 0;
                float interval = 0.1f;
                foreach (BubbleDistance b in bubblesToPop)
                {
                    b.bubble.wasPoppedBy = PopCondition.Rule;
                    // Breadth-first distance staggers the pops. Distance 2 pops at 0.2 s.
                    b.bubble.SchedulePop(startTime + interval * b.distance, false);
                }
            }

            base.Activate();
        }

        // Based on `GetBubblesConnectedToBubble` in BoardLogic.cs
        protected virtual List<BubbleDistance> GetConnectedBubblesWithSameType(IBubble firstBubble)
        {
            List<BubbleDistance> visitedBubblesResult = new List<BubbleDistance>();

            HashSet<IBubble> visitedBubbleHashSet = new HashSet<IBubble>();

            List<BubbleDistance> bubblesToVisit = new List<BubbleDistance>();
            // A List, not a set. RemoveAt(0) keeps it in step with bubblesToVisit, and Contains on
            // it is linear.
            List<IBubble> bubblesToVisitHashSet = new List<IBubble>();
            bubblesToVisit.Add(new BubbleDistance(firstBubble, 0));
            bubblesToVisitHashSet.Add(firstBubble);

            VectorHex[] neighbors = new VectorHex[VectorHex.c_NEIGHBOR_COUNT];

            while (bubblesToVisit.Count > 0)
            {
                BubbleDistance currentBubble = bubblesToVisit[0];

                visitedBubblesResult.Add(currentBubble);
                visitedBubbleHashSet.Add(currentBubble.bubble);
                bubblesToVisit.RemoveAt(0);
                bubblesToVisitHashSet.RemoveAt(0);

                // Iterate through neighbors
                currentBubble.bubble.Position.GetNeighborsNonAlloc(neighbors);
                for (int i = 0; i < neighbors.Length; i++)
                {
                    VectorHex neighborGridPosition = neighbors[i];

                    // 1. Bound Check:
                    if (false == board.IsValidGridPosition(neighborGridPosition))
                    {
                        continue;
                    }

                    // 2. Check if there is bubble
                    IBubble bubbleAtNeighborPosition = board.GetCell(neighborGridPosition.col, neighborGridPosition.row, (int)BubbleLayer.BUBBLE_LAYER_DEFAULT);
                    if (null == bubbleAtNeighborPosition)
                    {
                        continue;
                    }

                    // 2.a Do not blast unpoppable bubbles
                    if (false == bubbleAtNeighborPosition.isPoppable)
                    {
                        continue;
                    }

                    // 3. Check if the bubble is already known to us (was visited/is going to be visited)
                    if (visitedBubbleHashSet.Contains(bubbleAtNeighborPosition) ||
                        bubblesToVisitHashSet.Contains(bubbleAtNeighborPosition))
                    {
                        continue;
                    }

                    //4. Do not blast bubbles that already scheduled to blast
                    if (bubbleAtNeighborPosition.isScheduledToPop)
                    {
                        continue;
                    }

                    // Bubble is of the same type
                    // Add it to the visit list
                    if (bubbleAtNeighborPosition.bubbleType == this.bubbleType)
                    {
                        bubblesToVisit.Add(new BubbleDistance(bubbleAtNeighborPosition, currentBubble.distance + 1));
                        bubblesToVisitHashSet.Add(bubbleAtNeighborPosition);
                    }
                }
            }
            return visitedBubblesResult;
        }

        // from NormalBubble
        protected override IEnumerator DropSequenceRoutine()
        {
            //PieceBubble spawns somewhere else and runs DispatchDropEndEvent.
            //queue.ReplaceActiveBubble and SwapNextBubble override this, 
            // but these run from the ammo queue to the player and not from off screen to the ammo queue.
            int alreadyInQueue = GetNumberOfThisTypeOnQueue();
            // The number of slots on the queue that we COULD fill. Max is 2.
            int slotsRemaining = maxAllowedOnQueue - alreadyInQueue;

            // Check queue currently on the workspace, not the queue after all the bubbles that
            // are also flying in.
            if (m_bubbleQueue.bubbleCount < maxAllowedOnQueue)
            {
                // This will count the ones currently in the queue, AND the ones that we were going to put in the queue.
                int roomInActiveQueue = maxAllowedOnQueue - m_bubbleQueue.bubbleCount;
                slotsRemaining -= roomInActiveQueue;
            }
            // Without a free slot the gum pops in place instead of flying in.
            if (slotsRemaining > 0)
            {
                float yAcceleration = 0f;
                float elapsedTime = 0.0f;

                // Raised before the queue bubble is made, so a parallel lander cannot reposition
                // while this one is still flying.
                inTransitCount++;
                IBubble tempBubble = null;
                // An existing gum in the queue leads to insertion. Otherwise the active shot is
                // replaced.
                if (alreadyInQueue > 0)
                {
                    tempBubble = m_bubbleQueue.InsertBubbleInQueue(bubbleType);
                }
                else
                {
                    tempBubble = m_bubbleQueue.ReplaceActiveBubble(bubbleType);
                }
                tempBubble.gameObject.transform.position = new Vector3(-999, -999, -999);//this is temporary, we immediatly set the x and y down below

                Vector3 targetPosition = m_bubbleQueue.GetPositionOfSpawnPoint(0);
                if (targetPosition == Vector3.zero)
                {
                    LogIt.Error(this, "could not find a target");
                    // This one is no longer in transit, so the queue can be repositioned again.
                    inTransitCount--;
                    if (inTransitCount <= 0)
                    {
                        m_bubbleQueue.Reposition();
                    }
                    yield return StartCoroutine(base.DropSequenceRoutine());
                    yield break;
                }
                // Falls under gravity for 1.25 s while an exponential ease pulls it toward the
                // spawn point. At the end t reaches 1.
                while (elapsedTime < 1.25f)
                {
                    yAcceleration += Physics2D.gravity.y * Time.deltaTime;
                    Vector3 newPosition = transform.position;
                    newPosition.y = newPosition.y + (yAcceleration * Time.deltaTime);

                    float interpolationParameterT = Interpolate.EaseInExpo(0f, 1f, elapsedTime, 1.25f);
                    transform.position = Vector3.Lerp(newPosition, targetPosition, interpolationParameterT);
                    elapsedTime += Time.deltaTime;
                    yield return null;
                }
                transform.position = targetPosition;

                inTransitCount--;
                if (inTransitCount <= 0)
                {
                    m_bubbleQueue.Reposition();
                }
            }
            else
            {
                yield return StartCoroutine(PopSequenceRoutine());
            }

            // Fires on both paths, so listeners always see the drop finish.
            DispatchDropEndEvent();
        }

        private int GetNumberOfThisTypeOnQueue()
        {
            int count = 0;
            for (int i = 0; i < m_bubbleQueue.bubbles.Length; i++)
            {
                if (m_bubbleQueue.bubbles[i].bubbleType == bubbleType)
                {
                    count++;
                }
            }
            return count;
        }

        public override void OnSpawn()
        {
            SetArt(artPrefab, artPlacement);
            base.OnSpawn();
        }

        public override void OnDespawn()
        {
            // The queue is injected through ResolveDependency, so it is cleared here for pooled
            // reuse.
            this.m_bubbleQueue = null;
            base.OnDespawn();
        }
    }
}

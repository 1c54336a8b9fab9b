/*
 * Mirror bubble that sits on its own board layer over another bubble, the affected bubble, and
 * recolors it. At each turn start it picks up the bubble at its position and subscribes to that
 * bubble's drop, pop and pop-scheduled events. When a colored or triple-dent-gum bubble lands next
 * to it, or a neighbor is popped by a match, it rerolls at most once per turn from the colors on
 * the board, locks the board, and after a short wait unlocks it and activates the affected bubble.
 * The mirror's color is read from and written to the affected bubble, and Update drives the art
 * animator toward that color.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex.Bubbles;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class LannodexMagicMirrorBubble : BaseBubble, IHandleTurnStart, IHandleBubblePop, IHandleBubbleLanded, IHandleZOrderOnBoard
    {
        //very specific layer so it's "in the cloud"
        private const int LAYER = 1;
        public override int layer { get { return LAYER; } }

        [SerializeField]
        private GameObject m_artPrefab;
        
        [SerializeField]
        private AudioClip morphSfx;

        /// <summary>
        /// Static, so the morph sound is throttled across every mirror: at most one play per 0.35
        /// s.
        /// </summary>
        private static float m_timeLastFoundEffectPlayed;
        private const float timeBetweenSoundEffects = 0.35f;

        private int turnCount;
        /// <summary>
        /// Static record of the turnCount at which the shared colour cache was filled; a mirror
        /// rescans the board only when its own turnCount differs.
        /// </summary>
        static int lastUpdated = -1;

        /// <summary>
        /// These fields are read only in this class's code.
        /// </summary>
        private List<BubbleColorMask> colorSequence;
        private bool rolled;

        // Applies to all mirrors on board.
        private static BubbleColorMask cachedBubbleColorsOnBoard;

        private IBubble m_affectedBubble;
        /// <summary>
        /// Swapping the affected bubble moves the event subscriptions from the old bubble to the
        /// new one and reapplies z-ordering. Each handler is removed before it is added, so a
        /// bubble is never subscribed twice, and assigning the same bubble again does nothing.
        /// </summary>
        private IBubble affectedBubble
        {
            get
            {
                return m_affectedBubble;
            }
            set
            {
                if (m_affectedBubble != value)
                {
                    if (m_affectedBubble != null)
                    {
                        m_affectedBubble.DropEvent -= OnAffectedBubbleDropped;
                        m_affectedBubble.PopEvent -= OnAffectedBubblePopped;
                        m_affectedBubble.PopScheduledEvent -= OnAffectedBubblePopScheduled;
                    }

                    m_affectedBubble = value;

                    HandleZOrderingOnBoard();

                    if (m_affectedBubble != null)
                    {
                        m_affectedBubble.DropEvent -= OnAffectedBubbleDropped;
                        m_affectedBubble.DropEvent += OnAffectedBubbleDropped;
                        m_affectedBubble.PopEvent -= OnAffectedBubblePopped;
                        m_affectedBubble.PopEvent += OnAffectedBubblePopped;
                        m_affectedBubble.PopScheduledEvent -= OnAffectedBubblePopScheduled;
                        m_affectedBubble.PopScheduledEvent += OnAffectedBubblePopScheduled;
                    }
                }
            }
        }

        /// <summary>
        /// Pins the animator to the bubble's color as it is about to pop, without waiting for
        /// Update's coroutine, and clears the swapping flag.
        /// </summary>
        private void OnAffectedBubblePopScheduled(IBubble obj)
        {
            bubbleColorMask = obj.bubbleColorMask;
            m_artEffectAnimator.SetInteger(AnimatorColorKey, GetAnimatorInt(obj.bubbleColorMask));
            m_artEffectAnimator.SetBool(AnimatorSwappingKey, false);
        }

        /// <summary>
        /// The getter returns None while no bubble is affected. The setter changes only a
        /// ColoredBubble and ignores other bubble types.
        /// </summary>
        public override BubbleColorMask bubbleColorMask
        {
            get
            {
                return affectedBubble != null ? affectedBubble.bubbleColorMask : BubbleColorMask.None;
            }
            set
            {
                ColoredBubble bubble = affectedBubble as ColoredBubble;
                if (bubble != null)
                {
                    var oldColor = bubble.bubbleColorMask;
                    bubble.bubbleColorMask = value;

                    // The sound plays only on a real color change, with a clip assigned and the
                    // shared throttle elapsed.
                    if (bubble.bubbleColorMask != oldColor && morphSfx != null && Time.time > m_timeLastFoundEffectPlayed + timeBetweenSoundEffects)
                    {
                        m_timeLastFoundEffectPlayed = Time.time;
                        AudioManager.instance.PlaySoundEffect(morphSfx);
                    }
                }
            }
        }

        private void UpdateArt()
        {
            // m_isAnimating allows one art coroutine at a time; Update retries once it clears.
            if (!m_isAnimating)
            {
                m_isAnimating = true;
                StartCoroutine(UpdateArtRoutine(bubbleColorMask));
            }
        }

        protected override IEnumerator DropSequenceRoutine()
        {
            // The swapping flag is cleared so the drop or pop animation does not start mid-swap;
            // PopSequenceRoutine does the same.
            if (m_artEffectAnimator != null)
            {
                m_artEffectAnimator.SetBool(AnimatorSwappingKey, false);
            }
            return base.DropSequenceRoutine();
        }

        protected override IEnumerator PopSequenceRoutine()
        {
            if (m_artEffectAnimator != null)
            {
                m_artEffectAnimator.SetBool(AnimatorSwappingKey, false);
            }
            return base.PopSequenceRoutine();
        }

        private IEnumerator UpdateArtRoutine(BubbleColorMask bubbleColorMask)
        {
            var animatorColorInt = GetAnimatorInt(bubbleColorMask);
            // The switch trigger fires only when the animator still shows the default color, which
            // is the first color shown after spawn. Example: default 0 to Blue 1 triggers, but
            // Blue 1 to Red 5 does not. After 0.35 s the color is set again, swapping is cleared
            // and m_isAnimating is released.
            var trigger = m_artEffectAnimator.GetInteger(AnimatorColorKey) == AnimatorDefault;
            m_artEffectAnimator.SetInteger(AnimatorColorKey, animatorColorInt);
            m_artEffectAnimator.SetBool(AnimatorSwappingKey, true);
            if (trigger)
            {
                m_artEffectAnimator.SetTrigger(mirrorEffectKey);
            }
            yield return new WaitForSeconds(timeBetweenSoundEffects);
            m_artEffectAnimator.SetInteger(AnimatorColorKey, animatorColorInt);
            m_artEffectAnimator.SetBool(AnimatorSwappingKey, false);
            m_isAnimating = false;
        }

        /// <summary>
        /// Maps each single color to the animator's values 1 to 6. None and any other value give 0,
        /// and the error is logged only while the mirror is still on the board.
        /// </summary>
        private int GetAnimatorInt(BubbleColorMask bubbleColorMask)
        {
            switch (bubbleColorMask)
            {
                case BubbleColorMask.None:
                    return AnimatorDefault;
                case BubbleColorMask.Blue:
                    return AnimatorBlue;
                case BubbleColorMask.Green:
                    return AnimatorGreen;
                case BubbleColorMask.Purple:
                    return AnimatorPurple;
                case BubbleColorMask.Red:
                    return AnimatorRed;
                case BubbleColorMask.Teal:
                    return AnimatorTeal;
                case BubbleColorMask.Yellow:
                    return AnimatorYellow;
                default:
                    if (!isPopped && !isDropped) LogIt.Error(this, "Unknown bubbleColorMask " + bubbleColorMask);
                    return AnimatorDefault;
            }
        }

        /// <summary>
        /// The mirror drops while the bubble is still referenced, so Drop also calls Pop on it;
        /// clearing the reference last unsubscribes the events.
        /// </summary>
        private void OnAffectedBubbleDropped(IBubble obj)
        {
            RemoveLock();
            Drop();
            obj.PopIgnoreDrop();
            affectedBubble = null;
        }

        private void OnAffectedBubblePopped(IBubble bubble)
        {
            // The reference is cleared before Pop so the mirror's Pop does not pop the
            // already-popped bubble again.
            affectedBubble = null;
            RemoveLock();
            Pop();
        }

        private const string mirrorEffectKey = "Switch";
        private const int AnimatorDefault = 0;
        private const int AnimatorBlue = 1;
        private const int AnimatorYellow = 2;
        private const int AnimatorGreen = 3;
        private const int AnimatorPurple = 4;
        private const int AnimatorRed = 5;
        private const int AnimatorTeal = 6;
        private const string AnimatorColorKey = "Color";
        private const string AnimatorTriggerKey = "Switch";
        private const string AnimatorSwappingKey = "Swaping";
        private Animator m_artEffectAnimator;
        private bool m_isAnimating;
        private readonly VectorHex[] neighborIndices = new VectorHex[VectorHex.c_NEIGHBOR_COUNT];

        /// <summary>
        /// Popping or dropping the mirror pops the affected bubble too, even when the mirror itself
        /// is the one dropping.
        /// </summary>
        public override void Pop()
        {
            base.Pop();
            if (affectedBubble != null)
            {
                affectedBubble.Pop();
            }
        }

        public override void Drop()
        {
            base.Drop();
            if (affectedBubble != null)
            {
                affectedBubble.Pop();
            }
        }

        public override void OnSpawn()
        {
            // Art is set before base.OnSpawn and its Animator fetched after; AddLock here is
            // paired with RemoveLock when the affected bubble leaves.
            SetArt(m_artPrefab, artPlacement);
            turnCount = 0;
            base.OnSpawn();
            GetArtAnimator(artPlacement);
            AddLock();
        }

        private void GetArtAnimator(Transform artParent)
        {
            // Takes the first Animator under the art placement and resets color, trigger and
            // swapping to their start values.
            m_artEffectAnimator = artParent.GetComponentInChildren<Animator>();
            m_artEffectAnimator.SetInteger(AnimatorColorKey, AnimatorDefault);
            m_artEffectAnimator.ResetTrigger(mirrorEffectKey);
            m_artEffectAnimator.SetBool(AnimatorSwappingKey, false);
        }

        public override void OnDespawn()
        {
            // Clearing through the property unsubscribes from the affected bubble before despawn.
            affectedBubble = null;
            base.OnDespawn();
        }

        public void OnTurnStart()
        {
            // Resetting rolled allows one reroll per turn.
            rolled = false;
            turnCount++;
            // The shared board scan is made again in every turn, so no mirror reads one from an
            // earlier turn or board.
            lastUpdated = -1;
            // GetCell without a layer picks up the bubble at this position.
            affectedBubble = board.GetCell(Position);
        }

        public void OnBubbleLanded(IBubble bubble)
        {
            if (!isDropped && !isPopped && !isScheduledToPop)
            {
                // Only non-dropped, non-popped mirrors react, and only to these two types landing
                // in an adjacent cell.
                if (bubble is ColoredBubble || bubble is TripleDentGumBubble)
                {
                    if (Position.IsNeighbor(bubble.Position))
                    {
                        ReRollColor();
                    }
                }
            }
        }

        public void OnBubblePopped(IBubble bubble)
        {
            // Skips when there is nothing to recolor or it is already going to pop, and skips the
            // mirror's own pop.
            if (affectedBubble == null || affectedBubble.isScheduledToPop) return;
            if (bubble == this) return;

            if (Position.IsNeighbor(bubble.Position) && bubble.wasPoppedBy == PopCondition.Match)
            {
                ReRollColor();
            }
        }

        public void OnBubblePopEnded(IBubble bubble)
        {
        }

        [ContextMenu("Reroll")]
        public void ReRollColor(int retries = 5)
        {
            if (rolled == false && retries >= 0)
            {
                if (turnCount != lastUpdated)
                {
                    // The first mirror to roll in a turn scans the board; others with the same
                    // turnCount reuse the static result.
                    cachedBubbleColorsOnBoard = board.GetBubbleColorsOnBoard();
                    lastUpdated = turnCount;
                }

                var oldMask = bubbleColorMask;
                bubbleColorMask = GetNextColor(cachedBubbleColorsOnBoard);
                var coloredAffected = affectedBubble as ColoredBubble;
                if (coloredAffected != null)
                {
                    coloredAffected.Randomize(true);
                    PlaySwitchEffect();
                }

                if (bubbleColorMask == oldMask && retries > 0)
                {
                    // The recursive call runs while rolled is still false, so it passes the guard
                    // again.
                    ReRollColor(retries - 1);
                    return;
                }

                var sortingOrder = affectedBubble.bubbleArt.GetComponent<SortingOrder>();
                if (!sortingOrder)
                    sortingOrder = affectedBubble.bubbleArt.AddComponent<SortingOrder>();
                // Sorting order is the cell's row-major index, e.g. col 3, row 2 with 10 columns
                // gives 23.
                sortingOrder.sortingOrder = affectedBubble.col + affectedBubble.row*board.colCount;

                var setSortingLayer = affectedBubble.bubbleArt.GetComponent<SetSortingLayer>();
                if (!setSortingLayer)
                    setSortingLayer = affectedBubble.bubbleArt.AddComponent<SetSortingLayer>();
                setSortingLayer.sortingLayer = "Board"; //board sorting layer + base board children sorting will take care of exact order
                rolled = true;
                // The board stays locked until CheckInASecond unlocks it about 0.9 s later.
                LockBoard();
                StartCoroutine(CheckInASecond());
            }
        }

        private void PlaySwitchEffect()
        {
            // Fires the trigger only if the animator defines a parameter named "Switch" (both key
            // constants hold that name). Problems, including exceptions, are logged and not
            // rethrown.
            try
            {
                if (m_artEffectAnimator == null || m_artEffectAnimator.gameObject == null)
                {
                    LogIt.Error(this, "missing m_artEffectAnimator");
                    return;
                }
                if (m_artEffectAnimator.parameters == null)
                {
                    LogIt.Error(this, "null parameters");
                    return;
                }
                if (String.IsNullOrEmpty(mirrorEffectKey))
                {
                    LogIt.Error(this, "null or empty parameter name");
                    return;
                }
                for (var i = 0; i < m_artEffectAnimator.parameters.Length; i++)
                {
                    if (m_artEffectAnimator.parameters[i].name == mirrorEffectKey)
                    {
                        m_artEffectAnimator.SetTrigger(AnimatorTriggerKey);
                        return;
                    }
                }
                LogIt.Error(this, "Could not find parameter "+AnimatorTriggerKey);
            }
            catch (Exception ex)
            {
                LogIt.Error(this, "PlaySwitchEffect received " + ex + ": " + ex.Message);
            }
        }

        private void Update()
        {
            // After pop or drop the mirror stops updating.
            if (isPopped || isDropped) return;

            if (affectedBubble == null && board != null)
            {
                // The affected bubble is reacquired every frame while missing, so the mirror
                // recovers without waiting for the next turn start.
                affectedBubble = board.GetCell(Position);
            }

            if (m_isAnimating) return;

            var currentMaskInt = m_artEffectAnimator.GetInteger(AnimatorColorKey);
            var desiredMaskInt = GetAnimatorInt(bubbleColorMask);

            // A new art coroutine starts only when the animator's color differs from the affected
            // bubble's.
            if (currentMaskInt != desiredMaskInt)
            {
                UpdateArt();
            }
        }

        private BubbleColorMask GetNextColor(BubbleColorMask colorPool)
        {
            List<BubbleColorMask> list = new List<BubbleColorMask>();
            // Builds the candidate list from the six colors present in the pool.
            if (colorPool.IsColor(BubbleColorMask.Blue)) list.Add(BubbleColorMask.Blue);

            if (colorPool.IsColor(BubbleColorMask.Green)) list.Add(BubbleColorMask.Green);

            if (colorPool.IsColor(BubbleColorMask.Purple)) list.Add(BubbleColorMask.Purple);

            if (colorPool.IsColor(BubbleColorMask.Red)) list.Add(BubbleColorMask.Red);

            if (colorPool.IsColor(BubbleColorMask.Teal)) list.Add(BubbleColorMask.Teal);

            if (colorPool.IsColor(BubbleColorMask.Yellow)) list.Add(BubbleColorMask.Yellow);

            // Each color in the pool is equally likely; an empty pool throws.
            int pick = UnityEngine.Random.Range(0, list.Count);

            return list[pick];
        }

        /// <summary>
        /// Runs after a roll: it unlocks the board, then, for a ColoredBubble only, notifies
        /// adjacent DoubleColorBubbles as if the bubble had just landed and finally activates it.
        /// </summary>
        IEnumerator CheckInASecond()
        {
            yield return new WaitForSeconds(0.919f);
            UnlockBoard();

            var bubble = affectedBubble as ColoredBubble;
            if (bubble == null)
            {
                yield break;
            }

            Position.GetNeighborsNonAlloc(neighborIndices);
            for (int n = 0; n < neighborIndices.Length; n++)
            {
                // Neighbor positions off the grid are skipped before GetCell.
                if(board.IsValidGridPosition(neighborIndices[n]) == false) continue;
                var doubleColor = board.GetCell(neighborIndices[n]) as DoubleColorBubble;
                if (doubleColor == null) continue;
                doubleColor.OnBubbleLanded(affectedBubble);
            }

            bubble.Activate();
        }

        /// <summary>
        /// Gives the affected bubble's art its cell index as sort order, then numbers the mirror's
        /// own renderers consecutively from (index + 1) * SortingOrder.multiplier in
        /// GetTransformsInSortOrder order. Example: index 23 starts at 24 * multiplier.
        /// </summary>
        public void HandleZOrderingOnBoard()
        {
            if (affectedBubble == null) return;

            var sortingOrder = affectedBubble.bubbleArt.GetComponent<SortingOrder>();
            if (!sortingOrder)
                sortingOrder = affectedBubble.bubbleArt.AddComponent<SortingOrder>();
            sortingOrder.sortingOrder = affectedBubble.col + affectedBubble.row * board.colCount;

            int order = (sortingOrder.sortingOrder+1) * SortingOrder.multiplier;
            var transforms = bubbleArt.transform.GetTransformsInSortOrder();
            foreach (var t in transforms)
            {
                var renderer = t.GetComponent<Renderer>();
                if (renderer != null)
                {
                    renderer.sortingOrder = order++;
                }
            }
        }
    }
}

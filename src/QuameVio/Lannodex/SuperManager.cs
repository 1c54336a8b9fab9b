/*
 * Runs the per-level super meter. LoadSuperStuff reads the super type, color and requirement from
 * level data and must run before anything else can work, because it sets the board and enables
 * supers. Each bubble popped or dropped with the super color advances the meter through
 * IncrementSuperIfNeeded. The UI change event for that step waits 1.3 s, and the full-meter sound
 * and SuperCompletelyFilled fire once the value crosses to 1 at that point. Once the meter is
 * full, ActivateSuper puts the super bubble into the launcher queue and empties the meter. Fill
 * tops the meter up at once, without the delay.
 */
#region

using System;
using System.Collections;
using QuameVio.BubbleShooter;
using UnityEngine;

#endregion

namespace QuameVio.Lannodex
{
    public class SuperManager : MonoBehaviour
    {
        public enum PopOrDrop
        {
            Unknown,
            Pop,
            Drop
        }

        /// <summary>
        /// Forwards subscriptions to the container, so subscribing before Awake has created it
        /// throws a NullReferenceException.
        /// </summary>
        public event Action<float> SuperValueUpdated
        {
            add { m_superContainer.SuperFillChanged += value; }
            remove { m_superContainer.SuperFillChanged -= value; }
        }

        public event Action SuperActivatedEvent;
        public event Action SuperCompletelyFilled;

        [SerializeField] private AudioClip m_superSfx = null;

        private SuperFillContainer m_superContainer;
        private MivilinBoard m_mivilinBoard;

        public bool supersAreEnabled { get; private set; }
        public BubbleColorMask superColor { get; private set; }
        public float fillValue { get { return m_superContainer.fillValue; } }
        public string superType { get; private set; }

        /// <summary>
        /// Cached so that each delayed update reuses the same yield instruction.
        /// </summary>
        private WaitForSeconds m_superfillUIDelay = new WaitForSeconds(1.3f);

        /// <summary>
        /// The argument is not used.
        /// </summary>
        public void PlaySuperAnim(IBubble poppedSuperBubble)
        {
            if (m_mivilinBoard.mivilinAnim != null)
                m_mivilinBoard.mivilinAnim.Super();
        }

        void PlaySuperMeterFilledSfx()
        {
            if (m_superSfx == null)
            {
                LogIt.Error("SuperManager", "Missing m_superSfx");
                return;
            }

            AudioManager.instance.PlaySFXOnceWithinOneSecond(m_superSfx);
        }

        private void Awake()
        {
            m_superContainer = new SuperFillContainer();
        }

        /// <summary>
        /// Does nothing below a full meter. The queue's count is raised along with the inserted
        /// bubble. Reset then empties the meter and sends a fill of 0.
        /// </summary>
        public void ActivateSuper(BubbleQueue bubbleQueue)
        {
            if (m_superContainer.fillValue < 1)
                return;

            LogIt.Log("Attempting to add super bubble to queue.");

            var newBubbleType = GetSuperBubbleType(superType);
            bubbleQueue.InsertBubbleInQueue(newBubbleType);
            bubbleQueue.Reposition();
            bubbleQueue.bubbleCount++;

            m_superContainer.Reset();
            UserLevelStats.superUsedAmount++;

            if (SuperActivatedEvent != null)
                SuperActivatedEvent();

            if (m_mivilinBoard != null && m_mivilinBoard.mivilinSfxSuper != null)
                AudioManager.instance.PlaySoundEffect(m_mivilinBoard.mivilinSfxSuper);
        }

        public static int GetSuperBubbleType(string superType)
        {
            // Names must match exactly. Any other name, "None" included, logs an error and gives
            // NO_BUBBLE.
            switch (superType)
            {
                case "Bomb": return MivilinBubbleType.SUPER_BOMB;
                case "Bounce": return MivilinBubbleType.SUPER_BOUNCE;
                case "North": return MivilinBubbleType.SUPER_NORTH;
                case "V Split": return MivilinBubbleType.SUPER_V_SPLIT;
            }

            LogIt.Error("SuperManager", "SuperManager does not recognize superType " + superType);
            return MivilinBubbleType.NO_BUBBLE;
        }

        public void IncrementSuperIfNeeded(IBubble droppedOrPoppedBubble, BubbleLauncher bubbleLauncher,
            PopOrDrop popOrDrop)
        {
            // Supers in the launcher
            var isSuperFromLauncher = bubbleLauncher == null
                                       || bubbleLauncher.lastBubbleShot == null
                                       || bubbleLauncher.lastBubbleShot.bubbleType ==
                                       MivilinBubbleType.SUPER_BOMB
                                       || bubbleLauncher.lastBubbleShot.bubbleType ==
                                       MivilinBubbleType.SUPER_NORTH
                                       || bubbleLauncher.lastBubbleShot.bubbleType ==
                                       MivilinBubbleType.SUPER_V_SPLIT
                                       || bubbleLauncher.lastBubbleShot.bubbleType ==
                                       MivilinBubbleType.SUPER_BOUNCE;

            if (isSuperFromLauncher)
                return;

            // Captured before the increment so the delayed check can tell whether this step
            // crossed into full.
            var previousFillValue = m_superContainer.fillValue;
            var shouldSuperAdvance = superColor != BubbleColorMask.NONE &&
                                     droppedOrPoppedBubble.bubbleColorMask == superColor;

            // Ghost bubbles never count, even if their color matches.
            if (droppedOrPoppedBubble is GhostBubble)
                shouldSuperAdvance = false;

            if (!shouldSuperAdvance)
            {
                var doubleBubble = droppedOrPoppedBubble as Bubbles.DoubleColorBubble;
                if (doubleBubble != null)
                {
                    // This applies only to double-color bubbles that failed the plain color check.
                    // A popped one counts when the shot that popped it matches the super color. A
                    // dropped one counts when either of its colors includes the super color.
                    switch (popOrDrop)
                    {
                        case PopOrDrop.Pop:
                            // The double bubble being popped has to match our launch color AND
                            // have to match our super color to get the fill to advance.
                            shouldSuperAdvance =
                                bubbleLauncher.lastBubbleShot.bubbleColorMask == superColor &&
                                doubleBubble && superColor != BubbleColorMask.NONE;
                            break;
                        case PopOrDrop.Drop:
                            if (doubleBubble.bubbleColorMask.HasAtLeastOneColor(superColor) &&
                                superColor != BubbleColorMask.NONE)
                                shouldSuperAdvance = true;
                            break;
                        default:
                            LogIt.Error(this, "unexpected popOrDrop " + popOrDrop);
                            break;
                    }
                }
            }

            if (supersAreEnabled)
            {
                if (shouldSuperAdvance)
                {
                    m_superContainer.Increment();

                   // The count goes up now, but listeners hear about it only after the 1.3 s
                   // delay.
                   StartCoroutine(DelaySuperFillValChangedEvent(previousFillValue));
                }
            }
        }

        IEnumerator DelaySuperFillValChangedEvent(float previousFillValue)
        {
            yield return m_superfillUIDelay;
            // For example, with 5 needed and 4 held, the snapshot is 0.8 and the current value is
            // 1.0, so the sound and event fire. The change event is sent afterwards either way.
            if (previousFillValue < 1f && m_superContainer.fillValue >= 1f)
            {
                PlaySuperMeterFilledSfx();

                if (SuperCompletelyFilled != null)
                {
                    SuperCompletelyFilled();
                }
            }
            if (supersAreEnabled)
                m_superContainer.DispatchChangedEvent();
        }

        public void LoadSuperStuff(ILevelData lannodexLevelData, MivilinBoard sBoard)
        {
            // superType is stored even when it turns supers off, because ShowSuperMivilinAnim and
            // GetSuperBubbleType read it.
            superType = lannodexLevelData.LannodexData.SuperType;

            m_mivilinBoard = sBoard;
            m_mivilinBoard.ShowSuperMivilinAnim(superType);

            supersAreEnabled = !string.IsNullOrEmpty(superType) && superType != "None";

            var bubblesRequiredForSuper = lannodexLevelData.LannodexData.SuperBubblesRequired;
            if (supersAreEnabled)
            {
                var superColorName = lannodexLevelData.LannodexData.SuperColor;
                // A color name that is empty or not in the enum leaves superColor unchanged and
                // logs a warning.
                if (!string.IsNullOrEmpty(superColorName) &&
                    Enum.IsDefined(typeof (BubbleColorMask), superColorName))
                    superColor = (BubbleColorMask) Enum.Parse(typeof (BubbleColorMask), superColorName);
                else
                    LogIt.Warn("How are supers enabled but we have no super color? Old level?");
            }

            // The requirement is set before Reset so that the event Reset sends uses the new
            // level's values.
            m_superContainer.bubblesNeededForSuper = bubblesRequiredForSuper;
            m_superContainer.Reset();
        }

        /// <summary>
        /// Unlike increments, the full-meter sound and event fire at once here, and only if the
        /// meter was below full before.
        /// </summary>
        public void Fill()
        {
            var previousFillValue = m_superContainer.fillValue;
            m_superContainer.Fill();

            if (previousFillValue < 1f && m_superContainer.fillValue >= 1f)
            {
                PlaySuperMeterFilledSfx();
                if (SuperCompletelyFilled != null)
                    SuperCompletelyFilled();
            }
        }
    }
}

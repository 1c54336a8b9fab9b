using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Blast bubble that fires into two hex directions, three layers deep, and turns its blast
    /// direction by RotationDirection at the end of every turn.
    /// </summary>
    public class ThreeWayBlastBubble : BaseBubble, IHandleTurnEnd, IHandleBubbleTouchBeforeActivation
    {
        /// <summary>
        /// The number of seconds to wait after 1st level to BlastIndex of 0.
        /// Where 1st level is blasting the bubbles in UpLeft and UpRight and the BlastIndex of 0
        /// is blasting UpLeft and UpRight.
        /// </summary>
        [SerializeField]
        private float m_startDelay = 0.25f;

        /// <summary>
        /// The number of seconds to wait between layers
        /// </summary>
        [SerializeField]
        private float m_intervalDelay = 0.25f;

        [SerializeField]
        private GameObject m_artPrefab = null;

        [SerializeField]
        private GameObject m_blastVFX;

        [SerializeField]
        private AudioClip m_blastSFX;

        [SerializeField]
        private AudioClip m_obstacleRoateSFX;

        public const string BlastIndexKey = "BlastIndex";
        public const string RotationIndexKey = "RotationIndex";

        private ThreeWayBlastEditorScript m_artworkScript;
        private int m_blastIndex = 0;

        /// <summary>
        /// The index of the blast direction. 
        /// 0 = blast up-left and up-right.
        /// 1 = blast right and down-right.
        /// 2 or -1 = blast left and down-left.
        /// </summary>
        public int BlastIndex { get { return m_blastIndex; } set { m_blastIndex = value; } }

        /// <summary>
        /// Kept at -1 or +1 by the setter. The default of 1 turns the blast clockwise through the
        /// indices.
        /// </summary>
        private int m_rotationDirection = 1;

        public int RotationDirection
        {
            get { return m_rotationDirection; }
            // Zero maps to 1 and anything beyond ±1 is clamped, so each turn moves BlastIndex by
            // exactly one step.
            set
            {
                m_rotationDirection = value;
                if (m_rotationDirection == 0)
                {
                    m_rotationDirection = 1;
                }
                if (m_rotationDirection > 1)
                    m_rotationDirection = 1;
                if (m_rotationDirection < -1)
                    m_rotationDirection = -1;
            }
        }


        public override void OnSpawn()
        {
            SetArt(m_artPrefab, artPlacement);
            UpdateTheArt();
            base.OnSpawn();
        }

        /// <summary>
        /// Each key is optional. A save without it keeps the current value, and each key found
        /// redraws the art.
        /// </summary>
        public override void Load(System.Collections.Generic.Dictionary<string, object> saveData)
        {
            base.Load(saveData);
            object blastData;
            if (saveData.TryGetValue(BlastIndexKey, out blastData))
            {
                this.BlastIndex = System.Convert.ToInt32(blastData);
                UpdateTheArt();
            }

            object rotationData;
            if (saveData.TryGetValue(RotationIndexKey, out rotationData))
            {
                this.RotationDirection = System.Convert.ToInt32(rotationData);
                UpdateTheArt();
            }
        }

        public override System.Collections.Generic.Dictionary<string, object> GetSaveData()
        {
            System.Collections.Generic.Dictionary<string, object> saveData = base.GetSaveData();
            saveData[BlastIndexKey] = BlastIndex;
            saveData[RotationIndexKey] = this.RotationDirection;
            return saveData;
        }

        // Sets the actual art for the
        public void UpdateTheArt()
        {
            m_artworkScript = null;
            switch (BlastIndex)
            {
                // -1 is only reached by turning counter-clockwise from 0. It shares the -225 look
                // with index 2, and with a negative direction it is stored as 2 so the next turn
                // goes 2 to 1.
                case -1:
                    if (m_obstacleRoateSFX)
                    {
                        AudioManager.instance.PlaySoundEffect(m_obstacleRoateSFX);
                    }
                    bubbleArt.transform.DORotate(new Vector3(0, 0, -225), 0.2f);
                    if (RotationDirection < 0)
                    {
                        BlastIndex = 2; // Change back to the index for -225
                    }
                    break;
                case 0:
                    if (m_obstacleRoateSFX)
                    {
                        AudioManager.instance.PlaySoundEffect(m_obstacleRoateSFX);
                    }
                    bubbleArt.transform.DORotate(new Vector3(0, 0, 0), 0.2f);
                    break;
                case 1:
                    if (m_obstacleRoateSFX)
                    {

                        AudioManager.instance.PlaySoundEffect(m_obstacleRoateSFX);
                    }
                    bubbleArt.transform.DORotate(new Vector3(0, 0, 225), 0.2f);
                    break;
                // Index 2 or any other value. With a positive direction it is stored as -1, so the
                // next turn goes -1 to 0. Example: 0, 1, 2(-1), 0.
                default:
                    if (m_obstacleRoateSFX)
                    {
                        AudioManager.instance.PlaySoundEffect(m_obstacleRoateSFX);
                    }
                    bubbleArt.transform.DORotate(new Vector3(0, 0, -225), 0.2f);
                    if (RotationDirection > 0)
                    {
                        BlastIndex = -1; // Change back to the index for -225
                    }
                    break;
            }

            m_artworkScript = bubbleArt.GetComponentInChildren<ThreeWayBlastEditorScript>();
            if (m_artworkScript != null)
            {
                if (RotationDirection > 0)
                {
                    m_artworkScript.RotateArrowRight();
                }
                else
                {
                    m_artworkScript.RotateArrowLeft();
                }
            }
            // Runs after the art is swapped so the on-screen handling sees the current art.
            HandleOnScreenEnter();
        }

        public override void Pop()
        {
            if (isPopped)
            {
                return;
            }
            base.Pop();
            Activate();
        }
        public override void Activate()
        {
            // Layer 0 holds the two direct neighbours. Each later layer steps both vectors from
            // every cell of the previous layer, so the sets hold 2, 3 and 4 cells. The HashSet
            // merges the shared middle cell, as in A+B == B+A.
            int levels = 3; // The number of neighbors in a direction
            HashSet<VectorHex>[] resultArray = new HashSet<VectorHex>[levels];
            VectorHex[] blastVectors = GetBlastDirectionVectors(this.BlastIndex);
            for (int i = 0; i < resultArray.Length; i++)
            {
                resultArray[i] = new HashSet<VectorHex>();

                // Special case for level 1
                if (i == 0)
                {
                    resultArray[i].Add(Position + blastVectors[0]);
                    resultArray[i].Add(Position + blastVectors[1]);
                    continue;
                }

                foreach (VectorHex location in resultArray[i - 1])
                {
                    resultArray[i].Add(location + blastVectors[0]);
                    resultArray[i].Add(location + blastVectors[1]);
                }
            }

            // Layer i pops at m_startDelay + i * m_intervalDelay. With the defaults that gives
            // 0.25 s, 0.5 s and 0.75 s.
            for (int i = 0; i < resultArray.Length; i++)
            {
                var set = resultArray[i];
                foreach (VectorHex positionToPop in set)
                {
                    // 1. Check that the position is on the board
                    if (false == board.IsValidGridPosition(positionToPop))
                    {
                        continue;
                    }

                    // 2. Get a bubble for popping
                    IBubble bubbleToPop = GetBubbleToPop(positionToPop);

                    // 3. Pop the bubble
                    if (null != bubbleToPop)
                    {
                        SchedulePop(bubbleToPop, m_startDelay + i * m_intervalDelay);
                    }
                }
            }
            // Runs after all pops are scheduled.
            base.Activate();
        }

        // Handles the removal (pop) of the bubble.
        protected override System.Collections.IEnumerator PopSequenceRoutine()
        {
            // Play the SFX
            if (m_blastSFX)
            {
                AudioManager.instance.PlaySoundEffect(m_blastSFX);
            }


            // Make the object unpoppable and invisible
            if (null != collider2d)
            {
                collider2d.enabled = false;
            }
            if (null != bubbleArt)
            {
                bubbleArt.SetActive(false);
            }

            // Wait for VFX to stop playing
            if (m_blastVFX)
            {
                // Spawn the vfx, it will handle its own pooling
                GameObject effect = PoolManager.GetInstance(m_blastVFX);
                ParticleSystem effectParticles = effect.GetComponentInChildren<ParticleSystem>();

                if (null != bubbleArt)
                {
                    // The position of the emitters depends upon the current look of the artwork.
                    ThreeWayBubbleArtPoolable artworkData = bubbleArt.GetComponent<ThreeWayBubbleArtPoolable>();
                    // The emitter marker chosen below must be read with the art upright. Otherwise
                    // the turn applied by DORotate would move where the effect spawns.
                    artworkData.transform.rotation = Quaternion.identity; // Reset any "eyeball ponts" rotation

                    // Use the artwork's inspector set reference markets to shoot out the VFX
                    if (this.BlastIndex == 0)
                    {
                        effect.transform.parent = artworkData.TopPosition;
                    }
                    else if (this.BlastIndex == 1) // Right
                    {
                        effect.transform.parent = artworkData.RightPosition;
                    }
                    else // Left
                    {
                        effect.transform.parent = artworkData.LeftPosition;
                    }
                }

                // The effect is snapped onto the marker and then unparented, so it stays in world
                // space when the art is hidden or pooled.
                effect.transform.localPosition = Vector3.zero;
                effect.transform.localScale = Vector3.one;
                effect.transform.localRotation = Quaternion.identity; // always emit as if angle 0
                effect.transform.SetParent(null);

                // The pop sequence does not finish until the particles stop.
                while (effectParticles.isPlaying)
                {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Schedules a bubble pop
        /// </summary>
        private void SchedulePop(IBubble bubble, float timer)
        {
            if (null == bubble)
            {
                LogIt.Error(this, "Received null bubble.");
                return;
            }

            // Skip decoy bubbles:
            if (bubble is ItemBubble ||
                bubble is FreezeBallBubble ||
                bubble is NpcBubble)
            {
                return;
            }
            bubble.wasPoppedBy = PopCondition.Obstacle;
            // The hashmap prevents duplicates, but we keep track of the ThreeWayBlastBubbles
            // so that we can properly schedule them to explode after all the other bubbles,
            // otherwise we may run into an infinite loop of ThreeWayBlasts:
            if (bubble is PrimeExplodeBubble ||
                bubble is ThreeWayBlastBubble ||
                bubble is BombBubble)
            {
                // Bubbles that blast in turn propagate. All others pop without a chain reaction.
                bubble.SchedulePop(timer, propagate: true);
            }
            else
            {
                bubble.SchedulePop(timer, propagate: false);
            }
        }
        /// <summary>
        /// Cells are stacked in layers, and the last entry is treated as the top one.
        /// </summary>
        private IBubble GetBubbleToPop(VectorHex positionToPop)
        {
            System.Collections.Generic.List<IBubble> cells = board.GetCells(positionToPop);
            // Always pop the top bubble
            if (null != cells && cells.Count > 0)
            {
                return cells[cells.Count - 1];
            }
            return null;
        }


        private static VectorHex[] GetBlastDirectionVectors(int blastIndex)
        {
            switch (blastIndex)
            {
                case 0:
                    return new VectorHex[2] { VectorHex.UpLeft, VectorHex.UpRight };
                case 1:
                    return new VectorHex[2] { VectorHex.Right, VectorHex.DownRight };
                default:
                    return new VectorHex[2] { VectorHex.Left, VectorHex.DownLeft };
            }
        }

        /// <summary>
        /// With direction +1 the index steps 0, 1, 2(-1), 0. With -1 it steps 0, -1(2), 1, 0.
        /// </summary>
        public void OnTurnEnd()
        {
            BlastIndex += RotationDirection;
            UpdateTheArt();
        }

        /// <summary>
        /// Touching the bubble before it activates pops it at once, unless it is unpoppable.
        /// </summary>
        public virtual void OnBubbleTouchBeforeActivation(IBubble bubble)
        {
            if (!isPoppable)
                return;

            Pop();
        }

    }
}

/*
 * Runs a bubble with two colored halves, left and right, for a hex-grid bubble shooter. Each half
 * has its own Animator instance, and the bubble's combined mask is the union of the two halves.
 * When a colored bubble lands, the bubble records which of its halves that bubble matched in
 * lastThrownColor. If the landed bubble is adjacent, a breadth-first flood then schedules
 * neighbours to pop with a delay that grows with distance, and pops it causes chain into adjacent
 * instances through OnBubblePopped. Ice bubbles reached by the flood go into DoNotPopPositions,
 * which is created only in OnTurnStart, so that call has to come before any Activate.
 */
using System;
using System.Collections;

using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

using UnityEngine;

using QuameVio.BubbleShooter;

using Object = UnityEngine.Object;

using MyBubbleColorMask = QuameVio.BubbleShooter.BubbleColorMask;

namespace QuameVio.Lannodex.Bubbles
{
    /// <summary>
    /// The three handler interfaces let the game notify this bubble of landings, pops and turn
    /// starts; each handler either updates state or calls Activate.
    /// </summary>
    public class DoubleColorBubble : ColoredBubbleBase, IHandleBubbleLanded, IHandleBubblePop, IHandleTurnStart
    {
        /// <summary>
        /// Prefab for the left half; Awake clones it under m_leftArtParent, and the clone is what
        /// SetColorOnAnimator drives.
        /// </summary>
        [SerializeField]
        private Animator m_leftArtPrefab;

        [SerializeField]
        private Animator m_rightArtPrefab;

        [SerializeField]
        private Transform m_leftArtParent;

        [SerializeField]
        private Transform m_rightArtParent;

        [SerializeField]
        private GameObject m_rainbowBubblePopVfx;

        /// <summary>
        /// Clones made in Awake; they stay null until then, and SetColorOnAnimator only logs an
        /// error when given a null one.
        /// </summary>
        private Animator m_leftAnimator;
        private Animator m_rightAnimator;

		/// <summary>
		/// Inspector list of colour-to-effect pairs, read once by popEffectPrefabs to build the
		/// lookup.
		/// </summary>
		[SerializeField]
		private ColorGameObjectPair[] popEffectPrefabPairs;

        private Dictionary<MyBubbleColorMask, GameObject> m_popEffectPrefabs;
        /// <summary>
        /// Builds the dictionary lazily on first access; a colour listed twice in
        /// popEffectPrefabPairs makes Dictionary.Add throw, so each colour may appear only once.
        /// </summary>
        private Dictionary<MyBubbleColorMask, GameObject> popEffectPrefabs
        {
            get
            {
                if (m_popEffectPrefabs == null)
                {
                    m_popEffectPrefabs = new Dictionary<MyBubbleColorMask, GameObject>();
                    foreach (ColorGameObjectPair pair in popEffectPrefabPairs)
                    {
                        m_popEffectPrefabs.Add(pair.color, pair.gameObject);
                    }
                }
                return m_popEffectPrefabs;
            }
        }

        private MyBubbleColorMask m_rightColor;

        /// <summary>
        /// The setter acts only on a real change: it clears the random label, rebuilds the combined
        /// mask and recolours the right animator. Example: left Red, right set to Blue gives
        /// Red|Blue, while left Red and right Red gives Red.
        /// </summary>
        public MyBubbleColorMask RightColor
        {
            get { return m_rightColor; }
            set
            {
                if (m_rightColor != value)
                {
                    m_rightColor = value;

                    if (rightRandomText)
                    {
                        rightRandomText.text = string.Empty;
                    }

                    this.bubbleColorMask = m_leftColor | m_rightColor;
                    if (m_leftColor == m_rightColor)
                    {
                        this.bubbleColorMask = value;
                    }

                    // If this runs before Awake has created the animator, it only logs; Start
                    // reapplies both colours afterwards.
                    SetColorOnAnimator(m_rightAnimator, m_rightColor);
                }
            }
        }

        [SerializeField]
        private TextMesh rightRandomText;

        #region RIGHT [base]Random

        /// <summary>
        /// Settings for randomizing the right half, read by Normalize and Randomize.
        /// </summary>
        public bool isRightRandomizable           { get; set; }
        public ColorRandomizer rightColorRandomizer { get; set; }
        public RandomType rightRandomType        { get; set; }
        public bool isRightRandomComplement       { get; set; }
        public RandomComplementMethod rightRandomComplementMethod { get; set; }

        #endregion

        private MyBubbleColorMask m_leftColor;

        /// <summary>
        /// Mirrors RightColor for the left half, with the same change check, label clearing and
        /// mask rule.
        /// </summary>
        public MyBubbleColorMask LeftColor
        {
            get { return m_leftColor; }
            set
            {
                if (m_leftColor != value)
                {
                    m_leftColor = value;

                    if (leftRandomText)
                    {
                        leftRandomText.text = string.Empty;
                    }

                    this.bubbleColorMask = m_leftColor | m_rightColor;
                    if (m_leftColor == m_rightColor)
                    {
                        this.bubbleColorMask = value;
                    }

                    SetColorOnAnimator(m_leftAnimator, m_leftColor);
                }
            }
        }

        [SerializeField]
        private TextMesh leftRandomText;

        #region LEFT [base]Random

        /// <summary>
        /// Settings for randomizing the left half, read by Normalize and Randomize.
        /// </summary>
        public bool isLeftRandomizable           { get; set; }
        public ColorRandomizer leftColorRandomizer { get; set; }
        public RandomType leftRandomType        { get; set; }
        public bool isLeftRandomComplement       { get; set; }
        public RandomComplementMethod leftRandomComplementMethod { get; set; }

        #endregion

        /// <summary>
        /// Holds the halves matched by the last landed colored bubble. The flood uses it to filter
        /// double-colour bubbles, and the pop effect uses it to pick its prefab.
        /// </summary>
        public BubbleColorMask lastThrownColor;

        /// <summary>
        /// Positions of ice bubbles met during the current turn; bubbles there are never scheduled
        /// to pop, even by later Activate calls in the same turn.
        /// </summary>
        private HashSet<VectorHex> DoNotPopPositions;

        void Awake()
        {
            m_leftAnimator = Instantiate<Animator>(m_leftArtPrefab, m_leftArtParent.position, m_leftArtParent.rotation, m_leftArtParent);
            m_rightAnimator = Instantiate<Animator>(m_rightArtPrefab, m_rightArtParent.position, m_rightArtParent.rotation, m_rightArtParent);
        }

        void Start()
        {
            // Re-pushes both colours now that the animators exist, covering values assigned before
            // Awake.
            SetColorOnAnimator(m_leftAnimator, m_leftColor);
            SetColorOnAnimator(m_rightAnimator, m_rightColor);
        }

        // -----------------------------------

        override public void Activate()
        {
            // Nothing happens unless the flood reaches at least MATCH_COUNT bubbles, counting this
            // one.
            List<BubbleDistance> connectedBubbles = GetConnectedBubblesWithSameColor(this);

            if (connectedBubbles.Count >= MATCH_COUNT)
            {
                // Tags this bubble and every bubble it reaches with ActiveBell; OnBubblePopped on
                // neighbouring instances checks that tag to continue the chain.
                this.m_wasPoppedBy = PopCondition.ActiveBell;

                float firstBubbleDelay = 0.0f;

                // deal with frozen bubbles in the cell below and popping only in certain times in
                // the series
                float delayPerStep = 0.1f;

                foreach (BubbleDistance bb in connectedBubbles)
                {
                    bb.bubble.wasPoppedBy = PopCondition.ActiveBell;

                    // Ice bubbles are recorded and skipped rather than popped.
                    LannodexIceBubble iceBubble = bb.bubble as LannodexIceBubble;

                    if (iceBubble != null)
                    {
                        this.DoNotPopPositions.Add(iceBubble.Position);
                        continue;
                    }

                    if (this.DoNotPopPositions.Contains(bb.bubble.Position))
                    {
                        continue;
                    }

                    // The delay grows with BFS distance, so the pop ripples outward; a bubble
                    // three steps away pops after 0 + 0.1 × 3 = 0.3 seconds.
                    bb.bubble.SchedulePop(firstBubbleDelay + delayPerStep * bb.distance, false);
                }
            }
        }

        /// <summary>
        /// Breadth-first search from firstBubble that returns each reached bubble with its hop
        /// distance. It returns an empty list if the start has no colour, is not poppable, or is an
        /// ice bubble, which is then recorded.
        /// </summary>
        override protected List<BubbleDistance> GetConnectedBubblesWithSameColor(IBubble firstBubble)
        {
            List<BubbleDistance> result = new List<BubbleDistance>();
            HashSet<IBubble> resultHash = new HashSet<IBubble>();

            List<BubbleDistance> queue = new List<BubbleDistance>();
            // inQueue mirrors queue entry for entry, so the RemoveAt(0) calls on both lists always
            // drop the same bubble.
            List<IBubble> inQueue = new List<IBubble>();

            if (firstBubble.bubbleColorMask.HasColor() == false)
            {
                return result;
            }

            if (firstBubble.isPoppable == false)
            {
                return result;
            }

            LannodexIceBubble iceBubble = firstBubble as LannodexIceBubble;

            if (iceBubble != null)
            {
                this.DoNotPopPositions.Add(iceBubble.Position);
                return result;
            }

            queue.Add(new BubbleDistance(firstBubble, 0));
            inQueue.Add(firstBubble);

            // One neighbour buffer is reused for every dequeued bubble to avoid allocating per
            // step.
            VectorHex[] neighbors = new VectorHex[VectorHex.c_NEIGHBOR_COUNT];

            while (queue.Count > 0)
            {
                // Taking from the front keeps the order first-in first-out, so each distance is
                // the shortest hop count from the start.
                BubbleDistance current = queue[0];

                result.Add(current);
                resultHash.Add(current.bubble);

                queue.RemoveAt(0);
                inQueue.RemoveAt(0);

                current.bubble.Position.GetNeighborsNonAlloc(neighbors);

                for (int i = 0; i < VectorHex.c_NEIGHBOR_COUNT; ++i)
                {
                    VectorHex neighbor = neighbors[i];

                    // Skips off-grid cells, empty cells, unpoppable bubbles, bubbles already found
                    // or queued, and bubbles another effect has already scheduled.
                    if (this.board.IsValidGridPosition(neighbor) == false) continue;

                    IBubble bubble = this.board.GetCell(neighbor.col, neighbor.row, (int)BubbleLayer.BUBBLE_LAYER_DEFAULT);

                    if (bubble == null) continue;
                    if (bubble.isPoppable == false) continue;

                    if (resultHash.Contains(bubble)) continue;
                    if (inQueue.Contains(bubble)) continue;
                    if (bubble.isScheduledToPop == true) continue;

                    // This tests the bubble being expanded, not the neighbour: a reached ice
                    // bubble stays in the result, records its position and adds no neighbours.
                    LannodexIceBubble icebubble = current.bubble as LannodexIceBubble;

                    if (icebubble != null)
                    {
                        this.DoNotPopPositions.Add(icebubble.Position);
                    }
                    else
                    {
                        BubbleColorMask currentColor = BubbleColorMask.None;

                        // A double-colour bubble spreads only through its halves that are also in
                        // this instance's lastThrownColor. For example, Red|Blue with
                        // lastThrownColor Red matches only neighbours containing red.
                        if (current.bubble is DoubleColorBubble)
                        {
                            DoubleColorBubble doubleColorBubble = current.bubble as DoubleColorBubble;
                            currentColor = (doubleColorBubble.LeftColor | doubleColorBubble.RightColor) & this.lastThrownColor;
                        }
                        else
                        {
                            currentColor = current.bubble.bubbleColorMask;
                        }

                        if (bubble.bubbleColorMask.HasAtLeastOneColor(currentColor) == false) continue;

                        // A matching neighbour is queued one step farther out than the bubble that
                        // found it.
                        queue.Add(new BubbleDistance(bubble, current.distance + 1));
                        inQueue.Add(bubble);
                    }
                }
            }

            return result;
        }

        override protected IEnumerator PopAnimationSequence()
        {
            // Both half animators are hidden first, so the bubble disappears even when no effect
            // plays.
            m_rightAnimator.gameObject.SetActive(false);
            m_leftAnimator.gameObject.SetActive(false);

            // Dropped bubbles skip the coloured pop effect.
            if (this.isDropped == false)
            {
                yield return StartCoroutine(PlayVFXBasedOnBubble(this.lastThrownColor));
            }
            yield break;
        }

        /// <summary>
        /// Turns the animator's object back on and raises exactly one colour flag when the colour
        /// equals one of the seven listed values. A combined mask such as Red|Blue matches none, so
        /// every flag ends up false.
        /// </summary>
        private void SetColorOnAnimator(Animator anim, BubbleColorMask color)
        {
            if (anim == null)
            {

                LogIt.Error(this, "null anim");
                return;
            }

            if (anim.gameObject != null)
                anim.gameObject.SetActive( true );

            bool colorless = (color == BubbleColorMask.None);
            bool red       = (color == BubbleColorMask.Red);
            bool blue      = (color == BubbleColorMask.Blue);
            bool green     = (color == BubbleColorMask.Green);
            bool yellow    = (color == BubbleColorMask.Yellow);
            bool teal      = (color == BubbleColorMask.Teal);
            bool purple    = (color == BubbleColorMask.Purple);

            anim.SetBool("colorless", colorless);
            anim.SetBool("red", red);
            anim.SetBool("blue", blue);
            anim.SetBool("green", green);
            anim.SetBool("yellow", yellow);
            anim.SetBool("teal", teal);
            anim.SetBool("purple", purple);
        }

        // -----------------------------------

        override protected Dictionary<string, string> KeyAndPropertyNameMapping()
        {
            // Adds the ten half-colour and randomization keys to the base mapping, each naming its
            // property through an expression, so a renamed property stays in sync. A key the base
            // map already has would make Add throw.
            Dictionary<string, string> map = base.KeyAndPropertyNameMapping();

            map.Add("LeftColor",                PropertyHelper<DoubleColorBubble>.GetProperty(x => x.LeftColor               ).Name );
            map.Add("isLeftRandomizable",       PropertyHelper<DoubleColorBubble>.GetProperty(x => x.isLeftRandomizable      ).Name );
            map.Add("leftRandomType",           PropertyHelper<DoubleColorBubble>.GetProperty(x => x.leftRandomType          ).Name );
            map.Add("isLeftRandomComplement",   PropertyHelper<DoubleColorBubble>.GetProperty(x => x.isLeftRandomComplement  ).Name );
            map.Add("leftRandomComplementMethod", PropertyHelper<DoubleColorBubble>.GetProperty(x => x.leftRandomComplementMethod ).Name );

            map.Add("RightColor",               PropertyHelper<DoubleColorBubble>.GetProperty(x => x.RightColor              ).Name );
            map.Add("isRightRandomizable",      PropertyHelper<DoubleColorBubble>.GetProperty(x => x.isRightRandomizable     ).Name );
            map.Add("rightRandomType",          PropertyHelper<DoubleColorBubble>.GetProperty(x => x.rightRandomType         ).Name );
            map.Add("isRightRandomComplement",  PropertyHelper<DoubleColorBubble>.GetProperty(x => x.isRightRandomComplement ).Name );
            map.Add("rightRandomComplementMethod", PropertyHelper<DoubleColorBubble>.GetProperty(x => x.rightRandomComplementMethod).Name );

            return map;
        }

        // ------------------------------

        public void OnBubbleLanded(IBubble bubble)
        {
            // Only colored bubbles update lastThrownColor, and they do so wherever they land.
            // Matching the right half gives RightColor, matching both gives the whole mask,
            // matching only the left gives LeftColor, and no match gives None. Example: this
            // Red|Blue, landed Blue gives Blue.
            if (bubble is ColoredBubble)
            {
                this.lastThrownColor = BubbleColorMask.None;
                if (bubble.bubbleColorMask.HasAtLeastOneColor(this.RightColor))
                {
                    this.lastThrownColor = this.RightColor;
                    if (bubble.bubbleColorMask.HasAtLeastOneColor(this.LeftColor))
                    {
                        this.lastThrownColor = bubbleColorMask;
                    }
                }
                else if (bubble.bubbleColorMask.HasAtLeastOneColor(this.LeftColor))
                {
                    this.lastThrownColor = this.LeftColor;
                }
            }

            // Glass bubbles never trigger activation; other landed bubbles do when adjacent.
            if (bubble is LannodexGlassBubble) return;

            if (bubble.Position.IsNeighbor(this.Position))
            {
                this.Activate();
            }
        }

        /// <summary>
        /// Looks up the pooled effect for the exact thrownColor value, so a two-colour value needs
        /// its own entry in popEffectPrefabPairs. The effect is then attached to this bubble,
        /// played, optionally sent toward the super meter, awaited and returned to the pool.
        /// </summary>
        private IEnumerator PlayVFXBasedOnBubble(BubbleColorMask thrownColor)
        {
            GameObject popEffect = null;

            if (popEffectPrefabs.ContainsKey(thrownColor))
            {
                popEffect = PoolManager.GetInstance(popEffectPrefabs[thrownColor]);
            }

            if (popEffect == null)
            {
                yield break;
            }

            // give the pop effect the right body
            popEffect.transform.SetParent(this.gameObject.transform);
            // Resets the local transform, because a pooled object keeps whatever transform it had
            // when it was last used.
            popEffect.transform.localPosition = Vector3.zero;
            popEffect.transform.localScale = Vector3.one;
            popEffect.transform.localRotation = Quaternion.identity;

            ParticleSystem childParticleSystem = popEffect.GetComponentInChildren<ParticleSystem>();
            // if there are particles to play then play them
            if (childParticleSystem != null)
            {
                childParticleSystem.Play();
            }

            // Disables the collider and base art while the effect plays, so the popped bubble no
            // longer collides or shows.
            if (this.collider2d != null)
            {
                this.collider2d.enabled = false;
            }

            if (this.bubbleArt != null)
            {
                this.bubbleArt.SetActive(false);
            }

            IPopEffectPoolable effectPoolable = popEffect.GetComponent<IPopEffectPoolable>();
            if (effectPoolable != null)
            {
                SuperMeterHud superMeter = FindObjectOfType<SuperMeterHud>();
                if (superMeter != null)
                {
                    // The effect flies to the meter orb when the meter colour equals the thrown
                    // colour and this bubble contains it, or when the bubble was dropped and
                    // shares any colour with the meter.
                    if ((superMeter.color == thrownColor && (this.bubbleColorMask & thrownColor) != 0)
                        || (this.isDropped && (superMeter.color & this.bubbleColorMask) != 0))
                    {
                        effectPoolable.InitTarget(superMeter.MeterOrbLocationTransform);
                    }
                }
            }

            // Waits one frame at a time until the particles stop; with no particle system, the
            // effect goes straight back to the pool.
            while((childParticleSystem != null) && childParticleSystem.isPlaying)
            {
                yield return null;
            }

            // return our particle object to the pool manager when done
            PoolManager.PoolObject(popEffect);
        }
		
        public void OnBubblePopped(IBubble bubble)
        {
            // Only an adjacent bubble that was popped by an Activate flood, and is not glass,
            // chains into this bubble's own activation.
            if (bubble.Position.IsNeighbor(this.Position) == false) return;

            if (bubble.wasPoppedBy != PopCondition.ActiveBell) return;

            if (bubble is LannodexGlassBubble) return;

            this.Activate();
        }

        public void OnBubblePopEnded(IBubble bubble)
        {
        }

        /// <summary>
        /// Creates the set on first use and empties it each turn, so ice positions only block pops
        /// within a single turn.
        /// </summary>
        public void OnTurnStart()
        {
            if (this.DoNotPopPositions == null)
            {
                this.DoNotPopPositions = new HashSet<VectorHex>();
            }

            this.DoNotPopPositions.Clear();
        }

        override public void Normalize()
        {
            // A randomizable half is reset to None, and the setter clears its label;
            // RollRandomName must run after that, or its text would be wiped.
            if (this.isLeftRandomizable == true)
            {
                this.LeftColor = BubbleColorMask.None;
                RollRandomName(leftColorRandomizer, isLeftRandomComplement, leftRandomComplementMethod, leftRandomText);
            }
            else
            {
                this.leftRandomText.text = string.Empty;
            }

            if (this.isRightRandomizable == true)
            {
                this.RightColor = BubbleColorMask.None;
                RollRandomName(rightColorRandomizer, isRightRandomComplement, rightRandomComplementMethod, rightRandomText);
            }
            else
            {
                this.rightRandomText.text = string.Empty;
            }
        }

        private void RollRandomName(ColorRandomizer colorRandomizer, bool isRandomComplement, RandomComplementMethod randomComplementMethod, TextMesh randomBubbleText)
        {
            // Builds the label from the randomizer type's name in upper case; for a complement,
            // the first letter is replaced with O for Once or E otherwise, so a name uppercased to
            // XYZ becomes OYZ.
            string result = colorRandomizer.randomType.ToString().ToUpper();
            if (isRandomComplement)
            {
                result = (randomComplementMethod == RandomComplementMethod.Once ? "O" : "E") + result.Substring(1, result.Length - 1);
            }

            if (randomBubbleText == null)
            {
                Debug.LogError("Cannot find randomBubbleText on " + result);
            }
            else
            {
                randomBubbleText.text = result;
            }
        }

        override public void Randomize( bool forced )
        {
            // The base isRandomizable flag gates both modes; forced mode also resets the shared
            // randomizer's active bubble before rolling.
            if( !isRandomizable )
                return;

            if( forced )
            {
                colorRandomizer.ResetActiveRandomBubble();

                Randomize();
            }
            else
            {
                Randomize();
            }
        }

        /// <summary>
        /// Editor context-menu helper that logs the left, right and combined colours.
        /// </summary>
        [ContextMenu("My Color")]
        public void ShowColor()
        {
            LogIt.Tom( "Color L-" + LeftColor + " R-" + RightColor + " W-" + bubbleColorMask, null );
        }

        [ContextMenu("Randomize Me")]
        override public void Randomize()
        {      
            // Only randomizable halves are re-rolled, through their setters.
            if (this.isLeftRandomizable == true)
            {
                LeftColor = RollRandom(leftColorRandomizer, isLeftRandomComplement, leftRandomComplementMethod, leftRandomText);
            }

            if (this.isRightRandomizable == true)
            {
                RightColor = RollRandom(rightColorRandomizer, isRightRandomComplement, rightRandomComplementMethod, rightRandomText);
            }

            // Reapplies both colours because the setters skip the animators when a roll returns
            // the colour the half already had.
            SetColorOnAnimator(m_leftAnimator, m_leftColor);
            SetColorOnAnimator(m_rightAnimator, m_rightColor);
        }

        /// <summary>
        /// Picks a plain random colour or a complement, chosen once or each time according to the
        /// method, and then clears the half's label so the rolled colour replaces the letters.
        /// </summary>
        private BubbleColorMask RollRandom(ColorRandomizer colorRandomizer, bool isRandomComplement, RandomComplementMethod randomComplementMethod, TextMesh randomBubbleText)
        {
            BubbleColorMask result = BubbleColorMask.None;


                if (!isRandomComplement )
                {
                    result = colorRandomizer.GetRandomColor();
                }
                else
                {
                    if (randomComplementMethod == RandomComplementMethod.Once)
                    {
                        result = colorRandomizer.GetRandomComplementOnce();
                    }
                    else
                    {
                        result = colorRandomizer.GetRandomComplementEach();
                    }
                }


            if (randomBubbleText != null)
            {
                randomBubbleText.text = string.Empty;
            }

            return result;
        }
    }
}

/*
 * Board bubble that switches between active and inactive at each turn end; while active it covers
 * the surrounding cells with cloud objects. Colored bubbles get one cloud prefab, other non-NPC
 * bubbles get another, and empty or NpcBubble cells stay uncovered. OnTurnStart rebuilds the set
 * of covered cells from the current position and redraws, while every assignment to
 * IsCauldronActive redraws as well, so OnSpawn must run first to find the Animator and create the
 * buffers. The active flag and radius go through the save-data dictionary, and a touch on an
 * adjacent cell before activation pops the cauldron.
 */
using System;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class LannodexMagicCauldronBubble : BaseBubble, IHandleTurnEnd, IHandleTurnStart, IHandleBubbleTouchBeforeActivation
    {
        /// <summary>
        /// Keys under which GetSaveData writes and Load reads the two values; renaming them stops
        /// existing save data from restoring them.
        /// </summary>
        private const string saveDataCauldronActiveKey = "isCauldronActive";

        private const string saveDataCauldronRadiusKey = "CauldronRadius";

        [SerializeField]
        private GameObject m_artPrefab;

        [SerializeField]
        private GameObject m_obstacleBehindCloudPrefab;

        [SerializeField]
        private GameObject m_regularBubbleBehindCloudPrefab;

        [SerializeField]
        private RuntimeAnimatorController m_editorAnimController;

        private bool m_isCauldronActive;

        /// <summary>
        /// OnTurnStart treats only 2 as the larger area; any other value covers just the six
        /// adjacent cells, though the raw value is still passed to the animator.
        /// </summary>
        private int m_cauldronRadius = 1;

        private Animator m_bubbleArtAnimator;

        /// <summary>
        /// Cells to cover, rebuilt each turn; a HashSet so a cell reached from several immediate
        /// neighbors is listed once.
        /// </summary>
        private HashSet<VectorHex> m_neighbors;

        /// <summary>
        /// Reused buffers for GetNeighborsNonAlloc; m_farNeighbors[i] receives the neighbors of
        /// m_immediateNeighbors[i].
        /// </summary>
        private VectorHex[] m_immediateNeighbors;

        private VectorHex[][] m_farNeighbors;

        /// <summary>
        /// Clouds currently shown; UpdateAnimator destroys and refills this list on every call.
        /// </summary>
        List<GameObject> objectsBehindCloud = new List<GameObject>();

        private VectorHex[] neighborIndices = new VectorHex[VectorHex.c_NEIGHBOR_COUNT]
        {
            default(VectorHex),
            default(VectorHex),
            default(VectorHex),
            default(VectorHex),
            default(VectorHex),
            default(VectorHex)
        };

        public bool IsCauldronActive
        {
            get
            {
                return m_isCauldronActive;
            }
            // Every assignment redraws the animator and clouds, even if the value is unchanged.
            set
            {
                m_isCauldronActive = value;
                UpdateAnimator();
            }
        }

        /// <summary>
        /// Setting the radius does not redraw; it takes effect at the next OnTurnStart, which
        /// rebuilds the neighbor set.
        /// </summary>
        public int CauldronRadius
        {
            get
            {
                return m_cauldronRadius;
            }
            set
            {
                m_cauldronRadius = value;
            }
        }

        private void HandleLevelEditorSprites()
        {
            if (m_bubbleArtAnimator.runtimeAnimatorController != m_editorAnimController)
            {
                m_bubbleArtAnimator.runtimeAnimatorController = m_editorAnimController;
            }
        }

        /// <summary>
        /// Needs m_bubbleArtAnimator and m_neighbors from OnSpawn; the clouds come from the set
        /// built by the most recent OnTurnStart.
        /// </summary>
        private void UpdateAnimator()
        {
            m_bubbleArtAnimator.SetBool("IsCauldronActive", IsCauldronActive);
            LogIt.Garth(this, "Got CauldronRadius " + CauldronRadius);
            m_bubbleArtAnimator.SetInteger("CaulronType", CauldronRadius);
            // The clouds shown are removed first, so a redraw while active replaces them.
            for (int i = 0; i < objectsBehindCloud.Count; i++)
            {
                Destroy(objectsBehindCloud[i]);
            }
            objectsBehindCloud.Clear();
            if (IsCauldronActive)
            {
                foreach (VectorHex neighbor in m_neighbors)
                {
                    // Empty cells return null and get no cloud.
                    var obj = board.GetCell(neighbor);
                    if (obj != null)
                    {
                        // Checks run in order: NpcBubble is skipped before the ColoredBubbleBase
                        // test, non-colored bubbles get the obstacle cloud, and colored bubbles
                        // get the regular cloud.
                        if (obj is NpcBubble)
                        {
                            //skip npc
                        }
                        else if (!(obj is ColoredBubbleBase))
                        {
                            //list for obstacle
                            var objBehindCloud = UnityEngine.Object.Instantiate(m_obstacleBehindCloudPrefab);
                            // Parenting to the bubble container and using the cell's local
                            // position lines each cloud up with the bubble it covers.
                            objBehindCloud.transform.parent = board.bubbleContainer;
                            objBehindCloud.transform.localPosition = board.GetLocalPosition(neighbor);
                            objectsBehindCloud.Add(objBehindCloud);
                        }
                        else
                        {
                            //list for normal bubble
                            var objBehindCloud = UnityEngine.Object.Instantiate(m_regularBubbleBehindCloudPrefab);
                            objBehindCloud.transform.parent = board.bubbleContainer;
                            objBehindCloud.transform.localPosition = board.GetLocalPosition(neighbor);
                            objectsBehindCloud.Add(objBehindCloud);
                        }
                    }
                }
            }
        }

        public override void OnSpawn()
        {
            // Art must exist before its Animator is read; a missing Animator is only logged, so
            // later animator calls would throw.
            SetArt(m_artPrefab, artPlacement);
            m_bubbleArtAnimator = bubbleArt.GetComponent<Animator>();
            if (m_bubbleArtAnimator == null)
            {
                Debug.LogError("LannodexMagicCauldronBubble was expecting an animator on it's art!");
            }

            // These collections are created on the first spawn only and reused afterwards.
            if (m_neighbors == null)
            {
                m_neighbors = new HashSet<VectorHex>();
            }

            if (m_immediateNeighbors == null)
            {
                m_immediateNeighbors = new VectorHex[VectorHex.c_NEIGHBOR_COUNT]
                {
                    default(VectorHex),
                    default(VectorHex),
                    default(VectorHex),
                    default(VectorHex),
                    default(VectorHex),
                    default(VectorHex)
                };
            }

            if (m_farNeighbors == null)
            {
                // Six arrays of six, one per immediate neighbor, used only for radius 2.
                m_farNeighbors = new VectorHex[VectorHex.c_NEIGHBOR_COUNT][];
                for (int i = 0; i < m_farNeighbors.Length; i++)
                {
                    m_farNeighbors[i] = new VectorHex[VectorHex.c_NEIGHBOR_COUNT]
                    {
                        default(VectorHex),
                        default(VectorHex),
                        default(VectorHex),
                        default(VectorHex),
                        default(VectorHex),
                        default(VectorHex)
                    };
                }
            }

            base.OnSpawn();

            PoolManager.PreloadObjects(m_regularBubbleBehindCloudPrefab, 10);
        }

        public override void Drop()
        {
            // Switching off through the setter destroys the clouds before the base drop runs; Pop
            // does the same.
            if (IsCauldronActive)
            {
                IsCauldronActive = false;
            }

            base.Drop();
        }

        public override void Pop()
        {
            if (IsCauldronActive)
            {
                IsCauldronActive = false;
            }

            base.Pop();
        }

        public override void Load(Dictionary<string, object> saveData)
        {
            // Radius is read before the flag because assigning IsCauldronActive redraws at once
            // and passes CauldronRadius to the animator. Convert.ToInt32 accepts any numeric type,
            // e.g. a stored long 2 gives 2, while the flag is cast and must be a bool.
            base.Load(saveData);
            object value = null;
            if (saveData.TryGetValue(saveDataCauldronRadiusKey, out value))
            {
                CauldronRadius = Convert.ToInt32(value);
            }

            object value1 = null;
            if (saveData.TryGetValue(saveDataCauldronActiveKey, out value1))
            {
                IsCauldronActive = (bool) value1;
            }
        }

        public override Dictionary<string, object> GetSaveData()
        {
            var data = base.GetSaveData();
            data[saveDataCauldronActiveKey] = IsCauldronActive;
            data[saveDataCauldronRadiusKey] = CauldronRadius;
            return data;
        }

        public void OnBubbleTouchBeforeActivation(IBubble bubble)
        {
            // Ignored once popped or scheduled to pop; otherwise a touching bubble whose position
            // is adjacent makes the cauldron pop.
            if (!this.isPopped && !this.isScheduledToPop)
            {
                if (this.Position.IsNeighbor(bubble.Position))
                    this.Pop();
            }
        }

        public void OnTurnStart()
        {
            // The neighbor set is made anew each turn from the cauldron's current position.
            m_neighbors.Clear();
            Position.GetNeighborsNonAlloc(m_immediateNeighbors);
            if (m_immediateNeighbors != null)
            {
                m_neighbors.UnionWith(m_immediateNeighbors);
                // Example: radius 2 adds 36 neighbor-of-neighbor positions that overlap, so with
                // the cauldron's cell removed the set holds the 18 cells within two steps.
                // Positions off the board are not filtered here.
                if (CauldronRadius == 2)
                {
                    for (int i = 0; i < m_immediateNeighbors.Length; i++)
                    {
                        VectorHex.GetNeighborsNonAlloc(m_immediateNeighbors[i], m_farNeighbors[i]);
                        m_neighbors.UnionWith(m_farNeighbors[i]);
                    }
                }
            }

            // The radius-2 step adds the cauldron's own cell back as a neighbor of each neighbor,
            // so it is removed last.
            m_neighbors.Remove(Position);

            UpdateAnimator();
        }

        public void OnTurnEnd()
        {
            // Flipping through the property redraws, so clouds appear after one turn end and
            // vanish after the next.
            IsCauldronActive = !IsCauldronActive;
        }
    }
}

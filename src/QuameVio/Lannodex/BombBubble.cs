/*
 * When activated, the bomb gathers every grid position within two neighbor steps of itself and
 * starts its pooled effect. After m_effectDelay it schedules a staggered pop at each valid
 * position in that set, and it also schedules its own pop. The neighbor buffers are allocated once
 * in OnSpawn and refilled on each activation. NotifyShot makes Update spin the art until Activate
 * stops it. Drop is redirected to Activate, so a dropped bomb still explodes.
 */
#region

using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;
using Debug = UnityEngine.Debug;
using System.Collections;
using System;

#endregion

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Super Bubble: pops radial area after a brief delay
    /// </summary>
    public class BombBubble : BaseSuperBubble, INotifyWhenShot
    {
        [SerializeField]
        private float m_effectDelay = 0.2f;

        [SerializeField] private GameObject m_superEffect = null;

        [SerializeField] private AudioClip m_bombActivateSFX = null;

        [SerializeField] private float m_rotateSpeed = 50f;

        private bool m_shouldRotate;

        public override void OnSpawn()
        {
            LogIt.Log("BombBubble has spawned.");

            // The buffers are created only when missing and are kept across later spawns.
            // m_farNeighbors[i] is filled with the neighbors of immediate neighbor i.
            if (m_neighbors == null)
                m_neighbors = new HashSet<VectorHex>();
            if (m_immediateNeighbors == null)
            {
                m_immediateNeighbors = new VectorHex[VectorHex.c_NEIGHBOR_COUNT];
                for (var i = 0; i < m_immediateNeighbors.Length; i++)
                    m_immediateNeighbors[i] = new VectorHex();
            }
            if (m_farNeighbors == null)
            {
                m_farNeighbors = new VectorHex[VectorHex.c_NEIGHBOR_COUNT][];
                for (var i = 0; i < m_farNeighbors.Length; i++)
                {
                    m_farNeighbors[i] = new VectorHex[VectorHex.c_NEIGHBOR_COUNT];
                    for (var j = 0; j < VectorHex.c_NEIGHBOR_COUNT; j++)
                        m_farNeighbors[i][j] = new VectorHex();
                }
            }

            // Clears any spin and rotation left from a previous shot.
            m_shouldRotate = false;
            artPlacement.rotation = Quaternion.identity;
            
            base.OnSpawn();
        }

        private void Update()
        {
            if (m_shouldRotate)
            {
                artPlacement.Rotate(new Vector3(0f, 0f, 1f) * m_rotateSpeed * Time.deltaTime);
            }
        }

        /// <summary>
        /// A set is used so that positions reached through several immediate neighbors are
        /// scheduled only once.
        /// </summary>
        private HashSet<VectorHex> m_neighbors;
        private VectorHex[] m_immediateNeighbors;
        private VectorHex[][] m_farNeighbors;


        public override void Activate()
        {
            LogIt.Log("ACTIVATE is running.");
            m_neighbors.Clear();
            m_shouldRotate = false;

            if (m_bombActivateSFX)
                AudioManager.instance.PlaySoundEffect(m_bombActivateSFX);

            AnnounceSuperActivated();

            if (m_immediateNeighbors == null)
                LogIt.Error(this, "Did OnSpawn not run?");
            // Fills the array in place with this bubble's own neighbors, the first ring.
            Position.GetNeighborsNonAlloc(m_immediateNeighbors);
            if (m_immediateNeighbors != null)
            {
                m_neighbors.UnionWith(m_immediateNeighbors);
                for (var i = 0; i < m_immediateNeighbors.Length; i++)
                {
                    VectorHex.GetNeighborsNonAlloc(m_immediateNeighbors[i], m_farNeighbors[i]);
                    m_neighbors.UnionWith(m_farNeighbors[i]);
                }
            }

            // The delay of the area pop and the bomb's own pop run independently. The bomb's own
            // pop comes between 0 and 0.5 s from now.
            StartCoroutine(StartPoppingBubblesAfterDelay(m_effectDelay));

            SchedulePop(0.5f * UnityEngine.Random.value);

            base.Activate();
        }

        /// <summary>
        /// Takes the effect from the pool, places it on the bomb, triggers its "On" state, and pops
        /// the area once the delay has passed.
        /// </summary>
        IEnumerator StartPoppingBubblesAfterDelay(float delay)
        {
            var superEffect = BubbleShooter.PoolManager.GetInstance(m_superEffect);
            superEffect.transform.position = transform.position;

            var animator = superEffect.GetComponent<Animator>();
            animator.SetTrigger("On");

            yield return new WaitForSeconds(delay);

            PopBubbles();
        }

        void PopBubbles()
        {
            // Each position gets a random stagger of 0 to 0.5 s, and SchedulePopAt adds another
            // 0.5 s. With the default 0.2 s delay and a random value of 0.4, a bubble pops 0.2 +
            // 0.2 + 0.5 = 0.9 s after activation.
            foreach (var position in m_neighbors)
            {
                if (board.IsValidGridPosition(position))
                    SchedulePopAt(position, 0.5f * UnityEngine.Random.value);
            }
        }

        /// <summary>
        /// base.Drop is never called, so the bomb does not fall off the board.
        /// </summary>
        public override void Drop()
        {
            Activate();
        }

        public void NotifyShot()
        {
            m_shouldRotate = true;
        }
    }
}

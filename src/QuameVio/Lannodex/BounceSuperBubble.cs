/*
 * After activation, every physics step sweeps a circle of board.cellRadius along the path moved
 * since the last step. It casts against layer 8 and layer 20 and pops each bubble it hits, at most
 * once per activation. Distance counts only after the first hit. Once more than 6 world units have
 * been traveled, or when FinishedTrajectory is called, End stops the sweep and pops the super
 * itself.
 */
#region

using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;

#endregion

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Super Bubble: bounces around the board popping stuff until it runs out of time/distance
    /// </summary>
    public class BounceSuperBubble : BaseSuperBubble, IDontLandOnBoard, INotifyWhenShot
    {
        [SerializeField] private AudioClip m_launchSfx = null;

        private const float SUPER_DISTANCE = 6.0f;

        public bool isDone { get; private set; }

        private bool isOn { get; set; }
        private bool isColliding { get; set; }

        private Vector2 m_lastPos;
        private float m_totalDistance;

        /// <summary>
        /// Holds up to 5 hits per cast; further hits in the same step are not returned.
        /// </summary>
        private RaycastHit2D[] m_results = new RaycastHit2D[5];

        /// <summary>
        /// Cleared in Activate. It stops a bubble that is still present in later sweeps from being
        /// hit again.
        /// </summary>
        private HashSet<GameObject> m_hitBubbles = new HashSet<GameObject>();


        public override void Activate()
        {
            AnnounceSuperActivated();

            base.Activate();

            isOn = true;
            isDone = false;
            isColliding = false;
            // Starting from the current position keeps the first sweep from reaching back to where
            // the bubble was before activation.
            m_lastPos = transform.position;
            m_hitBubbles.Clear();
            m_totalDistance = 0.0f;
        }

        public void NotifyShot()
        {
            if (m_launchSfx != null)
                AudioManager.instance.PlaySoundEffect(m_launchSfx);
        }

        void End()
        {
            isOn = false;
            isDone = true;
            isColliding = false;
            Pop();
        }

        public void FinishedTrajectory()
        {
            End();
        }

        void FixedUpdate()
        {
            if (isOn)
            {
                var currentPos = (Vector2) transform.position;
                // If the bubble has not moved, dist is 0 and the cast covers only the start point.
                var changeInPosition = currentPos - m_lastPos;
                var direction = changeInPosition.normalized;
                var dist = changeInPosition.magnitude;

                var num = Physics2D.CircleCastNonAlloc(m_lastPos, board.cellRadius, direction, m_results, dist,
                    1 << 8);
                // ignore stuff that is popping on the board
                for (var i = 0; i < num && i < m_results.Length; ++i)
                    TryPopBubble(m_results[i].collider.gameObject);
                // and hit anything that is done popping.
                num = Physics2D.CircleCastNonAlloc(m_lastPos, board.cellRadius, direction, m_results, dist,
                    1 << 20);
                for (var i = 0; i < num && i < m_results.Length; ++i)
                    TryPopBubble(m_results[i].collider.gameObject);

                // Updated after both casts, so the next step sweeps from here.
                m_lastPos = currentPos;


                // The step that makes the first hit also adds its distance. With steps of 0.25
                // units, 24 steps reach exactly 6.0, which is not over the limit, so End runs on
                // the 25th step (6.25).
                if (isColliding)
                {
                    m_totalDistance += dist;
                    if (m_totalDistance > SUPER_DISTANCE)
                        End();
                }
            }
        }

        void OnEnable()
        {
            // A re-enabled bubble does not sweep until Activate is called again.
            isDone = isColliding = isOn = false;
        }

        /// <summary>
        /// Any bubble with a BaseBubble component counts as a hit and starts the distance count,
        /// even if it cannot be popped. It is lit first, then popped if poppable. A non-poppable
        /// PrimeExplodeBubble is popped only if it has not already popped.
        /// </summary>
        void TryPopBubble(GameObject hitObject)
        {
            if (hitObject == null)
                return;
            if (m_hitBubbles.Contains(hitObject))
                return;

            var baseBubble = hitObject.GetComponent<BaseBubble>();
            if (baseBubble != null)
            {
                isColliding = true;

                m_hitBubbles.Add(hitObject);

                LightBubble(baseBubble);

                if (baseBubble.isPoppable)
                {
                    baseBubble.Pop();
                }
                else
                {
                    var primeBubble = baseBubble as PrimeExplodeBubble;
                    if (primeBubble != null && !primeBubble.isPopped)
                    {
                        primeBubble.Pop();
                    }
                }
            }
        }

        void LightBubble(BaseBubble bubble)
        {
            var lightable = bubble as ILightable;
            if (lightable != null)
            {
                lightable.Light();
            }
        }
    }
}

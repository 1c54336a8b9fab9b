/*
 * Base for super bubbles. It sets the art before the base spawn runs, and gives subclasses two
 * helpers: one schedules a pop at a grid position, and one tells the MivilinBoard that a super was
 * activated.
 */
#region

using System;
using QuameVio.BubbleShooter;
using UnityEngine;

#endregion

namespace QuameVio.Lannodex
{
    public class BaseSuperBubble : BaseBubble
    {
        [SerializeField] private GameObject m_artPrefab = null;

        public override void OnSpawn()
        {
            SetArt(m_artPrefab, artPlacement);
            base.OnSpawn();
        }

        /// <summary>
        /// Only the last entry in the cell's stack is considered. A poppable bubble that is not yet
        /// scheduled pops after 0.5 + seconds; for example, seconds = 0.3 gives a 0.8 s delay. A
        /// non-poppable PrimeExplodeBubble that has not popped is popped at once. Any other bubble
        /// is left alone.
        /// </summary>
        protected void SchedulePopAt(VectorHex popPosition, float seconds)
        {
            if (!board.IsValidGridPosition(popPosition))
                return;

            var stackOfBubbles = board.GetCells(popPosition);
            if (stackOfBubbles == null || stackOfBubbles.Count <= 0)
                return;

            var cell = stackOfBubbles[stackOfBubbles.Count - 1];
            if (cell != null)
            {
                var bubble = cell as PrimeExplodeBubble;
                if (cell.isPoppable)
                {
                    if (!cell.isScheduledToPop)
                        cell.SchedulePop(0.5f + seconds);
                }
                else if (bubble != null && !bubble.isPopped)
                    bubble.Pop();
            }
        }

        protected void AnnounceSuperActivated()
        {
            // The announcement needs a MivilinBoard. On any other board it logs an error and is
            // skipped.
            var mivilinBoard = board as MivilinBoard;
            if (mivilinBoard == null)
            {
                Debug.LogError("Missing a MivilinBoard. BombBubble cannot announce that a super has been activated.");
                return;
            }

            mivilinBoard.AnnounceSuperActivated(this);
        }
    }
}

/*
 * A cover bubble sits on layer 1 over whatever bubble holds the default layer 0 at the same grid
 * position, and keeps a lock on that bubble. At each turn start it reads the cell below from the
 * board and hands it to the affectedBubble setter, which releases the old lock and event handlers
 * before taking new ones. If the covered bubble drops or pops, the cover drops or pops with it.
 * The cover also pops when any neighboring bubble lands, or when a neighboring default-layer
 * bubble or LannodexDuplicatorBubble pops, unless that bubble is a PrimeExplodeBubble or has type
 * OVERHEAD or CARRIER.
 */
#region

using QuameVio.Lannodex;
using QuameVio.Lannodex.Bubbles;
using UnityEngine;

#endregion

namespace QuameVio.BubbleShooter
{
    public class CoverBubble : BaseBubble, IHandleTurnStart, IHandleBubblePop, IHandleBubbleLanded
    {
        [SerializeField]
        GameObject artPrefab = null;

        private IBubble m_affectedBubble;

        /// <summary>
        /// Each non-null assignment adds one lock and two handlers, and each replacement or null
        /// assignment removes them again. The lock count therefore stays balanced only while every
        /// change goes through this property. Assigning the same bubble again removes and then
        /// re-adds everything, with no net change.
        /// </summary>
        private IBubble affectedBubble
        {
            get { return m_affectedBubble; }
            set
            {
                if (m_affectedBubble != null)
                {
                    m_affectedBubble.DropEvent -= OnAffectedBubbleDropped;
                    m_affectedBubble.PopEvent -= OnAffectedBubblePopped;

                    m_affectedBubble.RemoveLock();
                }
                m_affectedBubble = value;
                if (m_affectedBubble != null)
                {
                    m_affectedBubble.AddLock();

                    m_affectedBubble.DropEvent += OnAffectedBubbleDropped;
                    m_affectedBubble.PopEvent += OnAffectedBubblePopped;
                }
            }
        }

        /// <summary>
        /// Drop already clears affectedBubble, which unsubscribes this handler while it is running.
        /// The second assignment of null finds nothing set and does nothing.
        /// </summary>
        void OnAffectedBubbleDropped(IBubble obj)
        {
            Drop();
            affectedBubble = null;
        }

        public override void Pop()
        {
            base.Pop();
            affectedBubble = null;
        }

        public override void Drop()
        {
            base.Drop();
            affectedBubble = null;
        }

        public override void OnSpawn()
        {
            base.OnSpawn();

            SetArt(artPrefab, artPlacement);

            // A new spawn starts with nothing covered. The link to the bubble below is formed at
            // the next OnTurnStart.
            affectedBubble = null;
        }

        public override void OnDespawn()
        {
            // The lock and handlers are released before the base despawn runs.
            affectedBubble = null;
            base.OnDespawn();
        }

        void OnAffectedBubblePopped(IBubble bubble)
        {
            Pop();
            affectedBubble = null;
        }

        private const int LAYER = 1;
        private const int defaultLayer = 0;
        public override int layer
        {
            get { return LAYER; }
        }

        public void OnTurnStart()
        {
            // An empty cell here leaves nothing locked. Because the setter runs on every turn, the
            // lock always follows whatever now sits beneath the cover.
            affectedBubble = board.GetCell(Position, defaultLayer);              
        }

        public void OnBubblePopped(IBubble bubble)
        {
            if (bubble == null)
            {
                LogIt.Error(this, "OnBubblePopped(null) was called.");
                return;
            }

            // Pops on other layers are ignored, except those of duplicator bubbles.
            if (bubble.layer != defaultLayer)
            {
                if (!(bubble is LannodexDuplicatorBubble))
                    return;
            }

            if (Position.IsNeighbor(bubble.Position))
            {
                // Can't be destroyed by timed bubbles
                if (!(bubble is PrimeExplodeBubble))
                {
                    if(bubble.bubbleType == MivilinBubbleType.OVERHEAD)
                    {
                        return;
                    }

                    if (bubble.bubbleType == MivilinBubbleType.CARRIER)
                    {
                        return;
                    }

                    Pop();
                }               
            }
        }

        public void OnBubblePopEnded(IBubble bubble)
        {
        }

        public void OnBubbleLanded(IBubble bubble)
        {
            if (bubble == null)
            {
                LogIt.Error(this, "OnBubbleLanded(null) was called.");
                return;
            }

            // Unlike pops, any bubble landing next to the cover breaks it, whatever its type or
            // layer.
            if (Position.IsNeighbor(bubble.Position))
            {
                Pop();
            }
        }
    }
}

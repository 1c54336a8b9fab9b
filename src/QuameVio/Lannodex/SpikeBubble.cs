/*
 * Obstacle that pops each ColoredBubble or TripleDentGumBubble landing next to it, ignoring other
 * types and non-adjacent landings; its art is set before the base spawn runs.
 */
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class SpikeBubble : BaseBubble, IHandleBubbleLanded
    {

        [SerializeField]
        private GameObject m_artPrefab;

        public void OnBubbleLanded(IBubble bubble)
        {
            if (bubble is ColoredBubble || bubble is TripleDentGumBubble)
            {
                if (bubble.Position.IsNeighbor(Position))
                {
                    bubble.Pop();
                }
            }
        }


        public override void OnSpawn()
        {
            SetArt(m_artPrefab, artPlacement);
            base.OnSpawn();
        }
    }
}

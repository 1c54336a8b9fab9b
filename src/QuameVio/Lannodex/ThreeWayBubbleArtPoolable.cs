/*
 * Bubble art with three inspector-set emitter points. ThreeWayBlastBubble parents its blast effect
 * to the top point for blast index 0, the right point for 1, and the left point for any other
 * index.
 */
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class ThreeWayBubbleArtPoolable : BubbleShooter.BubbleArtPoolable
    {
        [SerializeField]
        private Transform m_topPosition;
        
        [SerializeField]
        private Transform m_leftPosition;

        [SerializeField]
        private Transform m_rightPosition;

        // Properties
        public Transform TopPosition { get { return m_topPosition; } }

        public Transform LeftPosition { get { return m_leftPosition; } }

        public Transform RightPosition { get { return m_rightPosition; } }
    }
}

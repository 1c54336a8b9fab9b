/*
 * Slides the gameplay HUD in and out through static calls. Every enabled instance subscribes to
 * two static events, so SlideOut or SlideIn drives all of them at once. Each event starts with an
 * empty delegate, so raising it with no listeners does not throw.
 */
using System;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class GameplayHudSlide : MonoBehaviour
    {
		[SerializeField]
		private Animator m_slideAnimation;
		[SerializeField]
		private string m_animBoolName = "SlideOut";
		[SerializeField]
		private bool m_animValueToSlideOut = true;
		
        static event Action SlideInEvent = delegate { };

        static event Action SlideOutEvent = delegate { };

        public static void SlideOut()
        {
            SlideOutEvent();
        }

        public static void SlideIn()
        {
            SlideInEvent();
        }

        void OnEnable()
        {
            SlideInEvent += HandleSlideIn;
            SlideOutEvent += HandleSlideOut;
        }

        void OnDisable()
        {
            SlideInEvent -= HandleSlideIn;
            SlideOutEvent -= HandleSlideOut;
        }

        void HandleSlideIn()
        {
			if (m_slideAnimation == null)
			{
				LogIt.Error("GameplayHudSlide", "m_slideAnimation cannot be null");
				return;
			}
			// Slide-in writes the opposite value; with the default true, SlideOut sets the bool
			// true and slide-in sets it false.
			m_slideAnimation.SetBool(m_animBoolName, !m_animValueToSlideOut);
		}

        void HandleSlideOut()
        {
            if (m_slideAnimation == null)
			{
				LogIt.Error("GameplayHudSlide", "m_slideAnimation cannot be null");
				return;
			}
			m_slideAnimation.SetBool(m_animBoolName, m_animValueToSlideOut);
        }
    }
}

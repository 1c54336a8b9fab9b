/*
 * Lets any code pulse every enabled play button at once through the static Pulse method. Each
 * instance adds itself to the shared static delegate in OnEnable and leaves it in OnDisable, where
 * it also fires the off trigger.
 */
namespace QuameVio.Lannodex
{
	using UnityEngine;
		
	public class PulsePlayButton : MonoBehaviour 
	{
		[SerializeField]
        private Animator m_pulseAnimation;

        [SerializeField]
        private string m_animationOnName  = "PulseOn";

        [SerializeField]
        private string m_animationOffName = "PulseOff";

        /// <summary>
        /// Starting from an empty lambda keeps the delegate non-null, so Pulse never invokes null
        /// even when no button is enabled.
        /// </summary>
        private static System.Action PulseEvent = () => 
        {};

		public PulsePlayButton ()
		{
		}

        public static void Pulse()
        {
            PulseEvent();
        }

        private void OnEnable()
        {
            PulseEvent += DoPulse;
        }

        private void OnDisable()
        {
            PulseEvent -= DoPulse;
            StopPulse();
        }

        private void DoPulse()
        {
            m_pulseAnimation.SetTrigger(m_animationOnName);
        }

        private void StopPulse()
        {
            m_pulseAnimation.SetTrigger(m_animationOffName);
        }
	}
}

/*
 * Plays the win celebration behind the board. It waits for the game initializer to create a
 * BubbleShooter and subscribes to that shooter's win start. On a win it replaces any earlier
 * effect with a new instance and turns on the scrim Animator bool.
 */
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    public class WinCelebrationBackground : MonoBehaviour
    {
        [SerializeField]
        private MivilinGameInitializer m_gameInitializer = null;

        [SerializeField]
        private string m_scrimOnParameter = "on";

        [SerializeField]
        private Animator m_scrimAnimator = null;

        [SerializeField]
        private GameObject m_winEffectPrefab = null;

        private BubbleShooter.BubbleShooter m_bubbleShooter = null;
        private GameObject m_existingEffect = null;

        /// <summary>
        /// The subscription to the initializer follows enable and disable, while the subscription
        /// to the shooter lasts until destroy.
        /// </summary>
        void OnEnable ()
        {
            // Wait for a BubbleShooter
            m_gameInitializer.BubbleShooterInstantiated += HandleBubbleShooterInstantiated;
        }

        void OnDisable ()
        {
            m_gameInitializer.BubbleShooterInstantiated -= HandleBubbleShooterInstantiated;
        }

        private void HandleBubbleShooterInstantiated (BubbleShooter.BubbleShooter newBubbleShooter)
        {
            m_bubbleShooter = newBubbleShooter;
            // The handler is removed before it is added, so announcing the same shooter twice
            // still leaves one subscription.
            m_bubbleShooter.WinEventStart -= HandleWinEventStart;
            m_bubbleShooter.WinEventStart += HandleWinEventStart;
        }

        void OnDestroy ()
        {
            if (m_bubbleShooter != null)
            {
                m_bubbleShooter.WinEventStart -= HandleWinEventStart;
            }
        }

        private void HandleWinEventStart ()
        {
            // The old effect is destroyed first, so repeated wins never stack effects.
            DestroyExistingEffect();
            InstantiateEffect();
            TurnOnScrim();
        }

        private void TurnOnScrim ()
        {
            m_scrimAnimator.SetBool (m_scrimOnParameter, true);
        }

        private void InstantiateEffect ()
        {
            // Created as a child of this object with local scale and position reset, so it lines
            // up with the background.
            m_existingEffect = Instantiate(m_winEffectPrefab, transform);
            m_existingEffect.transform.localScale = Vector3.one;
            m_existingEffect.transform.localPosition = Vector3.zero;
        }

        private void DestroyExistingEffect ()
        {
            if (m_existingEffect != null)
            {
                Destroy (m_existingEffect);
                m_existingEffect = null;
            }
        }
    }
}

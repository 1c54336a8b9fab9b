/*
 * Glides a scroll view back to its middle whenever the HUD manager raises its going-to-gameplay
 * event. The handler is subscribed in OnEnable and unsubscribed in OnDisable. Each event starts a
 * coroutine that eases both normalized scroll positions toward 0.5, one step per frame. A shared
 * flag makes a second event that arrives mid-glide exit at once, so two glides never fight over
 * the same positions.
 */
namespace QuameVio.Lannodex
{
    using UnityEngine;
    using UnityEngine.UI;
    using System.Collections;

    public class PlacematReturnToCenterOnGameplay : MonoBehaviour
    {
        [SerializeField]
        private CollectionHudManager m_hudManager;

        [SerializeField]
        private ScrollRect m_scrollRect;

        private bool            m_currentlyCentering;

        public PlacematReturnToCenterOnGameplay()
        {

        }

        private void Awake()
        {
            m_currentlyCentering = false;
        }

        private void OnEnable()
        {
            // Unlike OnDisable, this does not check for null, so the HUD manager must be assigned
            // in the inspector before the object is enabled.
            m_hudManager.GoingToGameplayStarted += HandleGoingToGameplayStarted;
        }

        private void HandleGoingToGameplayStarted()
        {
            StartCoroutine(CenterRoutine());
        }

        private IEnumerator CenterRoutine()
        {
            if (m_currentlyCentering)
                yield break;

            m_currentlyCentering = true;
            
            bool horizontalIsCentered = Mathf.Abs (m_scrollRect.horizontalNormalizedPosition - 0.5f) < 0.0001f;
            bool verticalIsCentered   = Mathf.Abs (m_scrollRect.verticalNormalizedPosition - 0.5f) < 0.0001f;

            while (! horizontalIsCentered || ! verticalIsCentered)
            {
                // Each frame closes 1.5 × deltaTime of the remaining gap, which is 2.5% at 60 fps.
                // Starting from 0, the 0.5 gap falls under the 0.0001 threshold after about 337
                // frames, roughly 5.6 seconds.
                m_scrollRect.horizontalNormalizedPosition = Mathf.Lerp (m_scrollRect.horizontalNormalizedPosition, 0.5f, 1.5f * Time.deltaTime);
                m_scrollRect.verticalNormalizedPosition   = Mathf.Lerp (m_scrollRect.verticalNormalizedPosition,   0.5f, 1.5f * Time.deltaTime);

                horizontalIsCentered = Mathf.Abs (m_scrollRect.horizontalNormalizedPosition - 0.5f) < 0.0001f;
                verticalIsCentered   = Mathf.Abs (m_scrollRect.verticalNormalizedPosition - 0.5f)   < 0.0001f;

                yield return null;
            }

            m_currentlyCentering = false;
        }

        private void OnDisable()
        {
            // Deactivating the object stops the glide before it clears the flag, so it is cleared
            // here for the next start of gameplay.
            m_currentlyCentering = false;
            if(m_hudManager != null)
            {
                m_hudManager.GoingToGameplayStarted -= HandleGoingToGameplayStarted;
            }
        }
    }
}

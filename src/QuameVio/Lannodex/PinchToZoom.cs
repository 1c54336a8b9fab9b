/*
 * Scales a RectTransform from two-finger pinch gestures and keeps the surrounding ScrollRect
 * within bounds. Each frame, Update turns the change in distance between the first two touches
 * into a multiplier on m_targetScale, clamps that target to the min/max range, and eases the
 * actual localScale toward it. ForceZoom sets a target that skips touch input and the range clamp
 * until UnforceZoom or the HUD's gameplay transition clears it. The Zooming event reports when a
 * pinch starts and when all fingers have lifted.
 */
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace QuameVio.Lannodex
{
    public class PinchToZoom : MonoBehaviour
    {
        public event System.Action<bool> Zooming;
        [SerializeField] private RectTransform m_transformToScale = null;
        [SerializeField] public StandaloneInputModule m_inputToDisable = null;
        /// <summary>
        /// Its normalized position is clamped again after each scale change so the content stays
        /// within range.
        /// </summary>
        [SerializeField] public ScrollRect m_scrollRectToDisable = null;
        [SerializeField] private CollectionHudManager m_collectionHudManager = null;
        [SerializeField] public float m_minScale = 1f;
        [SerializeField] public float m_maxScale = 3f;
        [SerializeField] public float m_scaleSpeedFactor = 3f;
        /// <summary>
        /// Scale the transform eases toward. It is written by pinches, ForceZoom and the gameplay
        /// callback, and is constrained in Update.
        /// </summary>
        [SerializeField] private float m_targetScale;
        private bool m_forcingZoom = false;
        /// <summary>
        /// Distance between the two touches on the previous pinch frame, or null when no pinch is
        /// in progress, so the first frame of a pinch only records a baseline.
        /// </summary>
        private float? m_distanceLastFrame = null;
        private IPopupService m_popupService
        {
            get
            {
                // Pinching is ignored while this service reports an active popup.
                return NewPopupService.Instance;
            }
        }
        /// <summary>
        /// Records whether Zooming(true) has been raised, so each pinch raises it once and
        /// Zooming(false) follows only after it.
        /// </summary>
        private bool PinchToZoomActive = false;

        public float minScale
        {
            get
            {
                return m_minScale;
            }
            set
            {
                m_minScale = value;
            }
        }

        public float maxScale
        {
            get
            {
                return m_maxScale;
            }
            set
            {
                m_maxScale = value;
            }
        }

        public float targetScale
        {
            get
            {
                return m_targetScale;
            }
            set
            {
                m_targetScale = value;
            }
        }

        // Unity Functions
        void OnEnable()
        {
            m_collectionHudManager.GoingToGameplayStarted += HandleGoingToGameplayStarted;
        }

        void OnDisable()
        {
            if (m_collectionHudManager != null)
            {
                m_collectionHudManager.GoingToGameplayStarted -= HandleGoingToGameplayStarted;
            }
        }

        // Public Functions
        /// <summary>
        /// This will create a transition that leads to the specified forcedScale. The forced
        /// zoom has its thought process and input-level stuff bypassed and will stick around
        /// until unforced by a call to UnforceZoom().
        /// </summary>
        /// <param name="forcedScale">The scale to make sure this component gets to.</param>
        internal void ForceZoom(float forcedScale)
        {
            m_forcingZoom = true;
            m_targetScale = forcedScale;
        }

        /// <summary>
        /// Probably to be called after a call to ForceZoom(). This will allow the scale
        /// to again be updated with normal intent-based behavior for the PinchToZoom.
        /// </summary>
        public void UnforceZoom()
        {
            m_forcingZoom = false;
        }

        // Callbacks
        void HandleGoingToGameplayStarted()
        {
            m_forcingZoom = false;
            // Halves the target without going below the minimum; for example, with a minimum of 1,
            // a target of 3 becomes 1.5, and a target of 1.5 becomes max(0.75, 1) = 1.
            m_targetScale = Mathf.Max(0.5f * m_targetScale, m_minScale);
        }

        // Update Functions
        void Update()
        {
            if (!m_forcingZoom)
            {
                // Only the first two touches are measured; any extra fingers are ignored.
                if (Input.touchCount >= 2
                && this.m_popupService.activePopup == null)
                {
                    if (!PinchToZoomActive)
                    {
                        PinchToZoomActive = true;
                        if (Zooming != null)
                        {
                            Zooming(true);
                        }
                    }

                    if (m_distanceLastFrame == null)
                    {
                        // The first pinch frame stores a baseline and does not scale.
                        m_distanceLastFrame = GetDistanceBetweenTouches();
                    }
                    else
                    {
                        float? newDistance = GetDistanceBetweenTouches();
                        if (newDistance == null)
                        {
                            LogIt.Error("PinchToZoom", "null newDistance");
                            return;
                        }

                        if (m_distanceLastFrame != null)
                        {
                            float changeInDistance = newDistance.Value - m_distanceLastFrame.Value;

                            // The distance change is divided by the integer average of the screen
                            // sides. On a 1080x1920 screen, fingers spreading 100 px give 100 /
                            // 1500 ≈ 0.067, so the target grows by about 6.7%.
                            float scalingFactor = changeInDistance / ((Screen.width + Screen.height) / 2);

                            m_targetScale *= 1 + scalingFactor;

                            Debug.Log(Time.frameCount + " Multiplied localScale by " + (1 + scalingFactor) + ". It is now " + m_transformToScale.localScale);
                        }

                        m_distanceLastFrame = newDistance;
                    }
                }
                else
                {
                    m_distanceLastFrame = null;
                    // Zooming(false) waits until every finger has lifted; dropping from two
                    // touches to one only clears the baseline.
                    if (Input.touchCount <= 0 && PinchToZoomActive)
                    {
                        PinchToZoomActive = false;
                        if (Zooming != null)
                        {
                            Zooming(false);
                        }
                    }
                }
            }

            // Accessing component variables to constrain scale from the scaling transform's perspective. This could do better.
            if (m_minScale > m_maxScale)
            {
                if (!m_forcingZoom)
                {
                    LogIt.Error("PinchToZoom", "m_minScale should always be less than m_maxScale");
                    // With an inverted range the target is set to the midpoint, so a minimum of 3
                    // and a maximum of 1 give 2.
                    m_targetScale = 0.5f * (m_minScale + m_maxScale);
                }
            }
            else
            {
                if (!m_forcingZoom)
                {
                    m_targetScale = Mathf.Clamp(m_targetScale, m_minScale, m_maxScale);
                }
            }

            // Lerp with m_scaleSpeedFactor * deltaTime closes a fixed fraction of the gap each
            // frame; a speed of 3 at 60 fps closes about 5%, so the approach slows near the
            // target. Only the x scale is read, and all three axes are set to the same value.
            float newScale = Mathf.Lerp(m_transformToScale.localScale.x, m_targetScale, m_scaleSpeedFactor * Time.deltaTime);

            if (newScale * Vector3.one != m_transformToScale.localScale)
            {
                m_transformToScale.localScale = newScale * Vector3.one;

                // Replaces any ongoing scroll velocity with a near-zero value whenever the scale
                // changes.
                m_scrollRectToDisable.velocity = new Vector2(0.00001f, 0.000001f);

                // The layout is rebuilt first so the positions are clamped against the new content
                // size.
                Canvas.ForceUpdateCanvases();
                m_scrollRectToDisable.horizontalNormalizedPosition = Mathf.Clamp(m_scrollRectToDisable.horizontalNormalizedPosition, 0, 1);
                m_scrollRectToDisable.verticalNormalizedPosition = Mathf.Clamp(m_scrollRectToDisable.verticalNormalizedPosition, 0, 1);
            }

            // This applies even while forcing, so a forced target below m_minScale is lifted to it
            // after this frame's step.
            m_targetScale = Mathf.Max(m_targetScale, m_minScale);
        }

        // Private Functions
        private float? GetDistanceBetweenTouches()
        {
            // Update calls this only with two or more touches; the null return guards any other
            // caller.
            if (Input.touchCount < 2)
            {
                LogIt.Error("PinchToZoom", "Can only get distance between two touches.");
                return null;
            }

            Touch t1 = Input.GetTouch(0);
            Touch t2 = Input.GetTouch(1);

            return Vector2.Distance(t1.position, t2.position);
        }
    }
}

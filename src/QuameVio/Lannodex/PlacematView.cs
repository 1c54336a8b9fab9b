/*
 * Bundles the placemat's scene references, assigned in the inspector, and exposes each one through
 * a get-only property with no logic of its own. With no setters, code outside the class can read
 * these references but cannot replace them at runtime.
 */
namespace QuameVio.Lannodex
{
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.EventSystems;

    public class PlacematView : MonoBehaviour
    {
        [SerializeField]
        private PlacematNpc m_placematNpcPrefab;

        [SerializeField]
        private RectTransform m_npcsParent;

        [SerializeField]
        private RectTransform m_scalerParent;

        [SerializeField]
        private ScrollRect m_scrollRect;

        [SerializeField]
        private BaseInputModule m_inputModule;

        [SerializeField]
        private RectTransform m_missionGiverParent;
        
        [SerializeField]
        private Animator m_missionGiverScrim;

        [SerializeField]
        private PinchToZoom m_pinchToZoom;

        public PlacematView()
        {
        }

        public PlacematNpc placematNpcPrefab
        {
            get { return m_placematNpcPrefab; }
        }

        public RectTransform npcsParent
        {
            get { return m_npcsParent; }
        }
        
        public RectTransform scalerParent
        {
            get {  return m_scalerParent; }
        }

        public ScrollRect scrollRect
        {
            get { return m_scrollRect; }
        }

        public BaseInputModule inputModule
        {
            get { return m_inputModule;}
        }

        public RectTransform missionGiverParent
        {
            get { return m_missionGiverParent; }
        }

        public Animator missionGiverScrim
        {
            get { return m_missionGiverScrim; }
        }

        public PinchToZoom PinchToZoom
        {
            get { return m_pinchToZoom; }
        }
    }
}

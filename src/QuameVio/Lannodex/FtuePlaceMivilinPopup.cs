/*
 * Tutorial popup that its okay button can also close.
 */
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class FtuePlaceMivilinPopup : ClosePopup
    {
        [SerializeField] private Button m_okayButton;

        protected override void OnIntroStart()
        {
            base.OnIntroStart();
            // The listener is added at intro start and removed at outro start, so the button
            // closes the popup only while it is open; an unassigned button is skipped.
            if (m_okayButton)
            {
                m_okayButton.onClick.AddListener(OnCloseClicked);
            }
        }

        protected override void OnOutroStart()
        {
            base.OnOutroStart();
            if (m_okayButton)
            {
                m_okayButton.onClick.RemoveListener(OnCloseClicked);
            }
        }
    }
}

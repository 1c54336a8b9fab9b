/*
 * Store tutorial popup whose okay button closes it just like the close button.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;
using UnityEngine.EventSystems;

namespace QuameVio.Lannodex
{
    public class FtueStoreMivilinPopUp : ClosePopup
    {
        [SerializeField] private Button m_okayButton;

        protected override void OnIntroStart()
        {
            base.OnIntroStart();
            // The listener lives from intro start to outro start, so clicks during the outro do
            // nothing; an unassigned button is skipped.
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

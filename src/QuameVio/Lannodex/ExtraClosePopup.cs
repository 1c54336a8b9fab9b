/*
 * Popup that lets several extra buttons close it, each wired to OnCloseClicked.
 */
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class ExtraClosePopup : ClosePopup
    {
        [SerializeField]
        private Button[] m_closeButtons;

        protected override void OnEnable()
        {
            // m_closeButtons must be assigned. Listeners are added before the base enable runs and
            // removed after the base disable runs.
            for (int i = 0; i < m_closeButtons.Length; i++)
            {
                m_closeButtons[i].onClick.AddListener(OnCloseClicked);
            }
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            for (int i = 0; i < m_closeButtons.Length; i++)
            {
                m_closeButtons[i].onClick.RemoveListener(OnCloseClicked);
            }

        }
    }
}

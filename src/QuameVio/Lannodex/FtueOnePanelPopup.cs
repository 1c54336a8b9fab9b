/*
 * Popup that passes its Ftue data to the serialized initializer.
 */
using QuameVio.BubbleShooter;
using QuameVio.Services;
using UnityEngine;


namespace QuameVio.Lannodex
{
    public class FtueOnePanelPopup : AnimatorPopup
    {
        [SerializeField]
        private FtueInitializer m_ftueInitializer;

        private Ftue m_ftueData;

        public void InitPopup(Ftue ftueData)
        {
            m_ftueData = ftueData;
            // Null data is still stored, but the initializer is not called.
            if (m_ftueData != null)
            {
                m_ftueInitializer.Initialize(m_ftueData);
            }
        }
    }
}

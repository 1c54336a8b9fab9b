/*
 * A popup whose play button raises PlayEvent while the popup is enabled. Adding more than one
 * subscriber, or clicking with none, is logged rather than prevented.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class MissionPopup : QuameVio.BubbleShooter.ClosePopup 
    {
        [SerializeField]
        private Button	m_playButton;

		public event System.Action PlayEvent 
		{
			add
			{
				// A second subscriber is logged as an error but still added, so both are invoked
				// on play.
				if( m_playEvent != null ) 
				{
					LogIt.Error( this, "Adding another listener to PlayEvent" );
				}
				m_playEvent += value;
			}
			remove 
			{ 
				m_playEvent -= value; 
			}
		}

		private event System.Action m_playEvent;

		public override void ClearListeners()
		{
			// Any leftover subscribers are warned about and dropped before the base class clears
			// its own listeners.
			if( m_playEvent != null )
			{
				LogIt.Warn( this, "Listeners still exist on ClearListeners" );
				m_playEvent = null;
			}
			
			base.ClearListeners();
		}
		
		protected override void OnEnable()
		{
			base.OnEnable();
			
			if( m_playButton )
			{
				m_playButton.onClick.AddListener( RequestPlayEvent );
			}
		}
		
		protected override void OnDisable()
		{
			base.OnDisable();
			
			if( m_playButton )
			{
				m_playButton.onClick.RemoveListener( RequestPlayEvent );
			}
		}
		
		protected virtual void RequestPlayEvent()
		{
			// With no subscriber, the click only logs an error and nothing else happens.
			if( m_playEvent == null )
			{
				LogIt.Error( this, "Want to play but no one noticed" );
				return;
			}
			
			m_playEvent();
		}
    }
}

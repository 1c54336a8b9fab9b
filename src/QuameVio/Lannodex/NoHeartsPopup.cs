/*
 * An out-of-hearts confirm/cancel popup that shows the player's coins, a live heart timer and
 * Facebook options. Before the base intro starts, it picks between the earned-incentive and
 * never-connected layouts and shows the heart-request button only when FbService reports a login.
 * Each frame it refreshes the timer text from a delegate the caller supplies.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	public class NoHeartsPopup : QuameVio.BubbleShooter.ConfirmCancelPopup
	{
		public delegate string PrettyHeartTimerStringDelegate();



		public event System.Action 		FacebookButtonClickedEvent;
		
		
		
		[SerializeField]
		private Text					m_playerCoinText;
		[SerializeField]
		private Text					m_heartTimerText;
		

		[SerializeField]
		private Button 					m_heartRequestButton;
		[SerializeField]
		private Button 					m_facebookButton;
		
		[SerializeField]
		private GameObject 				m_neverFacebookObject;
		[SerializeField]
		private GameObject 				m_regularObject;
		
		
		
		
		public Transform					attachPoint;
		
		
		public bool							EarnedFacebookIncent
		{
			get;
			set;
		}

        /// <summary>
        /// Set by the caller to produce the timer text; while it is null, Update leaves the timer
        /// label unchanged.
        /// </summary>
        public PrettyHeartTimerStringDelegate prettyHeartTimerDelegate;

		private int m_playerCoinCount = 0;
		public int playerCoinCount
		{
			get
			{
				return m_playerCoinCount;
			}
			// Assigning the count also writes it to the coin label immediately.
			set
			{
				m_playerCoinCount = value;
				m_playerCoinText.text = m_playerCoinCount.ToString();
			}
		}

        protected override void OnEnable()
		{
			base.OnEnable();
			
			if( m_facebookButton )
			{
				m_facebookButton.onClick.AddListener( HandleFacebookButtonClick );
			}
		}
		
		protected override void OnDisable()
		{
			base.OnDisable();
			
			if( m_facebookButton )
			{
				m_facebookButton.onClick.RemoveListener( HandleFacebookButtonClick );
			}
		}
		
		protected override void OnIntroStart ()
		{
			// The layout and button visibility are set before base.OnIntroStart, so the base intro
			// runs with the chosen group already active.
			if ( EarnedFacebookIncent )
			{
				m_neverFacebookObject.SetActive(false);
				m_regularObject.SetActive(true);
			} //if
			else
			{
				m_neverFacebookObject.SetActive(true);
				m_regularObject.SetActive(false);
			} //if else
			
			
			if ( FbService.instance.IsLoggedIn )
			{
				m_heartRequestButton.gameObject.SetActive(true);
			} //if
			else
			{
				m_heartRequestButton.gameObject.SetActive(false);
			} //if/else
			


			
			base.OnIntroStart();
		}

		protected override void Update ()
		{
			base.Update ();


			if (prettyHeartTimerDelegate != null)
			{
				m_heartTimerText.text = prettyHeartTimerDelegate();
			}
		}

		public void HandleHeartRequestClickEvent()
		{
			FbService.instance.AskFriendsForHearts();
		}
		
		private void HandleFacebookButtonClick()
		{
			// Raised only when something has subscribed; otherwise the click does nothing.
			if( FacebookButtonClickedEvent != null )
			{
				FacebookButtonClickedEvent();
			}
		}
	}
}

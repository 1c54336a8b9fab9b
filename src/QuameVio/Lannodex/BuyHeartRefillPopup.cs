/*
 * Shows the player's coins and the refill price, then chooses the buttons from the Facebook login
 * state: only the connect button when logged out, only request, send and accept when logged in.
 * Each button click is forwarded as an event, and ClearListeners drops those subscribers too.
 */
using System;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Refills the hearts for coins (confirm), or through friends: ask them (request), send them
	/// hearts (send), or accept theirs (accept); Facebook connects a player who is not logged in.
	/// </summary>
	public class BuyHeartRefillPopup : ConfirmCancelPopup
	{
		[SerializeField]
		private Text m_coinsText;

		[SerializeField]
		private Text m_heartCostText;

		[SerializeField]
		private Button m_facebookButton;

		[SerializeField]
		private Button m_requestButton;

		[SerializeField]
		private Button m_sendButton;

		[SerializeField]
		private Button m_acceptButton;

		public event Action FacebookButtonClickedEvent;

		public event Action RequestEvent;

		public event Action SendEvent;

		public event Action AcceptEvent;

		/// <summary>
		/// The login state is read only here, so logging in while the popup is open does not swap
		/// the buttons until this runs again.
		/// </summary>
		public void UpdatePopupData(int coins, int heartCost, bool earnedFacebookIncent)
		{
			m_coinsText.text = coins.ToString();
			m_heartCostText.text = heartCost.ToString();
			bool loggedIn = FbService.instance.IsLoggedIn;
			m_facebookButton.gameObject.SetActive(!loggedIn);
			m_requestButton.gameObject.SetActive(loggedIn);
			m_sendButton.gameObject.SetActive(loggedIn);
			m_acceptButton.gameObject.SetActive(loggedIn);
		}

		/// <summary>
		/// Each listener added here is removed in OnDisable, so reopening the popup does not double
		/// the events.
		/// </summary>
		protected override void OnEnable()
		{
			base.OnEnable();
			m_facebookButton.onClick.AddListener(OnFacebookClicked);
			m_requestButton.onClick.AddListener(OnRequestClicked);
			m_sendButton.onClick.AddListener(OnSendClicked);
			m_acceptButton.onClick.AddListener(OnAcceptClicked);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			m_facebookButton.onClick.RemoveListener(OnFacebookClicked);
			m_requestButton.onClick.RemoveListener(OnRequestClicked);
			m_sendButton.onClick.RemoveListener(OnSendClicked);
			m_acceptButton.onClick.RemoveListener(OnAcceptClicked);
		}

		private void OnFacebookClicked()
		{
			FacebookButtonClickedEvent?.Invoke();
		}

		private void OnRequestClicked()
		{
			RequestEvent?.Invoke();
		}

		private void OnSendClicked()
		{
			SendEvent?.Invoke();
		}

		private void OnAcceptClicked()
		{
			AcceptEvent?.Invoke();
		}

		/// <summary>
		/// Setting the events to null drops every subscriber of the four button events before the
		/// base clears its own.
		/// </summary>
		public override void ClearListeners()
		{
			FacebookButtonClickedEvent = null;
			RequestEvent = null;
			SendEvent = null;
			AcceptEvent = null;
			base.ClearListeners();
		}
	}
}

/*
 * Init rebuilds one MailItem per inbox message, labelled with the sender's Facebook name or their
 * id. It relays each item's accept and send clicks through the popup's own events, and recounts
 * HeartsInMailbox as the number of messages whose data equals SendHeartData. RemoveMailItem only
 * drops a row. The buttons' listeners are attached only while the popup is enabled.
 */
using System;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The inbox: a row per message (accept a heart, or send one back), a send-lives button, and a
	/// Facebook button for players who are not logged in.
	/// </summary>
	public class MailboxPopup : ClosePopup
	{
		/// <summary>The hearts waiting in the mailbox.</summary>
		public static int HeartsInMailbox;

		[SerializeField]
		private MailItem m_mailItemPrefab;

		[SerializeField]
		private Transform m_mailItemContainer;

		[SerializeField]
		private Button m_sendLivesButton;

		[SerializeField]
		private Button m_facebookButton;

		private readonly List<MailItem> m_items = new List<MailItem>();

		public event Action SendLivesClicked;

		public event Action FacebookClickEvent;

		public event Action<MailItem> MailItemAcceptClickEvent;

		public event Action<MailItem> MailItemSendClickEvent;

		public void Init(Inbox inbox, bool earnedFacebookIncent)
		{
			foreach (MailItem item in m_items)
			{
				Destroy(item.gameObject);
			}
			m_items.Clear();
			// Reset before counting. The field is static, so it holds the count from the last Init
			// of any instance: 3 heart gifts and 2 requests give 3.
			HeartsInMailbox = 0;
			foreach (Inbox.Message message in inbox.GetMessages())
			{
				MailItem item = Instantiate(m_mailItemPrefab, m_mailItemContainer);
				string name;
				item.Init(message, FbService.instance.Friends.TryGetValue(message.fromUserId, out name) ? name : message.fromUserId);
				// The item passes itself, so a listener gets the exact row to hand back to
				// RemoveMailItem.
				item.AcceptClicked += clicked => MailItemAcceptClickEvent?.Invoke(clicked);
				item.SendClicked += clicked => MailItemSendClickEvent?.Invoke(clicked);
				m_items.Add(item);
				if (message.data == FbService.SendHeartData)
				{
					HeartsInMailbox++;
				}
			}
			m_facebookButton.gameObject.SetActive(!FbService.instance.IsLoggedIn);
		}

		/// <summary>
		/// Only the row list and the row object change; HeartsInMailbox stays as Init counted it.
		/// </summary>
		public void RemoveMailItem(MailItem item)
		{
			m_items.Remove(item);
			Destroy(item.gameObject);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			m_sendLivesButton.onClick.AddListener(OnSendLivesClicked);
			m_facebookButton.onClick.AddListener(OnFacebookClicked);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			m_sendLivesButton.onClick.RemoveListener(OnSendLivesClicked);
			m_facebookButton.onClick.RemoveListener(OnFacebookClicked);
		}

		private void OnSendLivesClicked()
		{
			SendLivesClicked?.Invoke();
		}

		private void OnFacebookClicked()
		{
			FacebookClickEvent?.Invoke();
		}
	}
}

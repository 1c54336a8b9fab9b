using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// A row of the mailbox: a friend's heart to accept, or a friend's request to send a heart to.
	/// </summary>
	public class MailItem : MonoBehaviour
	{
		[SerializeField]
		private Text m_text;

		[SerializeField]
		private Button m_acceptButton;

		[SerializeField]
		private Button m_sendButton;

		public string mailId { get; private set; }

		public string friendUserId { get; private set; }

		public event Action<MailItem> AcceptClicked;

		public event Action<MailItem> SendClicked;

		public void Init(Inbox.Message message, string friendName)
		{
			mailId = message.id;
			friendUserId = message.fromUserId;
			bool isGift = message.data == FbService.SendHeartData;
			m_text.text = friendName;
			m_acceptButton.gameObject.SetActive(isGift);
			m_sendButton.gameObject.SetActive(!isGift);
			m_acceptButton.onClick.AddListener(() => AcceptClicked?.Invoke(this));
			m_sendButton.onClick.AddListener(() => SendClicked?.Invoke(this));
		}
	}
}

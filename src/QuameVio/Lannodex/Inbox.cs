using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The player's Facebook app requests: hearts sent by friends and friends asking for hearts. The
	/// fetched messages stay until deleted; read ones are remembered.
	/// </summary>
	public class Inbox
	{
		/// <summary>A request: its id, the friend who sent it, and what it is (FbService's heart data).</summary>
		public class Message
		{
			public string id;
			public string fromUserId;
			public string data;
		}

		private readonly FbService m_fbService;
		private readonly List<Message> m_messages = new List<Message>();
		private readonly HashSet<string> m_read = new HashSet<string>();

		public Inbox(FbService fbService)
		{
			m_fbService = fbService;
		}

		public void FetchMessages(Action onDone)
		{
			if (!m_fbService.IsLoggedIn)
			{
				onDone();
				return;
			}
			FB.API("/me/apprequests", HttpMethod.GET, result =>
			{
				if (string.IsNullOrEmpty(result.Error))
				{
					m_messages.Clear();
					foreach (object entry in (IEnumerable<object>)result.ResultDictionary["data"])
					{
						var fields = (IDictionary<string, object>)entry;
						m_messages.Add(new Message
						{
							id = (string)fields["id"],
							fromUserId = (string)((IDictionary<string, object>)fields["from"])["id"],
							data = (string)fields["data"],
						});
					}
				}
				onDone();
			});
		}

		public IEnumerable<Message> GetMessages()
		{
			return m_messages;
		}

		public IEnumerable<Message> GetUnreadMessages()
		{
			return m_messages.Where(message => !m_read.Contains(message.id));
		}

		public void MarkMessageAsRead(string id)
		{
			m_read.Add(id);
		}

		public void DeleteMessage(string id)
		{
			m_messages.RemoveAll(message => message.id == id);
			FB.API("/" + id, HttpMethod.DELETE, result => { });
		}
	}
}

using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The player's Facebook account: sign-in, the player's name and their friends (id to name). It
	/// lives for the whole run and makes itself the first time it is asked for.
	/// </summary>
	public class FbService : MonoBehaviour
	{
		private static FbService s_instance;

		private readonly Dictionary<string, string> m_friends = new Dictionary<string, string>();

		public event Action LoginSuccessEvent;

		public static FbService instance
		{
			get
			{
				if (s_instance == null)
				{
					GameObject go = new GameObject("FbService");
					DontDestroyOnLoad(go);
					s_instance = go.AddComponent<FbService>();
				}
				return s_instance;
			}
		}

		/// <summary>The sign-in lasts between launches: one kept from before fetches the name and friends too.</summary>
		private void Awake()
		{
			if (FB.IsLoggedIn)
			{
				FetchNameAndFriends();
			}
		}

		public bool IsLoggedIn
		{
			get { return FB.IsLoggedIn; }
		}

		public string UserID
		{
			get { return FB.IsLoggedIn ? AccessToken.CurrentAccessToken.UserId : null; }
		}

		public string FirstName { get; private set; }

		/// <summary>True once the friends list has been fetched.</summary>
		public bool DidGetFriendsRun { get; private set; }

		/// <summary>The player's friends who play, by Facebook id, with their names.</summary>
		public IDictionary<string, string> Friends
		{
			get { return m_friends; }
		}

		/// <summary>
		/// Signs in; on success fetches the player's name and friends, then raises LoginSuccessEvent.
		/// onDone hears whether it worked.
		/// </summary>
		public void Login(string[] permissions, Action<bool> onDone = null)
		{
			FB.LogInWithReadPermissions(permissions, result =>
			{
				if (!FB.IsLoggedIn)
				{
					LogIt.Warn(this, "Facebook login failed: " + result.Error);
					if (onDone != null)
					{
						onDone(false);
					}
					return;
				}
				FetchNameAndFriends();
				if (LoginSuccessEvent != null)
				{
					LoginSuccessEvent();
				}
				if (onDone != null)
				{
					onDone(true);
				}
			});
		}

		public void LogOut()
		{
			FB.LogOut();
			m_friends.Clear();
			DidGetFriendsRun = false;
		}

		/// <summary>Asks every friend for a heart; once asked, they get the heart-requested push.</summary>
		public void AskFriendsForHearts()
		{
			List<string> friendIds = new List<string>(m_friends.Keys);
			FB.AppRequest(HeartRequestMessage, friendIds, data: AskForHeartData, callback: result =>
			{
				if (!string.IsNullOrEmpty(result.Error))
				{
					LogIt.Warn(this, "Asking for hearts failed: " + result.Error);
				}
				PushToFriends(result, TransactionalManager.NotificationType.HeartRequested, friendIds);
			});
		}

		/// <summary>Sends a heart to each of the friends; once sent, they get the heart-sent push.</summary>
		public void SendHeartsToListOfFriends(List<string> friendIds, Action<IAppRequestResult> callback)
		{
			FB.AppRequest(HeartGiftMessage, friendIds, data: SendHeartData, callback: result =>
			{
				PushToFriends(result, TransactionalManager.NotificationType.HeartSent, friendIds);
				callback(result);
			});
		}

		private static void PushToFriends(IAppRequestResult result, TransactionalManager.NotificationType type, List<string> friendIds)
		{
			if (string.IsNullOrEmpty(result.Error) && !result.Cancelled)
			{
				TransactionalManager.instance.SendNotifications(type, friendIds);
			}
		}

		/// <summary>Fetches the user's profile picture; the callback gets the id and the picture (null when there is none).</summary>
		public void GetProfilePicture(string facebookId, Action<string, Texture2D> callback)
		{
			FB.API("/" + facebookId + "/picture?type=large", HttpMethod.GET, result => callback(facebookId, result.Texture));
		}

		public const string AskForHeartData = "askForHeart";
		public const string SendHeartData = "sendHeart";
		private const string HeartRequestMessage = "Can you send me a heart?";
		private const string HeartGiftMessage = "Here is a heart for you!";

		public void GetFirstLastName(string userId, Action<string, string> callback)
		{
			FB.API("/" + userId + "?fields=first_name,last_name", HttpMethod.GET, result =>
			{
				if (!string.IsNullOrEmpty(result.Error))
				{
					callback(null, null);
					return;
				}
				callback((string)result.ResultDictionary["first_name"], (string)result.ResultDictionary["last_name"]);
			});
		}

		private void FetchNameAndFriends()
		{
			GetFirstLastName(UserID, (first, last) => FirstName = first);
			FB.API("/me/friends", HttpMethod.GET, result =>
			{
				m_friends.Clear();
				if (string.IsNullOrEmpty(result.Error))
				{
					foreach (object friend in (IEnumerable<object>)result.ResultDictionary["data"])
					{
						var fields = (IDictionary<string, object>)friend;
						m_friends[(string)fields["id"]] = (string)fields["name"];
					}
				}
				DidGetFriendsRun = true;
			});
		}
	}
}

/*
 * Each public method picks a push template, adds its own values and hands them to Send. Send adds
 * the sender's first name under "from", pushes to the given Swrve user id and then destroys this
 * object.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sends one push notification to one player's device through Swrve's push service, then removes
/// its own object.
/// </summary>
public class TransactionalNotification : MonoBehaviour
{
	public void SendPassedFriend(string swrveId, string fromFirstName, int levelNumber)
	{
		Send(swrveId, "passed_friend", fromFirstName, new Dictionary<string, string> { { "level", levelNumber.ToString() } });
	}

	public void SendNewFriendPlaying(string swrveId, string fromFirstName)
	{
		Send(swrveId, "new_friend_playing", fromFirstName, null);
	}

	public void SendSentHeart(string swrveId, string fromFirstName)
	{
		Send(swrveId, "heart_sent", fromFirstName, null);
	}

	public void SendRequestedHeart(string swrveId, string fromFirstName)
	{
		Send(swrveId, "heart_requested", fromFirstName, null);
	}

	public void SendNewMivilin(string swrveId, string fromFirstName, string characterName)
	{
		Send(swrveId, "new_mivilin", fromFirstName, new Dictionary<string, string> { { "character", characterName } });
	}

	private void Send(string swrveId, string template, string fromFirstName, Dictionary<string, string> values)
	{
		// Templates with no extra values pass null, so a new dictionary is made here. Otherwise
		// the "from" entry is added to the caller's own dictionary.
		var payload = values ?? new Dictionary<string, string>();
		payload["from"] = fromFirstName;
		SwrveComponent.Instance.SDK.SendPush(swrveId, template, payload);
		// Unity removes the object at the end of the current frame, not at once.
		Destroy(gameObject);
	}
}

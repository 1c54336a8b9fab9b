using UnityEngine;
using System.Collections.Generic;
using System;
using QuameVio.Lannodex;
using Sony;

public class TransactionalManager : MonoBehaviour
{
	public static TransactionalManager instance;

	private bool hasTriedFetchingName;
	private string localPlayerFirstName;
	private string localizedMivilinName;

	private NotificationType currentType;
	private List<string> idsToPush;

	private bool isLocalNameRequired = true;

	private LannodexSaveService saveService
	{
		get
		{
			return LannodexSaveService.Instance;
		}
	}

	private LannodexDynamoDB dynamoDB
	{
		get
		{
			return LannodexDynamoDB.Instance;
		}
	}

	public enum NotificationType
	{
		PassedFriend,
		NewFriendPlaying,
		HeartSent,
		HeartRequested,
		MivilinUnlocked
	}

	void Awake()
	{
		instance = this;
	}
	

	/// <summary>
	/// Sends one push per Swrve id of each friend, after all gates below pass. If the local first
	/// name is unknown and a Facebook fetch is started, the call returns and is re-entered from the
	/// fetch callback with the same arguments.
	/// </summary>
	public void SendNotifications(NotificationType type, List<string> idsToPush = null, string localizedMivilinName = null)
    {
        //Get Local Player First Name.
        //If you are passed the first person or you are playing for the first time
        //Get your own permissions info.                
        //This if statement makes sure we have a local player first name we can use in notifications.
        //Note that this requires a callback therefore we are recalling this function from the callback

        if (String.IsNullOrEmpty (localPlayerFirstName) && isLocalNameRequired)
        {
            //If the name is locally stored.
            if (!String.IsNullOrEmpty(FbService.instance.FirstName))
            {
                localPlayerFirstName = FbService.instance.FirstName;
            }
            //Otherwise get it from Facebook.
            else 
            {
                // The flag is set only inside the callback, so a second fetch can start while the
                // first is pending, and when not logged in no callback ever runs and nothing is
                // sent.
                if (!hasTriedFetchingName)
                {
                    Action<string, string> callback =
                        (first, last) =>
                        {
                            // Set before recursing so that, if the returned first name is empty,
                            // the re-entered call logs an error and stops instead of fetching
                            // forever.
                            hasTriedFetchingName = true;

                            localPlayerFirstName = first;
                            SendNotifications(type, idsToPush, localizedMivilinName);
                        };

                    if (FbService.instance.IsLoggedIn)
                    {
                        FbService.instance.GetFirstLastName(FbService.instance.UserID, callback);
                    }
                }
                else {
                    SonyLog.Error(this, "Could not retrieve local player's first name. Aborting transactional push.");
                }

                    


                return;
            }
        }

        SonyLog.Log(this, "Attempting to send " + type + " transactional notification.");

        //Return if the local player has no friends.
        if (saveService.friendsData.Count == 0)
        {
            return;
        }

        //This ensures that some push notification types are not allowed.
        if (!GameConstants.NotificationRules.allowNewFriendPlaying && type == NotificationType.PassedFriend ||
           NotificationType.NewFriendPlaying == type && !GameConstants.NotificationRules.allowNewFriendPlaying ||
           NotificationType.HeartSent == type && !GameConstants.NotificationRules.allowSendHearts ||
           NotificationType.HeartRequested == type && !GameConstants.NotificationRules.allowHeartsRequested ||
           NotificationType.MivilinUnlocked == type && !GameConstants.NotificationRules.allowUnlockedMivilin)
        {
            return;
        }

        //Check to see if we have sent this message before and abort.
        if (type == NotificationType.NewFriendPlaying && PlayerPrefs.HasKey("Sony_HasSentNewFriendPush"))
        {
            SonyLog.Log(this, "Already sent NewFriendPlaying notification. Aborting transactional push.");
            return;
        }

        if (type == NotificationType.MivilinUnlocked)
        {
            if (String.IsNullOrEmpty(localizedMivilinName))
            {
                return;
            }
        }

        // Heart pushes go only to the given ids, so with no ids there is nobody to send to. Other
        // types ignore the list.
        if (idsToPush == null || idsToPush.Count == 0)
        {
            if (type == NotificationType.HeartSent || type == NotificationType.HeartRequested)
            {
                return;
            }
        }

        // The per-friend sender reads these fields instead of taking parameters, so they must be
        // set before the loop.
        currentType = type;
        this.idsToPush = idsToPush;
        this.localizedMivilinName = localizedMivilinName;

        //This loop cycles through all the local players friends and sends a
        //transaction notification depending on the type.
        for (int i = 0; i < saveService.friendsData.Count; i++)
        {
            SendNotificationToPlayer(saveService.friendsData[i]);
        }

        // Only a NewFriendPlaying send marks that push as sent.
        if (type == NotificationType.NewFriendPlaying)
        {
            PlayerPrefs.SetInt("Sony_HasSentNewFriendPush", 1);
            PlayerPrefs.Save();
        }
    }

    private void SendNotificationToPlayer(LannodexPlayerData friendData)
    {
        //Null check of save service, player data, both players ids.
        if (friendData == null || saveService == null || saveService.playerData == null ||
            string.IsNullOrEmpty(friendData.playerId) || string.IsNullOrEmpty(saveService.playerData.playerId))
        {
            return;
        }

        //Return if this friend data is equal to the local player data.
        if (friendData.playerId == saveService.playerData.playerId)
        {
            return;
        }

        //Check to see if the friend has any Swrve ids before sending a message.
        if (friendData.swrveIds == null)
        {
            return;
        }

        //For a passed friend push, only notify friends whose highest completed level is just below the local player's.
        if (currentType == NotificationType.PassedFriend &&
            friendData.highestLevelCompletedIndex != saveService.playerData.highestLevelCompletedIndex - 1)
        {
            return;
        }

        //Check if this is a heart send/request.
        if (currentType == NotificationType.HeartRequested || currentType == NotificationType.HeartSent)
        {
            //Only notify friends the heart was sent to or requested from.
            if (!idsToPush.Contains(friendData.facebookId))
            {
                return;
            }
        }
        
        //Loop through the many different ids.
        for (int i = 0; i < friendData.swrveIds.Count; i++)
        {
            //Log and skip if the id is missing.
            if (string.IsNullOrEmpty(friendData.swrveIds[i]))
            {
                SonyLog.Error(this, "missing swrveId");
                continue;
            }

            //Preparing the gameobject that will send the notification.
            GameObject transactionObj = new GameObject();            
            // Kept across scene loads so the send can finish after a scene change.
            DontDestroyOnLoad(transactionObj);

            //Add the notification component.
            TransactionalNotification transactionalNotification =
                transactionObj.AddComponent<TransactionalNotification>();

            switch (currentType)
            {
                case NotificationType.PassedFriend:
                    transactionalNotification.SendPassedFriend(friendData.swrveIds[i], localPlayerFirstName,
                        saveService.playerData.highestLevelCompletedIndex + 1);
                    break;
                case NotificationType.NewFriendPlaying:
                    transactionalNotification.SendNewFriendPlaying(friendData.swrveIds[i], localPlayerFirstName);
                    break;
                case NotificationType.HeartSent:
                    transactionalNotification.SendSentHeart(friendData.swrveIds[i], localPlayerFirstName);
                    break;
                case NotificationType.HeartRequested:
                    transactionalNotification.SendRequestedHeart(friendData.swrveIds[i], localPlayerFirstName);
                    break;
                case NotificationType.MivilinUnlocked:
                    transactionalNotification.SendNewMivilin(friendData.swrveIds[i], localPlayerFirstName, localizedMivilinName);
                    break;
                default:
                    SonyLog.Error(this, "Unaccounted for notification type: " + currentType + ". Aborting push.");
                    break;
            }
            SonyLog.Log(this, "Sending " + currentType + "\nTo player: " + friendData.facebookId +
                "\nSwrve ID: " + friendData.swrveIds[i] + "\nFrom: " + localPlayerFirstName +  ".");
        }
    }
}

/*
 * Drives the game through the test host to check its store-side features: rewarded videos, the
 * collection sale button and the pushes sent to friends. Each test starts from a fresh World, so
 * anything written to DataFolder before Host.Start is what the game loads. Host.Wait advances host
 * time so that loading, callbacks and transitions can finish before the asserts run. Results are
 * read back from the game's static instances, from PlayerPrefs and from the save file on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuameVio.Lannodex;
using QuameVio.Purchasing;
using Sony;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using Example;
using Host = Example.Host;

namespace Lannodex.Tests
{
    /// <summary>Rewarded videos, the sale button and the pushes to friends (the coin store: GameplayTests).</summary>
    public class StoreTests : World
    {

        [Fact]
        public void AWatchedVideoMutesTheMusicWhileItPlaysCallsBackAndIsCountedAndSaved()
        {
            // Level 3 is the value that passes the minimum-level check in the theory below, so a
            // video can be offered here.
            SaveBeforeStart(p => p.lastLevelCompleted = 3);
            Host.Start(null);
            // Fifteen seconds of host time lets the ad service load a video before readiness is
            // asserted.
            Host.Wait(15f);
            Assert.True(Advertising.IsVideoReadyAndAvailable(AdLocation.SECONDCHANCE));
            bool watched = false;
            Advertising.ShowRewardedVideo(AdLocation.SECONDCHANCE, "SECONDCHANCE", () => watched = true, null);
            // The volume is checked before the ad finishes, so the music has to be muted when the
            // video is shown, not when it completes.
            Assert.Equal(0f, AudioManager.instance.bgmVolume);

            // Completing the ad with a reward still needs a one-second wait before the callback,
            // the volume restore and the count can be observed.
            GoogleMobileAds.Api.RewardBasedVideoAd.Instance.HostFinish(true);
            Host.Wait(1f);
            Assert.True(watched);
            Assert.Equal(1f, AudioManager.instance.bgmVolume);
            Assert.Equal(1, Data.rvViewsToday);
            // The count must reach the save file on disk as well as memory; the file name follows
            // the save_<playerId>.json pattern SaveBeforeStart writes.
            Assert.Contains("\"rvViewsToday\": 1", File.ReadAllText(Path.Combine(DataFolder, "save_" + Data.playerId + ".json")));
        }

        /// <summary>
        /// The columns are last level, views today, minutes since the last view and expected
        /// readiness; only the first row passes all three checks.
        /// </summary>
        [Theory]
        [InlineData(3, 0, 60, true)]
        [InlineData(1, 0, 60, false)]   // below RV_MINIMUM_LEVEL
        [InlineData(3, 5, 60, false)]   // RV_VIEWS_PER_DAY reached today
        [InlineData(3, 1, 5, false)]    // within RV_MINUTES_BETWEEN_VIEWS of the last view
        public void AVideoIsReadyOnlyPastTheMinimumLevelUnderTheDailyCapAndAfterTheCooldown(int lastLevel, int viewsToday, int minutesSinceView, bool ready)
        {
            Host.Start(null);
            // Set once the start's sync is over (a first sync keeps the video fields only from a
            // recent cloud save) and before the ad service reads them.
            Data.lastLevelCompleted = lastLevel;
            Data.rvViewsToday = viewsToday;
            // The last view is set relative to now, so 60 minutes ago clears the cooldown while 5
            // minutes ago does not.
            Data.rvLastViewTime = DateTimeOffset.Now.AddMinutes(-minutesSinceView);
            Host.Wait(15f);
            Assert.Equal(ready, Advertising.IsVideoReadyAndAvailable(AdLocation.INGAMEBOOSTER));
        }

        [Fact]
        public void TheCollectionsSaleButtonCountsDownRequestsTheSaleMessageAndHidesAfterTheMaximumPurchases()
        {
            SaveBeforeStart(p => p.highestLevelCompletedIndex = 0);
            Host.Start("collection");
            Assert.Null(UnityEngine.Object.FindObjectOfType<IamSaleButton>());   // no in-app message for the sale's trigger

            // Writing the message list and reloading the scene makes the sale's message available,
            // so the button exists after the wait.
            File.WriteAllText(Path.Combine(DataFolder, "swrve-messages.json"), "[ \"iam.sale.winter\" ]");
            QuameVio.BubbleShooter.LoadingScreen.LoadLevel("Collection");
            Host.Wait(1f);
            GameObject sale = UnityEngine.Object.FindObjectOfType<IamSaleButton>().gameObject;
            string[] left = GameObject.Find("SaleTimer").GetComponent<Text>().text.Split(':');
            // The timer is split on ':' into three parts, and the first must equal the whole hours
            // left, truncated by the cast; a sale ending 50.5 hours from now shows 50.
            Assert.Equal((int)(GameConstants.iamSaleInfo.endDate - DateTimeOffset.Now).TotalHours, int.Parse(left[0]));
            Assert.Equal(3, left.Length);

            Tap("SaleButton");
            // Tapping the button shows the sale message once, and the deeplink after tapping that
            // message shows a second one, so the count is 2.
            Assert.Equal(new[] { "iam.sale.winter" }, SwrveComponent.Instance.SDK.shownMessages);
            Tap("InAppMessage");
            Host.Execute("deeplink saleIAM");
            Assert.Equal(2, SwrveComponent.Instance.SDK.shownMessages.Count);

            // Payments must be allowed first, and each callback fulfils at once, so both purchases
            // are counted; after the second purchase the button object is inactive.
            StoreController.Instance.HostAllowPayments(true);
            for (int i = 0; i < 2; i++) PurchaseService.Instance.Purchase("coins_sale", (paid, fulfil) => fulfil());
            Assert.Equal(2, PlayerPrefs.GetInt("Sony_IamSalePurchasedAmount"));
            Assert.False(sale.activeSelf);
        }

        [Fact]
        public void PushesGoToTheFriendJustPassedToFriendsOnceWhenTheyPlayAndHeartPushesToTheirFriendsOnly()
        {
            // The stored profile gives the player two friends, whose saves are put in the database
            // before login so that loading friends' data finds them.
            File.WriteAllText(Path.Combine(DataFolder, "facebook-user.json"),
                "{ \"id\": \"fb-1\", \"first_name\": \"Ann\", \"last_name\": \"Lee\", \"friends\": [ { \"id\": \"fb-2\", \"name\": \"Bob Ray\" }, { \"id\": \"fb-3\", \"name\": \"Cy Doe\" } ] }");
            Host.Start(null);
            LannodexSaveService save = LannodexSaveService.Instance;
            // One friend is at index 4 and the other at index 1, each with one push id.
            foreach (var (id, level) in new[] { ("fb-2", 4), ("fb-3", 1) })
            {
                LannodexPlayerData friend = save.GetNewSave();
                friend.playerId = friend.facebookId = id;
                friend.highestLevelCompletedIndex = level;
                friend.swrveIds.Add("swrve-" + id);
                LannodexDynamoDB.Instance.SavePlayer(null, friend);
            }
            FbService.instance.Login(new[] { "public_profile", "user_friends" });
            save.LoadAllFacebookFriendsData();
            Host.Wait(0.5f);
            List<string> pushes = SwrveComponent.Instance.SDK.pushes;
            Assert.Contains("swrve-fb-2 new_friend_playing from=Ann", pushes);
            pushes.Clear();
            // A second new-friend send adds nothing, so that push goes out only once.
            TransactionalManager.instance.SendNotifications(TransactionalManager.NotificationType.NewFriendPlaying);
            Assert.Empty(pushes);

            // Raising the player's index to 5 passes the friend at 4 but not the one at 1, who was
            // already behind; the push carries level=6, the index plus one.
            save.playerData.highestLevelCompletedIndex = 5;
            TransactionalManager.instance.SendNotifications(TransactionalManager.NotificationType.PassedFriend);
            Assert.Equal(new[] { "swrve-fb-2 passed_friend level=6 from=Ann" }, pushes);
            pushes.Clear();
            // A heart push goes only to the friends listed in the call.
            TransactionalManager.instance.SendNotifications(TransactionalManager.NotificationType.HeartSent, new List<string> { "fb-3" });
            Assert.Equal(new[] { "swrve-fb-3 heart_sent from=Ann" }, pushes);

            PlayerPrefs.DeleteKey("Sony_HasSentNewFriendPush");   // a heart push before the first new-friend push
            TransactionalManager.instance.SendNotifications(TransactionalManager.NotificationType.HeartSent, new List<string> { "fb-3" });
            // Even after a heart push, the new-friend push is still sent while its flag is unset.
            TransactionalManager.instance.SendNotifications(TransactionalManager.NotificationType.NewFriendPlaying);
            Assert.Contains("swrve-fb-2 new_friend_playing from=Ann", pushes);
        }
    }
}

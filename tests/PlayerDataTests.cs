/*
 * Checks the save service against the cloud player store: writing the local file, merging the
 * local and cloud records, and moving the record to a Facebook id. It also loads the character
 * table from JSON, loads friends' saves, and checks the coin ledger, daily gift and booster sums
 * on a bare LannodexPlayerData. Remote reads one player from the store through its callback and
 * returns null if the callback has not run within the short wait. SaveAndSync saves, then steps
 * frames until syncing stops, and fails if it is still running after 30 frames.
 */
using System;
using System.IO;
using System.Linq;
using QuameVio.Lannodex;
using UnityEngine;
using Xunit;
using Host = Example.Host;

namespace Lannodex.Tests
{
    public class PlayerDataTests : World
    {
        static LannodexPlayerData Remote(string id)
        {
            LannodexPlayerData found = null;
            // Only the loaded data is kept; the ok, not-found and corrupt flags are ignored, so a
            // failed load shows up as null.
            LannodexDynamoDB.Instance.LoadPlayerById((ok, notFound, corrupt, data) => found = data, id);
            Host.Wait(0.1f);
            return found;
        }

        static void SaveAndSync(LannodexSaveService save)
        {
            save.Save();
            for (int i = 0; i < 30 && save.isSyncingPlayerData; i++) EngineHost.Step(Host.FrameTime);
            Assert.False(save.isSyncingPlayerData);
        }

        [Fact]
        public void SaveWritesTheLocalCopyMergesWithTheCloudRecordAndMovesItToAFacebookId()
        {
            Host.Start(null);
            LannodexSaveService save = LannodexSaveService.Instance;
            Host.Wait(0.5f);
            // The cloud record gets this device's id, so the sync treats it as the same player's
            // remote copy.
            LannodexPlayerData remote = save.GetNewSave();
            remote.playerId = SystemInfo.deviceUniqueIdentifier;
            remote.highestLevelCompletedIndex = 7;
            remote.coinTransactions["remote-gift"] = 50;
            remote.boosterInventoryUpdatedOn -= 1000;
            remote.activeMinimapEventId = "autumn";
            remote.activeMinimapEventStartTime = DateTimeOffset.UtcNow.AddDays(-9);
            LannodexDynamoDB.Instance.SavePlayer(null, remote);
            save.playerData.highestLevelCompletedIndex = 3;
            save.playerData.coinTransactions["local-gift"] = 20;
            // The chained assignment keeps the local value so it can be compared after the merge.
            int boostersChanged = save.playerData.boosterInventoryUpdatedOn -= 500;
            save.playerData.activeMinimapEventId = "forest";
            DateTimeOffset started = save.playerData.activeMinimapEventStartTime = DateTimeOffset.UtcNow.AddDays(-1);
            DateTimeOffset lastOutcome = save.playerData.activeMinimapLastLevelOutcomeDate = DateTimeOffset.UtcNow;

            SaveAndSync(save);
            Assert.Contains("local-gift", File.ReadAllText(Path.Combine(DataFolder, "save_" + save.userId + ".json")));
            // The merge keeps the higher level index (7 over 3) and both ledgers' entries, 50 plus
            // 20 giving 70 coins.
            Assert.Equal(7, save.playerData.highestLevelCompletedIndex);
            Assert.Equal(70, save.playerData.GetCoins());
            LannodexPlayerData synced = Remote(SystemInfo.deviceUniqueIdentifier);
            Assert.Equal(70, synced.GetCoins());
            // In the cloud record, the booster timestamp and the mini-map start and outcome times
            // are the local ones, not the remote ones.
            Assert.Equal(boostersChanged, synced.boosterInventoryUpdatedOn);
            Assert.Equal(started, synced.activeMinimapEventStartTime);
            Assert.Equal(lastOutcome, synced.activeMinimapLastLevelOutcomeDate);
            Assert.True(LannodexSaveService.cloudSyncSuccessful);

            save.SetFacebookUser("fb-100");
            SaveAndSync(save);
            Assert.Equal("fb-100", save.playerData.playerId);
            Assert.Equal(7, Remote("fb-100").highestLevelCompletedIndex);
            // After the move, fb-100 holds the merged record, and the record under the device id
            // reads back with index -1.
            Assert.Equal(-1, Remote(SystemInfo.deviceUniqueIdentifier).highestLevelCompletedIndex);
        }

        [Fact]
        public void TheCharacterTableReadFromJsonAnswersWithTheLoadedCharacters()
        {
            // Works on an instantiated copy, so loading JSON leaves the asset untouched.
            MivilinDatabase table = UnityEngine.Object.Instantiate(Resources.Load<MivilinDatabase>("NpcDatabase"));
            Assert.True(table.NpcExists("Papa"));
            string file = Path.Combine(DataFolder, "NpcDatabase.json");
            File.WriteAllText(file, "{ \"mivilinDataList\": [ { \"mivilinId\": \"Grouchy\" } ] }");
            table.LoadFromJson(file);
            Assert.True(table.NpcExists("Grouchy"));
            // Loading replaces the list rather than adding to it, so Papa is no longer found.
            Assert.False(table.NpcExists("Papa"));
        }

        [Fact]
        public void FriendsSavesLoadFromTheCloudAndTheyAreToldTheirFriendPlays()
        {
            File.WriteAllText(Path.Combine(DataFolder, "facebook-user.json"),
                "{ \"id\": \"fb-1\", \"first_name\": \"Ann\", \"last_name\": \"Lee\", \"friends\": [ { \"id\": \"fb-2\", \"name\": \"Bob Ray\" }, { \"id\": \"fb-3\", \"name\": \"Cy Doe\" } ] }");
            Host.Start(null);
            LannodexSaveService save = LannodexSaveService.Instance;
            LannodexPlayerData friend = save.GetNewSave();
            friend.playerId = "fb-2";
            friend.swrveIds.Add("android:swrve-bob");
            LannodexDynamoDB.Instance.SavePlayer(null, friend);
            SaveAndSync(save);
            FbService.instance.Login(new[] { "public_profile", "user_friends" });
            Assert.True(FbService.instance.IsLoggedIn);

            save.LoadAllFacebookFriendsData();
            Host.Wait(0.2f);
            Assert.Equal(new[] { "fb-2" }, save.friendsData.Select(f => f.playerId));
            // The push goes to the friend's stored swrve id and names the logged-in user by first
            // name.
            Assert.Equal(new[] { "android:swrve-bob new_friend_playing from=Ann" }, SwrveComponent.Instance.SDK.pushes);
        }

        [Fact]
        public void CoinLedgerPardonsADebtDailyGiftCountsItsStreakAndBoostersAddUp()
        {
            var data = new LannodexPlayerData();
            data.AddCoinTransaction("spend", -30);
            // A balance of -30 reads as 0, while the unadjusted sum keeps the debt.
            Assert.Equal(0, data.GetCoins());
            Assert.Equal(-30, data.GetUnadjustedCoins());
            data.AddCoinTransaction("gift", 10);
            Assert.Equal(10, data.GetCoins());
            // Adding 10 then gives 10, not -20, because a pardon entry cancelling the debt is
            // written into the ledger.
            Assert.Contains(data.coinTransactions.Keys, k => k.EndsWith("-NEGATIVECOINSPARDON"));

            Assert.Equal(0, data.GetDailyGiftDay());
            data.dailyGiftStreak = 3;
            data.dailyGiftLastTimeAwarded = DateTimeOffset.Now;
            // With a streak of 3, a gift taken today gives no day, one taken yesterday gives day
            // 4, and one three days old restarts at day 1.
            Assert.Null(data.GetDailyGiftDay());
            data.dailyGiftLastTimeAwarded = DateTimeOffset.Now.AddDays(-1);
            Assert.Equal(4, data.GetDailyGiftDay());
            data.dailyGiftLastTimeAwarded = DateTimeOffset.Now.AddDays(-3);
            Assert.Equal(1, data.GetDailyGiftDay());

            data.boosterInventory.Add(BoosterType.Aimline, 2);
            data.boosterInventory.Add(BoosterType.SuperFill, 1);
            data.boosterInventory.Add(BoosterType.CoinsSingle, 100);
            data.boosterInventory.Remove(BoosterType.Aimline, 5);
            // A total of 1 means the over-removed Aimline counts as nothing, only SuperFill is
            // left, and the 100 coins are not counted as boosters.
            Assert.Equal(1, data.GetTotalBoosters());
        }
    }
}

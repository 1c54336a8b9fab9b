/*
 * Grants new-player coins once. If neither coin transaction key is present, it records a
 * transaction under NewCoinsGuid worth the NEW_USER_COINS constant, saves, reports analytics and
 * broadcasts the new coin total. A missing save service or player data skips the grant, any
 * exception is logged, and the action finishes in every case.
 */
using HutongGames.PlayMaker;
using System;
using System.Collections.Generic;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class AddNewPlayerCoinsMaybeAction : CollectionAction
    {
        /// <summary>
        /// A transaction under this older key also counts as already granted, so those players get
        /// no second grant.
        /// </summary>
        const string OldNewCoinsGuid = "e474d574";
        const string NewCoinsGuid = "NewGame";

        public override void OnEnter()
        {
            try
            {
                base.OnEnter();
                if (saveService != null && saveService.playerData != null)
                {
                    LannodexPlayerData playerData = saveService.playerData;
                    Dictionary<string, int> coinTransactions = playerData.coinTransactions;
                    bool alreadyHasFreeCoins = coinTransactions.ContainsKey(OldNewCoinsGuid) || coinTransactions.ContainsKey(NewCoinsGuid);
                    if (!alreadyHasFreeCoins)
                    {
                        int amount = GameConstants.GetInt("NEW_USER_COINS");
                        playerData.AddCoinTransaction(NewCoinsGuid, amount);
                        saveService.Save();

                        Sony.Analytics.Coins_Event(CoinEffector.NEWPLAYER, amount);
                        MivilinInventory.DispatchCoinCountChanged(playerData.GetCoins());
                    }
                }
            }
            catch (Exception e)
            {
                LogIt.Error(this, "Received " + e + ": " + e.Message);
            }
            finally
            {
                Finish();
            }
        }
    }
}

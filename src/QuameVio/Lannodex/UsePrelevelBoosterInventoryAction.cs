/*
 * PlayMaker action that takes one of each starting booster named in the level configuration out of
 * the player's saved inventory, saves once if anything was taken, then finishes.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    [ActionCategory("Bubble Shooter")]
    public class UsePrelevelBoosterInventoryAction : BubbleShooterAction
    {
        public override void OnEnter()
        {
            base.OnEnter();
            // Without a save service it still calls Finish and leaves the inventory unchanged.
            if (SaveService == null)
            {
                this.LogError("null SaveService");
                Finish();
                return;
            }

            bool inventoryChanged = false;
            // The four booster types are checked independently, so one level can use up several.
            // Each check reads the configuration again.
            if (LevelConfigHasStartingBooster(BoosterType.Aimline))
            {
                SaveService.playerData.boosterInventory.Remove(BoosterType.Aimline, 1);
                inventoryChanged = true;
            }
            if (LevelConfigHasStartingBooster(BoosterType.MoreBubbles))
            {
                SaveService.playerData.boosterInventory.Remove(BoosterType.MoreBubbles, 1);
                inventoryChanged = true;
            }
            if (LevelConfigHasStartingBooster(BoosterType.QueueExtend))
            {
                SaveService.playerData.boosterInventory.Remove(BoosterType.QueueExtend, 1);
                inventoryChanged = true;
            }
            if (LevelConfigHasStartingBooster(BoosterType.SuperFill))
            {
                SaveService.playerData.boosterInventory.Remove(BoosterType.SuperFill, 1);
                inventoryChanged = true;
            }

            // A save is written only when at least one booster was removed.
            if (inventoryChanged)
            {
                SaveService.Save();
            }
            Finish();
        }

        private bool LevelConfigHasStartingBooster(BoosterType boosterType)
        {
            string configKey = "startBoosters";
            HashSet<string> startBoosters = BaseGameInitializer.GetLevelConfiguration<HashSet<string>>(configKey, null);
            if (startBoosters == null)
            {
                return false;
            }
            // Matches by enum name, so the set must contain an entry such as "Aimline"; a missing
            // set returns false.
            return startBoosters.Contains(boosterType.ToString());
        }

        private LannodexSaveService SaveService
        {
            get
            {
                return LannodexSaveService.Instance;
            }
        }
    }
}

/*
 * A PlayMaker action picks which boss animation to load from the level's Lannodex location string
 * and asks the BossBubbleShooter's loader for it. It finishes only when the loader calls back. If
 * there is no boss shooter or no loader, it logs the problem and finishes at once. Any location
 * other than the two named lairs loads Gargamel.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using QuameVio.Core;

namespace QuameVio.Lannodex
{
    [ActionCategory("Bubble Shooter")]
    public class BubbleShooterBossInstantiateAnim : QuameVio.BubbleShooter.BubbleShooterAction
    {
        /// <summary>
        /// Kept from OnEnter so that the load callback, which runs later, can reach the shooter.
        /// </summary>
        private BossBubbleShooter bossShooter;

        public override void OnEnter()
        {
            base.OnEnter();

            bossShooter = bubbleShooter as BossBubbleShooter;

            if (bossShooter == null)
            {
                LogIt.Error("BubbleShooterBossInstantiateAnim", "Could not find a BossBubbleShooter");
                Finish();
                return;
            }

            if (bossShooter.bossAnimationLoader == null)
            {
                LogIt.Error(this, "null bossAnimationLoader");
                Finish();
                return;
            }

            // The comparison is an exact, case-sensitive string match, so any other spelling falls
            // through to Gargamel.
            if (bossShooter.levelData.LannodexData.Location == "Azrael's Lair")
            {
                bossShooter.bossAnimationLoader.LoadBossAnimation(HandleBossAnimationLoaded, BossAnimationLoader.Boss.Azrael);
            }
            else if (bossShooter.levelData.LannodexData.Location == "Monty's Lair")
            {
                bossShooter.bossAnimationLoader.LoadBossAnimation(HandleBossAnimationLoaded, BossAnimationLoader.Boss.Monty);
            }
            else
            {
                bossShooter.bossAnimationLoader.LoadBossAnimation(HandleBossAnimationLoaded, BossAnimationLoader.Boss.Gargamel);
            }
        }

        /// <summary>
        /// The action finishes whether or not the load succeeded; a null result and a missing
        /// BossAnimController on the shooter are only logged. The shooter's controller is checked
        /// separately from the bossAnim argument.
        /// </summary>
        private void HandleBossAnimationLoaded(BossAnimationController bossAnim)
        {
            if(bossAnim == null)
            {
                LogIt.Error("BubbleShooterBossInstantiateAnim", "Error instantiating bossAnim");
            }

            if(bossShooter.BossAnimController == null)
            {
                LogIt.Error(this, "null BossAnimController");
            }

            Finish();
        }
    }
}

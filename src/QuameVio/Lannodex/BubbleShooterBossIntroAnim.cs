using HutongGames.PlayMaker;
using UnityEngine;
using QuameVio.Core;

namespace QuameVio.Lannodex
{
    [ActionCategory("Bubble Shooter")]
    public class BubbleShooterBossIntroAnim : QuameVio.BubbleShooter.BubbleShooterAction
    {
        /// <summary>
        /// Plays the intro on the boss controller the load left, and finishes; without one (the
        /// load failed, or this is no boss shooter) it finishes at once.
        /// </summary>
        public override void OnUpdate()
        {
            try
            {
                base.OnUpdate();

                BossAnimationController bossAnim = GetBossAnim();

                if (bossAnim != null)
                {
                    bossAnim.Intro();
                }
                Finish();
            }
            catch (System.Exception e)
            {
                // Exceptions are logged and swallowed, so a persistent failure keeps the action
                // polling each frame.
                LogIt.Error(this, "OnUpdate received " + e + ": " + e.Message);
            }
        }

        BossAnimationController GetBossAnim()
        {
            try
            {
                BossBubbleShooter bossShooter = bubbleShooter as BossBubbleShooter;

                if (bossShooter == null)
                {
                    LogIt.Error(this, "null bossShooter");
                    return null;
                }

                return bossShooter.BossAnimController;
            }
            catch (System.Exception e)
            {
                LogIt.Error(this, "GetBossAnim received " + e + ": " + e.Message);
                return null;
            }
        }
    }
}

using HutongGames.PlayMaker;
using UnityEngine;
using QuameVio.Core;

namespace QuameVio.Lannodex
{
    [ActionCategory("Bubble Shooter")]
    public class BubbleShooterBossIntroAnim : QuameVio.BubbleShooter.BubbleShooterAction
    {
        /// <summary>
        /// Polls every frame until the boss controller exists, then plays the intro and finishes
        /// once.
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
                    Finish();
                }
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

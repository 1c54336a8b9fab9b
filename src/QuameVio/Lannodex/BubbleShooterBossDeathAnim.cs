/*
 * A PlayMaker action that, on entry, finds a BossAnimationController anywhere in the scene, plays
 * its death animation, and finishes in the same frame.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace QuameVio.Lannodex
{
    [ActionCategory("Bubble Shooter")]
    public class BubbleShooterBossDeathAnim : QuameVio.BubbleShooter.BubbleShooterAction
    {
		public override void OnEnter()
		{
            base.OnEnter();
            BossAnimationController bossAnim = GameObject.FindObjectOfType<BossAnimationController>();
            bossAnim.Die();

            Finish();
		}
    }
}

using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// After a turn's pops and drops: when the boss lost health (BossLifeChanged) since the counter
	/// attacks last ran, sends the health-loss event; else finishes.
	/// </summary>
	[ActionCategory("Bubble Shooter")]
	public class BubbleShooterBossHealthLostAction : BubbleShooterAction
	{
		public FsmEvent healthLossEvent;

		public override void OnEnter()
		{
			base.OnEnter();
			BossBubbleShooter bossShooter = bubbleShooter as BossBubbleShooter;
			if (bossShooter != null && bossShooter.bossLife < bossShooter.countersRunUpToBossHealth)
			{
				Fsm.Event(healthLossEvent);
			}
			else
			{
				Finish();
			}
		}
	}
}

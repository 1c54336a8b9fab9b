using HutongGames.PlayMaker;

namespace QuameVio.BubbleShooter
{
	/// <summary>Sends the won event when the game is won, else the lost event when it is lost, else finishes.</summary>
	[ActionCategory("Bubble Shooter")]
	public class BubbleShooterCheckGameOverAction : BubbleShooterAction
	{
		public FsmEvent wonEvent;
		public FsmEvent lostEvent;

		public override void OnEnter()
		{
			base.OnEnter();
			if (bubbleShooter.IsGameWon())
			{
				Fsm.Event(wonEvent);
			}
			else if (bubbleShooter.IsGameLost())
			{
				Fsm.Event(lostEvent);
			}
			else
			{
				Finish();
			}
		}
	}
}

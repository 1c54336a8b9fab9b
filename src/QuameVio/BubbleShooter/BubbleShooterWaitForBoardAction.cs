using HutongGames.PlayMaker;
using QuameVio.Lannodex;

namespace QuameVio.BubbleShooter
{
	/// <summary>Finishes once the shot has landed and every pop, drop and special bubble action it caused is over.</summary>
	[ActionCategory("Bubble Shooter")]
	public class BubbleShooterWaitForBoardAction : BubbleShooterAction
	{
		public override void OnEnter()
		{
			base.OnEnter();
			OnUpdate();
		}

		public override void OnUpdate()
		{
			MivilinBoard mivilinBoard = bubbleShooter.board as MivilinBoard;
			bool specialActionsRunning = mivilinBoard != null && mivilinBoard.specialBubbleActions.Count > 0;
			if (!bubbleShooter.bubbleLauncher.isLaunching && !bubbleShooter.areBubblesPopping && !bubbleShooter.areBubblesDropping && !specialActionsRunning)
			{
				Finish();
			}
		}
	}
}

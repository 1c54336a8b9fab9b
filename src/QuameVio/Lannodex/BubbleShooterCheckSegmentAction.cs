using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// At the end of a turn on a segmented level: when the segment is clear and the level is not won,
	/// deals the next segment and sends the segment-loaded event; else finishes.
	/// </summary>
	[ActionCategory("Bubble Shooter")]
	public class BubbleShooterCheckSegmentAction : BubbleShooterAction
	{
		public FsmEvent segmentLoadedEvent;

		public override void OnEnter()
		{
			base.OnEnter();
			SegmentedBubbleShooter shooter = bubbleShooter as SegmentedBubbleShooter;
			if (shooter != null && !shooter.IsGameWon() && shooter.IsSegmentClear())
			{
				shooter.LoadNextSegment();
				Fsm.Event(segmentLoadedEvent);
			}
			else
			{
				Finish();
			}
		}
	}
}

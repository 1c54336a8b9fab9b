using HutongGames.PlayMaker;

namespace QuameVio.BubbleShooter
{
	/// <summary>Lets the player shoot and swap, and finishes when a bubble is shot; input is off again after.</summary>
	[ActionCategory("Bubble Shooter")]
	public class BubbleShooterWaitForShotAction : BubbleShooterAction
	{
		public override void OnEnter()
		{
			base.OnEnter();
			bubbleShooter.bubbleLauncher.BubbleThrownEvent += OnBubbleThrown;
			bubbleShooter.inputEnabled = true;
		}

		public override void OnExit()
		{
			bubbleShooter.bubbleLauncher.BubbleThrownEvent -= OnBubbleThrown;
			bubbleShooter.inputEnabled = false;
		}

		private void OnBubbleThrown(IBubble bubble)
		{
			Finish();
		}
	}
}

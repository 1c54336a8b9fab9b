using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Where a turn's pops and drops are over: the special bubbles that act after them (butterflies
	/// fly, duplicators settle) are told to, on a Lannodex shooter; the board is waited for after.
	/// </summary>
	[ActionCategory("Bubble Shooter")]
	public class BubbleShooterAfterPoppingAllAction : BubbleShooterAction
	{
		public override void OnEnter()
		{
			base.OnEnter();
			LannodexBubbleShooter shooter = bubbleShooter as LannodexBubbleShooter;
			if (shooter != null)
			{
				shooter.StartCoroutine(shooter.CheckBubbleActionsAfterPoppingAll());
			}
			Finish();
		}
	}
}

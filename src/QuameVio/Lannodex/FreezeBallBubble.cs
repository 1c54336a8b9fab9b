using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	/// <summary>The freeze ball of a boss level: dropping it hurts the boss.</summary>
	public class FreezeBallBubble : BaseBubble
	{
	}
}

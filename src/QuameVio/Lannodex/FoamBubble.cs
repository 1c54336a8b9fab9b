using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	/// <summary>A foam obstacle.</summary>
	public class FoamBubble : BaseBubble
	{
	}
}

using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	/// <summary>The boss is beaten; it only closes.</summary>
	public class BossBeatenPopup : ClosePopup
	{
	}
}

using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	/// <summary>Says that more levels are coming; it only closes.</summary>
	public class LannodexComingSoonPopup : ClosePopup
	{
	}
}

using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	/// <summary>The testers' view of the A/B tests; it only closes.</summary>
	public class ABTestingCheatPopup : ClosePopup
	{
	}
}

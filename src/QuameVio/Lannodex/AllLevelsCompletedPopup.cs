using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	/// <summary>Every level is completed; it only closes.</summary>
	public class AllLevelsCompletedPopup : ClosePopup
	{
	}
}

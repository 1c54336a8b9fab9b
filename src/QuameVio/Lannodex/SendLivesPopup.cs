using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	/// <summary>Tells the player how to send lives to friends; it only closes.</summary>
	public class SendLivesPopup : ClosePopup
	{
	}
}

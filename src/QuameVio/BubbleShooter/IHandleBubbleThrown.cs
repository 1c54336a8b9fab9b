namespace QuameVio.BubbleShooter
{
	/// <summary>A bubble that is told when a bubble is shot.</summary>
	public interface IHandleBubbleThrown
	{
		void OnBubbleThrown(IBubble bubble);
	}
}

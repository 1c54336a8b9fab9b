namespace QuameVio.BubbleShooter
{
	/// <summary>A bubble that is told when a shot lands anywhere on the board.</summary>
	public interface IHandleBubbleLanded
	{
		void OnBubbleLanded(IBubble bubble);
	}
}

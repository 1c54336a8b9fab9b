namespace QuameVio.BubbleShooter
{
	/// <summary>A bubble that is told when a shot lands next to it, before the shot activates.</summary>
	public interface IHandleBubbleTouchBeforeActivation
	{
		void OnBubbleTouchBeforeActivation(IBubble bubble);
	}
}

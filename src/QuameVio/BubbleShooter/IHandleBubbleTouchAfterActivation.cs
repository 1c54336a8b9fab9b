namespace QuameVio.BubbleShooter
{
	/// <summary>A bubble that is told when a shot lands next to it, after the shot activates.</summary>
	public interface IHandleBubbleTouchAfterActivation
	{
		void OnBubbleTouchAfterActivation(IBubble bubble);
	}
}

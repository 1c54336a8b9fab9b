namespace QuameVio.BubbleShooter
{
	/// <summary>A bubble that is told when a turn starts.</summary>
	public interface IHandleTurnStart
	{
		void OnTurnStart();
	}
}

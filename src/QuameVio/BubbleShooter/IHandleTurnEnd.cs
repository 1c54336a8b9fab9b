namespace QuameVio.BubbleShooter
{
	/// <summary>A bubble that is told when a turn ends.</summary>
	public interface IHandleTurnEnd
	{
		void OnTurnEnd();
	}
}

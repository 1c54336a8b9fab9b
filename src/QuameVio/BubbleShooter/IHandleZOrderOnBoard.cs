namespace QuameVio.BubbleShooter
{
	/// <summary>A bubble that sets its own draw order when it is put on the board.</summary>
	public interface IHandleZOrderOnBoard
	{
		void HandleZOrderingOnBoard();
	}
}

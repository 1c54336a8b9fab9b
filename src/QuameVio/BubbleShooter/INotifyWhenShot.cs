namespace QuameVio.BubbleShooter
{
	/// <summary>A bubble that is told by the launcher when it is shot.</summary>
	public interface INotifyWhenShot
	{
		void NotifyShot();
	}
}

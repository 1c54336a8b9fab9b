namespace QuameVio.BubbleShooter
{
	/// <summary>A bubble that can be told to activate after a delay (a chain reaction).</summary>
	public interface ISchedulableActivation
	{
		void ScheduleActivate(float seconds);
	}
}

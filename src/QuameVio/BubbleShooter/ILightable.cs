namespace QuameVio.BubbleShooter
{
	/// <summary>A bubble that lights up when a super passes over it.</summary>
	public interface ILightable
	{
		void Light();
	}
}

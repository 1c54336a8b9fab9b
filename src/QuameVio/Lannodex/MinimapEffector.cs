namespace QuameVio.Lannodex
{
	/// <summary>A step of the mini-map event, for analytics.</summary>
	public enum MinimapEffector
	{
		REWARDED,
	}
}

namespace QuameVio.Lannodex
{
	/// <summary>Why the player's hearts changed, for analytics.</summary>
	public enum LifeEffector
	{
		LEVELLOST,
		LEVELQUIT,
		PURCHASED,
		RECEIVED,
		VIDEO,
	}
}

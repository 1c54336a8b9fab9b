namespace QuameVio.Lannodex
{
	/// <summary>A step of the timed quest, for analytics.</summary>
	public enum QuestEffector
	{
		STARTED,
		WIN,
		REWARDED,
	}
}

namespace QuameVio.BubbleShooter
{
	/// <summary>What made a bubble pop. A colour match is both ByColor and Match.</summary>
	public enum PopCondition
	{
		None,
		ByColor,
		Match = ByColor,
		Rule,
		Obstacle,
		ActiveBell,
	}
}

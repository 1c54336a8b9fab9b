namespace QuameVio.Lannodex
{
	/// <summary>The kinds of collectable: characters, decorations and gift boxes.</summary>
	public enum NpcType
	{
		MIVILIN,
		DECORATION,
		GOLDENGIFTBOX,
		SMURFTYPE0,
		OTHER,
	}
}

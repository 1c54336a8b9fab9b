namespace QuameVio.Lannodex
{
	/// <summary>
	/// The bubble type codes under the names that the shooter's bubbles use. The codes are
	/// BubbleType's; overhead and carrier bubbles have codes of their own that no other type holds.
	/// </summary>
	public class MivilinBubbleType : BubbleType
	{
		public const int NO_BUBBLE = Unsupported;
		public const int SUPER_BOMB = SuperBubble;
		public const int SUPER_BOUNCE = BounceSuper;
		public const int SUPER_NORTH = NorthSuper;
		public const int SUPER_V_SPLIT = VSplit;
		public const int OVERHEAD = 96;
		public const int CARRIER = 97;
	}
}

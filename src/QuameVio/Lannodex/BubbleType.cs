/*
 * Bubble type codes as plain int constants, compared against bubbleType values in the bubble and
 * shooter code.
 */
namespace QuameVio.Lannodex
{
	/// <summary>
	/// The codes are neither sequential nor ordered, so a type can only be tested by equality, and
	/// changing a value changes which bubbles every such test matches.
	/// </summary>
	public class BubbleType
	{
		public const int Unsupported = 0;
		public const int NormalColored = 1;
		public const int SuperBubble = 42;
		public const int BounceSuper = 43;
		public const int NorthSuper = 44;
		public const int VSplit = 45;
		public const int RainbowBubble = 6;
		public const int ItemBubble = 2;
		public const int NpcBubble = 33;
		public const int FreezeBall = 88;
		public const int ChompyBubble = 5;
		public const int PrimeExplodeBubble = 11;
		public const int StoneBubble = 8;
		public const int CoverBubble = 12;
		public const int MorphBubble = 13;
		public const int CloudBubble = 14;
		public const int IceBubble = 87;
		public const int FoamBubble = 91;
		public const int ButterflyBubble = 92;
		public const int GhostBubble = 94;
        public const int DoubleColorBubble = 95;
        public const int DuplicatorBubble = 100;

    }
}

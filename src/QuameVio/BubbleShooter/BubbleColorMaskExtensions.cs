namespace QuameVio.BubbleShooter
{
	public static class BubbleColorMaskExtensions
	{
		/// <summary>True when the two masks share at least one colour.</summary>
		public static bool HasAtLeastOneColor(this BubbleColorMask mask, BubbleColorMask other)
		{
			return (mask & other) != 0;
		}

		/// <summary>True when the mask holds any colour at all.</summary>
		public static bool HasColor(this BubbleColorMask mask)
		{
			return mask != BubbleColorMask.None;
		}

		/// <summary>True when the mask holds the given colour.</summary>
		public static bool IsColor(this BubbleColorMask mask, BubbleColorMask color)
		{
			return color != BubbleColorMask.None && (mask & color) == color;
		}

		/// <summary>True when exactly one colour is set.</summary>
		public static bool IsSingleColor(this BubbleColorMask mask)
		{
			int bits = (int)mask;
			return bits != 0 && (bits & (bits - 1)) == 0;
		}

		/// <summary>True when every colour is set, as on a rainbow bubble.</summary>
		public static bool IsEverything(this BubbleColorMask mask)
		{
			return (mask & BubbleColorMask.Everything) == BubbleColorMask.Everything;
		}
	}
}

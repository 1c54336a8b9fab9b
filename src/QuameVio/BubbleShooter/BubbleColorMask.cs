using System;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// The colours of a bubble as flags. The code spells each colour several ways; every spelling of
	/// one colour is the same value.
	/// </summary>
	[Flags]
	public enum BubbleColorMask
	{
		None = 0,
		NONE = None,
		NoneMask = None,
		Colorless = None,

		Red = 1 << 0,
		RED = Red,
		RedMask = Red,

		Blue = 1 << 1,
		BLUE = Blue,
		BlueMask = Blue,

		Green = 1 << 2,
		GREEN = Green,
		GreenMask = Green,

		Yellow = 1 << 3,
		YELLOW = Yellow,
		YellowMask = Yellow,

		Teal = 1 << 4,
		TEAL = Teal,
		OrangeMask = Teal,

		Purple = 1 << 5,
		PURPLE = Purple,
		PurpleMask = Purple,

		Everything = Red | Blue | Green | Yellow | Teal | Purple,
	}
}

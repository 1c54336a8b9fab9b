using System;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Which kinds of player input are allowed; a tutorial narrows them and Reset allows all again.
	/// </summary>
	public static class InputLocker
	{
		[Flags]
		public enum Inputs
		{
			NONE = 0,
			OTHER = 1,
			PLAY_LEVEL = 2,
			BOOST = 4,
		}

		private const Inputs ALL = Inputs.OTHER | Inputs.PLAY_LEVEL | Inputs.BOOST;

		public static Inputs allowedInputs { get; set; } = ALL;

		public static bool IsLocked(Inputs input)
		{
			return (allowedInputs & input) != input;
		}

		public static void Reset()
		{
			allowedInputs = ALL;
		}
	}
}

using System;

namespace QuameVio.Lannodex
{
	/// <summary>A reaction animation of a character, played with the given chance (0 to 1).</summary>
	[Serializable]
	public struct SometimesClip
	{
		public string name;
		public float chance;
	}
}

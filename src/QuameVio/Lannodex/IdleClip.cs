using System;

namespace QuameVio.Lannodex
{
	/// <summary>An idle animation of a character, and how often it is picked among the idles.</summary>
	[Serializable]
	public struct IdleClip
	{
		public string name;
		public float weight;
	}
}

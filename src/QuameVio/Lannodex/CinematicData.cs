using System;

namespace QuameVio.Lannodex
{
	/// <summary>A dialogue scene: who speaks which lines (localisation ids).</summary>
	[Serializable]
	public class CinematicData
	{
		public string id;
		public string[] speakers = new string[0];
		public string[] lineIds = new string[0];
	}
}

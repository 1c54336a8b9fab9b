using System;

namespace QuameVio.Lannodex
{
	/// <summary>Where the player's characters and decorations stand on the village placemats.</summary>
	[Serializable]
	public struct PlacematModel
	{
		public NpcPlacematData[] npcs;
	}
}

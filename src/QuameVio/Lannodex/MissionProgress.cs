using System;

namespace QuameVio.Lannodex
{
	/// <summary>A player's progress on one mission, kept in the save by mission id.</summary>
	[Serializable]
	public class MissionProgress
	{
	}
}

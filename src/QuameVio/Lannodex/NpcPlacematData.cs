using System;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// One character or decoration placed on a placemat: which one, where, and the coin bag it holds
	/// (characters, not decorations, make coins).
	/// </summary>
	[Serializable]
	public struct NpcPlacematData
	{
		public string uniqueNpcId;
		public string npcId;
		public bool isMivilin;
		public Vector2 matPosition;
		/// <summary>The placemat (collection location) it stands on; "INVENTORY" when put away.</summary>
		public string location;
		public bool HasCoinBag;
		public int CoinsInBag;

		public NpcPlacematData(string uniqueNpcId, string npcId, bool isMivilin, Vector2 matPosition, string location)
		{
			this.uniqueNpcId = uniqueNpcId;
			this.npcId = npcId;
			this.isMivilin = isMivilin;
			this.matPosition = matPosition;
			this.location = location;
			HasCoinBag = false;
			CoinsInBag = 0;
		}
	}
}

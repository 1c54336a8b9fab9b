using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Utilities;
using QuameVio.Windowing;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The characters pane: the player's characters (mivilins) that are not on a placemat yet;
	/// dropping one places it.
	/// </summary>
	public class LannodexPaneViewModel : BaseViewModel
	{
		private readonly Action<Vector3, string> m_npcPlace;

		public LannodexPaneViewModel(MivilinDatabase mivilinDatabase, bool shouldBadge, Action<Vector3, string> npcPlace)
		{
			MivilinDb = mivilinDatabase;
			ShouldBadge = shouldBadge;
			m_npcPlace = npcPlace;
		}

		public MivilinDatabase MivilinDb { get; private set; }

		public bool ShouldBadge { get; private set; }

		/// <summary>The unlocked characters that no placemat holds.</summary>
		public List<MivilinData> GetPlaceableLannodex()
		{
			LannodexPlayerData playerData = LannodexSaveService.Instance.playerData;
			HashSet<string> unlocked = MivilinDb.GetUnlockedNpcIds(playerData);
			NpcPlacematData[] placed = playerData.placematPositions.npcs ?? new NpcPlacematData[0];
			return MivilinDb.GetAllLannodex()
				.Where(data => unlocked.Contains(data.mivilinId) && !placed.Any(npc => npc.npcId == data.mivilinId && npc.location != "INVENTORY"))
				.ToList();
		}

		/// <summary>Places the character where it was dropped; it counts as seen.</summary>
		public void PlaceNpc(Vector3 position, string npcId)
		{
			LannodexPlayerData playerData = LannodexSaveService.Instance.playerData;
			if (playerData.lannodexSeenInventory == null)
			{
				playerData.lannodexSeenInventory = new List<string>();
			}
			playerData.lannodexSeenInventory.AddDistinct(npcId);
			m_npcPlace?.Invoke(position, npcId);
		}
	}
}

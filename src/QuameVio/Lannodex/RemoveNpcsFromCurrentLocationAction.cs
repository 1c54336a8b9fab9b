using System;
using HutongGames.PlayMaker;
using UnityEngine;
using System.Collections.Generic;

namespace QuameVio.Lannodex {
	/// <summary>
	/// It actually just moves every NPC in the current location, that is not one of the ones in npcsToShowArray variable, to the inventory. 
	/// </summary>
	[ActionCategory("Collection")]
	public class RemoveNpcsFromCurrentLocationAction : CollectionAction {
		/// <summary>
		/// The ids of the NPCs that you do NOT want to remove from contextual locations such as placemat villages. 
		/// </summary>
		public string[] npcsToShowArray;

		List<string> npcsToShow = new List<string>();

		/// <summary>
		/// Every non-decoration npc listed in npcsToShowArray goes to the current location, and
		/// every other one goes to the inventory. Decorations stay put.
		/// </summary>
		public override void OnEnter()
		{
			base.OnEnter();

			// Rebuilt on each entry so changes to the array in the inspector take effect.
			npcsToShow = new List<string>(npcsToShowArray);

			int i = 0;

			PlacematModel model = placematPresenter.Model;
			foreach (NpcPlacematData data in model.npcs) {

				if (mivilinDatabase.GetNpcType(data.npcId) != NpcType.DECORATION) { // Do not move decos to inventory.

				    //if it is not already in temp inventory and they should show then put them in their current village
				    if (data.location != "INVENTORY" && npcsToShow.Contains(data.npcId)) {
				    	// Npcs already out of the inventory keep their position but move to the
				    	// current location.
				    	placematPresenter.SetNpcLocationInData(data.uniqueNpcId, placematPresenter.CurrentLocationId, data.matPosition);
				    }
				    //if they are in temp inventory and should show - put them to their village location
				    if (data.location == "INVENTORY" && npcsToShow.Contains(data.npcId)) {
				    	// Offsetting by i along both axes keeps moved npcs from sharing a point.
				    	// Example: i = 3 adds (3, 3) to the base vector.
				    	placematPresenter.SetNpcLocationInData(data.uniqueNpcId, placematPresenter.CurrentLocationId, VectorHelper.GetNonZeroVector2() + Vector2.one * i); 
				    } else if (!npcsToShow.Contains(data.npcId)) { //if they aren't supposed to show - put them to their temp inventory
				    	placematPresenter.SetNpcLocationInData(data.uniqueNpcId, "INVENTORY", VectorHelper.GetNonZeroVector2() + Vector2.one * i); 
				    }
				}
				// i counts every npc, decorations included, so offsets follow array order.
				i++;
			}

			Finish ();
		}
	}
}

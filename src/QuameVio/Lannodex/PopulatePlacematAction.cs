using System;
using HutongGames.PlayMaker;
using UnityEngine;
using System.Collections.Generic;

namespace QuameVio.Lannodex {
	/// <summary>
	/// Gets the saved placemat model from save data and populates the current placemat
	/// </summary>
	[ActionCategory("Collection")]
	public class PopulatePlacematAction : CollectionAction {
		private PlacematModel m_savedModel;
		private List<NpcPlacematData> m_tempNpcPlacematDatas;

		/// <summary>
		/// Rebuilds the placemat from the save: validate, add every mivilin that should be present,
		/// remove the mivilin still awaiting its award, then hand the model to the presenter. Bag
		/// counts are compared with the starting count after each step, and any drop is logged.
		/// </summary>
		public override void OnEnter()
		{
			// The count is taken before base.OnEnter so changes made during setup are caught too.
			int initialBagCount = CoinBagController.GetBagCount(saveService.playerData.placematPositions.npcs);

			var updatedBagCount = CoinBagController.GetBagCount(saveService.playerData.placematPositions.npcs);
			if (updatedBagCount < initialBagCount) {
				LogIt.Error (this, "PopulatePlacematAction dropped bag count from " + initialBagCount + " to " + updatedBagCount);
			}

			base.OnEnter();

			updatedBagCount = CoinBagController.GetBagCount(saveService.playerData.placematPositions.npcs);
			if (updatedBagCount < initialBagCount) {
				LogIt.Error (this, "PopulatePlacematAction dropped bag count from " + initialBagCount + " to " + updatedBagCount);
			}

			// Repositioning stops before the model is replaced.
			placematPresenter.StopRepositioning();



			//Get the current saved positions of the placemat
			m_savedModel = saveService.playerData.placematPositions;

			updatedBagCount = CoinBagController.GetBagCount(m_savedModel.npcs);
			if (updatedBagCount < initialBagCount) {
				LogIt.Error (this, "PopulatePlacematAction dropped bag count from " + initialBagCount + " to " + updatedBagCount);
			}

			// Only logs npcs with empty ids; the model is returned unchanged.
			m_savedModel = ValidateSavedModel (m_savedModel);

			updatedBagCount = CoinBagController.GetBagCount(m_savedModel.npcs);
			if (updatedBagCount < initialBagCount) {
				LogIt.Error (this, "PopulatePlacematAction dropped bag count from " + initialBagCount + " to " + updatedBagCount);
			}




			//Ensure that all locked/unlocked lannodex are populated
			AddMissingLannodex ();

			updatedBagCount = CoinBagController.GetBagCount(m_savedModel.npcs);
			if (updatedBagCount < initialBagCount) {
				LogIt.Error (this, "PopulatePlacematAction dropped bag count from " + initialBagCount + " to " + updatedBagCount);
			}




			// Removal runs after AddMissingLannodex because the collected list can include the
			// waiting mivilin; removing it last keeps it off the map until it is awarded.
			RemoveNpcNotYetAwarded ();

			updatedBagCount = CoinBagController.GetBagCount(m_savedModel.npcs);
			if (updatedBagCount < initialBagCount) {
				LogIt.Error (this, "PopulatePlacematAction dropped bag count from " + initialBagCount + " to " + updatedBagCount);
			}

			// The saved model object itself is handed over, so edits made here also reach the save
			// data in memory.
			placematPresenter.Model = m_savedModel;

			updatedBagCount = CoinBagController.GetBagCount(m_savedModel.npcs);
			if (updatedBagCount < initialBagCount) {
				LogIt.Error (this, "PopulatePlacematAction dropped bag count from " + initialBagCount + " to " + updatedBagCount);
			}

			placematPresenter.Touch();

			updatedBagCount = CoinBagController.GetBagCount(m_savedModel.npcs);
			if (updatedBagCount < initialBagCount) {
				LogIt.Error (this, "PopulatePlacematAction dropped bag count from " + initialBagCount + " to " + updatedBagCount);
			}

			Finish ();

			updatedBagCount = CoinBagController.GetBagCount(m_savedModel.npcs);
			if (updatedBagCount < initialBagCount) {
				LogIt.Error (this, "PopulatePlacematAction dropped bag count from " + initialBagCount + " to " + updatedBagCount);
			}
		}


		/// <summary>
		/// Walks backwards so each RemoveAt leaves the indices still to be visited valid; every
		/// entry with the id is removed.
		/// </summary>
		void RemoveNpcNotYetAwarded ()
		{
			string npcToRemove = saveService.playerData.missionNpcNotYetAwarded;
			if (!string.IsNullOrEmpty (npcToRemove)) {
				for (int i = m_savedModel.npcs.Length - 1; i >= 0; i--) {
					if (m_savedModel.npcs [i].npcId == npcToRemove) {
						List<NpcPlacematData> npcsList = new List<NpcPlacematData> (m_savedModel.npcs);
						LogIt.Log (Time.frameCount + " Removing npcId " + npcToRemove + " from placematNpcs.");
						npcsList.RemoveAt (i);
						m_savedModel.npcs = npcsList.ToArray ();
					}
				}
			}
		}


		PlacematModel ValidateSavedModel(PlacematModel savedModel){
			if (m_tempNpcPlacematDatas == null) {
				m_tempNpcPlacematDatas = new List<NpcPlacematData> ();
			} else {
				m_tempNpcPlacematDatas.Clear ();
			}

			if (savedModel.npcs != null) {
				for (int i = 0; i < savedModel.npcs.Length; i++) {
					if (string.IsNullOrEmpty (savedModel.npcs [i].npcId)) {
						LogIt.Error ("PlacematPopulateAction", "m_savedModel has a null or empty npcsId.");
					}
				}
			}
			return savedModel;
		}

		/// <summary>
		/// Collects ids from the database for the next level, plus Lily when unlocked and every
		/// saved unlocked npc, then adds any missing from the model.
		/// </summary>
		void AddMissingLannodex(){
			//Generate list of Mivilin Ids that should be in the placemat
			int currentLevelIndex = saveService.playerData.highestLevelCompletedIndex + 1;
			string missionNpcInWaitingListId = saveService.playerData.missionNpcNotYetAwarded;
			List<string> listOfNpcs = mivilinDatabase.GetCollectedNpcIds(currentLevelIndex, missionNpcInWaitingListId);

			if (saveService.playerData.mivilinLilyUnlocked) {
				listOfNpcs.Add("LilyMivilin");
			}

			int unlockedNPCCount = saveService.playerData.unlockedNPCs.Count;
			for (int i = 0; i < unlockedNPCCount; i++) {
				// Iterating the saved list while it grows inside the later loop is avoided because
				// the count is captured first.
				listOfNpcs.Add (saveService.playerData.unlockedNPCs[i]);
			}

			for (int i = 0; i < listOfNpcs.Count; i++) {
				string idToAdd = listOfNpcs [i];


				// Every collected id other than an empty one is also recorded as unlocked,
				// duplicates skipped.
				if (!string.IsNullOrEmpty (idToAdd) && !saveService.playerData.unlockedNPCs.Contains (idToAdd)) {
					saveService.playerData.unlockedNPCs.Add (idToAdd);
				}


				if (string.IsNullOrEmpty (idToAdd)) {
					LogIt.Error ("PlacematPopulateAction", "PlayerData shows a null or empty unlocked mivilin.");
					// An empty id is skipped; later ids in the list are still added.
					continue;
				}

				if (!ModelContainsId(idToAdd)) {
					AddToModel(idToAdd);
				}
			}
		}

		/// <summary>
		/// Appends one npc by copying into a new array one slot longer.
		/// </summary>
		void AddToModel(string idToAdd){
			int initialBagCount = CoinBagController.GetBagCount(m_savedModel.npcs);
			int bagCount = 0;

			NpcPlacematData[] newArray = null;
			if (m_savedModel.npcs != null) {
				newArray = new NpcPlacematData[m_savedModel.npcs.Length + 1];
				m_savedModel.npcs.CopyTo (newArray, 0);

				bagCount = CoinBagController.GetBagCount(newArray);
				if (bagCount < initialBagCount) {
					LogIt.Error (this, "Losing bags");
				}
			} else {
				newArray = new NpcPlacematData[1];

				bagCount = CoinBagController.GetBagCount(newArray);
				if (bagCount < initialBagCount) {
					LogIt.Error (this, "Losing bags");
				}
			}

			MivilinData toUnlockData = null;
			mivilinDatabase.TryGetData(idToAdd, out toUnlockData);

			// New npcs get a non-zero default point, Papa a fixed one; purchase-only npcs start in
			// the inventory instead of the village.
			Vector2 placematPoint = VectorHelper.GetNonZeroVector2();
			string placematLocation = "villageLocation";

			if (mivilinDatabase.GetNpcUnlockType(idToAdd) == UnlockType.PURCHASEONLY){
				placematLocation = "INVENTORY";
			}

			if (idToAdd == "PapaMivilin"){
				placematPoint = new Vector2 (250, -500);
			}

			// toUnlockData is dereferenced without a check, so the id must exist in mivilinDatabase.
			newArray[newArray.Length - 1] = new NpcPlacematData (idToAdd, idToAdd, toUnlockData.npcType == NpcType.MIVILIN, placematPoint, placematLocation);

			bagCount = CoinBagController.GetBagCount(newArray);
			if (bagCount < initialBagCount) {
				LogIt.Error (this, "Losing bags");
			}

			m_savedModel.npcs = newArray;

			bagCount = CoinBagController.GetBagCount(m_savedModel.npcs);
			if (bagCount < initialBagCount) {
				LogIt.Error (this, "Losing bags");
			}
		}

		bool ModelContainsId(string idToCheck){
			if (m_savedModel.npcs == null) {
				return false;
			}

			for (int i = 0; i < m_savedModel.npcs.Length; i++) {
				if (m_savedModel.npcs [i].npcId == idToCheck) {
					return true;
				}
			}
			return false;
		}
	}
}

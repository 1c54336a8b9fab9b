/*
 * Shows a read-only view of another player's collection, reached from the leaderboard. Start reads
 * the chosen player's summary from saved preferences, fills the name, rank and level labels,
 * requests the profile picture and asks the player store for that player's full data.
 * HandleLoadPlayerCallback then picks the background, builds or takes the placemat model and hands
 * it to the presenter. Once that is done, Reorder waits briefly before laying out the NPCs. The
 * back button saves state and returns to the Collection scene.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex.Collection {
	public class CollectionFriendController : MonoBehaviour {

		#region Constants

		/// <summary>
		/// Seconds that Reorder waits after the model is handed over and before the presenter lays
		/// out its transforms.
		/// </summary>
		private const float Initial_FriendCollection_Spawn_Delay = 0.3f;
		
		#endregion
		
		#region Inspector Variables

		[SerializeField]
		private Button m_backButton;

		[SerializeField]
		private MivilinDatabase mivilinDatabase;

		[SerializeField]
		private Text m_userName;										//	Display user's name

		[SerializeField]
		private Text m_userRank;										//	Display user's rank

		[SerializeField]
		private Image m_userFBSprite;									//	Display user's image

		[SerializeField]
		private Text m_userLevel;										//	Display user's level

		[SerializeField]
		private PlacematPresenter m_placementPresenter;					//	Reference to the PlaceMatView

		[SerializeField]
		private RawImage m_backgroundRawImage;							//	Display the Background of the collection

		[SerializeField]
		private GameObject m_loadingIndicator;							//	Reference to the loading indicator

		/// <summary>
		/// Fallback for an unknown location id and for NPC entries whose location is empty.
		/// </summary>
		[SerializeField]
		private string m_defaultLocationId = "villageLocation";			//	Used if no city id is provided

		#endregion

		#region Private Variables

		private LeaderboardUserInfoData m_playerData;						// The data related to frined in leaderboard

		#endregion
		
		private LannodexDynamoDB m_dynamoDB {
			get { return LannodexDynamoDB.Instance; }
		}
		
		
		private void Start() {
			
			m_backButton.onClick.AddListener(HandleBackButton);
			// The summary must be read here, before its id is used for the picture and data
			// requests below.
			m_playerData = LeaderboardUserInfoData.LoadDataFromPref();
			
			//Get the image
			FbService.instance.GetProfilePicture(m_playerData.FacebookId, HandlePictureCallback);
			m_userName.text = m_playerData.FbUserName;
			m_userRank.text = m_playerData.Rank.ToString();
			m_userLevel.text = m_playerData.Level.ToString();
			
			// Made non-interactive because this collection belongs to someone else.
			m_placementPresenter.AreNPCsInteractable = false;
			// The result arrives in HandleLoadPlayerCallback.
			m_dynamoDB.LoadPlayerById(HandleLoadPlayerCallback, m_playerData.FacebookId, true, true);
		}
		
		
		private void OnDestroy() {
			
			m_backButton.onClick.RemoveListener(HandleBackButton);

		}

		private void HandlePictureCallback(string s, Texture2D image) {
			if (image != null) {
				// Builds a sprite over the whole texture with a centred pivot; a null image leaves
				// the current sprite in place.
				m_userFBSprite.sprite = Sprite.Create(image, new Rect(0.0f, 0.0f, image.width, image.height), new Vector2(0.5f, 0.5f));
			}
		}		

		private void HandleBackButton() {

			// Runs before the scene load so the summary is saved for the next scene.
			LeaderboardUserInfoData.SavePrefForSceneChange();
			
			//back to friend collection
			LoadingScreen.LoadLevel("Collection");
			
			//analytics:
			Sony.Analytics.BeginTrackLoadTime(LoadTimeTrackType.FRIEND_COLLECTION);
		}
		
		
		private void HandleLoadPlayerCallback(bool success, bool notFound, bool isCorrupted, LannodexPlayerData data) {
			
			// On failure the loading indicator stays visible and nothing is drawn.
			if (!success) {
				return;
			}
			
			m_loadingIndicator.SetActive(false);

			CollectionLocationData? currentLocationData = CollectionLocationDatabase.Instance.GetLocationData(data.CurrentCollectionLocationId);
			// An unknown location id is replaced with the default, both in the loaded data and for
			// the lookup; if the default is also unknown, the background is left unchanged.
			if (currentLocationData == null) {

				data.CurrentCollectionLocationId = m_defaultLocationId;
				currentLocationData = CollectionLocationDatabase.Instance.GetLocationData(m_defaultLocationId);
			}

			if (currentLocationData.HasValue) {
				
				//hook up background
				string path = "CollectionBackgrounds/";
				Texture2D currentBackground = Resources.Load<Texture2D>(path + currentLocationData.Value.TextureFilename);
				if (currentBackground == null) {
					LogIt.Error(this, "null CurrentBackgroundTexture");
				} else {
					m_backgroundRawImage.texture = currentBackground;
				}
			}

			PlacematModel model;
			// Players without stored NPC positions get a model made from their unlocked NPC ids.
			if (data == null || data.placematPositions.npcs == null) {

				LogIt.Log(this, "Missing npc data. Probably an old player. Going to generate npc positions.");
				model = new PlacematModel() { npcs = GeneratePlacematPositions(data) };

			} else {

				model = data.placematPositions;
			}
			
			// Fills an empty location with the default; the entry is read into a local, so it is
			// written back into the array to keep the change.
			for (int i = 0; i < model.npcs.Length; i++) {
				NpcPlacematData npc = model.npcs[i];
				if (string.IsNullOrEmpty(npc.location)) {
					npc.location = m_defaultLocationId;
					model.npcs[i] = npc;
				}
			}
			
			m_placementPresenter.UpdateCurrentLocation(data.CurrentCollectionLocationId);
			m_placementPresenter.SetTempPlacematModel(model);

			// Layout is deferred to the coroutine so the presenter can set itself up first.
			StartCoroutine(Reorder());
		}
		
		/// <summary>
		/// Returns existing positions unchanged if there are any; otherwise one entry per unlocked
		/// id with only npcId set, for example three ids give three entries. A null argument or any
		/// exception gives an empty array.
		/// </summary>
		private NpcPlacematData[] GeneratePlacematPositions(LannodexPlayerData data) {

			try {

				if (data == null) {
					LogIt.Error(this, "GetPlacematNpcPositions received null data.");
					return new NpcPlacematData[0];
				}

				if (data.placematPositions.npcs != null && data.placematPositions.npcs.Length > 0) {
					LogIt.Error(this, "Did not generate positions because positions already existed.");
					return data.placematPositions.npcs;
				}

				HashSet<string> unlockedNpcIds = GetUnlockedNpcIds(data);

				var npcs = new NpcPlacematData[unlockedNpcIds.Count];
				int i = 0; //Can't assume a zero based index for hashsets
				foreach (var npcId in unlockedNpcIds) {
					npcs[i++].npcId = npcId;
				}
				return npcs;

			} catch (Exception e) {
				LogIt.Error(this, "GetPlacematNpcPositions received " + e + ": " + e.Message);
				return new NpcPlacematData[0];
			}
		}

		/// <summary>
		/// Unions the stored unlocked ids with the ids the database credits for completed levels.
		/// Empty ids and repeats are logged and skipped, and any exception yields an empty set.
		/// </summary>
		private HashSet<string> GetUnlockedNpcIds(LannodexPlayerData data) {

			try {

				if (data == null) {
					LogIt.Error(this, "Cannot get default placemat npc positions of a null data");
					return new HashSet<string>();
				}

				var unlockedNpcSet = data.unlockedNPCs == null 
					? new HashSet<string>() 
					: new HashSet<string>(data.unlockedNPCs);

				// Turns the zero-based index into a count, so an index of 4 asks for the NPCs of 5
				// levels.
				var completedLevelNumber = data.highestLevelCompletedIndex + 1;
				var collectedNpcIdsViaLevelCompletion = mivilinDatabase.GetCollectedNpcIds(completedLevelNumber, null);

				if (collectedNpcIdsViaLevelCompletion == null) {

					LogIt.Error(this, "null collectedNpcIdsViaLevelCompletion");

				} else {

					for (int i = 0; i < collectedNpcIdsViaLevelCompletion.Count; ++i) {

						string npcId = collectedNpcIdsViaLevelCompletion[i];
						if (string.IsNullOrEmpty(npcId)) {
							LogIt.Error(this, "Received null npcId");
							continue;
						}

						bool identicalKeys = !unlockedNpcSet.Add(npcId);
						if (identicalKeys) {
							LogIt.Error(this, "Double adding npcId " + npcId);
							continue;
						}
					}
				}

				return unlockedNpcSet;

			} catch (Exception e) {

				LogIt.Error(this, "GetUnlockedNpcIds received " + e + ": " + e.Message);
				return new HashSet<string>();
			}
		}
		
		
		
		private IEnumerator Reorder() {
			
			if (m_placementPresenter == null) {
				LogIt.Error(this, "null m_placematPresenter");
				yield break;
			}
			
			//slight delay so that everything can get initialized before it is reordered and arranged visually
			yield return new WaitForSeconds(Initial_FriendCollection_Spawn_Delay);
			
			// Order matters: transforms are reordered before the NPCs are repositioned, and Touch
			// comes last.
			m_placementPresenter.ReorderTransforms();
			
			m_placementPresenter.RepositionNpcs();
			
			m_placementPresenter.Touch();
		}


	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// This is that central script for the manipulation of NPCs on the placemat in the Mivilin's Village.
	/// </summary>
	public class PlacematPresenter : MonoBehaviour
	{
		public event Action NpcPickedUp;
		public event Action<PlacematNpc> NpcDropped;

		/// <summary>
		/// Scrolling counts as enabled only while no NPC is being stored, so any positive store
		/// count blocks it even when the scroll rect itself is on.
		/// </summary>
		public bool IsScrollEnabled { get { return view.scrollRect.enabled && NpcsGettingStored <= 0; } }
		public int NpcsGettingStored { get { return m_npcsGettingStored; } set { m_npcsGettingStored = value; } }

		public string CurrentLocationId { get { return m_currentLocationId; } set { m_currentLocationId = value; } }

		[SerializeField] private float lerpConstant = 3f;

		[SerializeField] private PlacematView m_view = null;
		private PlacematView view { get { return m_view; } }

		private LannodexSaveService m_saveService;
		private LannodexSaveService saveService
		{
			get
			{
				if (m_saveService == null)
				{
					m_saveService = LannodexSaveService.Instance;
				}
				return m_saveService;
			}
		}

		/// <summary>
		/// The mivilin database reference.
		/// </summary>
		[SerializeField] private MivilinDatabase m_mivilinDatabase = null;

		[SerializeField] private RectTransform scaler = null;

		[SerializeField] private RectTransform m_rightBoundary = null;
		[SerializeField] private RectTransform m_leftBoundary = null;
		[SerializeField] private RectTransform m_topBoundary = null;
		[SerializeField] private RectTransform m_bottomBoundary = null;

		[SerializeField] private AudioClip m_sfxNpcPickedUp = null;
		[SerializeField] private AudioClip m_sfxNpcDropped = null;
		[SerializeField] private AudioClip m_thoughtBubbleSfx = null;

		private int m_npcsGettingStored;

		//Mechanisms to handle location changes.
		private string m_currentLocationId = string.Empty;

		/// <summary>
		/// A switch to turn off the interactabilty of the NPCs on the placemat.
		/// </summary>
		private bool m_areNpcsInteractable = true;

		private bool panning;

		//To support the Temp Model
		private bool m_tempModelSet = false;
		/// <summary>
		/// Used instead of the saved player data whenever m_tempModelSet is true. While it is
		/// active, the Model setter ignores writes and none of the save paths run.
		/// </summary>
		PlacematModel m_tempPlacematModel = new PlacematModel();

		public void UnmarkMissionGivers()
		{
			foreach (PlacematNpc npc in m_placematNpcs.Values)
			{
				npc.isMissionGiver = false;
			}
		}

		/// <summary>
		/// Half-widths of the crowding ellipse around an NPC, in mat units. The horizontal one is
		/// larger, so NPCs are kept farther apart side to side than up and down.
		/// </summary>
		private const float m_placematForbiddenEllipseMajorAxis = 225f;

		private const float m_placematForbiddenEllipseMinorAxis = 165f;

		/// <summary>
		/// Holds only the NPCs instantiated for the current location, keyed by uniqueNpcId. NPCs
		/// that are in the inventory or at another location exist only in the model.
		/// </summary>
		private Dictionary<string, PlacematNpc> m_placematNpcs;

		private string m_lastMovedNpcId;

		private bool m_mivilinPickedUp;

		private bool m_repositioning;
		private string m_lastClickedNpc = string.Empty;

		private PlacematNpc m_missionGiverNpc = null;

		private void Awake()
		{
			m_placematNpcs = new Dictionary<string, PlacematNpc>();
			// Every PlacematNpc shares this single static reference, so the most recently awakened
			// presenter owns all NPCs.
			PlacematNpc.placemat = this;
		}

		private void OnEnable()
		{
			if (view != null && view.PinchToZoom != null)
			{
				view.PinchToZoom.Zooming += HandlePinchToZoomChange;
			}

			// Re-applies the draw order on each enable, because sibling order may have changed
			// while the object was inactive.
			ReorderTransforms();
		}

		private void OnDisable()
		{
			if (view != null && view.PinchToZoom != null)
			{
				view.PinchToZoom.Zooming -= HandlePinchToZoomChange;
			}

			// The temporary model is never saved, so leaving a preview does not overwrite the
			// player's real positions.
			if (saveService != null && ! m_tempModelSet)
				saveService.Save();
		}

		public void PlayNpcDroppedSFX()
		{
			if (m_sfxNpcDropped)
			{
				AudioManager.instance.PlaySoundEffect(m_sfxNpcDropped);
			}
		}

		private void HandlePinchToZoomChange(bool zooming)
		{
			if (zooming)
			{
				DisableScrollRectDragging();
			}
			else
			{
				AllowScrollRectDragging();
			}
		}

		public void AllowScrollRectDragging()
		{
			if (view == null)
			{
				return;
			}
			if (view.inputModule != null) view.inputModule.enabled = true;
			if (view.scrollRect != null) view.scrollRect.enabled = true;
		}

		public void DisableScrollRectDragging()
		{
			// A scroll rect that is switched off mid-drag would otherwise keep its drag state.
			// Sending a synthetic end-drag first ends any drag in progress, and only then is it
			// disabled.
			if (view.scrollRect.enabled)
			{
				//When disabling the scroll rect, also cancel its current drag events
				PointerEventData tmpPointerEventData = new PointerEventData(view.inputModule.GetComponent<EventSystem>());
				tmpPointerEventData.dragging = false;
				tmpPointerEventData.eligibleForClick = false;
				view.scrollRect.OnEndDrag(tmpPointerEventData);
			}
			view.scrollRect.enabled = false;
		}

		/// <summary>
		/// Marks a given NPC as Mission Giver.
		/// Mission Given NPCs launch the Mission Text when they are tapped.
		/// </summary>
		/// <param name="npcId">Npc identifier.</param>
		[Obsolete("Set IsMissionGiver in the NpcPlacementData in the PlacematModel instead.")]
		public void MarkAsHasGivenMission(string npcId)
		{
		}

		public bool IsMivilinAvailableOnLocation(string npcId, string location)
		{
			// The npcs array is read without a null check here, so this method expects Model to
			// have been populated first.
			var currentModel = Model;
			if (currentModel.npcs.Length == 0)
			{
				LogIt.Mukul("The count of npcs in the model are zero");
				return false;
			}
			for (int i = 0; i < Model.npcs.Length; i++)
			{
				if (Model.npcs[i].npcId == npcId)
				{
					if (Model.npcs[i].location == location)
					{
						return true;
					}
				}
			}
			LogIt.Mukul("Npc not found in the save data model:" + npcId);
			return false;
		}

		public int GetNpcCountFromCurrentLocation()
		{
			if (m_placematNpcs != null)
			{
				return m_placematNpcs.Count;
			}
			return 0;
		}

		/// <summary>
		/// Gets a value indicating whether on not the given mivilin (identified by npcId) exists in the model and is on current location.
		/// </summary>
		/// <returns><c>true</c> if mivilin on location; otherwise, <c>false</c>.</returns>
		public bool IsMivilinAvailableInCurrentLocation(string npcId)
		{
			// If m_placematNpcs were null, the Count check on the left would throw before the null
			// test on the right is reached.
			if (m_placematNpcs.Count == 0 || m_placematNpcs == null)
			{
				return false;
			}
			PlacematNpc placematNpc = null;
			if (m_placematNpcs.TryGetValue(npcId, out placematNpc))
			{
				if (placematNpc != null)
				{
					return true;
				}
				return false;
			}
			return false;
		}

		public void PanTo(string npcId, Action finish)
		{
			if (string.IsNullOrEmpty(npcId))
			{
				LogIt.Error("PlacematPresenter", "null or empty npcId");
				return;
			}

			PlacematNpc placematNpc = null;
			if (m_placematNpcs.TryGetValue(npcId, out placematNpc))
			{
				panning = true;
				// Blocks all input while the camera pans. The shown code never restores it, so
				// finish is the place where callers can re-enable input.
				InputLocker.allowedInputs = InputLocker.Inputs.NONE;
				StartCoroutine(CenterRoutine(placematNpc, finish));
			}
			else
			{
				LogIt.Error("PlacematPresenter", "Unable to find placematNpc for " + npcId);
				return;
			}
		}

		/// <summary>
		/// Scrolls until the NPC sits at viewport (0.5, 0.35), which is horizontally centred and
		/// 35% up from the bottom. Each frame moves the scroll position by delta * lerpFactor *
		/// deltaTime. For example, with delta 0.2, factor 2.5 and a frame of 0.016 s, the step is
		/// 0.008.
		/// </summary>
		private IEnumerator CenterRoutine(PlacematNpc placematNpc, Action finishedCallback)
		{
			Vector3 npcViewportPosition = Camera.main.WorldToViewportPoint(placematNpc.transform.position);
			float lerpFactor = 2.5f;

			bool centeredHorizontally = Mathf.Abs(npcViewportPosition.x - 0.5f) < 0.005f; //If within 0.5% we accept it as centered
			bool centeredVertically = Mathf.Abs(npcViewportPosition.y - 0.35f) < 0.005f; //If within 0.5% we accept it as centered

			while (panning)
			{
				npcViewportPosition = Camera.main.WorldToViewportPoint(placematNpc.transform.position);
				float delta = npcViewportPosition.x - 0.5f;
				view.scrollRect.horizontalNormalizedPosition = Mathf.Clamp(Mathf.Lerp(view.scrollRect.horizontalNormalizedPosition, view.scrollRect.horizontalNormalizedPosition + delta, lerpFactor * Time.deltaTime), 0, 1);

				delta = npcViewportPosition.y - 0.35f;
				view.scrollRect.verticalNormalizedPosition = Mathf.Clamp(Mathf.Lerp(view.scrollRect.verticalNormalizedPosition, view.scrollRect.verticalNormalizedPosition + delta, lerpFactor * Time.deltaTime), 0, 1);

				// An axis also counts as done when the scroll rect is clamped at 0 or 1, because
				// an NPC near the mat edge can never reach the exact centre. Without this the loop
				// would run forever.
				centeredHorizontally = (Mathf.Abs(npcViewportPosition.x - 0.5f) < 0.005f || view.scrollRect.horizontalNormalizedPosition <= 0f || view.scrollRect.horizontalNormalizedPosition >= 1f); //If within 0.5% we accept it as centered
				centeredVertically = (Mathf.Abs(npcViewportPosition.y - 0.35f) < 0.005f || view.scrollRect.verticalNormalizedPosition <= 0f || view.scrollRect.verticalNormalizedPosition >= 1f); //If within 0.5% we accept it as centered
				// The easing speeds up over time: the factor grows by about 2.8% per frame at 60
				// fps, starting from 2.5 and capped at 6.25, so long pans do not crawl.
				lerpFactor = Mathf.Min(6.25f, lerpFactor * (1 + 1.75f * Time.deltaTime));

				yield return null;

				// This is checked after the yield, so the callback fires one frame after the final
				// scroll step.
				if (centeredHorizontally && centeredVertically)
				{
					if (finishedCallback != null)
					{
						finishedCallback();
					}
					break;
				}
			}
		}

		public bool AreNPCsInteractable
		{
			get { return m_areNpcsInteractable; }
			set { m_areNpcsInteractable = value; }
		}

		public void UpdateCurrentLocation(string locationId)
		{
			CurrentLocationId = locationId;
		}

		public void StopRepositioning()
		{
			m_repositioning = false;
		}

		public void Touch()
		{
			m_repositioning = true;
		}

		/// <summary>
		/// While repositioning, each frame pushes crowded NPCs a little further apart.
		/// MakeSpaceAroundNpcInData keeps m_repositioning true once it is set, so the loop
		/// continues until it is cleared elsewhere.
		/// </summary>
		private void Update()
		{
			if (m_repositioning)
			{
				PlacematNpc npc = null;
				// After a drag, the dropped NPC is first given room, and then every other NPC is
				// spread out while the dropped one stays fixed. This way the player's chosen spot
				// is not moved.
				if (!string.IsNullOrEmpty(m_lastMovedNpcId) && m_placematNpcs.TryGetValue(m_lastMovedNpcId, out npc))
				{
					//first move the last moved npc away
					MakeSpaceAroundNpcInData(m_lastMovedNpcId);
					//next make all space around this guy:
					foreach (PlacematNpc placematNpc in m_placematNpcs.Values)
					{
						if (placematNpc.uniqueNpcId == m_lastMovedNpcId)
						{
							continue;
						}
						MakeSpaceAroundNpcInData(placematNpc.uniqueNpcId, m_lastMovedNpcId);
					}
					RepositionNpcs();
				}
				else if (m_repositioning)
				{
					//this only sorts the lannodex to make space between themselves:
					foreach (string uniqueNpcId in m_placematNpcs.Keys)
					{
						MakeSpaceAroundNpcInData(uniqueNpcId);
					}
					RepositionNpcs();
				}
				else
				{
					m_repositioning = false;
					if (!m_tempModelSet)
					{
						// Saving happens only when repositioning has settled, not on every frame.
						saveService.playerData.placematPositions = Model;
						saveService.Save();
					}
				}
			}
		}

		/// <summary>
		/// The PlacematModel for this Placemat.
		/// The Placemat listens for Model changes to reposition NPCs.
		/// Also, this is where the PlactematModel is generated if it cannot be read from playerData.
		/// </summary>
		/// <value>The model.</value>
		public PlacematModel Model
		{
			get
			{
				if (m_tempModelSet)
				{
					if (m_tempPlacematModel.npcs == null)
					{
						LogIt.Error(this, "null m_tempPlacematModel.npcs");
					}
					return m_tempPlacematModel;
				}
				if (saveService == null || saveService.playerData == null)
				{
					LogIt.Error(this, "null playerData.");
					return new PlacematModel();
				}
				// An empty or missing saved layout is regenerated from the unlocked NPCs.
				// Repositioning is stopped while the generated data is assigned and turned back on
				// by Touch, so the new NPCs get spread apart.
				if (saveService.playerData.placematPositions.npcs == null || saveService.playerData.placematPositions.npcs.Length <= 0)
				{
					StopRepositioning();
					LogIt.Error(this, "Unable to find PlacematPositions. Generating.");
					PlacematModel tmpPlacematModel;
					tmpPlacematModel.npcs = CreatePlacematModel();
					saveService.playerData.placematPositions = tmpPlacematModel;
					Touch();
				}
				// PlacematModel is a struct, so callers receive a copy. That copy still refers to
				// the same npcs array, which is why writes through Model.npcs[i] reach the saved
				// data.
				return saveService.playerData.placematPositions;
			}

			set
			{

				if (m_tempModelSet)
				{
					return;
				}

				ValidateModel(value);

				if (saveService == null || saveService.playerData == null)
				{
					LogIt.Error(this, "Cannot find playerData to set PlacematModel");
					return;
				}

				saveService.playerData.placematPositions = value;
				// Assigning a model immediately creates, moves and removes the scene NPCs to match
				// it.
				RepositionNpcs(saveService.playerData.placematPositions);
			}
		}

		public void SetTempPlacematModel(PlacematModel _placematModel)
		{
			if (_placematModel.npcs == null)
			{
				LogIt.Error(this, "null _placematModel.npcs");
			}
			m_tempPlacematModel = _placematModel;
			m_tempModelSet = true;
		}

		private NpcPlacematData[] CreatePlacematModel()
		{
			// Builds a default layout. Purchase-only NPCs start in the inventory. PapaMivilin gets a
			// fixed spot at (250, -500). Everyone else starts at a small non-zero vector, and the
			// crowding pass then spreads them out.
			HashSet<string> unlockedNpcs = m_mivilinDatabase.GetUnlockedNpcIds(saveService.playerData);
			if (unlockedNpcs == null || unlockedNpcs.Count <= 0)
			{
				LogIt.Error(this, "CreatePlacematModel could not GetUnlockedNpcIds");
				return new NpcPlacematData[0];
			}
			List<NpcPlacematData> npcPlacematDataList = new List<NpcPlacematData>();
			foreach (string npcId in unlockedNpcs)
			{
				if (string.IsNullOrEmpty(npcId))
				{
					LogIt.Error(this, "Received a null or empty npcId");
					continue;
				}
				MivilinData mivilinData;
				if (m_mivilinDatabase.TryGetData(npcId, out mivilinData))
				{
					Vector2 matPosition = VectorHelper.GetNonZeroVector2();
					var locationId = "villageLocation";
					if (mivilinData.mivilinUnlockType == UnlockType.PURCHASEONLY)
					{
						locationId = "INVENTORY";
					}
					if (npcId == "PapaMivilin")
					{
						matPosition = new Vector2(250, -500);
					}

					NpcPlacematData npcPlacematData = new NpcPlacematData(npcId, npcId, mivilinData.npcType == NpcType.MIVILIN, matPosition, locationId);
					npcPlacematDataList.Add(npcPlacematData);
				}
				else
				{
					LogIt.Error(this, "Unable to find mivilinData for " + npcId);
				}
			}

			if (npcPlacematDataList.Count <= 0)
			{
				LogIt.Error(this, "Unable to generate placemat data.");
			}
			return npcPlacematDataList.ToArray();
		}

		private void ValidateModel(PlacematModel model)
		{
			if (model.npcs != null)
			{
				for (int i = 0; i < model.npcs.Length; i++)
				{
					if (string.IsNullOrEmpty(model.npcs[i].npcId))
					{
						LogIt.Error("PlacematPresenter", "Recieved null or empty npcId in the model");
					}
				}
			}
		}

		private void RepositionNpcs(PlacematModel model)
		{
			// A model without NPCs clears the mat entirely rather than leaving stale objects
			// behind.
			if (model.npcs == null || model.npcs.Length <= 0)
			{
				RemoveAllNpcs();
				return;
			}
			for (int i = 0; i < model.npcs.Length; i++)
			{
				RepositionNpc(model.npcs[i]);
			}

			RepositionNonNPCs();

			// Removal runs after creation and positioning, because RepositionNpc may create NPCs
			// that the model places elsewhere. Those are destroyed here.
			RemoveUnlistedNpcs(model);

			ReorderTransforms();
		}

		public void ReorderTransforms()
		{
			if (m_placematNpcs == null)
			{
				return;
			}
			List<PlacematNpc> npcTransforms = new List<PlacematNpc>(m_placematNpcs.Values);
			// The NPCs are sorted, and then sibling indices are assigned in reverse. The first
			// element after sorting becomes the last sibling and is drawn on top.
			npcTransforms.Sort();
			for (int i = 0; i < npcTransforms.Count; i++)
			{
				npcTransforms[i].rectTransform.SetSiblingIndex(npcTransforms.Count - (i + 1));
				npcTransforms[i].BroadcastMessage("NormalizeScale", SendMessageOptions.DontRequireReceiver);
			}

			// A carried NPC is always moved to the front so it renders above everyone while
			// dragged.
			if (m_mivilinPickedUp)
			{
				for (int i = 0; i < npcTransforms.Count; i++)
				{
					if (npcTransforms[i].uniqueNpcId == m_lastMovedNpcId)
					{
						npcTransforms[i].rectTransform.SetAsLastSibling();
						return;
					}
				}
				LogIt.Error("PlacematPresenter", "Could not find " + m_lastMovedNpcId + " to put as the last sibling");
			}
		}

		private void RemoveUnlistedNpcs(PlacematModel model)
		{
			if (m_placematNpcs == null)
			{
				LogIt.Error(this, "null m_placematNpcs");
				return;
			}

			List<string> npcsToRemove = new List<string>();
			HashSet<string> npcsToKeep = new HashSet<string>();
			for (int i = 0; i < model.npcs.Length; i++)
			{
				// Only NPCs whose location equals CurrentLocationId are kept. Any instantiated NPC
				// missing from the model is also removed.
				if (model.npcs[i].location == "INVENTORY" || model.npcs[i].location != CurrentLocationId)
				{
					npcsToRemove.Add(model.npcs[i].uniqueNpcId);
				}
				else
				{
					npcsToKeep.Add(model.npcs[i].uniqueNpcId);
				}
			}

			//In addition, remove any npcs that aren't listed in the model.
			foreach (string uniqueNpcId in m_placematNpcs.Keys)
			{
				if (!npcsToKeep.Contains(uniqueNpcId))
				{
					npcsToRemove.Add(uniqueNpcId);
				}
			}

			for (int i = 0; i < npcsToRemove.Count; i++)
			{
				RemoveNpc(npcsToRemove[i]);
			}
		}

		private void RemoveNpc(string uniqueNpcId)
		{
			PlacematNpc npc = null;
			if (m_placematNpcs.TryGetValue(uniqueNpcId, out npc))
			{
				npc.PositionChanged -= HandleNpcPositionChanged;
				npc.NpcDroppedOntoPlacemat -= HandleNpcDropped;
				npc.NpcDropStarted -= HandleNpcDropStart;
				npc.NpcPickedUp -= HandleNpcPickedUp;

				Destroy(npc.gameObject);
				m_placematNpcs.Remove(uniqueNpcId);
			}
		}

		public void RemoveAllNpcs()
		{
			List<PlacematNpc> npcs = new List<PlacematNpc>(m_placematNpcs.Values);
			// The loop works on a copy of the values, so destroying the objects does not disturb
			// enumeration of the dictionary. The dictionary is cleared once at the end.
			for (int i = npcs.Count - 1; i >= 0; i--)
			{
				npcs[i].PositionChanged -= HandleNpcPositionChanged;
				npcs[i].NpcDroppedOntoPlacemat -= HandleNpcDropped;
				npcs[i].NpcDropStarted -= HandleNpcDropStart;
				npcs[i].NpcPickedUp -= HandleNpcPickedUp;

				Destroy(npcs[i].gameObject);
			}
			m_placematNpcs.Clear();
		}

		private void RepositionNpc(NpcPlacematData npcPlacematData)
		{
			if (m_placematNpcs == null)
			{
				LogIt.Error(this, "null m_placematNpcs");
				return;
			}

			// Older data may lack a uniqueNpcId. Falling back to npcId keeps one instance per
			// npcId in that case.
			if (string.IsNullOrEmpty(npcPlacematData.uniqueNpcId))
			{
				npcPlacematData.uniqueNpcId = npcPlacematData.npcId;
			}

			string npcId = npcPlacematData.uniqueNpcId;
			if (string.IsNullOrEmpty(npcId))
			{
				LogIt.Error("PlacematPresenter", "Cannot reposition a null or empty npcId");
				return;
			}

			PlacematNpc npc = null;
			if (m_placematNpcs.TryGetValue(npcId, out npc))
			{
				// An NPC that is being stored keeps its animated position instead of snapping back
				// to its model position.
				if (npc.IsGettingStored)
				{
					return;
				}

				Vector3 localPosition = npcPlacematData.matPosition;
				if (m_mivilinPickedUp && npcId == m_lastMovedNpcId)
				{
					// The carried NPC is pulled forward to z = -5. Every other NPC gets z = y /
					// 500, so lower NPCs sit nearer the camera. For example, y = -500 gives z =
					// -1.
					localPosition.z = -5;
				}
				else
				{
					localPosition.z = localPosition.y / 500f;
				}
				npc.transform.localPosition = localPosition;
			}
			else
			{
				// Golden gift boxes are never instantiated here, even if they are listed for this
				// location.
				if (m_mivilinDatabase.GetNpcType(npcPlacematData.npcId) != NpcType.GOLDENGIFTBOX)
				{
					CreateNewNpc(npcPlacematData);
				}
			}
		}

		private void RepositionNonNPCs()
		{
			IPlacematRepositionable[] repositionables = transform.GetComponentsInChildren<IPlacematRepositionable>();
			foreach (IPlacematRepositionable repositionable in repositionables)
			{
				Vector3 p = repositionable.transform.localPosition;
				p.z = p.y / 500;
				repositionable.transform.localPosition = p;
			}
		}

		private PlacematNpc CreateNewNpc(NpcPlacematData npcPlacematData)
		{
			if (npcPlacematData.location == "INVENTORY")
			{
				return null;
			}

			// NPCs with no location are assigned to the current one. The local copy is not updated
			// by this, so the comparison below still sees the empty location.
			if (string.IsNullOrEmpty(npcPlacematData.location))
			{
				SetNpcLocationInData(npcPlacematData.uniqueNpcId, CurrentLocationId, VectorHelper.GetNonZeroVector2());
			}

			if (npcPlacematData.location != CurrentLocationId)
			{
				return null;
			}


			PlacematNpc npc;
			// The current location holds at most 30 instantiated NPCs. Any extra NPC is sent to
			// the inventory in the data.
			if (GetNpcCountFromCurrentLocation() >= CollectionController.MAXSMURFSONLOCATION)
			{
				SetNpcLocationInData(npcPlacematData.uniqueNpcId, "INVENTORY", VectorHelper.GetNonZeroVector2());
				return null;
			}

			npc = Instantiate(view.placematNpcPrefab, view.npcsParent);
			npc.npcId = npcPlacematData.npcId;
			npc.uniqueNpcId = npcPlacematData.uniqueNpcId;
			npc.transform.localScale = Vector3.one;
			npc.transform.localPosition = npcPlacematData.matPosition;
			// Unsubscribing before subscribing guarantees each handler is attached exactly once.
			npc.PositionChanged -= HandleNpcPositionChanged;
			npc.PositionChanged += HandleNpcPositionChanged;
			npc.NpcDroppedOntoPlacemat -= HandleNpcDropped;
			npc.NpcDroppedOntoPlacemat += HandleNpcDropped;
			npc.NpcDropStarted -= HandleNpcDropStart;
			npc.NpcDropStarted += HandleNpcDropStart;
			npc.NpcPickedUp -= HandleNpcPickedUp;
			npc.NpcPickedUp += HandleNpcPickedUp;
			npc.scalerParent = scaler;
			npc.isMissionGiver = false;
			npc.pickUpEnabled = AreNPCsInteractable;
			m_placematNpcs.Add(npcPlacematData.uniqueNpcId, npc);
			ReorderTransforms();

			return npc;
		}

		/// <summary>
		/// Sets the location of the given npcId in the PlacematModel.
		/// </summary>
		/// <returns>The npc location in data.</returns>
		/// <param name="uniqueNpcId">Unique npc identifier.</param>
		/// <param name="location">Location.</param>
		/// <param name="anchoredPosVector2">Anchored position vector2.</param>
		public void SetNpcLocationInData(string uniqueNpcId, string location, Vector2 anchoredPosVector2)
		{
			PlacematNpc[] placematNpcs = GetPlacematNpcs();
			if (placematNpcs == null)
			{
				LogIt.Error(this, "null placematNpcs");
				return;
			}
			for (int i = 0; i < Model.npcs.Length; i++)
			{
				if (Model.npcs[i].uniqueNpcId == uniqueNpcId)
				{
					// An NPC carrying a coin bag has it tapped before it moves, so the pending
					// coins are collected.
					if (Model.npcs[i].HasCoinBag)
					{
						for (int placematNpcCounter = 0; placematNpcCounter < placematNpcs.Length; placematNpcCounter++)
						{
							if (placematNpcs[placematNpcCounter].uniqueNpcId == uniqueNpcId)
							{
								GameObject npcObject = placematNpcs[placematNpcCounter].gameObject;
								if (npcObject == null)
								{
									LogIt.Error(this, "null npcObject for npcId " + uniqueNpcId);
								}
								else
								{
									CoinBag npcCoinBag = npcObject.GetComponentInChildren<CoinBag>();
									if (npcCoinBag == null)
									{
										LogIt.Error(this, "null npcCoinBag for npcId " + uniqueNpcId);
									}
									else
									{
										npcCoinBag.CallTapEvent();
									}
								}
							}
						}
					}
					Model.npcs[i].location = location;
					Model.npcs[i].matPosition = anchoredPosVector2;
					if (!m_tempModelSet)
					{
						saveService.playerData.placematPositions = Model;													// Updating placemat data to save data
						saveService.Save();
					}
					// Sending an NPC to the inventory also destroys its scene object. Moves to
					// other locations are left for RemoveUnlistedNpcs.
					if (location == "INVENTORY")
					{
						RemoveNpc(uniqueNpcId);
					}
					return;
				}
			}
			LogIt.Error("PlacematPresenter", "Unable to find npcId " + uniqueNpcId);
		}

		/// <summary>
		/// The UnityEvent listener to be invoked when one of the NPCs on the placemat is picked up.
		/// </summary>
		/// <param name="npcId">Npc identifier.</param>
		private void HandleNpcPickedUp(string npcId)
		{
			// The pick-up sound plays only on the first pick-up event, not on repeated ones during
			// the same carry.
			if (!m_mivilinPickedUp && m_sfxNpcPickedUp != null)
			{
				AudioManager.instance.PlaySoundEffect(m_sfxNpcPickedUp);
			}

			m_repositioning = false;
			m_mivilinPickedUp = true;
			NpcPickedUp?.Invoke();
		}

		/// <summary>
		/// The Unity Event callback to be invoked when the NPC which was just picked up on the placemat, has been dropped within the placemat.
		/// </summary>
		/// <param name="uniqueNpcId">Npc identifier.</param>
		private void HandleNpcDropped(string uniqueNpcId)
		{
			// The dropped NPC becomes the anchor for the next crowding pass, which starts on the
			// next Update.
			m_lastMovedNpcId = uniqueNpcId;
			m_mivilinPickedUp = false;
			m_repositioning = true;
		}

		/// <summary>
		/// The event handler for the NPC drop start event.
		/// Here we do the audio for the event for both pickup and drop.
		/// </summary>
		/// <param name="placematNpc">Placemat npc.</param>
		private void HandleNpcDropStart(PlacematNpc placematNpc)
		{
			// This runs before HandleNpcDropped clears m_mivilinPickedUp. At that point a true flag
			// means a real drop; a false flag means a drop with no tracked pick-up, which gets the
			// pick-up sound instead.
			if (m_mivilinPickedUp)
			{
				if (m_sfxNpcDropped != null)
				{
					AudioManager.instance.PlaySoundEffect(m_sfxNpcDropped);
				}
			}
			else
			{
				if (m_sfxNpcPickedUp != null)
				{
					AudioManager.instance.PlaySoundEffect(m_sfxNpcPickedUp);
				}
			}

			NpcDropped?.Invoke(placematNpc);
		}

		/// <summary>
		/// The UnityEvent listener to be invoked when one of the NPCs on the placemat is dropping into a new position.
		/// </summary>
		/// <param name="movedNpc">Placemat npc.</param>
		private void HandleNpcPositionChanged(PlacematNpc movedNpc)
		{
			m_lastMovedNpcId = movedNpc.uniqueNpcId;
			// The new position is written to the data and then re-applied from it, so clamping and
			// z ordering take effect immediately.
			SetNpcPositionInData(movedNpc.uniqueNpcId, movedNpc.rectTransform.anchoredPosition);
			RepositionNpcs();
		}

		/// <summary>
		/// Sets the npc position in the data.
		/// </summary>
		/// <param name="uniqueNpcId">Npc identifier.</param>
		/// <param name="anchoredPosition">Anchored position.</param>
		private void SetNpcPositionInData(string uniqueNpcId, Vector2 anchoredPosition)
		{
			for (int i = 0; i < Model.npcs.Length; i++)
			{
				if (Model.npcs[i].uniqueNpcId == uniqueNpcId)
				{
					anchoredPosition = ClampToPlacemat(anchoredPosition);

					if (VectorHelper.HasNaN(anchoredPosition))
					{
						LogIt.Error("PlacematPresenter", "NaN in anchoredPosition");
						// A NaN position would corrupt the layout and the save, so it is replaced
						// with the origin.
						anchoredPosition = Vector2.zero;
					}

					Model.npcs[i].matPosition = anchoredPosition;
					return;
				}
			}
			LogIt.Error("PlacematPresenter", "Unable to find npcId " + uniqueNpcId);
		}

		private Vector2 ClampToPlacemat(Vector2 anchoredPosition)
		{
			anchoredPosition.x = Mathf.Clamp(anchoredPosition.x, m_leftBoundary.anchoredPosition.x, m_rightBoundary.anchoredPosition.x);
			anchoredPosition.y = Mathf.Clamp(anchoredPosition.y, m_bottomBoundary.anchoredPosition.y, m_topBoundary.anchoredPosition.y);

			return anchoredPosition;
		}

		/// <summary>
		/// Pushes every NPC inside the root's ellipse toward a point just outside it. When
		/// stationaryNpcId is given, that NPC is never moved.
		/// </summary>
		private void MakeSpaceAroundNpcInData(string rootNpcId, string stationaryNpcId = null)
		{
			bool changed = false;
			Vector2? rootMatPosition = null;
			for (int i = 0; i < Model.npcs.Length; i++)
			{
				if (Model.npcs[i].uniqueNpcId == rootNpcId)
				{
					rootMatPosition = Model.npcs[i].matPosition;
					break;
				}
			}
			if (!rootMatPosition.HasValue)
			{
				LogIt.Garth(this, "Model.npcs.Length: " + (Model.npcs == null ? "null" : Model.npcs.Length.ToString()));
				return;
			}

			Vector2 rootNpcCenter = rootMatPosition.Value;
			for (int i = 0; i < Model.npcs.Length; i++)
			{
				if (Model.npcs[i].location == "INVENTORY")
				{
					continue;
				}
				if (Model.npcs[i].uniqueNpcId == rootNpcId || !string.IsNullOrEmpty(stationaryNpcId) && stationaryNpcId == Model.npcs[i].uniqueNpcId)
				{
					continue;
				}
				Vector2 npcMatPos = Model.npcs[i].matPosition;
				float ellipseParameter = EllipseParameter(npcMatPos, rootNpcCenter);
				if (ellipseParameter < 1)
				{
					//newMatPosition: For m_matPosition to exist outside the ellipse
					Vector2 outwards = Model.npcs[i].matPosition - rootNpcCenter;
					if (outwards == Vector2.zero)
					{
						outwards = VectorHelper.GetNonZeroVector2();
					}
					// Vector2.Angle is unsigned (0 to 180 degrees). This is enough here because
					// only squared sine and cosine are used.
					float angle = Vector2.Angle(Vector2.right, outwards);        //east is zero
					float angleRadians = angle * Mathf.Deg2Rad;
					float cosConstant = Mathf.Cos(angleRadians) / m_placematForbiddenEllipseMajorAxis; cosConstant *= cosConstant;
					float sinConstant = Mathf.Sin(angleRadians) / m_placematForbiddenEllipseMinorAxis; sinConstant *= sinConstant;
					float sumOfSquares = cosConstant + sinConstant;
					// This is the ellipse radius in the outward direction. Pointing east gives
					// 225, and pointing straight up gives 165. Scaling by 1.25 puts the target at
					// 281.25 or 206.25 units from the root.
					float axesProduct = Mathf.Sqrt(1 / sumOfSquares);
					Vector2 idealEllipsePoint = rootNpcCenter + 1.25f * axesProduct * outwards.normalized;
					//If the current point is not an equilibrium, we will lerp it towards the ideal point to create movement.
					Vector2 newMatPosition = Vector2.Lerp(Model.npcs[i].matPosition, idealEllipsePoint, lerpConstant * Time.deltaTime);
					newMatPosition = ClampToPlacemat(newMatPosition);

					//Artificially increase the y delta to 0.25f in order to have the character drop off the trunk of the other character
					float npcAboveDelta = rootNpcCenter.y - newMatPosition.y;
					// An NPC almost level with the root, within 0.1 units, is nudged 0.25 units
					// further up or down. This keeps the two from sharing a draw depth.
					if (0 <= npcAboveDelta && npcAboveDelta < 0.1f)
					{
						newMatPosition.y = newMatPosition.y - 0.25f;
					}
					else if (-0.1f <= npcAboveDelta && npcAboveDelta <= 0)
					{
						newMatPosition.y = newMatPosition.y + 0.25f;
					}

					float sqrDeltaMatPosition = (newMatPosition - npcMatPos).sqrMagnitude;
					//Use a value of 0.1 to make the lannodex spread out much more
					if (sqrDeltaMatPosition > 0.1f)
					{
						if (VectorHelper.HasNaN(newMatPosition))
						{
							LogIt.Error("PlacematPresenter", "NaN in newMatPosition");
							newMatPosition = Vector2.zero;
						}

						Model.npcs[i].matPosition = newMatPosition;
						changed = true;
					}
				}
			}

			// This method can set the flag but never clears it, so one pass that finds nothing to
			// move does not stop repositioning.
			m_repositioning = (m_repositioning) ? true : changed;
		}

		/// <summary>
		/// A type of function that takes an input any cartesian point (x,y) and returns a value which indicates how close to a given ellipse that point is.
		/// If the value is 1, the point is on the given ellipse.
		/// If that value is more than 1, the point is not on the given ellipse, but is outside of it.
		/// If that value is less than 1, the point is not on the given ellipse, but is inside it.
		/// </summary>
		/// <returns>The parameter.</returns>
		/// <param name="testPoint">Test point.</param>
		/// <param name="center">Center.</param>
		private float EllipseParameter(Vector2 testPoint, Vector2 center)
		{
			// The value is 1 on the ellipse boundary, below 1 inside it and above 1 outside it.
			// For example, an offset of (112.5, 0) gives 0.25, and an offset of (225, 165) gives
			// 2.
			return (testPoint.x - center.x) * (testPoint.x - center.x) / (m_placematForbiddenEllipseMajorAxis * m_placematForbiddenEllipseMajorAxis) +
			(testPoint.y - center.y) * (testPoint.y - center.y) / (m_placematForbiddenEllipseMinorAxis * m_placematForbiddenEllipseMinorAxis);
		}

		public void RepositionNpcs()
		{
			RepositionNpcs(Model);
		}

		public void RepositionAfterPlacing(string placedNpcId)
		{
			m_repositioning = true;
			m_mivilinPickedUp = false;
			RepositionNpcs();
		}

		private void OnDestroy()
		{
			if (saveService != null && !m_tempModelSet)
			{
				// Saving again on destroy and on quit ensures a drag that ended without settling
				// is still persisted.
				saveService.playerData.placematPositions = Model;                                                               // Updating placemat data to save data
				saveService.Save();
			}
		}

		private void OnApplicationQuit()
		{
			if (saveService != null && !m_tempModelSet)
			{
				saveService.playerData.placematPositions = Model;                                                               // Updating placemat data to save data
				saveService.Save();
			}
		}

		public PlacematNpc[] GetPlacematNpcs()
		{
			if (m_placematNpcs == null)
			{
				LogIt.Error(this, "null m_placematNpcs");
				return null;
			}
			return m_placematNpcs.Values.ToArray();
		}
	}
}

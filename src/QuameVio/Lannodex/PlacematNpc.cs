using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// A character on the placemat that the player can pick up and drag. A drag reports the pick-up,
	/// every move, then the start of the drop and the drop. Characters sort by height: the lower one
	/// comes first and is drawn in front. It shows its animated character, which tilts while carried.
	/// </summary>
	public class PlacematNpc : MonoBehaviour, IComparable<PlacematNpc>, IPointerDownHandler, IDragHandler, IPointerUpHandler
	{
		public static PlacematPresenter placemat;

		[SerializeField]
		private Transform m_giftPlacement;

		[SerializeField]
		private GameObject m_missionGiverMarker;

		private bool m_pickUpEnabled;
		private bool m_dragging;
		private CollectNpcAnimController m_character;

		public event Action<PlacematNpc> PositionChanged;

		public event Action<string> NpcDroppedOntoPlacemat;

		public event Action<PlacematNpc> NpcDropStarted;

		public event Action<string> NpcPickedUp;

		public string npcId { get; set; }

		public string uniqueNpcId { get; set; }

		public bool isMissionGiver
		{
			get { return m_missionGiverMarker.activeSelf; }
			set { m_missionGiverMarker.SetActive(value); }
		}

		public bool pickUpEnabled
		{
			set { m_pickUpEnabled = value; }
		}

		/// <summary>The zoomed parent: a drag on screen moves the character by the drag over its scale.</summary>
		public RectTransform scalerParent { get; set; }

		public RectTransform rectTransform
		{
			get { return (RectTransform)transform; }
		}

		/// <summary>True while the character animates into the inventory.</summary>
		public bool IsGettingStored { get; set; }

		public Transform GiftPlacement
		{
			get { return m_giftPlacement; }
		}

		/// <summary>The animated character, once loaded.</summary>
		public CollectNpcAnimController character
		{
			get { return m_character; }
		}

		private void Start()
		{
			CollectionNpcAnimationData? animData = MivilinDatabase.Instance.GetAnimData(npcId);
			if (animData.HasValue)
			{
				new CollectionNpcAnimationLoader(this).GetAnimInstance(npcId, animData.Value, loaded => m_character = loaded, transform);
			}
		}

		public int CompareTo(PlacematNpc other)
		{
			return rectTransform.anchoredPosition.y.CompareTo(other.rectTransform.anchoredPosition.y);
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			if (!m_pickUpEnabled || IsGettingStored)
			{
				return;
			}
			m_dragging = true;
			if (m_character != null)
			{
				m_character.pickedUp = true;
			}
			NpcPickedUp?.Invoke(uniqueNpcId);
		}

		public void OnDrag(PointerEventData eventData)
		{
			if (!m_dragging)
			{
				return;
			}
			float scale = scalerParent != null && scalerParent.localScale.x != 0f ? scalerParent.localScale.x : 1f;
			rectTransform.anchoredPosition += eventData.delta / scale;
			PositionChanged?.Invoke(this);
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			if (!m_dragging)
			{
				return;
			}
			m_dragging = false;
			if (m_character != null)
			{
				m_character.pickedUp = false;
			}
			NpcDropStarted?.Invoke(this);
			NpcDroppedOntoPlacemat?.Invoke(uniqueNpcId);
		}
	}
}

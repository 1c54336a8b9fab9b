using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// A character on the placemat that the player can pick up and drag. A drag reports the pick-up,
	/// every move, then the start of the drop and the drop. Characters sort by height: the lower one
	/// comes first and is drawn in front.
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
			NpcDropStarted?.Invoke(this);
			NpcDroppedOntoPlacemat?.Invoke(uniqueNpcId);
		}
	}
}

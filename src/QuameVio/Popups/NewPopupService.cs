using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.Popups
{
	/// <summary>
	/// The scene's popup service. A popup is made once from the prefab of its key, under the attach
	/// point, and reused. One popup is active: opening another closes it, or (front of the queue)
	/// sends it back to wait in the queue. When the active one has closed and nothing is moving, the
	/// next in the queue opens. A closed popup is hidden when its outro ends.
	/// </summary>
	public class NewPopupService : MonoBehaviour, IPopupService
	{
		public static NewPopupService Instance { get; private set; }

		[SerializeField]
		private GameObject[] m_popupPrefabs = new GameObject[0];

		[SerializeField]
		private Transform m_attachPoint;

		private readonly Dictionary<string, GameObject> m_popups = new Dictionary<string, GameObject>();
		private readonly List<IPopup> m_queue = new List<IPopup>();
		private readonly List<IPopup> m_closing = new List<IPopup>();
		private int m_closedFrame = -1;

		public IPopup activePopup { get; private set; }

		public bool isTransitioning
		{
			get
			{
				if (activePopup != null && activePopup.isTransitioning)
				{
					return true;
				}
				return m_closing.Exists(popup => popup.isTransitioning);
			}
		}

		public Transform attachPoint
		{
			get { return m_attachPoint != null ? m_attachPoint : transform; }
		}

		private void Awake()
		{
			Instance = this;
		}

		private void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
		}

		public T GetPopup<T>(string key) where T : class
		{
			GameObject popup;
			if (!m_popups.TryGetValue(key, out popup) || popup == null)
			{
				GameObject prefab = System.Array.Find(m_popupPrefabs, p => p != null && p.name == key);
				if (prefab == null)
				{
					LogIt.Error(this, "No popup prefab named " + key);
					return null;
				}
				popup = Instantiate(prefab, attachPoint);
				popup.name = key;
				popup.SetActive(false);
				m_popups[key] = popup;
			}
			return popup.GetComponent<T>();
		}

		public void OpenAndCloseOthers(IPopup popup)
		{
			if (activePopup != null && activePopup != popup)
			{
				ClosePopup(activePopup);
			}
			m_queue.Remove(popup);
			Open(popup);
		}

		/// <summary>Opens the popup now; the one on screen steps back to the front of the queue and comes back when this one closes.</summary>
		public void OpenAndGoToFrontOfQueue(IPopup popup)
		{
			if (activePopup == popup)
			{
				return;
			}
			m_queue.Remove(popup);
			IPopup interrupted = activePopup;
			if (interrupted != null)
			{
				ClosePopup(interrupted);
				m_queue.Insert(0, interrupted);
			}
			Open(popup);
		}

		public void ClosePopup(IPopup popup)
		{
			m_queue.Remove(popup);
			if (activePopup == popup)
			{
				activePopup = null;
			}
			if (popup.isOn)
			{
				popup.isOn = false;
				m_closing.Add(popup);
				m_closedFrame = Time.frameCount;
			}
		}

		public void CloseAllPopups()
		{
			m_queue.Clear();
			if (activePopup != null)
			{
				ClosePopup(activePopup);
			}
		}

		private void Open(IPopup popup)
		{
			m_closing.Remove(popup);
			activePopup = popup;
			popup.gameObjectActive = true;
			popup.isOn = true;
		}

		private void Update()
		{
			// A popup closed in this frame starts its outro in the next one.
			if (m_closedFrame == Time.frameCount)
			{
				return;
			}
			for (int i = m_closing.Count - 1; i >= 0; i--)
			{
				IPopup popup = m_closing[i];
				if (!popup.isTransitioning)
				{
					m_closing.RemoveAt(i);
					if (!popup.isOn)
					{
						popup.gameObjectActive = false;
					}
				}
			}
			if (activePopup == null && m_queue.Count > 0 && !isTransitioning)
			{
				IPopup next = m_queue[0];
				m_queue.RemoveAt(0);
				Open(next);
			}
		}
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// The common life of a bubble: it is spawned from the pool, placed, maybe locked, then popped or
	/// dropped once, with its events raised in that order, and goes back to the pool when its end
	/// event has been handled. Its save data maps keys to properties (KeyAndPropertyNameMapping),
	/// which subclasses extend.
	/// </summary>
	public abstract class BaseBubble : MonoBehaviour, IBubble
	{
		/// <summary>How long the pop animation lasts.</summary>
		protected const float POP_ANIMATION_SECONDS = 0.2f;
		/// <summary>How long a dropped bubble falls before it pops.</summary>
		protected const float DROP_FALL_SECONDS = 0.6f;

		[SerializeField]
		protected Transform artPlacement;

		[SerializeField]
		protected AudioClip popSfx;

		[SerializeField]
		private Collider2D m_collider;

		/// <summary>Off for obstacles that can only be dropped.</summary>
		[SerializeField]
		private bool m_isPoppable = true;

		/// <summary>An anchor holds up the bubbles hanging from it, as the top row does.</summary>
		[SerializeField]
		private bool m_isAnchor = false;

		protected PopCondition m_wasPoppedBy;

		private GameObject m_artPrefab;
		private int m_lockCount;
		private int m_layer;
		private BubbleColorMask m_bubbleColorMask;
		private Coroutine m_dropRoutine;

		public event Action<IBubble> ActivateEvent;
		public event Action<IBubble> PopScheduledEvent;
		public event Action<IBubble> PopEvent;
		public event Action<IBubble> PopEndEvent;
		public event Action<IBubble> DropEvent;
		public event Action<IBubble> DropEndEvent;
		public event Action<IBubble> LockEvent;
		public event Action<IBubble> UnlockEvent;

		public IBoard board { get; set; }
		public int bubbleType { get; set; }
		public int col { get; set; } = -1;
		public int row { get; set; } = -1;

		public virtual int layer
		{
			get { return m_layer; }
			protected set { m_layer = value; }
		}

		public VectorHex Position
		{
			get { return VectorHex.FromColumnRowCoordinates(col, row); }
		}

		public GameObject bubbleArt { get; private set; }

		public Collider2D collider2d
		{
			get { return m_collider; }
		}

		public virtual BubbleColorMask bubbleColorMask
		{
			get { return m_bubbleColorMask; }
			set { m_bubbleColorMask = value; }
		}

		public PopCondition wasPoppedBy
		{
			get { return m_wasPoppedBy; }
			set { m_wasPoppedBy = value; }
		}

		public bool isPopped { get; private set; }
		public bool isDropped { get; private set; }
		public bool isScheduledToPop { get; private set; }

		/// <summary>False for obstacles, while a lock is held, and once popped or dropped.</summary>
		public virtual bool isPoppable
		{
			get { return m_isPoppable && m_lockCount == 0 && !isPopped && !isDropped; }
		}

		public bool isAnchor
		{
			get { return m_isAnchor; }
		}

		/// <summary>Called by the pool each time the bubble is taken from it.</summary>
		public virtual void OnSpawn()
		{
			col = -1;
			row = -1;
			isPopped = false;
			isDropped = false;
			isScheduledToPop = false;
			m_lockCount = 0;
			m_wasPoppedBy = PopCondition.None;
			m_dropRoutine = null;
			if (m_collider != null)
			{
				m_collider.enabled = true;
			}
			if (bubbleArt != null)
			{
				bubbleArt.SetActive(true);
			}
		}

		/// <summary>Called by the pool when the bubble goes back to it: nothing is left running or listening.</summary>
		public virtual void OnDespawn()
		{
			StopAllCoroutines();
			board = null;
			ActivateEvent = null;
			PopScheduledEvent = null;
			PopEvent = null;
			PopEndEvent = null;
			DropEvent = null;
			DropEndEvent = null;
			LockEvent = null;
			UnlockEvent = null;
		}

		/// <summary>Shows the art made from the prefab under the parent; the art already shown is kept when it is the same.</summary>
		protected virtual void SetArt(GameObject artPrefab, Transform parent)
		{
			if (bubbleArt != null && m_artPrefab == artPrefab)
			{
				bubbleArt.SetActive(true);
				return;
			}
			if (bubbleArt != null)
			{
				PoolManager.PoolObject(bubbleArt);
				bubbleArt = null;
			}
			m_artPrefab = artPrefab;
			if (artPrefab == null)
			{
				return;
			}
			bubbleArt = PoolManager.GetInstance(artPrefab);
			bubbleArt.transform.SetParent(parent != null ? parent : transform, false);
			bubbleArt.transform.localPosition = Vector3.zero;
		}

		public virtual void Activate()
		{
			if (ActivateEvent != null)
			{
				ActivateEvent(this);
			}
		}

		public virtual void SchedulePop(float delay, bool propagate = false)
		{
			if (isScheduledToPop || isPopped || isDropped)
			{
				return;
			}
			isScheduledToPop = true;
			if (PopScheduledEvent != null)
			{
				PopScheduledEvent(this);
			}
			StartCoroutine(SchedulePopRoutine(delay, propagate));
		}

		private IEnumerator SchedulePopRoutine(float delay, bool propagate)
		{
			yield return new WaitForSeconds(delay);
			if (isPopped || isDropped)
			{
				yield break;
			}
			if (propagate)
			{
				Activate();
			}
			Pop();
		}

		/// <summary>Pops once, locked or not: PopEvent now, PopEndEvent when the pop sequence is over.</summary>
		public virtual void Pop()
		{
			if (isPopped || isDropped)
			{
				return;
			}
			isPopped = true;
			isScheduledToPop = false;
			if (PopEvent != null)
			{
				PopEvent(this);
			}
			StartCoroutine(PopRoutine());
		}

		private IEnumerator PopRoutine()
		{
			yield return StartCoroutine(PopSequenceRoutine());
			if (PopEndEvent != null)
			{
				PopEndEvent(this);
			}
		}

		/// <summary>Pops a bubble that is falling where it is, which ends its drop.</summary>
		public void PopIgnoreDrop()
		{
			if (!isDropped)
			{
				Pop();
				return;
			}
			if (isPopped)
			{
				return;
			}
			isPopped = true;
			if (m_dropRoutine != null)
			{
				StopCoroutine(m_dropRoutine);
			}
			StartCoroutine(PopInsteadOfDropRoutine());
		}

		private IEnumerator PopInsteadOfDropRoutine()
		{
			yield return StartCoroutine(PopSequenceRoutine());
			DispatchDropEndEvent();
		}

		/// <summary>Drops once: DropEvent now, DropEndEvent when the bubble has fallen and popped.</summary>
		public virtual void Drop()
		{
			if (isDropped || isPopped)
			{
				return;
			}
			isDropped = true;
			isScheduledToPop = false;
			if (DropEvent != null)
			{
				DropEvent(this);
			}
			m_dropRoutine = StartCoroutine(DropSequenceRoutine());
		}

		protected virtual IEnumerator PopSequenceRoutine()
		{
			if (m_collider != null)
			{
				m_collider.enabled = false;
			}
			yield return StartCoroutine(PopAnimationSequence());
			if (bubbleArt != null)
			{
				bubbleArt.SetActive(false);
			}
		}

		protected virtual IEnumerator PopAnimationSequence()
		{
			PlayPopSfx();
			if (bubbleArt != null)
			{
				Animator artAnimator = bubbleArt.GetComponent<Animator>();
				if (artAnimator != null)
				{
					artAnimator.SetTrigger("Pop");
				}
			}
			yield return new WaitForSeconds(POP_ANIMATION_SECONDS);
		}

		/// <summary>Falls under gravity, then pops where it is, then tells that the drop has ended.</summary>
		protected virtual IEnumerator DropSequenceRoutine()
		{
			if (m_collider != null)
			{
				m_collider.enabled = false;
			}
			float speed = 0f;
			for (float elapsed = 0f; elapsed < DROP_FALL_SECONDS; elapsed += Time.deltaTime)
			{
				speed += Physics2D.gravity.y * Time.deltaTime;
				transform.position += new Vector3(0f, speed * Time.deltaTime, 0f);
				yield return null;
			}
			yield return StartCoroutine(PopSequenceRoutine());
			DispatchDropEndEvent();
		}

		protected void DispatchDropEndEvent()
		{
			if (DropEndEvent != null)
			{
				DropEndEvent(this);
			}
		}

		protected void PlayPopSfx()
		{
			if (popSfx != null)
			{
				AudioManager.instance.PlaySoundEffect(popSfx);
			}
		}

		/// <summary>True when the bubble is inside the main camera's view.</summary>
		protected bool IsOnScreen(IBubble bubble)
		{
			if (Camera.main == null)
			{
				return false;
			}
			Vector3 viewport = Camera.main.WorldToViewportPoint(bubble.gameObject.transform.position);
			return viewport.x >= 0f && viewport.x <= 1f && viewport.y >= 0f && viewport.y <= 1f;
		}

		/// <summary>Once the bubble is on screen, its art is drawn.</summary>
		protected void HandleOnScreenEnter()
		{
			if (bubbleArt == null || !IsOnScreen(this))
			{
				return;
			}
			foreach (Renderer artRenderer in bubbleArt.GetComponentsInChildren<Renderer>(true))
			{
				artRenderer.enabled = true;
			}
		}

		public void AddLock()
		{
			m_lockCount++;
		}

		public void RemoveLock()
		{
			m_lockCount = Mathf.Max(0, m_lockCount - 1);
		}

		/// <summary>The board counts as busy (popping) until UnlockBoard; an unlock without a lock does no harm.</summary>
		protected void LockBoard()
		{
			if (LockEvent != null)
			{
				LockEvent(this);
			}
		}

		protected void UnlockBoard()
		{
			if (UnlockEvent != null)
			{
				UnlockEvent(this);
			}
		}

		/// <summary>Save-data key to the name of the property it holds.</summary>
		protected virtual Dictionary<string, string> KeyAndPropertyNameMapping()
		{
			return new Dictionary<string, string>
			{
				{ "col", PropertyHelper<BaseBubble>.GetProperty(x => x.col).Name },
				{ "row", PropertyHelper<BaseBubble>.GetProperty(x => x.row).Name },
			};
		}

		public virtual void Load(Dictionary<string, object> data)
		{
			foreach (KeyValuePair<string, string> pair in KeyAndPropertyNameMapping())
			{
				object value;
				if (data.TryGetValue(pair.Key, out value) && value != null)
				{
					PropertyInfo property = GetType().GetProperty(pair.Value);
					property.SetValue(this, ConvertValue(value, property.PropertyType));
				}
			}
		}

		public virtual Dictionary<string, object> GetSaveData()
		{
			var data = new Dictionary<string, object>();
			foreach (KeyValuePair<string, string> pair in KeyAndPropertyNameMapping())
			{
				object value = GetType().GetProperty(pair.Value).GetValue(this);
				data[pair.Key] = value is Enum ? Convert.ToInt32(value) : value;
			}
			return data;
		}

		private static object ConvertValue(object value, Type type)
		{
			if (type.IsEnum)
			{
				return value is string ? Enum.Parse(type, (string)value) : Enum.ToObject(type, Convert.ToInt64(value));
			}
			return Convert.ChangeType(value, type);
		}
	}
}

using System;
using System.Collections;
using QuameVio.Popups;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// A popup whose intro and outro play through its animator's "isOn" bool. Turning it on starts the
	/// intro, turning it off starts the outro; each lasts m_transitionDuration, and the outro's end is
	/// announced through OutroEndEvent.
	/// </summary>
	public class AnimatorPopup : MonoBehaviour, IPopup
	{
		[SerializeField]
		private Animator m_animator;

		[SerializeField]
		private float m_transitionDuration = 0.25f;

		private bool m_isOn;
		private bool m_interactable = true;
		private Coroutine m_transition;
		private int m_changedFrame = -1;

		public event Action<IPopup> OutroEndEvent;

		public bool isTransitioningIn { get; private set; }

		public bool isTransitioningOut { get; private set; }

		/// <summary>The animator takes up a change of isOn in the next frame: until then the popup is not transitioning.</summary>
		public bool isTransitioning
		{
			get { return (isTransitioningIn || isTransitioningOut) && Time.frameCount != m_changedFrame; }
		}

		public bool isOn
		{
			get { return m_isOn; }
			set
			{
				if (m_isOn == value)
				{
					return;
				}
				m_isOn = value;
				m_changedFrame = Time.frameCount;
				if (m_animator != null)
				{
					m_animator.SetBool("isOn", value);
				}
				if (m_transition != null)
				{
					StopCoroutine(m_transition);
				}
				isTransitioningIn = false;
				isTransitioningOut = false;
				m_transition = StartCoroutine(value ? Intro() : Outro());
			}
		}

		public bool gameObjectActive
		{
			get { return gameObject.activeSelf; }
			set { gameObject.SetActive(value); }
		}

		/// <summary>Whether the popup's buttons take clicks.</summary>
		public bool interactable
		{
			get { return m_interactable; }
			set
			{
				m_interactable = value;
				gameObject.SetButtonsInteractable(value);
			}
		}

		private IEnumerator Intro()
		{
			isTransitioningIn = true;
			OnIntroStart();
			yield return new WaitForSeconds(m_transitionDuration);
			isTransitioningIn = false;
			m_transition = null;
			OnIntroEnd();
		}

		private IEnumerator Outro()
		{
			isTransitioningOut = true;
			OnOutroStart();
			yield return new WaitForSeconds(m_transitionDuration);
			isTransitioningOut = false;
			m_transition = null;
			OnOutroEnd();
		}

		protected virtual void OnEnable()
		{
		}

		protected virtual void OnDisable()
		{
			isTransitioningIn = false;
			isTransitioningOut = false;
			m_transition = null;
		}

		protected virtual void Update()
		{
		}

		protected virtual void OnIntroStart()
		{
		}

		protected virtual void OnIntroEnd()
		{
		}

		protected virtual void OnOutroStart()
		{
		}

		protected virtual void OnOutroEnd()
		{
			if (OutroEndEvent != null)
			{
				OutroEndEvent(this);
			}
		}

		/// <summary>Drops every subscriber, so a reused popup calls none of its last owner's handlers.</summary>
		public virtual void ClearListeners()
		{
			OutroEndEvent = null;
		}
	}
}

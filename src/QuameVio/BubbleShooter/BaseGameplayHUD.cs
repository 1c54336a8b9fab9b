using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// The HUD over a level: it is set up for its shooter, then bound to it. It shows while on
	/// (its animator's "isOn"), takes clicks while interactable, and its pause button asks to pause.
	/// </summary>
	public abstract class BaseGameplayHUD : MonoBehaviour
	{
		[SerializeField]
		protected Button pauseButton;

		[SerializeField]
		private Animator m_animator;

		private bool m_isOn;
		private bool m_interactable = true;

		public event Action PauseClickedEvent;

		protected BubbleShooter bubbleShooter { get; set; }

		public bool isOn
		{
			get { return m_isOn; }
			set
			{
				m_isOn = value;
				if (m_animator != null)
				{
					m_animator.SetBool("isOn", value);
				}
			}
		}

		public bool interactable
		{
			get { return m_interactable; }
			set
			{
				m_interactable = value;
				gameObject.SetButtonsInteractable(value);
			}
		}

		public virtual void Init(BubbleShooter bubbleShooter)
		{
			this.bubbleShooter = bubbleShooter;
			Setup();
			Bind();
		}

		protected virtual void Setup()
		{
		}

		protected virtual void Bind()
		{
			pauseButton.onClick.AddListener(OnPauseClicked);
		}

		protected virtual void UnBind()
		{
			pauseButton.onClick.RemoveListener(OnPauseClicked);
		}

		private void OnPauseClicked()
		{
			PauseClickedEvent?.Invoke();
		}

		protected virtual void OnDestroy()
		{
			if (bubbleShooter != null)
			{
				UnBind();
			}
		}
	}
}

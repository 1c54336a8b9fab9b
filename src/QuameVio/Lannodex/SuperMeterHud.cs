using System;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The super meter on the gameplay HUD: how full it is (0 to 1), in the colour that fills it; a
	/// full meter glows (its animator's "Full") and a click on it asks for the super. Pop effects
	/// fly to its orb.
	/// </summary>
	public class SuperMeterHud : MonoBehaviour
	{
		[SerializeField]
		private Transform m_meterOrbLocation;

		[SerializeField]
		private ImageFillMeter m_meter;

		[SerializeField]
		private Button m_button;

		[SerializeField]
		private Animator m_animator;

		private float m_superValue;

		public event Action Clicked;

		public BubbleColorMask color { get; set; }

		public float superValue
		{
			get { return m_superValue; }
			set
			{
				m_superValue = Mathf.Clamp01(value);
				m_meter.fillAmount = m_superValue;
				m_animator.SetBool("Full", m_superValue >= 1f);
			}
		}

		public Transform MeterOrbLocationTransform
		{
			get { return m_meterOrbLocation; }
		}

		public void Begin()
		{
			m_meter.Begin();
			m_button.onClick.AddListener(OnClicked);
		}

		public void Finish()
		{
			m_meter.Finish();
			m_button.onClick.RemoveListener(OnClicked);
		}

		private void OnClicked()
		{
			Clicked?.Invoke();
		}
	}
}

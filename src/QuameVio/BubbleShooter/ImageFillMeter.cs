using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// A meter drawn by an image's fill. A new fill amount is reached gradually while the meter runs
	/// (between Begin and Finish), and at once otherwise.
	/// </summary>
	public class ImageFillMeter : MonoBehaviour
	{
		[SerializeField]
		private Image m_fillImage;

		[SerializeField]
		private float m_fillPerSecond = 1f;

		private float m_target;
		private bool m_running;

		public float fillAmount
		{
			get { return m_target; }
			set
			{
				m_target = Mathf.Clamp01(value);
				if (!m_running)
				{
					m_fillImage.fillAmount = m_target;
				}
			}
		}

		public void SetInitialValue(float value)
		{
			m_target = Mathf.Clamp01(value);
			m_fillImage.fillAmount = m_target;
		}

		public void Begin()
		{
			m_running = true;
		}

		public void Finish()
		{
			m_running = false;
			m_fillImage.fillAmount = m_target;
		}

		private void Update()
		{
			if (m_running)
			{
				m_fillImage.fillAmount = Mathf.MoveTowards(m_fillImage.fillAmount, m_target, m_fillPerSecond * Time.deltaTime);
			}
		}
	}
}

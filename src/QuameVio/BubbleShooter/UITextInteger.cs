/*
 * Setting amount takes the number on screen as the start and restarts the clock; each Update then
 * lerps toward the target and rounds. SetInitialValue shows a value at once by marking the count
 * already finished.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// A text showing a whole number; a new amount is counted up or down to over m_countDuration.
	/// </summary>
	[RequireComponent(typeof(Text))]
	public class UITextInteger : MonoBehaviour
	{
		[SerializeField]
		private float m_countDuration = 0.5f;

		private int m_from;
		private int m_amount;
		private float m_elapsed;

		private Text text
		{
			get { return GetComponent<Text>(); }
		}

		public int amount
		{
			get { return m_amount; }
			set
			{
				m_from = shown;
				m_amount = value;
				m_elapsed = 0f;
			}
		}

		private int shown
		{
			get
			{
				int value;
				// A change made mid-count starts from the number on screen, such as 15 while
				// counting from 10 to 20; unparsable text falls back to the target.
				return int.TryParse(text.text, out value) ? value : m_amount;
			}
		}

		public void SetInitialValue(int value)
		{
			m_from = value;
			m_amount = value;
			m_elapsed = m_countDuration;
			text.text = value.ToString();
		}

		private void Update()
		{
			if (m_elapsed >= m_countDuration)
			{
				return;
			}
			m_elapsed += Time.deltaTime;
			float t = m_countDuration > 0f ? Mathf.Clamp01(m_elapsed / m_countDuration) : 1f;
			text.text = Mathf.RoundToInt(Mathf.Lerp(m_from, m_amount, t)).ToString();
		}
	}
}

using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>The number of bubbles left, shown on the queue.</summary>
	public class BubbleCounterLabel : MonoBehaviour
	{
		[SerializeField]
		private Text m_text;

		private void Update()
		{
			BubbleQueue queue = GetComponentInParent<BubbleQueue>();
			if (queue != null)
			{
				m_text.text = queue.bubbleCount.ToString();
			}
		}
	}
}

using System;
using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// The colour of one random group of a level. Its bubbles share one colour, rolled once per level
	/// among the allowed colours; complement bubbles take another colour, rolled once for the group or
	/// for each bubble.
	/// </summary>
	[Serializable]
	public class ColorRandomizer
	{
		public RandomType randomType;
		/// <summary>The colours it may roll; none means all of them.</summary>
		public BubbleColorMask colors;

		[NonSerialized]
		private BubbleColorMask m_activeColor;
		[NonSerialized]
		private BubbleColorMask m_complementColor;

		public void ResetActiveRandomBubble()
		{
			m_activeColor = BubbleColorMask.None;
			m_complementColor = BubbleColorMask.None;
		}

		public BubbleColorMask GetRandomColor()
		{
			if (m_activeColor == BubbleColorMask.None)
			{
				m_activeColor = Roll(BubbleColorMask.None);
			}
			return m_activeColor;
		}

		public BubbleColorMask GetRandomComplementOnce()
		{
			if (m_complementColor == BubbleColorMask.None)
			{
				m_complementColor = GetRandomComplementEach();
			}
			return m_complementColor;
		}

		public BubbleColorMask GetRandomComplementEach()
		{
			return Roll(GetRandomColor());
		}

		private BubbleColorMask Roll(BubbleColorMask excluded)
		{
			BubbleColorMask allowed = colors == BubbleColorMask.None ? BubbleColorMask.Everything : colors;
			var choices = new List<BubbleColorMask>();
			foreach (BubbleColorMask color in new[] { BubbleColorMask.Red, BubbleColorMask.Blue, BubbleColorMask.Green, BubbleColorMask.Yellow, BubbleColorMask.Teal, BubbleColorMask.Purple })
			{
				if (allowed.IsColor(color) && color != excluded)
				{
					choices.Add(color);
				}
			}
			return choices.Count == 0 ? excluded : choices[UnityEngine.Random.Range(0, choices.Count)];
		}
	}
}

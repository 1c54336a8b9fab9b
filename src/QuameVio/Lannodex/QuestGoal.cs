using System;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// What a quest, challenge or seasonal event counts: popped or dropped bubbles ("POP", of the
	/// target colour when one is named), supers activated ("SUPER", of the target super type when
	/// named), or levels won ("WIN", with the target super type when named).
	/// </summary>
	[Serializable]
	public class QuestGoal
	{
		public const string Pop = "POP";
		public const string Super = "SUPER";
		public const string Win = "WIN";

		public string goal;
		public string target;
		public int amount;

		public bool CountsPop(IBubble bubble)
		{
			if (goal != Pop)
			{
				return false;
			}
			if (string.IsNullOrEmpty(target))
			{
				return true;
			}
			BubbleColorMask color;
			return Enum.TryParse(target, out color) && (bubble.bubbleColorMask & color) != 0;
		}

		public bool CountsSuper(string superType)
		{
			return goal == Super && (string.IsNullOrEmpty(target) || target == superType);
		}

		public bool CountsWin(string superType)
		{
			return goal == Win && (string.IsNullOrEmpty(target) || target == superType);
		}
	}
}

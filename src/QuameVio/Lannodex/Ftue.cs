using System;
using System.Collections.Generic;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// A tutorial step, read from Resources/FtueData: which popup shows on which level (-1 for any),
	/// for which cohorts, when it opens and what closes it, the inputs it lets through, and a
	/// booster it may hand out. shown and shownCount are kept while the game runs.
	/// </summary>
	[Serializable]
	public class Ftue
	{
		public enum OpenCondition
		{
			START,
			TURN,
			FOLLOWUP,
			FREEZE,
			SUPER_FULL,
			LOW_BUBBLES,
			SECOND_CHANCE,
			SUPER_ACTIVATED,
		}

		public enum CloseCondition
		{
			FIRST_ACTION,
			ACTION,
			QUEUEEXTENDERTOGGLE,
			MOREBUBBLESTOGGLE,
			TURN_END,
			TAP,
			TAP_SUPER,
			TIMEOUT,
		}

		public string name;
		public string prefabName;
		public int levelNumber = -1;
		public List<string> ftueCohort = new List<string>();
		public int obstacleId;
		public OpenCondition openCondition;
		public string openConditionParam;
		public List<CloseCondition> closeConditions = new List<CloseCondition>();
		public List<InputLocker.Inputs> allowedInputs = new List<InputLocker.Inputs>();
		public bool saveCompleteImmediately;
		public string addBooster;

		[NonSerialized]
		public bool shown;

		[NonSerialized]
		public int shownCount;
	}
}

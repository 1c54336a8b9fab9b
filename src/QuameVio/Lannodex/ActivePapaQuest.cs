using System;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The player's current quest: which one, until when, how far along, and whether it was seen,
	/// extended or paid for. Play advances it as its catalogue entry's goal says.
	/// </summary>
	public class ActivePapaQuest
	{
		/// <summary>The catalogue entry of the current quest.</summary>
		public static PapaQuestData quest;

		public string papaQuestId;
		public string questCohort;
		public DateTimeOffset expiration;
		public string plannedReward;
		public int progress;
		public int extentions;
		public bool playerHasSeen;
		public bool paidToWin;

		public ActivePapaQuest(string id, string cohort, DateTimeOffset expiration)
			: this(id, cohort, expiration, null, 0, 0, false, false)
		{
		}

		public ActivePapaQuest(string id, string cohort, DateTimeOffset expiration, string plannedReward, int progress, int extentions, bool playerHasSeen, bool paidToWin)
		{
			papaQuestId = id;
			questCohort = cohort;
			this.expiration = expiration;
			this.plannedReward = plannedReward;
			this.progress = progress;
			this.extentions = extentions;
			this.playerHasSeen = playerHasSeen;
			this.paidToWin = paidToWin;
		}

		public TimeSpan TimeRemaining()
		{
			return expiration - DateTimeOffset.UtcNow;
		}

		public void BubblePopped(IBubble bubble)
		{
			if (quest != null && quest.CountsPop(bubble))
			{
				progress++;
			}
		}

		public void SuperActivated(string superType)
		{
			if (quest != null && quest.CountsSuper(superType))
			{
				progress++;
			}
		}

		public void WinLevel(string superType)
		{
			if (quest != null && quest.CountsWin(superType))
			{
				progress++;
			}
		}

		public override string ToString()
		{
			return string.Format("Quest {0} ({1}): progress {2}, expires {3}, extended {4}, seen {5}, paid {6}, reward {7}",
				papaQuestId, questCohort, progress, expiration, extentions, playerHasSeen, paidToWin, plannedReward);
		}
	}
}

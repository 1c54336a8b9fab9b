using System.Linq;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The challenges ("heftys"), from the downloaded ChallengeDatabase.json. The player joins the
	/// challenge that is running, starting from no progress; the state of the player's challenge
	/// stays readable after it ends, and it is in progress while it runs.
	/// </summary>
	public class ChallengeManager
	{
		private const string FileName = "ChallengeDatabase.json";

		private static ChallengeData s_challenge;

		private static LannodexPlayerData playerData
		{
			get { return LannodexSaveService.Instance.playerData; }
		}

		public static bool challengeIsInProgress
		{
			get
			{
				return GetCurrentChallengeState() != null && LiveEventCatalogue.IsLive(s_challenge.start, s_challenge.end);
			}
		}

		public static void CheckWhichChallengeIsActive()
		{
			var challenges = LiveEventCatalogue.Load<ChallengeData>(FileName);
			ChallengeData live = challenges.FirstOrDefault(c => LiveEventCatalogue.IsLive(c.start, c.end));
			if (live != null && live.challengeId != playerData.activeChallengeId)
			{
				playerData.activeChallengeId = live.challengeId;
				playerData.challengeProgress = 0;
				playerData.challengeRewardCollected = false;
				LannodexSaveService.Instance.Save();
			}
			s_challenge = challenges.FirstOrDefault(c => c.challengeId == playerData.activeChallengeId);
		}

		/// <summary>The player's challenge; null when the player has none.</summary>
		public static ActiveChallengeData GetCurrentChallengeState()
		{
			if (s_challenge == null || string.IsNullOrEmpty(playerData.activeChallengeId) || s_challenge.challengeId != playerData.activeChallengeId)
			{
				return null;
			}
			return new ActiveChallengeData(s_challenge, playerData.challengeProgress);
		}

		public static void SaveChallengeProgress(ActiveChallengeData challenge)
		{
			if (challenge.challengeId == playerData.activeChallengeId)
			{
				playerData.challengeProgress = challenge.progress;
				LannodexSaveService.Instance.Save();
			}
		}
	}
}

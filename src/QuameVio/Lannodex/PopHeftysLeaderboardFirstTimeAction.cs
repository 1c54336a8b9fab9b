/*
 * Opens the challenge leaderboard the first time this state is reached during each challenge,
 * tracked by a per-challenge flag in SecurePlayerPrefs. In every other case it finishes
 * immediately.
 */
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex {
	[ActionCategory("Collection")]
	public class PopHeftysLeaderboardFirstTimeAction : CollectionAction {
		const string KEY_FIRSTTIME_LEADERBOARDOPEN = "KEY_FIRSTTIME_LEADERBOARDOPEN";

		public override void OnEnter()
		{
			base.OnEnter();

			if (ChallengeManager.challengeIsInProgress) {
				ActiveChallengeData challengeData = ChallengeManager.GetCurrentChallengeState();
				if (challengeData == null || string.IsNullOrEmpty(challengeData.challengeId)) {
					LogIt.Error (this, "Challenge in progress and active challenge mismatch.");
					Finish ();
					return;
				}
				// The key is the constant plus the challenge id, so each challenge has its own
				// flag. A missing key reads as 0, meaning the leaderboard has not been opened yet.
				string prefsName = KEY_FIRSTTIME_LEADERBOARDOPEN + challengeData.challengeId;
				int hasBeenOpenedBefore = SecurePlayerPrefs.GetInt (prefsName, 0);
				if (hasBeenOpenedBefore == 0) {
					hud.challengeModeHud.OpenHeftysChallengeLeaderboard (Finish);
					// The flag is stored right after the open request, and Finish arrives through
					// the leaderboard's callback.
					SecurePlayerPrefs.SetInt (prefsName, 1);
					SecurePlayerPrefs.Save ();
				} else {
					Finish ();
				}
			} else {
				Finish();
			}
		}

	}
}

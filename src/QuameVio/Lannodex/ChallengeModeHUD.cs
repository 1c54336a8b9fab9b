/*
 * Opens the challenge leaderboard popup and subscribes to its buttons; any way out unsubscribes,
 * closes it and runs the caller's callback once. Play then asks the HUD for a challenge level, and
 * Collect turns the popup's rank into a reward, marks it collected and plays the reward sequence.
 */
using System;
using QuameVio.Popups;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The challenge on the collection HUD: its leaderboard, from which the player plays the next
	/// challenge level or collects the reward of their rank.
	/// </summary>
	public class ChallengeModeHUD : MonoBehaviour
	{
		[SerializeField]
		private CollectionHudManager m_hud;

		/// <summary>
		/// Held from opening until Close; it is cleared before being invoked, so a callback that
		/// opens the leaderboard again keeps its own new callback.
		/// </summary>
		private Action m_onClosed;

		public void OpenHeftysChallengeLeaderboard(Action onClosed = null)
		{
			m_onClosed = onClosed;
			HeftysChallengeLeaderboardPopup popup = Popup;
			popup.CloseEvent += Close;
			popup.HomeButtonClickedEvent += Close;
			popup.PlayButtonClickedEvent += Play;
			popup.CollectButtonClickedEvent += Collect;
			popup.InitPopup(ChallengeManager.GetCurrentChallengeState(), LannodexSaveService.Instance.playerData.playerId, false);
			NewPopupService.Instance.OpenAndCloseOthers(popup);
		}

		private static HeftysChallengeLeaderboardPopup Popup
		{
			get { return NewPopupService.Instance.GetPopup<HeftysChallengeLeaderboardPopup>("HeftysChallengeLeaderboardPopup"); }
		}

		private void Close()
		{
			HeftysChallengeLeaderboardPopup popup = Popup;
			popup.CloseEvent -= Close;
			popup.HomeButtonClickedEvent -= Close;
			popup.PlayButtonClickedEvent -= Play;
			popup.CollectButtonClickedEvent -= Collect;
			NewPopupService.Instance.ClosePopup(popup);
			Action onClosed = m_onClosed;
			m_onClosed = null;
			onClosed?.Invoke();
		}

		private void Play()
		{
			// Close runs first, so the onClosed callback fires before the gameplay request.
			Close();
			m_hud.HandleHeftysChallengeGameplayRequested();
		}

		private void Collect()
		{
			// The rank is read before Close, while the popup is still open.
			int rank = Popup.playerRank;
			Close();
			RewardData reward = RewardSystem.GetRewardDataBasedOnRankForHeftysChallenge(rank);
			// When there is no reward for the rank, the reward stays uncollected and nothing is
			// shown.
			if (reward == null)
			{
				return;
			}
			LannodexSaveService.Instance.playerData.challengeRewardCollected = true;
			m_hud.rewardSequenceHud.PopRewards(reward, RewardSequenceType.HEFTYSCHALLENGE, null, false);
		}
	}
}

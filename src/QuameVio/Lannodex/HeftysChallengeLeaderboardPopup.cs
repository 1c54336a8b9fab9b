/*
 * Builds the ranking rows from the challenge and the friends' saved data, then shows the player's
 * rank and the buttons that apply. Button clicks are forwarded as events for the owner to handle.
 * InitPopup can run again to rebuild the board, and the button listeners exist only while the
 * popup is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The challenge's leaderboard: the player and the friends in the same challenge, ranked by
	/// progress. Play goes on to the next challenge level, home leaves, and collect takes the
	/// reward of the player's rank once the challenge is over.
	/// </summary>
	public class HeftysChallengeLeaderboardPopup : ClosePopup
	{
		[SerializeField]
		private Text m_rowPrefab;

		[SerializeField]
		private Transform m_rowContainer;

		[SerializeField]
		private Text m_rankText;

		[SerializeField]
		private Image m_papasQuestRewardImage;

		[SerializeField]
		private GameObject m_dailyGiftBadge;

		[SerializeField]
		private Button m_playButton;

		[SerializeField]
		private Button m_homeButton;

		[SerializeField]
		private Button m_collectButton;

		private readonly List<Text> m_rows = new List<Text>();

		public event Action PlayButtonClickedEvent;

		public event Action HomeButtonClickedEvent;

		public event Action CollectButtonClickedEvent;

		/// <summary>The player's rank in the challenge shown.</summary>
		public int playerRank { get; private set; }

		public int DailyGiveActive
		{
			// Any positive count shows the daily gift badge; zero or less hides it.
			set { m_dailyGiftBadge.SetActive(value > 0); }
		}

		public Image papasQuestRewardIcon
		{
			set { m_papasQuestRewardImage.sprite = value.sprite; }
		}

		public void InitPopup(ActiveChallengeData challenge, string playerId, bool fromGameplay)
		{
			// Old rows are destroyed so a second call starts from an empty board.
			foreach (Text row in m_rows)
			{
				Destroy(row.gameObject);
			}
			m_rows.Clear();
			// Zero means no rank, and it stays zero when challenge is null.
			playerRank = 0;
			if (challenge != null)
			{
				// The player's own entry comes from the challenge's progress. A friend is added
				// only when their saved challenge id matches.
				var entries = new List<KeyValuePair<string, int>> { new KeyValuePair<string, int>(playerId, challenge.progress) };
				foreach (LannodexPlayerData friend in LannodexSaveService.Instance.friendsData)
				{
					if (friend.activeChallengeId == challenge.challengeId)
					{
						entries.Add(new KeyValuePair<string, int>(friend.playerId, friend.challengeProgress));
					}
				}
				int rank = 0;
				// OrderByDescending is stable, so on a tie the player, added first, ranks above
				// friends: the player at 40 against a friend at 40 takes rank 1.
				foreach (KeyValuePair<string, int> entry in entries.OrderByDescending(e => e.Value))
				{
					rank++;
					// The check keeps the first match if a friend's entry carries the player's id.
					if (entry.Key == playerId && playerRank == 0)
					{
						playerRank = rank;
					}
					Text row = Instantiate(m_rowPrefab, m_rowContainer);
					// Each row reads rank, id, then progress: second place with 15 reads as 2, the
					// id, 15.
					row.text = rank + " " + entry.Key + " " + entry.Value;
					m_rows.Add(row);
				}
			}
			m_rankText.text = playerRank.ToString();
			// Play shows only while a challenge runs. Collect shows only after it ends, for a
			// shown challenge whose reward is not yet collected.
			m_playButton.gameObject.SetActive(ChallengeManager.challengeIsInProgress);
			m_collectButton.gameObject.SetActive(challenge != null && !ChallengeManager.challengeIsInProgress && !LannodexSaveService.Instance.playerData.challengeRewardCollected);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			m_playButton.onClick.AddListener(OnPlayClicked);
			m_homeButton.onClick.AddListener(OnHomeClicked);
			m_collectButton.onClick.AddListener(OnCollectClicked);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			m_playButton.onClick.RemoveListener(OnPlayClicked);
			m_homeButton.onClick.RemoveListener(OnHomeClicked);
			m_collectButton.onClick.RemoveListener(OnCollectClicked);
		}

		private void OnPlayClicked()
		{
			PlayButtonClickedEvent?.Invoke();
		}

		private void OnHomeClicked()
		{
			HomeButtonClickedEvent?.Invoke();
		}

		private void OnCollectClicked()
		{
			CollectButtonClickedEvent?.Invoke();
		}
	}
}

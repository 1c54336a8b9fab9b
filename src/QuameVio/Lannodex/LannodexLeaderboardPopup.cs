/*
 * Builds the leaderboard rows from the save service's own player record plus, when logged in to
 * Facebook, the friends' records it has loaded, sorted by highest level completed, highest first.
 * Clicking a row raises OpenSecondLeaderBoardPopupEvent with that row's entry, and the Facebook
 * button raises FacebookButtonClicked for a listener to handle. Init can be called again because
 * it first destroys the rows from the previous call. The Facebook button's listener is attached
 * only while the popup is enabled.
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
	/// The player and their Facebook friends, ranked by the highest level completed; a row opens
	/// that player's info. Players who are not logged in get the Facebook button.
	/// </summary>
	public class LannodexLeaderboardPopup : ClosePopup
	{
		[SerializeField]
		private Button m_rowPrefab;

		[SerializeField]
		private Transform m_rowContainer;

		[SerializeField]
		private Button m_facebookButton;

		/// <summary>
		/// Rows made by the last Init, kept so the next Init can destroy them.
		/// </summary>
		private readonly List<Button> m_rows = new List<Button>();

		public event Action FacebookButtonClicked;

		public event Action<LeaderboardUserInfoData> OpenSecondLeaderBoardPopupEvent;

		/// <summary>Lists the player and the friends' records that the save service loaded.</summary>
		public void Init(LannodexDynamoDB dynamoDB)
		{
			foreach (Button row in m_rows)
			{
				Destroy(row.gameObject);
			}
			m_rows.Clear();
			m_facebookButton.gameObject.SetActive(!FbService.instance.IsLoggedIn);

			LannodexSaveService saveService = LannodexSaveService.Instance;
			var players = new List<LannodexPlayerData> { saveService.playerData };
			if (FbService.instance.IsLoggedIn && saveService.friendsData != null)
			{
				players.AddRange(saveService.friendsData);
			}
			int rank = 0;
			// OrderByDescending is stable, so tied players keep list order, with the player's own
			// record ahead of friends on the same level. Rank counts rows, so ties still get
			// distinct ranks: levels 12, 12 and 8 give ranks 1, 2 and 3.
			foreach (LannodexPlayerData player in players.OrderByDescending(p => p.highestLevelCompletedIndex))
			{
				string name;
				// A friend's name falls back to the raw id when it is not in the Friends map, and
				// a null id is looked up as "". The shown level is the index plus one, so an index
				// of 0 shows 1.
				var entry = new LeaderboardUserInfoData
				{
					FacebookId = player.facebookId,
					FbUserName = player == saveService.playerData ? "You" : FbService.instance.Friends.TryGetValue(player.facebookId ?? "", out name) ? name : player.facebookId,
					Rank = ++rank,
					Level = player.highestLevelCompletedIndex + 1,
				};
				Button row = Instantiate(m_rowPrefab, m_rowContainer);
				row.GetComponentInChildren<Text>(true).text = entry.Rank + " " + entry.FbUserName + " " + entry.Level;
				// entry is a local declared inside the loop, so each row's click sends its own
				// player's entry.
				row.onClick.AddListener(() => OpenSecondLeaderBoardPopupEvent?.Invoke(entry));
				m_rows.Add(row);
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			m_facebookButton.onClick.AddListener(OnFacebookClicked);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			m_facebookButton.onClick.RemoveListener(OnFacebookClicked);
		}

		private void OnFacebookClicked()
		{
			FacebookButtonClicked?.Invoke();
		}
	}
}

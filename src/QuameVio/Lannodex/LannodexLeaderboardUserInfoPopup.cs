/*
 * Shows the leaderboard entry passed to Init, and a click on the collection button raises
 * OpenCollectionFriendsEvent with that same entry so a listener can open that player's collection.
 * The listener is added on enable and removed on disable, so it does not stack across showings.
 */
using System;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>A leaderboard player's name, rank and level; the collection button visits their village.</summary>
	public class LannodexLeaderboardUserInfoPopup : ClosePopup
	{
		[SerializeField]
		private Text m_nameText;

		[SerializeField]
		private Text m_rankText;

		[SerializeField]
		private Text m_levelText;

		[SerializeField]
		private Button m_collectionButton;

		private LeaderboardUserInfoData m_data;

		public event Action<LeaderboardUserInfoData> OpenCollectionFriendsEvent;

		public void Init(LeaderboardUserInfoData data)
		{
			m_data = data;
			m_nameText.text = data.FbUserName;
			m_rankText.text = data.Rank.ToString();
			m_levelText.text = data.Level.ToString();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			m_collectionButton.onClick.AddListener(OnCollectionClicked);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			m_collectionButton.onClick.RemoveListener(OnCollectionClicked);
		}

		private void OnCollectionClicked()
		{
			// m_data stays null until Init runs, so Init must come before a click.
			OpenCollectionFriendsEvent?.Invoke(m_data);
		}
	}
}

using System;
using QuameVio.Windowing;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The mission pane: the next level, the current mission's character and the level that
	/// unlocks it (none once every level is done), and the challenge while one runs.
	/// </summary>
	public class MissionPaneViewModel : BaseViewModel
	{
		private readonly Action m_onPlay;
		private readonly Action m_onHeftysPlay;

		public MissionPaneViewModel(IconDatabase iconDatabase, MivilinDatabase mivilinDatabase, MissionInfo mission, int nextLevelNumber, Action onPlay, Action onHeftysPlay)
		{
			Mission = mission;
			NextLevelNumber = nextLevelNumber;
			if (mission != null)
			{
				MissionIcon = iconDatabase.GetIcon(mivilinDatabase.GetBubbleIconName(mission.unlocksMivilinId));
			}
			m_onPlay = onPlay;
			m_onHeftysPlay = onHeftysPlay;
		}

		public MissionInfo Mission { get; private set; }

		public int NextLevelNumber { get; private set; }

		public Sprite MissionIcon { get; private set; }

		public bool IsChallengeRunning
		{
			get { return ChallengeManager.challengeIsInProgress; }
		}

		public void Play()
		{
			m_onPlay?.Invoke();
		}

		public void PlayHeftys()
		{
			m_onHeftysPlay?.Invoke();
		}
	}
}

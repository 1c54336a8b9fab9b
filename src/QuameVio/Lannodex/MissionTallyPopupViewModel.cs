/*
 * Defines what the mission tally popup view reads and calls, and implements it as a holder of
 * values and callbacks fixed at construction. The view reads the unlock flag, level number, reward
 * data and daily-gift count. Each button action invokes the matching callback passed to the
 * constructor, and icon lookups go to the supplied IconDatabase.
 */
using UnityEngine;
using QuameVio.Windowing;
using QuameVio.Frameworks.Quests;
using QuameVio.Frameworks.Analytics;
using QuameVio.Lannodex.Collection;

namespace QuameVio.Lannodex
{
	public interface IMissionTallyPopupViewModel
	{
		bool	IsMivilinUnlocked { get; }

        RewardData LevelRewardData { get; }

		int		LevelNumberCompleted { get; }

		/// <summary>
		/// Null means no daily-gift value was supplied; the view treats null like zero when
		/// deciding whether to show its alert badge.
		/// </summary>
		int?	DailyGiveActive { get; set; }

        Sprite GetIconForId(string iconId);

		void GotoCollection();

		void GotoNextLevel();

		void HandleShareButtonClick();
	}

	public class MissionTallyPopupViewModel : BaseViewModel, IMissionTallyPopupViewModel
	{
		private bool m_isMivilinUnlocked = false;
        private RewardData m_levelRewardData = null;
		private int m_levelNumberCompleted = -1;
		private int? m_dailyGiveActive = null;
        private IconDatabase m_iconDatabase;

        /// <summary>
        /// The three actions are stored as event delegates; passing null for any of them makes that
        /// button do nothing.
        /// </summary>
        public MissionTallyPopupViewModel(int _levelCompleted, bool _isMivilinUnlocked, int? _dailyGiftActive, RewardData _levelRewardData, IconDatabase _iconDatabase, 
            System.Action _gotoCollectionAction, System.Action _shareAction, System.Action _playButtonAction )
		{
			m_levelNumberCompleted = _levelCompleted;
			m_isMivilinUnlocked = _isMivilinUnlocked;
            m_levelRewardData = _levelRewardData;
            m_iconDatabase = _iconDatabase;
			DailyGiveActive = _dailyGiftActive;

			GoToCollectionEvent = _gotoCollectionAction;
			ShareClickedEvent = _shareAction;
			PlayButtonClickedEvent = _playButtonAction;
		}

		#region IMissionTallyPopupViewModel implementation

		public bool IsMivilinUnlocked 
		{
			get 
			{
				return m_isMivilinUnlocked;
			}
		}

        public RewardData LevelRewardData
        {
            get
            {
                return m_levelRewardData;
            }
        }

		public int LevelNumberCompleted 
		{
			get 
			{
				return m_levelNumberCompleted;
			}
		}

		public int? DailyGiveActive 
		{
			get 
			{
				return m_dailyGiveActive;
			}
			set 
			{
				m_dailyGiveActive = value;
			}
		}
		#endregion

		// couple of events

		// CollectionButton 
		private event System.Action 	GoToCollectionEvent;

		// ShareButton 
		private event System.Action 	ShareClickedEvent;

		// Play
		private event System.Action 	PlayButtonClickedEvent;

		#region USER_ACTIONS
		public void GotoCollection()
		{
			// Each user action checks for a null delegate first, so a missing callback is silently
			// skipped.
			if (GoToCollectionEvent != null)
			{
				GoToCollectionEvent ();
			}
		}

		public void GotoNextLevel()
		{
			if (PlayButtonClickedEvent != null)
			{
				PlayButtonClickedEvent ();
			}
		}

		public void HandleShareButtonClick()
		{
			if( ShareClickedEvent != null )
			{
				ShareClickedEvent();
			}
		}
		#endregion

        public Sprite GetIconForId(string iconId)
        {
            // Looks the id up in the database passed to the constructor; the view passes the first
            // booster's iconOverride.
            return m_iconDatabase.GetIcon(iconId);
        }
	}
}

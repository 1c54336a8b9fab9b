using System;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.ExampleProject;
using QuameVio.Popups;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Starts the gameplay scene: it loads the level that the level configuration names (a level
	/// of the game, or the challenge's endless level), announces it, hands the level, the game
	/// and its shooter to the tutorials and starts the game.
	/// </summary>
	public class MivilinGameInitializer : MonoBehaviour
	{
		[SerializeField]
		private LannodexActualGame m_game;

		[SerializeField]
		private HeartService m_heartService;

		[SerializeField]
		private LannodexGameplayHud m_hud;

		public event Action<ILevelData> LevelDataLoaded;

		public event Action<BubbleShooter.BubbleShooter> BubbleShooterInstantiated;

		private void Start()
		{
			int levelIndex = BaseGameInitializer.GetLevelConfiguration("levelIndex", 0);
			bool isInfinity = BaseGameInitializer.GetLevelConfiguration("isInfinity", false);
			LannodexPlayerData playerData = LannodexSaveService.Instance.playerData;

			ILevelData levelData;
			if (isInfinity)
			{
				levelData = InfinityModeLevelDatabase.GetInfinityLevel(playerData.highestInfinityLevelCompleted, ref playerData.infinityLevelsPlayed, playerData.currentInfinityLevelInfo);
			}
			else
			{
				levelData = LevelDatabase.GetLevelData(levelIndex + 1);
			}
			if (levelData == null)
			{
				LogIt.Error(this, "No level data for level index " + levelIndex);
				return;
			}

			m_game.isInfinityLevel = isInfinity;
			m_game.isMinimapLevel = BaseGameInitializer.GetLevelConfiguration("isMiniMapLevel", false);
			if (LevelDataLoaded != null)
			{
				LevelDataLoaded(levelData);
			}
			m_game.BubbleShooterInstantiated += HandleBubbleShooterInstantiated;
			FtueManager.Instance.SetLevelData(levelData);
			FtueManager.Instance.SetActualGame(m_game);
			m_game.Init(levelIndex, levelData, m_heartService, NewPopupService.Instance, m_hud);
		}

		private void HandleBubbleShooterInstantiated(BubbleShooter.BubbleShooter shooter)
		{
			FtueManager.Instance.SetBubbleShooter(shooter);
			if (BubbleShooterInstantiated != null)
			{
				BubbleShooterInstantiated(shooter);
			}
		}
	}
}

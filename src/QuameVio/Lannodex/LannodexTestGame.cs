/*
 * Test harness for Lannodex levels: it picks the segmented shooter prefab for boss modes and the
 * default prefab otherwise. It loads the level as level index 0 in testing mode. On a win it opens
 * a progress popup whose confirm button closes the popup and returns to the world map.
 */
using UnityEngine;
using BubbleShooterInputManager = QuameVio.GameplayInputManager.BubbleShooterInputManager;
using QuameVio.Popups;
using QuameVio.BubbleShooter;
using QuameVio.ExampleProject;

namespace QuameVio.Lannodex
{
	public class LannodexTestGame : TestGame
	{
		[SerializeField]
		BubbleShooter.BubbleShooter m_segmentedBubbleShooterPrefab;

		public override void Init(string levelFileNameWithoutExt, ILevelData lData, IPopupService popupService, LannodexGameplayHud hud)
		{
			if(popupService == null)
			{
				Debug.LogError("LannodexTestGame.Init received a null popupService.");
			}
			base.Init(levelFileNameWithoutExt, lData, popupService, hud);
		}

		/// <summary>
		/// A null level returns null without creating a shooter. The shooter is announced before
		/// Init and Load run on it.
		/// </summary>
		protected override BubbleShooter.BubbleShooter InitializeBubbleShooter(ILevelData lData)
		{
			var lGameData = lData;
			if (lGameData != null)
			{
				Debug.Log("LannodexTestGame sees that this game mode is " + lGameData.GameMode);
				BubbleShooter.BubbleShooter bubbleShooter = null;
				if (lGameData.GameMode == GameMode.BossOnly.ToString() || lGameData.GameMode == GameMode.BossWithNpc.ToString() )
				{
					bubbleShooter = Instantiate(m_segmentedBubbleShooterPrefab);
				}
				else
				{
					bubbleShooter = Instantiate(bubbleShooterPrefab);
				}
				AnnounceBubbleShooterInstantiated(bubbleShooter);
				bubbleShooter.Init();
				bubbleShooter.Load(lData, 0, true);
				return bubbleShooter;
			}
			return null;
		}


		#region Win Popup
		protected override void Win()
		{
			OpenMivilinWinPopup();
		}

		private void OpenMivilinWinPopup()
		{
			if(popupService == null)
			{
				Debug.LogError("LannodexTestGame did not have a popupService properly injected!");
				return;
			}
			var vWinPopup = popupService.GetPopup<WinProgressPopup>("WinProgressPopup");
			// The handler is removed again in CloseWinPopup, so a later win does not stack a
			// second subscription.
			vWinPopup.NextEvent += OnMivilinWinPopupConfirmClicked;
			popupService.OpenAndCloseOthers(vWinPopup);
		}

        private void OnMivilinWinPopupConfirmClicked()
		{
			CloseWinPopup();
			GoToWorldMap();
		}

		private void CloseWinPopup()
		{
            var vWinPopup = popupService.GetPopup<WinProgressPopup>("WinProgressPopup");
			vWinPopup.NextEvent -= OnMivilinWinPopupConfirmClicked;
			popupService.ClosePopup(vWinPopup);
		}
		#endregion
	}
}

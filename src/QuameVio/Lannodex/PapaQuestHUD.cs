using System;
using QuameVio.BubbleShooter;
using QuameVio.Popups;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The timed quest on the collection HUD: its introduction the first time, and its reward once
	/// completed, after which a new quest is drawn; a new quest is drawn too once the current one
	/// has expired unfinished.
	/// </summary>
	public class PapaQuestHUD : MonoBehaviour
	{
		[SerializeField]
		private CollectionHudManager m_hud;

		private void Update()
		{
			PapaQuestService service = PapaQuestService.instance;
			LannodexPlayerData data = LannodexSaveService.Instance.playerData;
			if (service != null && !string.IsNullOrEmpty(data.activePapaQuestId) && data.activePapaQuestExpiration < DateTimeOffset.UtcNow && !service.hasCompletedQuest)
			{
				service.RerollQuest();
			}
		}

		/// <summary>Opens the "PapaQuestIntroPopup" for a player with a quest who has not seen it; then onDone.</summary>
		public static void PopQuestIntro(Action onDone)
		{
			PapaQuestService service = PapaQuestService.instance;
			if (service == null || !service.missionIsInProgress || service.HasUserViewedFTUE())
			{
				onDone();
				return;
			}
			IPopupService popupService = NewPopupService.Instance;
			ClosePopup popup = popupService.GetPopup<ClosePopup>("PapaQuestIntroPopup");
			popup.CloseOnNextClose(popupService, () =>
			{
				service.UserViewedFTUE();
				onDone();
			});
			popupService.OpenAndCloseOthers(popup);
		}

		/// <summary>Shows the current quest ("PapaQuestPopup"); its progress counts as seen.</summary>
		public void PopQuestPopup()
		{
			PapaQuestService service = PapaQuestService.instance;
			if (service == null || service.GetCurrentQuestState() == null)
			{
				return;
			}
			IPopupService popupService = NewPopupService.Instance;
			ClosePopup popup = popupService.GetPopup<ClosePopup>("PapaQuestPopup");
			popup.CloseOnNextClose(popupService);
			service.UpdateUserViewedProgress();
			popupService.OpenAndCloseOthers(popup);
		}

		/// <summary>Pays the completed quest's reward, then draws the next quest and calls onClosed.</summary>
		public void PopRewards(Action onClosed)
		{
			PapaQuestService service = PapaQuestService.instance;
			RewardData reward = service.GetReward();
			ActivePapaQuest quest = service.GetCurrentQuestState();
			if (reward == null || quest == null)
			{
				onClosed();
				return;
			}
			m_hud.rewardSequenceHud.PopRewards(reward, RewardSequenceType.PAPAQUEST, ActivePapaQuest.quest.rewardIcon, quest.paidToWin, () =>
			{
				service.RerollQuest();
				onClosed();
			});
		}
	}
}

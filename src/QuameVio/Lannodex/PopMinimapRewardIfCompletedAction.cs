/*
 * When the active minimap event is done and rewardable, pops its rewards through the HUD reward
 * sequence and sends an analytics event. Closing the rewards marks them given, stores the event's
 * share text and image ids, and opens the event-completed popup. Sharing from that popup either
 * passes the stored ids to the native share sheet or reports no internet. Closing the popup
 * completes the current event, hides the minimap HUD and finishes. With no rewardable event, or if
 * the popup is not found, the action finishes at once.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using System.Collections;

using QuameVio.Frameworks.Localization;
using QuameVio.MinimapEvent;
using QuameVio.ServerService;

namespace QuameVio.Lannodex {
	[ActionCategory("Collection")]
	public class PopMinimapRewardIfCompletedAction : CollectionAction {
		/// <summary>
		/// Filled by CloseRewards from the active event and read when the share button is pressed;
		/// empty until then.
		/// </summary>
		string m_minimapFBShareTextId = string.Empty;
		string m_minimapFBShareImageFilename = string.Empty;

		public override void OnEnter()
		{
			base.OnEnter();

			MinimapEventData completedEvent = MinimapEventManager.Instance.GetActiveEvent ();

			if (completedEvent != null && MinimapEventManager.Instance.ShouldRewardUserForTheCurrentEvent()) {
				
				string rewardDataId = LannodexMinimapEventService.Instance.GetRewardIdForCurrentEvent();
				
				RewardData rewards = RewardSystem.GetRewardDataBasedOnId(rewardDataId);
				
				hud.rewardSequenceHud.PopRewards(rewards, RewardSequenceType.MINIMAP, completedEvent.rewardIcon, false, this.CloseRewards);
				
				Sony.Analytics.Minimap_Event(MinimapEffector.REWARDED);

			} else {
				Finish();
			}
		}

		void CloseRewards(){
			//lets give minimap reward once we see it
			LannodexMinimapEventService.Instance.RewardsGivenToUser();

			// The event is read again after the rewards are marked given, so the share ids come
			// from whichever event is active at that point.
			MinimapEventData completedMinimapEventData = MinimapEventManager.Instance.GetActiveEvent ();
			if (completedMinimapEventData == null) {
				LogIt.Error (this, "Not sure how we are giving minimap rewards for an event that is not current?");
			} else {
				m_minimapFBShareTextId = completedMinimapEventData.facebookWinShare_id;
				m_minimapFBShareImageFilename = completedMinimapEventData.facebookWinImage_id;
			}

			LannodexMinimapEventCompletedPopup popup = popupService.GetPopup<LannodexMinimapEventCompletedPopup>("LannodexMinimapEventCompletedPopup");

			if (popup != null) {
				// Remove-then-add keeps one handler on each popup event across repeated entries.
				popup.CloseEvent -= MinimapCompletedPopupOnCloseEvent;
				popup.CloseEvent += MinimapCompletedPopupOnCloseEvent;

				popup.ShareEvent -= MinimapCompletedPopupOnShareEvent;
				popup.ShareEvent += MinimapCompletedPopupOnShareEvent;
				
				popupService.OpenAndCloseOthers(popup);
			} else {
				Finish();
			}
		}

		void MinimapCompletedPopupOnShareEvent() {
			// With no connection, no share is attempted. The coroutine runs instead, and the
			// action finishes after the no-internet message.
			if (Application.internetReachability == NetworkReachability.NotReachable) {
				StartCoroutine (ReportNoInternet ());
				return;
			}

			string shareText = Localization.GetText (m_minimapFBShareTextId);
			string imagePath = DownloadManager.Instance.GetLocalPath (m_minimapFBShareImageFilename);
			if (string.IsNullOrEmpty (imagePath)) {
				LogIt.Error (this, "null imagePath when sharing");
			}

			// This text id doubles as its own fallback: the localized text is used when it exists,
			// and the literal otherwise.
			string shareLink = "Lannodex Bubble Story";
			if (Localization.HasTextId(shareLink)) {
				shareLink = Localization.GetText(shareLink);
			} else {
				LogIt.Error(this, "Missing localization for " + shareLink);
			}

			NativeShare.Share (shareText, imagePath, "https://social.example/game-page/", shareLink);
		}

		/// <summary>
		/// Closes all popups and waits until no transition is running and no popup is active. It
		/// then waits one end of frame and 0.2 seconds before showing the generic no-internet
		/// message, whose callback finishes the action.
		/// </summary>
		IEnumerator ReportNoInternet() {
			popupService.CloseAllPopups ();
			yield return new WaitWhile( () => popupService.isTransitioning || popupService.activePopup != null);
			yield return new WaitForEndOfFrame ();
			yield return new WaitForSeconds (0.2f);

			NetworkServiceErrorHandler.CallGenericNoInternetEvent (Finish);
		}

		/// <summary>
		/// Both handlers are removed before closing, so a later opening of the same popup does not
		/// call back into this action.
		/// </summary>
		void CloseMinimapCompletedPopup(){
			LannodexMinimapEventCompletedPopup popup = popupService.GetPopup<LannodexMinimapEventCompletedPopup>("LannodexMinimapEventCompletedPopup");
			if (popup != null) {
				popup.CloseEvent -= MinimapCompletedPopupOnCloseEvent;
				popup.ShareEvent -= MinimapCompletedPopupOnShareEvent;
				popupService.ClosePopup(popup);
			}
		}

		void MinimapCompletedPopupOnCloseEvent ()
		{
			CloseMinimapCompletedPopup();

			LannodexMinimapEventService.Instance.CompleteCurrentEvent ();
			hud.minimapHud.HideHUD ();

			Finish();
		}
	}
}

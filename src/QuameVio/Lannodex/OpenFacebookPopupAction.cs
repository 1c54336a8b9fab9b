/*
 * Opens the Facebook connect popup and runs a login flow from its confirm button. The action
 * finishes when the popup is cancelled, or at once when conditional opening is on and the
 * conditions fail. On confirm, a logged-in user is logged out. Otherwise the popup is made
 * non-interactive while a FacebookLoginFlowController runs, and a successful login clears the
 * popup's listeners and reloads the active scene through LoadingScreen.
 */
using System;
using HutongGames.PlayMaker;
using UnityEngine.SceneManagement;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex {
	[ActionCategory("Collection")]
	public class OpenFacebookPopupAction : CollectionAction {
		/// <summary>
		/// When true, the popup opens only if the player has no Facebook reward, is not logged in,
		/// and highestLevelCompletedIndex is 4 or 11. When false, it always opens.
		/// </summary>
		public bool m_openOnlyOnSpecificConditions = false;

		FacebookLoginFlowController m_facebookLoginFlowController;
		MissionInfo m_missionInfo;
		// The confirm handler given to the popup at the last entry, removed before the next one is added.
		Action m_confirmAction;

		public override void OnEnter()
		{
			base.OnEnter();

			if (m_openOnlyOnSpecificConditions)
			{
				LannodexPlayerData data = saveService.playerData;

				bool userHasNotBeenRewarded = !data.earnedFacebookIncent;
				bool userHasNotFBLoggedIn = !FbService.instance.IsLoggedIn;
				bool levelIsCorrect = data.highestLevelCompletedIndex == 4 || data.highestLevelCompletedIndex == 11;

				bool shouldDisplayPopup = userHasNotBeenRewarded && userHasNotFBLoggedIn && levelIsCorrect;
				if(shouldDisplayPopup){
					OpenFacebookConnectPopup ();
				}else{
					Finish ();
				}
			}
			else
			{
				OpenFacebookConnectPopup ();
			}
		}

		void OpenFacebookConnectPopup()
		{
			// A new controller is made on each opening, and the login delegate subscribes to it.
			m_facebookLoginFlowController = new FacebookLoginFlowController();

			ConfirmCancelPopup popup = popupService.GetPopup<ConfirmCancelPopup>("FacebookConnectPopup");
			if (popup != null) {
				Action confirmAction = delegate
				{
					if (FbService.instance.IsLoggedIn)
					{
						FbService.instance.LogOut();
					}
					else
					{
						popup.interactable = false;
						Action<FacebookLoginFlowController> LoginFlowDelegate = null;
						LoginFlowDelegate = delegate(FacebookLoginFlowController controller) 
						{
							// Unsubscribes on finish, so a confirm after a failed login adds the only one.
							controller.FinishEvent -= LoginFlowDelegate;
							popup.interactable = true;
							if (controller.isFacebookLoginSuccessful)
							{
								popup.ClearListeners();
								LoadingScreen.LoadLevel(SceneManager.GetActiveScene().name);
							}
						};
						// This delegate is built fresh on each confirm press, so the removal finds
						// nothing and the add leaves one subscription per press.
						m_facebookLoginFlowController.FinishEvent -= LoginFlowDelegate;
						m_facebookLoginFlowController.FinishEvent += LoginFlowDelegate;

						m_facebookLoginFlowController.StartFlow();
					}
				};

				// Each call builds a new delegate, so the one kept from the last entry is removed.
				popup.ConfirmEvent -= m_confirmAction;
				m_confirmAction = confirmAction;
				popup.ConfirmEvent += confirmAction;

				popup.CancelEvent -= HandleCloseFacebookConnectPopup;
				popup.CancelEvent += HandleCloseFacebookConnectPopup;

				popupService.OpenAndCloseOthers(popup);
			}
		}
		
		/// <summary>
		/// Cancel path: only the cancel handler is unsubscribed here. The confirm handler stays
		/// attached until the next entry removes it through m_confirmAction.
		/// </summary>
		void HandleCloseFacebookConnectPopup ()
		{
			ConfirmCancelPopup popup = popupService.GetPopup<ConfirmCancelPopup>("FacebookConnectPopup");
			if (popup != null) {
				popup.CancelEvent -= HandleCloseFacebookConnectPopup;

				popupService.ClosePopup(popup);
			}

			// Runs even when the popup lookup fails, so cancel always ends the state.
			Finish();
		}
	}
}

/*
 * Runs the play-button first-time tutorial once per save. The first time, it records the FTUE as
 * completed and saves, places a copy of the downArrow prefab under the popup attach point, and
 * opens the HUD play-button popup. It then limits input to playing a level and sends a tutorial
 * analytics event.
 */
using System;
using HutongGames.PlayMaker;
using UnityEngine;
using QuameVio.Frameworks.Localization;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex {
	/// <summary>
	/// Shows a popup that the play button is the way to start playing
	/// </summary>
	[ActionCategory("Collection")]
	public class PlayButtonFTUEAction : CollectionAction {
		public GameObject downArrow;

		public Vector3 localPositionForArrow;

		const string MIVILIN_INITIAL_FTUE_PLAY_BUTTON = "lannodex_initial_ftue_play_button";

		public override void OnEnter()
		{
			base.OnEnter();

			bool isFtueComplete = saveService.playerData.completedFtues.Contains(MIVILIN_INITIAL_FTUE_PLAY_BUTTON);

			if (!isFtueComplete) {
				// The tutorial is marked and saved before the UI is shown, so a later entry skips
				// straight to Finish even if this run is interrupted.
				saveService.playerData.completedFtues.Add(MIVILIN_INITIAL_FTUE_PLAY_BUTTON);
				saveService.Save();

				// instantiate down arrow
				GameObject arrow = GameObject.Instantiate(downArrow);
				arrow.transform.SetParent(popupService.attachPoint);
				arrow.transform.localPosition = localPositionForArrow;
				arrow.transform.localScale = Vector3.one;

				hud.OpenFTUEPlayButtonPopup();

				InputLocker.allowedInputs = InputLocker.Inputs.PLAY_LEVEL;
				Sony.Analytics.Tutorial_Event ("playButtonFTUE");

			} else {
				Finish ();
			}
		}
	}
}

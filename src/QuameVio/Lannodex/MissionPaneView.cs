/*
 * Displays a MissionPaneViewModel. Binding wires the play and challenge buttons to the model's
 * Play and PlayHeftys, and unbinding removes them again. Any property change redraws the whole
 * pane from the model. With no mission, the mission icon is hidden and its level text is blanked.
 * The challenge button shows only while a challenge runs.
 */
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>The mission pane: the next level and play, the mission's character and level, and the challenge's play.</summary>
	public class MissionPaneView : BaseView<MissionPaneViewModel>
	{
		[SerializeField]
		private Text m_levelText;

		[SerializeField]
		private Image m_missionIcon;

		[SerializeField]
		private Text m_missionLevelText;

		[SerializeField]
		private Button m_playButton;

		[SerializeField]
		private Button m_heftysPlayButton;

		protected override void BindToView(MissionPaneViewModel viewModel)
		{
			base.BindToView(viewModel);
			m_playButton.onClick.AddListener(viewModel.Play);
			m_heftysPlayButton.onClick.AddListener(viewModel.PlayHeftys);
		}

		protected override void UnbindFromView(MissionPaneViewModel viewModel)
		{
			m_playButton.onClick.RemoveListener(viewModel.Play);
			m_heftysPlayButton.onClick.RemoveListener(viewModel.PlayHeftys);
		}

		protected override void RefreshView()
		{
			m_levelText.text = ViewModel.NextLevelNumber.ToString();
			m_missionIcon.gameObject.SetActive(ViewModel.Mission != null);
			m_missionIcon.sprite = ViewModel.MissionIcon;
			// Emptying the text with no mission keeps an earlier mission's number from lingering.
			m_missionLevelText.text = ViewModel.Mission != null ? ViewModel.Mission.mivilinUnlockLevelNumber.ToString() : string.Empty;
			m_heftysPlayButton.gameObject.SetActive(ViewModel.IsChallengeRunning);
		}

		protected override void RefreshProperty(string key)
		{
			// The key is ignored and everything is redrawn, so a new model property needs only a
			// line in RefreshView.
			RefreshView();
		}

		/// <summary>Lets go of the view model.</summary>
		public void HidePane()
		{
			ViewModel = null;
		}
	}
}

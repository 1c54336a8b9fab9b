using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The "watch a video" button that a popup borrows: attached under the popup, a click plays a
	/// rewarded video for the named reward, and a watched video is announced.
	/// </summary>
	public class RewardedVideoAttachment : MonoBehaviour
	{
		[SerializeField]
		private Button m_watchButton;

		private string m_rewardName;

		public Action onVideoWatched;

		public Sony.AdLocation placement { get; set; }

		private void Awake()
		{
			m_watchButton.onClick.AddListener(OnWatchClicked);
			m_watchButton.gameObject.SetActive(false);
		}

		public void Attach(Transform attachPoint, string rewardName)
		{
			m_rewardName = rewardName;
			m_watchButton.transform.SetParent(attachPoint, false);
			m_watchButton.gameObject.SetActive(true);
		}

		public void Detach()
		{
			m_watchButton.gameObject.SetActive(false);
			m_watchButton.transform.SetParent(transform, false);
		}

		private void OnWatchClicked()
		{
			Sony.Advertising.ShowRewardedVideo(placement, m_rewardName, () => onVideoWatched?.Invoke(), Detach);
		}
	}
}

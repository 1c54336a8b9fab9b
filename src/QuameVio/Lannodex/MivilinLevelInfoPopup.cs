using System;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Before a level: its number (or the challenge's or mini-map's), its collection goals and the
	/// starting boosters; play starts the level, close leaves.
	/// </summary>
	public class MivilinLevelInfoPopup : ConfirmCancelPopup
	{
		[SerializeField]
		private LevelInfoBoosterHud m_boosters;

		[SerializeField]
		private Text m_levelText;

		[SerializeField]
		private IconDatabase m_iconDatabase;

		[SerializeField]
		private Image m_goalPrefab;

		[SerializeField]
		private Transform m_goalContainer;

		[SerializeField]
		private GameObject m_closeButtonObject;

		private readonly List<Image> m_goals = new List<Image>();

		/// <summary>The level index to play.</summary>
		public event Action<int> PlayEvent;

		public LevelInfoBoosterHud boosters
		{
			get { return m_boosters; }
		}

		public int levelIndex { get; set; }

		public void ToggleCloseButton(bool on)
		{
			m_closeButtonObject.SetActive(on);
		}

		public void UpdateLevelInfoPopupData(ItemProgress[] itemProgress, ILevelData levelData, bool isInfinity, bool isMinimap)
		{
			m_levelText.text = isInfinity ? "Challenge" : isMinimap ? "Mini-map " + (levelIndex + 1) : (levelIndex + 1).ToString();
			foreach (Image goal in m_goals)
			{
				Destroy(goal.gameObject);
			}
			m_goals.Clear();
			foreach (ItemProgress item in itemProgress ?? new ItemProgress[0])
			{
				Image goal = Instantiate(m_goalPrefab, m_goalContainer);
				goal.sprite = m_iconDatabase.GetIcon(item.stringId);
				goal.GetComponentInChildren<Text>(true).text = item.totalQuantity.ToString();
				m_goals.Add(goal);
			}
		}

		/// <summary>Its confirm button is play.</summary>
		protected override void OnConfirmClicked()
		{
			PlayEvent?.Invoke(levelIndex);
		}
	}
}

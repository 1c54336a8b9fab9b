/*
 * On each refresh, destroys the previous rows and builds one row per location in the order
 * GetLocations returns them. Each row is clickable only when its location is unlocked, and its
 * click calls SelectLocation with that location. The FTUE hint follows ShowLocationFtue. A
 * property change rebuilds nothing.
 */
using System.Collections.Generic;
using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex.Collection;
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>The locations pane: a row per location, the closed ones not clickable.</summary>
	public class LocationsPaneView : BaseView<LocationsPaneViewModel>
	{
		[SerializeField]
		private Button m_rowPrefab;

		[SerializeField]
		private Transform m_rowContainer;

		[SerializeField]
		private GameObject m_ftueHint;

		private readonly List<Button> m_rows = new List<Button>();

		protected override void RefreshView()
		{
			HidePane();
			m_ftueHint.SetActive(ViewModel.ShowLocationFtue);
			foreach (CollectionLocationData location in ViewModel.GetLocations())
			{
				// Copied per iteration, so each row's click passes its own location.
				CollectionLocationData chosen = location;
				Button row = Instantiate(m_rowPrefab, m_rowContainer);
				row.name = location.Id;
				row.GetComponentInChildren<Text>(true).text = Localization.GetText(location.NameLocalizationId);
				// A locked row cannot be clicked; SelectLocation also checks the lock again on its
				// own.
				row.interactable = ViewModel.IsUnlocked(location);
				row.onClick.AddListener(() => ViewModel.SelectLocation(chosen));
				m_rows.Add(row);
			}
		}

		protected override void RefreshProperty(string key)
		{
		}

		protected override void UnbindFromView(LocationsPaneViewModel viewModel)
		{
		}

		/// <summary>Empties the pane.</summary>
		public void HidePane()
		{
			foreach (Button row in m_rows)
			{
				Destroy(row.gameObject);
			}
			m_rows.Clear();
		}
	}
}

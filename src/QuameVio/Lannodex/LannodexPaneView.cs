/*
 * Rebuilds the character rows from the view model's placeable list on every refresh and on any
 * property change. A row's click passes that row's world position and its character id to
 * PlaceNpc.
 */
using System.Collections.Generic;
using QuameVio.Frameworks.Localization;
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>The characters pane: a row per character to place; a click places it.</summary>
	public class LannodexPaneView : BaseView<LannodexPaneViewModel>
	{
		[SerializeField]
		private Button m_rowPrefab;

		[SerializeField]
		private Transform m_rowContainer;

		private readonly List<Button> m_rows = new List<Button>();

		protected override void RefreshView()
		{
			// Destroys the previous refresh's rows first, so rows do not pile up on each rebuild.
			HidePane();
			foreach (MivilinData data in ViewModel.GetPlaceableLannodex())
			{
				string npcId = data.mivilinId;
				Button row = Instantiate(m_rowPrefab, m_rowContainer);
				row.name = npcId;
				row.GetComponentInChildren<Text>(true).text = Localization.GetText(data.prettyName);
				// row and npcId are locals declared inside the loop, so each closure places its
				// own character at its own row's position.
				row.onClick.AddListener(() => ViewModel.PlaceNpc(row.transform.position, npcId));
				m_rows.Add(row);
			}
		}

		protected override void RefreshProperty(string key)
		{
			RefreshView();
		}

		protected override void UnbindFromView(LannodexPaneViewModel viewModel)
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

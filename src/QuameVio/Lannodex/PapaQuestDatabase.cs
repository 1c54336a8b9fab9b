using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The quest catalogue, read from the downloaded json (a list of quests). A quest of cohort
	/// "ALL" is in every cohort.
	/// </summary>
	public class PapaQuestDatabase : ScriptableObject
	{
		private const string AllCohorts = "ALL";

		[SerializeField]
		private List<PapaQuestData> m_quests = new List<PapaQuestData>();

		public void LoadFromJson(string filePath)
		{
			m_quests = JsonConvert.DeserializeObject<List<PapaQuestData>>(File.ReadAllText(filePath));
		}

		public IEnumerable<PapaQuestData> GetPapaQuestsForCohort(string cohort)
		{
			return m_quests.Where(quest => quest.cohort == cohort || quest.cohort == AllCohorts);
		}

		/// <summary>The quest with that id in the cohort; null when there is none.</summary>
		public PapaQuestData GetMissionInfo(string id, string cohort)
		{
			return GetPapaQuestsForCohort(cohort).FirstOrDefault(quest => quest.ID == id);
		}
	}
}

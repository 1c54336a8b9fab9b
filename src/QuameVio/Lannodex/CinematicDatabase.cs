using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>The dialogue scenes, by id.</summary>
	public class CinematicDatabase : ScriptableObject
	{
		[SerializeField]
		private CinematicData[] m_cinematics = new CinematicData[0];

		/// <summary>The scene with that id; null when there is none.</summary>
		public CinematicData GetCinematicData(string id)
		{
			return System.Array.Find(m_cinematics, cinematic => cinematic.id == id);
		}
	}
}

using System;
using UnityEngine;

/// <summary>The places a level can be set in, each with its background: bundled under Resources, or downloaded.</summary>
public class LocationDatabase : ScriptableObject
{
	[Serializable]
	public class Location
	{
		public string id;
		public string resourcesPath;
		public string serverFileName;
	}

	[SerializeField]
	private string m_defaultLocationId;

	[SerializeField]
	private Location[] m_locations = new Location[0];

	private static LocationDatabase s_instance;

	public static LocationDatabase instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = Resources.Load<LocationDatabase>("LocationDatabase");
			}
			return s_instance;
		}
	}

	public string defaultLocationId
	{
		get { return m_defaultLocationId; }
	}

	public bool IsValidLocationId(string locationId)
	{
		return Find(locationId) != null;
	}

	/// <summary>Where the bundled background lies under Resources; null for an unknown place.</summary>
	public string GetResourcesPath(string locationId)
	{
		Location location = Find(locationId);
		return location == null ? null : location.resourcesPath;
	}

	/// <summary>The name of the background file on the CDN; null for an unknown place.</summary>
	public string GetServerFileName(string locationId)
	{
		Location location = Find(locationId);
		return location == null ? null : location.serverFileName;
	}

	private Location Find(string locationId)
	{
		return Array.Find(m_locations, l => l.id == locationId);
	}
}

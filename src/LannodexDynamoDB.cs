using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuameVio.Lannodex;
using UnityEngine;

/// <summary>
/// The cloud save: player records by player id (the device id or a Facebook id) in the cloud-save
/// table, whose folder under the persistent data the table setting names. Each record carries a
/// checksum; a record that does not match it is reported corrupted. Answers come a frame later, as
/// from the network. Friends' records may be served from a cache of earlier loads.
/// </summary>
public class LannodexDynamoDB : MonoBehaviour
{
	[SerializeField]
	private string m_table = "cloud-save";

	private readonly Dictionary<string, LannodexPlayerData> m_cache = new Dictionary<string, LannodexPlayerData>();

	public static LannodexDynamoDB Instance { get; private set; }

	private Servers.CloudSaveTable Table
	{
		get { return new Servers.CloudSaveTable(System.IO.Path.Combine(Application.persistentDataPath, m_table)); }
	}

	private void Awake()
	{
		Instance = this;
	}

	/// <summary>
	/// Calls back with (success, notFound, isCorrupted, data). A missing record is a failure unless
	/// preventNotFound asks for it to be a successful empty answer.
	/// </summary>
	public void LoadPlayerById(Action<bool, bool, bool, LannodexPlayerData> callback, string playerId, bool fromCache = false, bool preventNotFound = false)
	{
		StartCoroutine(Answer(() =>
		{
			LannodexPlayerData cached;
			if (fromCache && m_cache.TryGetValue(playerId, out cached))
			{
				callback(true, false, false, cached);
				return;
			}
			string record = Table.Get(playerId);
			if (record == null)
			{
				callback(preventNotFound, true, false, null);
				return;
			}
			JObject stored = JObject.Parse(record);
			string data = (string)stored["data"];
			if ((string)stored["checksum"] != Checksum(data))
			{
				callback(true, false, true, null);
				return;
			}
			LannodexPlayerData playerData = JsonConvert.DeserializeObject<LannodexPlayerData>(data);
			m_cache[playerId] = playerData;
			callback(true, false, false, playerData);
		}));
	}

	/// <summary>Writes the record under its player id; calls back with whether it was written.</summary>
	public void SavePlayer(Action<bool> callback, LannodexPlayerData playerData)
	{
		StartCoroutine(Answer(() =>
		{
			bool written = !string.IsNullOrEmpty(playerData.playerId);
			if (written)
			{
				string data = JsonConvert.SerializeObject(playerData);
				Table.Put(playerData.playerId, new JObject { { "checksum", Checksum(data) }, { "data", data } }.ToString());
				m_cache.Remove(playerData.playerId);
			}
			if (callback != null)
			{
				callback(written);
			}
		}));
	}

	private static IEnumerator Answer(Action answer)
	{
		yield return null;
		answer();
	}

	private static string Checksum(string data)
	{
		using (SHA256 sha = SHA256.Create())
		{
			return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(data)));
		}
	}
}

/*
 * Maps icon ids to sprites. The map is built on first use from the serialized list. A miss falls
 * back to Resources under MissionItemSprites, and a sprite found there is cached. The booster
 * overloads look up the enum name, or the override id when one is set.
 */
using QuameVio.Frameworks;
using UnityEngine;
using System.Collections.Generic;

namespace QuameVio.Lannodex
{
	public class IconDatabase : ScriptableObjectIconDatabase
	{
		[SerializeField]
		IconData[] icons;

		Dictionary<string, Sprite> m_iconDictionary;

		void Init()
		{
			if (m_iconDictionary != null)
				return;
			m_iconDictionary = new Dictionary<string, Sprite>();

			if (icons == null || icons.Length <= 0)
			{
				LogIt.Error("IconDatabase", "Received a null or empty icons");
				return;
			}

			for (var i = 0; i < icons.Length; i++)
			{
				if (string.IsNullOrEmpty(icons[i].id))
				{
					LogIt.Error("IconDatabase", "Encountered a null or empty id.");
					continue;
				}

				// For a duplicate id, the later entry wins.
				m_iconDictionary[icons[i].id] = icons[i].icon;
			}
		}

		public override Sprite GetIcon(string iconId)
		{
			Init();

			if (string.IsNullOrEmpty(iconId))
			{
				LogIt.Error("IconDatabase", "Cannot GetIcon of a null or empty iconId");
				return null;
			}

			Sprite icon;
			if (m_iconDictionary.TryGetValue(iconId, out icon))
				return icon;

			// Failed loads are not cached, so an unknown id reaches Resources on every call.
			icon = Resources.Load<Sprite>("MissionItemSprites/" + iconId);
			if (icon != null)
			{
				LogIt.Warn("Getting icon " + iconId + " from resources!");
				m_iconDictionary[iconId] = icon;
				return icon;
			}



			LogIt.Warn("Could not GetIcon(" + iconId + ")");

			return null;
		}

		public Sprite GetIcon(BoosterType booster)
		{
			return GetIcon(booster.ToString());
		}

		public Sprite GetIcon(BoosterTouple booster)
		{
			// An empty or null override falls back to the booster's enum name.
			if (string.IsNullOrEmpty(booster.iconOverride))
			{
				return GetIcon(booster.booster.ToString());
			}
			else
			{
				return GetIcon(booster.iconOverride);
			}
		}
	}
}

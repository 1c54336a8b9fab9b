using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace QuameVio.Frameworks.Localization
{
	/// <summary>
	/// The game's texts by id, in the current language. They come from the strings file in Resources
	/// ("Localization"), which maps each language to its texts; the first language in it is the
	/// current one.
	/// </summary>
	public static class Localization
	{
		const string STRINGS_FILE = "Localization";

		static string s_language;
		static Dictionary<string, string> s_texts;

		static Dictionary<string, string> Texts
		{
			get
			{
				if (s_texts == null)
				{
					TextAsset file = Resources.Load<TextAsset>(STRINGS_FILE);
					var languages = file == null
						? new Dictionary<string, Dictionary<string, string>>()
						: JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(file.text);
					if (languages.Count == 0)
					{
						LogIt.Error("Localization", "No texts in Resources/" + STRINGS_FILE);
						languages["English"] = new Dictionary<string, string>();
					}
					s_language = languages.Keys.First();
					s_texts = languages[s_language];
				}
				return s_texts;
			}
		}

		/// <summary>
		/// Takes the texts downloaded from the CDN ("Localization.json", the same format), over the
		/// ones the game holds.
		/// </summary>
		public static void CdnRefresh()
		{
			string path = QuameVio.ServerService.DownloadManager.Instance.GetLocalPath(STRINGS_FILE + ".json");
			if (string.IsNullOrEmpty(path))
			{
				return;
			}
			var languages = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(System.IO.File.ReadAllText(path));
			Dictionary<string, string> downloaded;
			if (languages.TryGetValue(GetLanguage(), out downloaded))
			{
				foreach (KeyValuePair<string, string> text in downloaded)
				{
					Texts[text.Key] = text.Value;
				}
			}
		}

		public static string GetLanguage()
		{
			return Texts != null ? s_language : null;
		}

		public static bool HasTextId(string textId)
		{
			return textId != null && Texts.ContainsKey(textId);
		}

		/// <summary>The text for the id; the id itself, with a warning, when there is none.</summary>
		public static string GetText(string textId)
		{
			string text;
			if (textId != null && Texts.TryGetValue(textId, out text))
			{
				return text;
			}
			LogIt.Warn("Localization", "No text for id " + textId);
			return textId;
		}
	}
}

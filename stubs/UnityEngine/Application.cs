// Stand-in for the Unity engine: Application and PlayerPrefs, kept under the persistent-data folder the host names.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        /// <summary>
        /// Null until the host's Reset names a folder, where Unity fills it in itself.
        /// </summary>
        public static string persistentDataPath { get; internal set; }

        /// <summary>The host sets it; the device is online unless it says otherwise.</summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static void OpenURL(string url)
        {
            // Only logs the link here, where Unity hands it to the system to open.
            Debug.Log("[Application] open " + url);
        }

        public static void Quit()
        {
            // Only logs here and the player keeps running, where a Unity player would close.
            Debug.Log("[Application] quit");
        }
    }

    public static class WWW
    {
        /// <summary>Escapes a string for a URL, spaces as "+".</summary>
        public static string EscapeURL(string s) { return System.Net.WebUtility.UrlEncode(s); }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> s_values = new Dictionary<string, string>();

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        internal static void Load()
        {
            s_values = File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                : new Dictionary<string, string>();
        }

        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(s_values)); }

        public static bool HasKey(string key) { return s_values.ContainsKey(key); }
        public static void DeleteKey(string key) { s_values.Remove(key); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            string v;
            return s_values.TryGetValue(key, out v) && v.StartsWith("i:") ? int.Parse(v.Substring(2)) : defaultValue;
        }

        public static void SetInt(string key, int value) { s_values[key] = "i:" + value; }

        public static string GetString(string key, string defaultValue = "")
        {
            string v;
            return s_values.TryGetValue(key, out v) && v.StartsWith("s:") ? v.Substring(2) : defaultValue;
        }

        public static void SetString(string key, string value) { s_values[key] = "s:" + value; }
    }
}

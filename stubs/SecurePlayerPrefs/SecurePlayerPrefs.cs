// Stand-in for the secure player-prefs plug-in: the same values as PlayerPrefs, kept under their own
// key prefix, without the plug-in's scrambling.
using UnityEngine;

public static class SecurePlayerPrefs
{
    const string Prefix = "secure_";

    public static bool HasKey(string key) { return PlayerPrefs.HasKey(Prefix + key); }
    public static int GetInt(string key, int defaultValue) { return PlayerPrefs.GetInt(Prefix + key, defaultValue); }
    public static void SetInt(string key, int value) { PlayerPrefs.SetInt(Prefix + key, value); }
    public static string GetString(string key, string defaultValue) { return PlayerPrefs.GetString(Prefix + key, defaultValue); }
    public static void SetString(string key, string value) { PlayerPrefs.SetString(Prefix + key, value); }
    public static void DeleteKey(string key) { PlayerPrefs.DeleteKey(Prefix + key); }
    public static void Save() { PlayerPrefs.Save(); }
}

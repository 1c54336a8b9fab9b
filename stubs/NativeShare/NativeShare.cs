// Stand-in for the native share plugin (the phone's share sheet): it records what was shared.
using System.Collections.Generic;
using UnityEngine;

public static class NativeShare
{
    /// <summary>Every share, as "subject | body | file | url".</summary>
    public static readonly List<string> shared = new List<string>();

    public static void Share(string body, string filePath, string url, string subject)
    {
        string entry = subject + " | " + body + " | " + filePath + " | " + url;
        shared.Add(entry);
        Debug.Log("[NativeShare] " + entry);
    }
}

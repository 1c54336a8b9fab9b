// Stand-in for the Swrve SDK (remote constants, events, in-app messages, push): it keeps what it is
// sent. The triggers that have an in-app message are listed in the settings file "swrve-messages.json"
// under the persistent data (a json array of trigger names); a message shown stays on screen until
// the player closes it (Android back, or the host's tap).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using SwrveUnity;
using UnityEngine;

public class SwrveComponent : MonoBehaviour
{
    static SwrveComponent s_instance;

    public SwrveSDK SDK { get; } = new SwrveSDK();

    public static SwrveComponent Instance
    {
        get
        {
            if (s_instance == null)
            {
                var go = new GameObject("SwrveComponent");
                DontDestroyOnLoad(go);
                s_instance = go.AddComponent<SwrveComponent>();
            }
            return s_instance;
        }
    }

    /// <summary>Android back goes to the message on screen (after the game's own Update has seen it displayed) and closes it.</summary>
    void LateUpdate()
    {
        if (Input.GetKeyUp(KeyCode.Escape)) SDK.HostDismissMessage();
    }
}

namespace SwrveUnity
{
public class SwrveBaseMessage
{
    public string trigger;
}

public class SwrveSDK
{
    /// <summary>Every event sent, as "name" or "name key=value ...".</summary>
    public readonly List<string> events = new List<string>();
    /// <summary>The triggers that have an in-app message: those the settings file names.</summary>
    static HashSet<string> MessageTriggers
    {
        get
        {
            string path = Path.Combine(Application.persistentDataPath, "swrve-messages.json");
            return File.Exists(path) ? new HashSet<string>(JArray.Parse(File.ReadAllText(path)).Values<string>()) : new HashSet<string>();
        }
    }

    public string UserId { get { return "swrve-" + SystemInfo.deviceUniqueIdentifier; } }

    public void NamedEvent(string name, Dictionary<string, string> payload = null)
    {
        string entry = name;
        if (payload != null)
            foreach (var pair in payload) entry += " " + pair.Key + "=" + pair.Value;
        events.Add(entry);
        Debug.Log("[Swrve] event " + entry);
    }

    /// <summary>Every push sent, as "user template key=value ...".</summary>
    public readonly List<string> pushes = new List<string>();

    public void SendPush(string userId, string template, Dictionary<string, string> payload)
    {
        string entry = userId + " " + template;
        foreach (var pair in payload) entry += " " + pair.Key + "=" + pair.Value;
        pushes.Add(entry);
        Debug.Log("[Swrve] push " + entry);
    }

    /// <summary>The in-app messages shown, by trigger.</summary>
    public readonly List<string> shownMessages = new List<string>();

    string m_displayed;

    /// <summary>Shows the trigger's message, when there is one; it stays on screen until dismissed.</summary>
    public bool ShowMessage(string trigger)
    {
        if (!MessageTriggers.Contains(trigger)) return false;
        shownMessages.Add(trigger);
        m_displayed = trigger;
        return true;
    }

    public bool IsMessageDisplaying() { return m_displayed != null; }

    /// <summary>Host: the player closes the message on screen.</summary>
    public void HostDismissMessage() { m_displayed = null; }

    /// <summary>The in-app message for the trigger, or null when there is none.</summary>
    public SwrveBaseMessage GetBaseMessage(string trigger, IDictionary<string, string> payload)
    {
        return MessageTriggers.Contains(trigger) ? new SwrveBaseMessage { trigger = trigger } : null;
    }
}
}

namespace SwrveUnity.Helpers
{
    public static class SwrveHelper
    {
        /// <summary>Puts the items in a random order (the engine's random numbers).</summary>
        public static void Shuffle<T>(IList<T> items)
        {
            for (int i = items.Count - 1; i > 0; i--)
            {
                int j = Random.Range(0, i + 1);
                T swap = items[i];
                items[i] = items[j];
                items[j] = swap;
            }
        }
    }
}

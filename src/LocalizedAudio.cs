using System;
using UnityEngine;
using QuameVio.Frameworks.Localization;

// We have to use a class here (not an interface) because Unity Inspector can't do interfaces.
[System.Serializable]
public class LocalizedAudio
{
    [System.Serializable]
    public struct AudioCoupling
    {
        public string language;
        public AudioClip clip;
    }

    public AudioCoupling[] locationClips = new AudioCoupling[1];
    /// <summary>
    /// Returns the clip whose language equals the current one, or the first entry otherwise. An
    /// empty array throws.
    /// </summary>
    public AudioClip audio
    {
        get
        {
            for (int i = 0; i < locationClips.Length; i++)
            {
                if (locationClips[i].language == Localization.GetLanguage())
                {
                    return locationClips[i].clip;
                }
            }
            return locationClips[0].clip;
        }
    }
}

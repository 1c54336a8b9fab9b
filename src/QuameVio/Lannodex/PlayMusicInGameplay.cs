/*
 * Plays background music for a level once the game initializer reports its level data. The data is
 * stored, then GameMusicAudioClips.GetMusic is asked for a clip, and HandleMusicReady receives the
 * result. A null clip falls back to the default boss music on boss levels, if that clip is
 * assigned, or else to the default level music. The event subscription follows enable and disable,
 * so a disabled component ignores level loads.
 */
using QuameVio.BubbleShooter;
using QuameVio.ServerService;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class PlayMusicInGameplay : MonoBehaviour
    {
        /// <summary>
        /// The initializer responsible for loading the level.
        /// </summary>
        [SerializeField]
        private MivilinGameInitializer m_gameInitializer;

        [SerializeField]
        private string m_resourcePathToBossMusic;

        [SerializeField]
        private string m_resourcePathToDefaultMusic;

        [SerializeField]
        private string m_resourcePathToSmurfetteMusic;

        [SerializeField]
        private string m_resourcePathToClumsyMusic;

        [SerializeField]
        private string m_resourcePathToHeftyMusic;

        [SerializeField]
        private string m_resourcePathToBrainyMusic;

        [SerializeField]
        private AudioClip m_defaultBossMusic;

        [SerializeField]
        private AudioClip m_defaultLevelMusic;

        /// <summary>
        /// Kept by HandleLevelDataLoaded so that the music callback, which receives only a clip,
        /// can still check for a boss level.
        /// </summary>
        private ILevelData m_lannodexLevelData;
        private AudioClip m_loadedAudioClip;

        private void OnEnable()
        {
            m_gameInitializer.LevelDataLoaded += HandleLevelDataLoaded;
        }

        private void OnDisable()
        {
            m_gameInitializer.LevelDataLoaded -= HandleLevelDataLoaded;
        }


        private void HandleLevelDataLoaded(ILevelData lData)
        {
            // Set the level data from the object
            m_lannodexLevelData = lData;

            // Play the music that belongs to the level.
            PlaySuperMivilinMusic(lData);
        }

        private void PlaySuperMivilinMusic(ILevelData lData)
        {
            GameMusicAudioClips.GetMusic(lData, HandleMusicReady);
        }

        /// <summary>
        /// GetMusic passes null here when the chosen file has no local path, which leads to the
        /// inspector defaults below.
        /// </summary>
        private void HandleMusicReady(AudioClip clip)
        {
            // If music was found, then play it:
            if (null != clip)
            {
                AudioManager.instance.PlayBackgroundMusic(clip);
            }
            // Fallback play the default music:
            else
            {
                // Default boss music:
                if (IsBossLevel(m_lannodexLevelData) && m_defaultBossMusic)
                {
                    // Used only when the field is assigned; otherwise boss levels also get
                    // m_defaultLevelMusic.
                    AudioManager.instance.PlayBackgroundMusic(m_defaultBossMusic);
                }
                // Default Level music:
                else
                {
                    AudioManager.instance.PlayBackgroundMusic(m_defaultLevelMusic);
                }
            }
        }

        /// <summary>
        /// Compares the GameMode string with the names of BossOnly and BossWithNpc, the same test
        /// GameMusicAudioClips uses to pick the boss music file.
        /// </summary>
        private bool IsBossLevel(ILevelData lData)
        {
            return lData.GameMode == GameMode.BossOnly.ToString() || lData.GameMode == GameMode.BossWithNpc.ToString();
        }


    }
}

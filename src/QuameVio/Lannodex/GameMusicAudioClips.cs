using System;
using QuameVio.BubbleShooter;
using QuameVio.ServerService;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public static class GameMusicAudioClips
    {
        // Defaults:
        const string BossMusicFileName = "Boss.mp3";
        const string BrainyMusicFileName = "Brainy.mp3";
        const string ClumsyMusicFileName = "Clumsy.mp3";
        const string SmurfetteMusicFileName = "Smurfette.mp3";
        const string HeftyMusicFileName = "Hefty.mp3";
        const string CollectionMusicFileName = "CollectionMusic.mp3";

        /// <summary>
        /// Only content already on disk is used. A null callback tells the caller to fall back to
        /// its default music.
        /// </summary>
        public static void GetMusic(ILevelData lData, Action<AudioClip> musicReadyCallback)
        {
            string musicClipFileName = GetMusicClipFileName(lData);

            // Try to fetch the content:
            string localPath = DownloadManager.GetLocalPath(musicClipFileName);

            // A non-empty local path is taken to mean the file is on disk.
            if (false == string.IsNullOrEmpty(localPath))
            {
                // The content is local get it from disk:
                QuameVio.ServerService.ContentDownloadManager.GetAudioClip(musicClipFileName, musicReadyCallback);
            }
            else
            {
                // There is no local content. Can't fetch networked. So play defaults.
                musicReadyCallback(null);
            }
        }
        public static void GetMusicForCollectionScene(Action<AudioClip> musicReadyCallback)
        {
            var musicClipFileName = CollectionMusicFileName;

            // Try to fetch the content:
            string localPath = DownloadManager.GetLocalPath(musicClipFileName);

            if (false == string.IsNullOrEmpty(localPath))
            {
                // The content is local get it from disk:
                QuameVio.ServerService.ContentDownloadManager.GetAudioClip(musicClipFileName, musicReadyCallback);
            }
            else
            {
                // There is no local content. Can't fetch networked. So play defaults.
                musicReadyCallback(null);
            }
        }
        /// <summary>
        /// The minimap reuses the Clumsy track.
        /// </summary>
        public static void GetMusicForMinimapScene(Action<AudioClip> musicReadyCallback)
        {
            var musicClipFileName = ClumsyMusicFileName;

            // Try to fetch the content:
            string localPath = DownloadManager.GetLocalPath(musicClipFileName);

            if (false == string.IsNullOrEmpty(localPath))
            {
                // The content is local get it from disk:
                QuameVio.ServerService.ContentDownloadManager.GetAudioClip(musicClipFileName, musicReadyCallback);
            }
            else
            {
                // There is no local content. Can't fetch networked. So play defaults.
                musicReadyCallback(null);
            }
        }

        /// <summary>
        /// Boss modes win over the super type. A null level, an empty, "None" or unknown super type
        /// all fall back to the Smurfette track.
        /// </summary>
        private static string GetMusicClipFileName(ILevelData lData)
        {
            if (null == lData)
            {
                LogIt.Error("GameMusicAudioClips", "Null lData");
                return SmurfetteMusicFileName;
            }

            if (lData.GameMode == GameMode.BossOnly.ToString() || lData.GameMode == GameMode.BossWithNpc.ToString())
            {
                return BossMusicFileName;
            }

            // Throws if LannodexData is null.
            string superType = lData.LannodexData.SuperType;
            // Get the filename if we recognize the supertype;
            // Defaults are "Smufette" or nothing, is 'None'
            if (string.IsNullOrEmpty(superType) || superType == "None")
            {
                // No superType, so return the default test music.
                return SmurfetteMusicFileName;
            }
            if (superType == "North")
            {
                return SmurfetteMusicFileName;
            }
            else if (superType == "Bomb")
            {
                return HeftyMusicFileName;
            }
            else if (superType == "Bounce")
            {
                return ClumsyMusicFileName;
            }
            else if (superType == "V Split")
            {
                return BrainyMusicFileName;
            }

            LogIt.Error("GameMusicAudioClips", "superType " + superType + " not recognized");
            return SmurfetteMusicFileName;
        }

        private static IDownloadManager DownloadManager { get { return ServerService.DownloadManager.Instance; } }
    }
}

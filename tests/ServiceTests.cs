/*
 * Checks level analytics, music chosen from files in the data folder's cdn directory, and a
 * localised clip picked by language. Each test starts the host itself, after writing any files
 * that the start needs.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;
using Xunit;
using Host = Example.Host;

namespace Lannodex.Tests
{
    public class ServiceTests : World
    {
        [Fact]
        public void LevelAnalyticsSendOneEventWithTheCountersAndALossCountsAnAttempt()
        {
            Host.Start(null);
            UserLevelStats.BeginTracking();
            UserLevelStats.bubblesUsed = 12;
            UserLevelStats.superUsedAmount = 1;
            UserLevelStats.FinishTracking(LevelOutcome.LOSTQUIT);
            // The second FinishTracking, with no BeginTracking before it, adds no event: Single
            // requires exactly one levelComplete event, and the attempt count stays at 1.
            UserLevelStats.FinishTracking(LevelOutcome.LOSTQUIT);
            string levelEvent = SwrveComponent.Instance.SDK.events.Single(e => e.StartsWith("levelComplete"));
            // Each pair is matched with a space on both sides, so that for example bubblesUsed=120
            // would not pass for bubblesUsed=12.
            Assert.Contains(" bubblesUsed=12 ", levelEvent);
            Assert.Contains(" superUsedAmount=1 ", levelEvent);
            Assert.Contains(" levelOutcome=LOSTQUIT ", levelEvent);
            Assert.Equal(1, PlayerPrefs.GetInt("currentLevelAttempts", 0));

            UserLevelStats.BeginTracking();
            // A win does not count as an attempt, and the stored count is still 1.
            UserLevelStats.FinishTracking(LevelOutcome.VICTORY);
            Assert.Equal(1, PlayerPrefs.GetInt("currentLevelAttempts", 0));
        }

        [Fact]
        public void MusicIsPickedByGameModeAndSuperFromTheCdn()
        {
            Directory.CreateDirectory(Path.Combine(DataFolder, "cdn"));
            // The files are written before Host.Start so that they already exist when music is
            // looked up.
            File.WriteAllText(Path.Combine(DataFolder, "cdn", "Boss.mp3"), "mp3");
            File.WriteAllText(Path.Combine(DataFolder, "cdn", "Hefty.mp3"), "mp3");
            Host.Start(null);
            var played = new List<string>();
            // Level 21 plays "Boss", level 1 with its super set to "Bomb" plays "Hefty", and the
            // collection scene receives a null clip, recorded as "default".
            GameMusicAudioClips.GetMusic(LevelDatabase.GetLevelData(21), clip => played.Add(clip.name));
            var level = (LannodexLevelData)LevelDatabase.GetLevelData(1);
            level.LannodexData.SuperType = "Bomb";
            GameMusicAudioClips.GetMusic(level, clip => played.Add(clip.name));
            GameMusicAudioClips.GetMusicForCollectionScene(clip => played.Add(clip == null ? "default" : clip.name));
            Assert.Equal(new[] { "Boss", "Hefty", "default" }, played);
        }

        [Fact]
        public void LocalisedSoundIsTheCurrentLanguagesElseTheFirst()
        {
            AudioClip french = Example.Build.Clip("Bonjour"), english = Example.Build.Clip("Hello");
            var sound = new LocalizedAudio { locationClips = new[] { Coupling("French", french), Coupling("English", english) } };
            // With French and English both present the English clip is chosen, so English is the
            // current language here; with French alone, the first entry is used.
            Assert.Same(english, sound.audio);
            sound.locationClips = new[] { Coupling("French", french) };
            Assert.Same(french, sound.audio);
        }

        static LocalizedAudio.AudioCoupling Coupling(string language, AudioClip clip)
        {
            return new LocalizedAudio.AudioCoupling { language = language, clip = clip };
        }
    }
}

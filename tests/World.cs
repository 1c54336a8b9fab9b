/*
 * Gives every test a freshly booted host whose player data lives in a new temporary folder, with a
 * 1080 by 1920 screen unless a subclass passes another size. Dispose restores engine logging and
 * deletes the folder. The assembly attribute runs the tests one at a time, and the helpers read
 * the game's static instances directly.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lannodex.Tests
{
    /// <summary>Each test starts from a reset world with player data in a fresh temporary folder.</summary>
    public abstract class World : IDisposable
    {
        /// <summary>
        /// The GUID makes the folder name unique for each test instance.
        /// </summary>
        protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "lannodex-test-" + Guid.NewGuid().ToString("N"));

        protected World() : this(1080, 1920) { }

        protected World(int screenWidth, int screenHeight)
        {
            // Engine logging stays silent during a test until Dispose points it back at standard
            // error.
            EngineHost.log = TextWriter.Null;
            Example.Host.Boot(DataFolder, screenWidth, screenHeight);
        }

        /// <summary>The player's save as the game holds it.</summary>
        protected static QuameVio.Lannodex.LannodexPlayerData Data { get { return QuameVio.Lannodex.LannodexSaveService.Instance.playerData; } }

        protected static bool IsOpen(string popup) { return QuameVio.Popups.NewPopupService.Instance.GetPopup<QuameVio.BubbleShooter.AnimatorPopup>(popup).isOn; }

        /// <summary>Taps and lets the popups' transitions end.</summary>
        protected static void Tap(string name)
        {
            // Fails with the missing element's name when the host finds nothing to tap, then waits
            // one second.
            Xunit.Assert.True(Example.Host.Tap(name), "nothing to tap named " + name);
            Example.Host.Wait(1f);
        }

        /// <summary>The player's save on this device before the game starts.</summary>
        protected void SaveBeforeStart(Action<QuameVio.Lannodex.LannodexPlayerData> change)
        {
            // The device id becomes the playerId, so the game loads this file as the local player;
            // the callback can override any of these defaults before the file is written.
            var data = new QuameVio.Lannodex.LannodexPlayerData
            {
                playerId = SystemInfo.deviceUniqueIdentifier, hearts = 5, timeOfInstall = DateTimeOffset.Now.AddDays(-1),
                highestLevelCompletedIndex = -1, missionNpcNotYetAwarded = "",
                placematPositions = new QuameVio.Lannodex.PlacematModel { npcs = new QuameVio.Lannodex.NpcPlacematData[0] },
            };
            change(data);
            // The file is named after the possibly changed playerId, so it matches what the game
            // and the tests read.
            File.WriteAllText(Path.Combine(DataFolder, "save_" + data.playerId + ".json"), Newtonsoft.Json.JsonConvert.SerializeObject(data));
        }

        public void Dispose()
        {
            EngineHost.log = Console.Error;
            // The recursive delete removes everything the test wrote.
            Directory.Delete(DataFolder, true);
        }
    }
}

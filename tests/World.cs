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
        protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "lannodex-test-" + Guid.NewGuid().ToString("N"));

        protected World() : this(1080, 1920) { }

        protected World(int screenWidth, int screenHeight)
        {
            EngineHost.log = TextWriter.Null;
            Example.Host.Boot(DataFolder, screenWidth, screenHeight);
        }

        public void Dispose()
        {
            EngineHost.log = Console.Error;
            Directory.Delete(DataFolder, true);
        }
    }
}

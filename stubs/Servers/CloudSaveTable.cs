// Stand-in for the cloud-save server (a table of player records by id): a folder, each record a
// file, reached through the folder the caller names.
using System.IO;

namespace Servers
{
    public class CloudSaveTable
    {
        readonly string m_folder;

        public CloudSaveTable(string folder)
        {
            m_folder = folder;
            Directory.CreateDirectory(folder);
        }

        string PathOf(string key) { return Path.Combine(m_folder, Path.GetFileName(key) + ".json"); }

        /// <summary>The record stored under the key, or null when there is none.</summary>
        public string Get(string key) { return File.Exists(PathOf(key)) ? File.ReadAllText(PathOf(key)) : null; }

        public void Put(string key, string record) { File.WriteAllText(PathOf(key), record); }
    }
}

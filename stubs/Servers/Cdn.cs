// Stand-in for the content-delivery server: a folder holding the files it serves.
using System.IO;

namespace Servers
{
    public class Cdn
    {
        readonly string m_folder;

        public Cdn(string folder) { m_folder = folder; }

        /// <summary>The names of the files served.</summary>
        public string[] Files()
        {
            if (!Directory.Exists(m_folder)) return new string[0];
            return System.Array.ConvertAll(Directory.GetFiles(m_folder), Path.GetFileName);
        }

        /// <summary>The file's bytes, or null when the CDN has no such file.</summary>
        public byte[] Fetch(string fileName)
        {
            string path = Path.Combine(m_folder, Path.GetFileName(fileName));
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }
    }
}

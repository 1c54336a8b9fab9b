// Stand-in for the Unity engine: Resources. Data files come from the game's Resources folder as text,
// prefabs and assets from what the host registered under their path, and art is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; private set; }
        public override string ToString() { return text; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_placeholders = new Dictionary<string, Object>();

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        /// <summary>Nothing is held that could be freed; done at once.</summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            var request = new ResourceRequest { m_asset = Load<T>(path) };
            request.Complete();
            return request;
        }

        /// <summary>
        /// A data asset (a ScriptableObject) kept as a json file: its serialized fields, and a
        /// resource path in place of each reference to another asset. Loaded once, as Unity does.
        /// </summary>
        static Object DataAsset(Type type, string path, string json)
        {
            Object asset;
            string key = type.Name + ":" + path;
            if (s_placeholders.TryGetValue(key, out asset)) return asset;
            asset = (Object)Activator.CreateInstance(type, true);
            asset.name = Path.GetFileName(path);
            JsonUtility.FromJsonOverwrite(json, asset, true);
            return s_placeholders[key] = asset;
        }

        internal static Object Load(string path, Type type)
        {
            Object asset;
            if (EngineHost.prefabs.TryGetValue(path, out asset))
            {
                if (type.IsInstanceOfType(asset)) return asset;
                GameObject go = asset as GameObject;
                return go != null && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
            }
            string dir = Path.GetDirectoryName(Path.Combine(EngineHost.resourcesPath, path));
            string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            if (file != null && type.IsAssignableFrom(typeof(TextAsset)))
                return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
            if (file != null && typeof(ScriptableObject).IsAssignableFrom(type))
                return DataAsset(type, path, File.ReadAllText(file));
            if (type == typeof(Object) || typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject)
                || typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(TextAsset)) return null;
            string key = type.Name + ":" + path;
            if (!s_placeholders.TryGetValue(key, out asset))
            {
                asset = (Object)Activator.CreateInstance(type, true);
                asset.name = Path.GetFileName(path);
                s_placeholders[key] = asset;
            }
            return asset;
        }
    }
}

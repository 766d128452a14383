// Stand-in for UnityEngine.AssetBundle (Unity engine): a bundle is a folder of the plain asset
// files (prefab/asset JSON, PNG, ...), looked up by file name in lower case.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, string> files = new Dictionary<string, string>();
        private readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        /// <summary>Null (with an error) when the folder is missing.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            if (!Directory.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                bundle.files[Path.GetFileNameWithoutExtension(file).ToLowerInvariant()] = file;
            return bundle;
        }

        public bool Contains(string name) { return files.ContainsKey(name.ToLowerInvariant()); }

        public Object LoadAsset(string name)
        {
            name = name.ToLowerInvariant();
            if (!loaded.TryGetValue(name, out Object asset) || !asset)
            {
                if (!files.TryGetValue(name, out string file)) return null;
                loaded[name] = asset = AssetFiles.LoadFile(file);
            }
            return asset;
        }

        /// <summary>With true, the assets loaded from the bundle are destroyed too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (Object asset in loaded.Values) if (asset) DestroyImmediate(asset);
            loaded.Clear();
            files.Clear();
            destroyed = true;
        }
    }
}

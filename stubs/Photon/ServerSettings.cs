// Stand-in for Photon's server settings asset and its editor set-up (Photon SDK): the app ids a
// client connects with, kept as .asset files in the Resources folder beside the binaries.
using System.IO;
using UnityEngine;

namespace Photon
{
    public class ServerSettings : ScriptableObject
    {
        public string appId;

        public static string PathOf(string name) { return Path.Combine(Resources.Root, name + ".asset"); }

        /// <summary>Reads the asset file as it is now, or null when there is none.</summary>
        public static ServerSettings Read(string name)
        {
            return File.Exists(PathOf(name)) ? (ServerSettings)AssetFiles.LoadFile(PathOf(name)) : null;
        }

        /// <summary>Writes a settings asset with no app ids.</summary>
        public static void CreateAsset(string name)
        {
            Directory.CreateDirectory(Resources.Root);
            File.WriteAllText(PathOf(name), "{\"type\":\"Photon.ServerSettings\",\"fields\":{\"appId\":\"\"}}\n");
        }
    }
}

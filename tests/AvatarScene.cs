using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Servers;
using UnityEngine;
using VRAvatar;
using VRAvatar.AvatarData;
using VRAvatar.Networking;

/// <summary>The avatar network scene's objects against an in-process stand-in server; the AES key is generated per run.</summary>
internal sealed class AvatarScene : ServerScene
{
    public static readonly string VrmPath = Path.Combine(AppContext.BaseDirectory, "VRM", "ViveSyncAvatar.vrm");
    public readonly LoginHandler Login;
    public readonly AvatarDataManager Data;
    public readonly ViveServerAvatarService Service;
    public readonly ViveDownloadService Download;

    /// <summary>Sets AVATAR_AES_KEY (read once by AvatarEncryptUtility) when the process has none yet.</summary>
    public static byte[] Key()
    {
        if (Environment.GetEnvironmentVariable("AVATAR_AES_KEY") == null)
            Environment.SetEnvironmentVariable("AVATAR_AES_KEY", Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)));
        return Convert.FromBase64String(Environment.GetEnvironmentVariable("AVATAR_AES_KEY"));
    }

    public AvatarScene()
    {
        Key();
        new GameObject("VRAvatarManager").AddComponent<VRAvatarManager>();
        var network = new GameObject("AvatarNetwork");
        network.SetActive(false);
        Login = Kit.Wire(network.AddComponent<LoginHandler>(), ("serverUrl", Server.BaseUrl));
        Service = Kit.Wire(network.AddComponent<ViveServerAvatarService>(), ("serverUrl", Server.BaseUrl));
        Download = network.AddComponent<ViveDownloadService>();
        Data = network.AddComponent<AvatarDataManager>();
        network.SetActive(true);
    }

    /// <summary>Adds a test component wired as the scene wires it.</summary>
    public T AddTool<T>(string password) where T : MonoBehaviour
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        T tool = Kit.Wire(go.AddComponent<T>(), ("loginHandler", Login), ("avatarDataManager", Data), ("serverAvatarService", Service),
            ("downloadService", Download), ("email", Email), ("password", password));
        go.SetActive(true);
        return tool;
    }

    /// <summary>Stores an avatar with the model encrypted as the clients do (.NET's AES-GCM, tag after the ciphertext).</summary>
    public AvatarRecord Seed(bool activate)
    {
        byte[] model = File.ReadAllBytes(VrmPath), iv = RandomNumberGenerator.GetBytes(12), tag = new byte[16], cipher = new byte[model.Length];
        using (var aes = new AesGcm(Key(), 16)) aes.Encrypt(iv, model, cipher, tag);
        AvatarRecord avatar = Server.AddAvatar(Email, new JsonObject { ["avatarType"] = 0, ["modelData"] = new JsonObject { ["index"] = -1 } });
        avatar.Model = cipher.Concat(tag).ToArray();
        avatar.ModelIv = Convert.ToBase64String(iv);
        if (activate) Server.ActivatedAvatars[Email] = avatar.Id;
        return avatar;
    }
}

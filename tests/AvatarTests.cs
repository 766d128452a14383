/*
 * Drives the avatar feature end to end against an in-process server scene. Each test resets the
 * engine host, builds an AvatarScene, then signs in or seeds server records. It then pumps frames
 * until a callback fires or a log line appears, and asserts on the server's stored records and
 * requests. The first test checks that a stored model is AES-GCM ciphertext with a 16-byte tag
 * appended, and that a one-bit change makes the download fail. The other tests drive the load and
 * upload tools through sign-in, key presses, and upload, activate and delete calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Servers;
using UnityEngine;
using VRAvatar.AvatarCreator;
using VRAvatar.AvatarData;
using VRAvatar.Networking;
using Xunit;
using static AvatarScene;
using static Kit;
using static ServerScene;

public class AvatarTests
{
    /// <summary>
    /// Builds an unsaved VRM avatar with -1 ids and a detail object whose data is constructed for
    /// the Vrm type; this is the shape UploadAvatarCustomData receives in the first test.
    /// </summary>
    private static VRAvatarData NewVrmAvatar()
    {
        var detail = new VRAvatarIndexWithModelData(-1, "");
        detail.ConstructAvatarData(AvatarType.Vrm);
        return new VRAvatarData(-1L, null, null, AvatarType.Vrm, detail, 0L);
    }

    [Fact]
    public void UploadedModelIsStoredEncryptedAndDownloadsDecrypted_TamperedOneFails()
    {
        EngineHost.Reset();
        using var s = new AvatarScene();
        // Wires the data manager to the scene's service and download objects before any upload or
        // download below uses it.
        s.Data.Init(s.Service, s.Download);
        AccountProfile profile = null;
        s.Login.DoLogin(Email, Password, p => profile = p);
        // Sign-in is asynchronous; Pump runs frames until the callback sets the profile, and
        // asserting its result makes a timeout fail here rather than at a null profile.
        Assert.True(Pump(() => profile != null));
        VRAvatarData created = null, uploaded = null;
        // Metadata is uploaded first, and the returned record, not the local one, is what the
        // model upload attaches to.
        s.Data.UploadAvatarCustomData(profile.AccessToken, NewVrmAvatar(), d => created = d, Assert.Fail);
        Assert.True(Pump(() => created != null));
        byte[] model = File.ReadAllBytes(VrmPath);
        s.Data.UploadAvatarVRMData(profile.AccessToken, VrmPath, created, model, d => uploaded = d, Assert.Fail);
        Assert.True(Pump(() => uploaded != null));

        // Single also proves exactly one avatar record exists on the server.
        AvatarRecord stored = s.Server.Avatars.Single();
        // The IV is stored as Base64 text, and plain is sized to the model because GCM ciphertext
        // is as long as its plaintext.
        byte[] iv = Convert.FromBase64String(stored.ModelIv), plain = new byte[model.Length];
        // The stored blob is ciphertext followed by a 16-byte tag, matching the tag size given to
        // AesGcm. Decrypt throws when the tag does not verify, so reaching the next line already
        // shows the blob is intact.
        using (var aes = new AesGcm(Key(), 16)) aes.Decrypt(iv, stored.Model[..^16], stored.Model[^16..], plain);
        Assert.Equal(model, plain);
        // The ciphertext part must differ from the model, which rules out a store that kept it in
        // clear.
        Assert.NotEqual(model, stored.Model[..^16]);

        AvatarDataManager.RequestStatus? status = null;
        VRAvatarData downloaded = null;
        // A local function, so the same download can be repeated after tampering; the callback
        // records both the status and the avatar.
        void Download() => s.Data.DownloadAvatarData(profile.AccessToken, created.Id.Value, (st, d, m) => { status = st; downloaded = d; }, true);
        Download();
        Assert.True(Pump(() => status != null));
        Assert.Equal(model, downloaded.ModelData.ModelBytes);
        // A successful download also becomes the manager's current avatar, as the very same
        // instance.
        Assert.Same(downloaded, s.Data.CurrentAvatarData);

        // Flipping one bit of the stored ciphertext makes GCM tag verification fail on the next
        // download.
        stored.Model[5] ^= 1;
        // status is cleared so the pump waits for the new response instead of seeing the old one.
        status = null;
        Download();
        Assert.True(Pump(() => status != null));
        Assert.Equal(AvatarDataManager.RequestStatus.Failed, status);
        Assert.True(s.Logged("could not decrypt"));
    }

    [Fact]
    public void StartSignsInLoadsListAndGeneratesTheActivatedAvatar()
    {
        EngineHost.Reset();
        using var s = new AvatarScene();
        // One activated and one non-activated record are seeded; only the activated one may be
        // generated.
        AvatarRecord activated = s.Seed(true);
        s.Seed(false);
        s.AddTool<TestLoadAvatarNetwork>(Password);
        // Waits until the tool has signed in, fetched the list and instantiated an AvatarBase.
        Assert.True(Pump(() => UnityEngine.Object.FindObjectOfType<AvatarBase>() != null));
        var avatar = UnityEngine.Object.FindObjectOfType<AvatarBase>();
        // The object name comes from the activated record's id; for example, id 7 gives Avatar_7.
        Assert.Equal("Avatar_" + activated.Id, avatar.name);
        Assert.Equal("Head", avatar.HeadBone.name);
        Assert.Null(avatar.transform.parent);
        Assert.Contains(avatar.HeadBone, avatar.GetComponentsInChildren<Transform>(true));
        // A precision of 3 compares to three decimals, so the head bone must sit at a world height
        // of 1.4 within about 0.0005.
        Assert.Equal(1.4f, avatar.HeadBone.position.y, 3);
    }

    [Fact]
    public void WrongPasswordLogsLoginFailedAndAsksNothingMore()
    {
        EngineHost.Reset();
        using var s = new AvatarScene();
        s.Seed(true);
        s.AddTool<TestLoadAvatarNetwork>("wrong password");
        Assert.True(Pump(() => s.Logged("Login Failed")));
        // Extra frames give any follow-up request time to appear, yet the request log must still
        // hold only the login POST.
        EngineHost.Frames(30);
        Assert.Equal(new[] { "POST /account/login" }, s.Server.Requests);
    }

    [Fact]
    public void KeysAToFReachTheServer()
    {
        EngineHost.Reset();
        using var s = new AvatarScene();
        AvatarRecord avatar = s.Seed(false);
        s.AddTool<TestLoadAvatarNetwork>(Password);
        Assert.True(Pump(() => UnityEngine.Object.FindObjectOfType<AvatarBase>() != null));
        // Snapshot and head icon get different 4x3 images (opaque red and half-transparent blue),
        // so the uploads and downloads of each can be told apart.
        s.Data.CurrentAvatarData.Snapshot = Image(new Color32(200, 10, 10, 255));
        s.Data.CurrentAvatarData.HeadIcon = Image(new Color32(10, 10, 200, 128));
        // Each key press pumps frames until its success log line appears; the key name is the
        // assertion message, so a timeout names the step.
        void Press(KeyCode key, Func<bool> done) { EngineHost.PressKey(key); Assert.True(Pump(done), key.ToString()); }

        Press(KeyCode.A, () => s.Logged("===UploadCurrentAvatarData Success."));
        // The server keeps the PNG encoding of the snapshot byte for byte.
        Assert.Equal(s.Data.CurrentAvatarData.Snapshot.EncodeToPNG(), avatar.Snapshot);
        Press(KeyCode.B, () => s.Logged("===UploadCurrentActivatedAvatarById Success."));
        Assert.Equal(avatar.Id, s.Server.ActivatedAvatars[Email]);
        Press(KeyCode.C, () => s.Logged("===DownloadAvatarSnapshot Success."));
        // The download writes to _Snapshot.png in the working directory; both written files are
        // deleted at the end.
        Assert.Equal(avatar.Snapshot, File.ReadAllBytes("_Snapshot.png"));
        Press(KeyCode.D, () => s.Logged("device registered"));
        Assert.Equal("WindowsPlayer", (string)s.Server.Accounts[Email].Devices.Single()["platform"]);
        Press(KeyCode.E, () => s.Logged("===DownloadAvatarHeadIcon Success."));
        Assert.Equal(avatar.HeadIcon, File.ReadAllBytes("_HeadIcon.png"));
        Press(KeyCode.F, () => s.Logged("===UploadAvatarVRMData Success."));
        AvatarRecord added = s.Server.Avatars.Last();
        // The stored model length is the file size plus the 16-byte GCM tag, so a 1000-byte file
        // is stored as 1016 bytes.
        Assert.Equal(("ViveSyncAvatar.vrm", File.ReadAllBytes(VrmPath).Length + 16), (added.ModelFileName, added.Model.Length));
        File.Delete("_Snapshot.png");
        File.Delete("_HeadIcon.png");
    }

    /// <summary>
    /// Fills all 12 pixels of a 4x3 texture with one colour.
    /// </summary>
    private static Texture2D Image(Color32 color)
    {
        var texture = new Texture2D(4, 3);
        texture.SetPixels32(Enumerable.Repeat(color, 12).ToArray());
        return texture;
    }

    [Fact]
    public void UploadToolUploadsActivatesAndDeletes()
    {
        EngineHost.Reset();
        using var s = new AvatarScene();
        s.Seed(true);
        var tool = s.AddTool<TestUploadVrmAvatarToServer>(Password);
        // loginSuccessful is polled because the tool signs in by itself after being added.
        Assert.True(Pump(() => tool.loginSuccessful));
        tool.UploadVrm(VrmPath);
        Assert.True(Pump(() => s.Logged("=== UploadAvatarVRMData Success.")));
        AvatarRecord uploaded = s.Server.Avatars.Last();
        Assert.NotNull(uploaded.Model);
        tool.targetAvatarIdToHandle = (int)uploaded.Id;
        tool.SetActiveAvatar();
        Assert.True(Pump(() => s.Logged($"=== Set active avatar {uploaded.Id} succeed")));
        Assert.Equal(uploaded.Id, s.Server.ActivatedAvatars[Email]);
        tool.DeleteAvatar();
        Assert.True(Pump(() => s.Logged($"=== Delete avatar {uploaded.Id} succeed")));
        Assert.DoesNotContain(uploaded, s.Server.Avatars);
        // Deleting the same id a second time gets HTTP 404 from the server, and the tool logs that
        // as a failure.
        tool.DeleteAvatar();
        Assert.True(Pump(() => s.Logged($"===Delete avatar {uploaded.Id}failed: HTTP/1.1 404")));
    }
}

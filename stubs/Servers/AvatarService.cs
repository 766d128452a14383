// Stand-in for the avatar service: each account's avatar records as clients sent them, their
// encrypted model files with the IV header, their snapshot and head-icon PNG images, and the
// activated avatar of each account.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Servers
{
    public sealed class AvatarRecord
    {
        public long Id;
        public string Owner;
        public JsonObject Data;
        public byte[] Model, Snapshot, HeadIcon;
        public string ModelIv, ModelFileName;
    }

    public partial class StandInServer
    {
        /// <summary>Header that carries the IV of an encrypted model file.</summary>
        public const string IvHeader = "x-amz-meta-x-file-metadata";

        public readonly List<AvatarRecord> Avatars = new List<AvatarRecord>();
        /// <summary>The activated avatar's id of each account, by e-mail.</summary>
        public readonly Dictionary<string, long> ActivatedAvatars = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
        private long lastAvatarId;

        /// <summary>Stores a new avatar record of the account; "snapshot"/"headIcon" (base64 PNG) become its images.</summary>
        public AvatarRecord AddAvatar(string owner, JsonObject data)
        {
            lock (Gate)
            {
                var avatar = new AvatarRecord { Id = ++lastAvatarId, Owner = owner };
                Store(avatar, data);
                Avatars.Add(avatar);
                return avatar;
            }
        }

        private static void Store(AvatarRecord avatar, JsonObject data)
        {
            avatar.Snapshot = TakeImage(data, "snapshot") ?? avatar.Snapshot;
            avatar.HeadIcon = TakeImage(data, "headIcon") ?? avatar.HeadIcon;
            data.Remove("id");
            data["updateTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            avatar.Data = data;
        }

        private static byte[] TakeImage(JsonObject data, string key)
        {
            string png = (string)data[key];
            data.Remove(key);
            return png == null ? null : Convert.FromBase64String(png);
        }

        private JsonObject Output(AvatarRecord avatar, bool snapshot = false, bool headIcon = false)
        {
            var json = (JsonObject)avatar.Data.DeepClone();
            json["id"] = avatar.Id;
            if (avatar.Model != null)
            {
                json["modelData"] ??= new JsonObject();
                json["modelData"]["modelUrl"] = BaseUrl + "/avatars/" + avatar.Id + "/vrm";
                json["modelData"]["fileName"] = avatar.ModelFileName;
            }
            if (snapshot && avatar.Snapshot != null) json["snapshot"] = Convert.ToBase64String(avatar.Snapshot);
            if (headIcon && avatar.HeadIcon != null) json["headIcon"] = Convert.ToBase64String(avatar.HeadIcon);
            return json;
        }

        private AvatarRecord Find(Request request)
        {
            return Avatars.FirstOrDefault(a => a.Id == request.Id("id") && a.Owner == request.Account.Email);
        }

        private static Response NoAvatar(Request request) { return Response.Error(404, "no avatar " + request.Params["id"]); }

        [Route("GET /avatars", Auth = true)]
        private Response ListAvatars(Request request)
        {
            string owner = request.Account.Email;
            var list = Avatars.Where(a => a.Owner == owner).Select(a => (JsonNode)Output(a, request.Flag("snapshots"), request.Flag("headIcons")));
            return Response.Json(new JsonObject
            {
                ["activatedId"] = ActivatedAvatars.TryGetValue(owner, out long id) ? id : (long?)null,
                ["avatars"] = new JsonArray(list.ToArray())
            });
        }

        [Route("POST /avatars", Auth = true)]
        private Response CreateAvatar(Request request)
        {
            return Response.Json(Output(AddAvatar(request.Account.Email, request.Json.AsObject())), 201);
        }

        [Route("GET /avatars/{id}", Auth = true)]
        private Response GetAvatar(Request request)
        {
            AvatarRecord avatar = Find(request);
            return avatar == null ? NoAvatar(request) : Response.Json(Output(avatar));
        }

        /// <summary>Replaces the record; ?activate=true also activates it.</summary>
        [Route("PUT /avatars/{id}", Auth = true)]
        private Response UpdateAvatar(Request request)
        {
            AvatarRecord avatar = Find(request);
            if (avatar == null) return NoAvatar(request);
            Store(avatar, request.Json.AsObject());
            if (request.Flag("activate")) ActivatedAvatars[avatar.Owner] = avatar.Id;
            return Response.Json(Output(avatar));
        }

        [Route("DELETE /avatars/{id}", Auth = true)]
        private Response DeleteAvatar(Request request)
        {
            AvatarRecord avatar = Find(request);
            if (avatar == null) return NoAvatar(request);
            Avatars.Remove(avatar);
            if (ActivatedAvatars.TryGetValue(avatar.Owner, out long id) && id == avatar.Id) ActivatedAvatars.Remove(avatar.Owner);
            return Response.Json(new JsonObject { ["deleted"] = avatar.Id });
        }

        [Route("POST /avatars/{id}/activate", Auth = true)]
        private Response ActivateAvatar(Request request)
        {
            AvatarRecord avatar = Find(request);
            if (avatar == null) return NoAvatar(request);
            ActivatedAvatars[avatar.Owner] = avatar.Id;
            return Response.Json(Output(avatar));
        }

        /// <summary>Stores the model file as sent (encrypted) with the IV of its header; ?fileName= names it.</summary>
        [Route("PUT /avatars/{id}/vrm", Auth = true)]
        private Response UploadModel(Request request)
        {
            AvatarRecord avatar = Find(request);
            if (avatar == null) return NoAvatar(request);
            avatar.Model = request.Body;
            avatar.ModelIv = request.Headers[IvHeader];
            avatar.ModelFileName = request.Query["fileName"];
            return Response.Json(Output(avatar));
        }

        [Route("GET /avatars/{id}/vrm", Auth = true)]
        private Response DownloadModel(Request request)
        {
            AvatarRecord avatar = Find(request);
            if (avatar?.Model == null) return Response.Error(404, "no model file for avatar " + request.Params["id"]);
            Response response = Response.Bytes(avatar.Model, "application/octet-stream");
            response.Headers[IvHeader] = avatar.ModelIv;
            return response;
        }

        [Route("GET /avatars/{id}/snapshot", Auth = true), Route("GET /avatars/{id}/headicon", Auth = true)]
        private Response DownloadImage(Request request)
        {
            AvatarRecord avatar = Find(request);
            byte[] png = request.Path.EndsWith("/snapshot") ? avatar?.Snapshot : avatar?.HeadIcon;
            return png == null ? Response.Error(404, "no image") : Response.Bytes(png, "image/png");
        }
    }
}

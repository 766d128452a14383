// Stand-in for the meeting web service: each account's uploaded notes and their total size against
// the size limit (a setting of the stand-in), its saved personal data, and log-out.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json.Nodes;

namespace Servers
{
    public sealed class MeetingNote
    {
        public byte[] Png;
        public int Width, Height;
        public bool IsPublic;
    }

    public partial class StandInServer
    {
        /// <summary>Bytes each account may upload.</summary>
        public long MeetingSizeLimit = 1L << 30;

        /// <summary>While true the storage route fails (500), as a service that is down.</summary>
        public bool MeetingStorageFails;

        /// <summary>Bytes each account has uploaded, by e-mail: seeded, then grown by its notes.</summary>
        public readonly Dictionary<string, long> UploadedSizes = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);

        public readonly List<MeetingNote> Notes = new List<MeetingNote>();

        /// <summary>Each account's saved personal data (JSON) as its client sent it, by e-mail.</summary>
        public readonly Dictionary<string, string> PersonalData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        [Route("GET /meeting/storage", Auth = true)]
        private Response GetStorage(Request request)
        {
            if (MeetingStorageFails) return Response.Error(500, "storage service unavailable");
            UploadedSizes.TryGetValue(request.Account.Email, out long uploaded);
            return Response.Json(new JsonObject { ["uploadedSize"] = uploaded, ["sizeLimit"] = MeetingSizeLimit });
        }

        [Route("POST /meeting/notes", Auth = true)]
        private Response UploadNote(Request request)
        {
            string owner = request.Account.Email;
            Notes.Add(new MeetingNote
            {
                Png = request.Body, IsPublic = request.Flag("isPublic"),
                Width = int.Parse(request.Query["width"]), Height = int.Parse(request.Query["height"])
            });
            UploadedSizes.TryGetValue(owner, out long uploaded);
            UploadedSizes[owner] = uploaded + request.Body.Length;
            return Response.Json(new JsonObject { ["noteId"] = Notes.Count, ["uploadedSize"] = UploadedSizes[owner] });
        }

        [Route("GET /meeting/personal-data", Auth = true)]
        private Response GetPersonalData(Request request)
        {
            return PersonalData.TryGetValue(request.Account.Email, out string json)
                ? Response.Bytes(Encoding.UTF8.GetBytes(json), "application/json") : Response.Json(new JsonObject());
        }

        [Route("PUT /meeting/personal-data", Auth = true)]
        private Response SavePersonalData(Request request)
        {
            PersonalData[request.Account.Email] = request.Json.ToJsonString();
            return Response.Json(new JsonObject());
        }

        /// <summary>Ends the session: the request's token no longer signs in.</summary>
        [Route("POST /meeting/logout", Auth = true)]
        private Response Logout(Request request)
        {
            request.Account.Tokens.Remove(request.Headers["Authorization"].Substring(7));
            return Response.Json(new JsonObject());
        }
    }
}

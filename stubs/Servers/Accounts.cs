// Stand-in for the sign-in service: accounts seeded from a data file, a token for a right password
// and a refusal otherwise; the devices that signed-in clients register are recorded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace Servers
{
    public sealed class Account
    {
        public string Email, Password;
        public readonly List<string> Tokens = new List<string>();
        public readonly List<JsonObject> Devices = new List<JsonObject>();
    }

    public partial class StandInServer
    {
        /// <summary>Accounts by e-mail.</summary>
        public readonly Dictionary<string, Account> Accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);

        private void LoadAccounts(string file)
        {
            if (!File.Exists(file)) return;
            foreach (JsonNode a in JsonNode.Parse(File.ReadAllText(file)).AsArray())
                Accounts[(string)a["email"]] = new Account { Email = (string)a["email"], Password = (string)a["password"] };
        }

        private Account AccountByToken(string token)
        {
            lock (Gate) return Accounts.Values.FirstOrDefault(a => a.Tokens.Contains(token));
        }

        [Route("POST /account/login")]
        private Response Login(Request request)
        {
            JsonNode body = request.Json;
            if (!Accounts.TryGetValue((string)body["email"] ?? "", out Account account) || account.Password != (string)body["password"])
                return Response.Error(401, "wrong e-mail or password");
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
            account.Tokens.Add(token);
            return Response.Json(new JsonObject { ["accessToken"] = token });
        }

        [Route("POST /account/devices", Auth = true)]
        private Response RegisterDevice(Request request)
        {
            JsonObject device = request.Json.AsObject();
            device["deviceId"] = request.Account.Devices.Count + 1;
            request.Account.Devices.Add(device);
            return Response.Json(device);
        }
    }
}

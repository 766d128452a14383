// Stand-in for the web services the project's clients call: one small HTTP server on 127.0.0.1
// that holds everything in memory. Each service is a file of this partial class whose handlers
// carry [Route("METHOD /path/{name}")]; the server finds them when it is made.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Servers
{
    /// <summary>Marks a handler: "METHOD /path/{name}". Auth: only for a request with a signed-in account's token.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class RouteAttribute : Attribute
    {
        public RouteAttribute(string route) { Route = route; }
        public string Route { get; }
        public bool Auth { get; set; }
    }

    public sealed class Request
    {
        public string Method, Path;
        public NameValueCollection Query, Headers;
        public byte[] Body = new byte[0];
        public Dictionary<string, string> Params = new Dictionary<string, string>();
        /// <summary>The account whose token the request carries, or null.</summary>
        public Account Account;

        public JsonNode Json { get { return JsonNode.Parse(Body); } }
        public long Id(string name) { return long.Parse(Params[name]); }
        public bool Flag(string name) { return bool.TryParse(Query?[name], out bool v) && v; }
    }

    public sealed class Response
    {
        public int Status = 200;
        public byte[] Body = new byte[0];
        public string ContentType = "application/json";
        public Dictionary<string, string> Headers = new Dictionary<string, string>();

        public static Response Json(JsonNode json, int status = 200)
        {
            return new Response { Status = status, Body = Encoding.UTF8.GetBytes(json?.ToJsonString() ?? "null") };
        }

        public static Response Bytes(byte[] body, string contentType) { return new Response { Body = body, ContentType = contentType }; }

        public static Response Error(int status, string message) { return Json(new JsonObject { ["error"] = message }, status); }
    }

    public partial class StandInServer : IDisposable
    {
        private readonly List<(string method, string[] path, RouteAttribute route, MethodInfo handler)> routes;
        private HttpListener listener;

        /// <summary>Lock of the server's state: handlers run under it; hold it to read or seed state while it runs.</summary>
        public readonly object Gate = new object();

        /// <summary>"METHOD /path" of every request received, in order.</summary>
        public readonly List<string> Requests = new List<string>();

        /// <summary>http://127.0.0.1:port, once started.</summary>
        public string BaseUrl { get; private set; }

        /// <summary>Accounts come from accounts.json beside the server.</summary>
        public StandInServer()
        {
            routes = GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .SelectMany(m => m.GetCustomAttributes<RouteAttribute>().Select(r => (r.Route.Split(' ')[0], r.Route.Split(' ')[1].Trim('/').Split('/'), r, m)))
                .OrderBy(r => r.Item2.Count(s => s.StartsWith("{"))).ToList();
            LoadAccounts(Path.Combine(AppContext.BaseDirectory, "accounts.json"));
        }

        /// <summary>Listens on 127.0.0.1 at the port (0: a free one).</summary>
        public StandInServer Start(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseUrl = "http://127.0.0.1:" + port;
            listener = new HttpListener();
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            Task.Run(Serve);
            return this;
        }

        public void Dispose()
        {
            if (listener != null && listener.IsListening) listener.Close();
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            Response response;
            try
            {
                var body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                response = Dispatch(new Request
                {
                    Method = context.Request.HttpMethod, Path = context.Request.Url.AbsolutePath,
                    Query = context.Request.QueryString, Headers = context.Request.Headers, Body = body.ToArray()
                });
            }
            catch (Exception e)
            {
                response = Response.Error(400, e.Message);
            }
            HttpListenerResponse r = context.Response;
            r.StatusCode = response.Status;
            r.ContentType = response.ContentType;
            foreach (var h in response.Headers) if (h.Value != null) r.Headers[h.Key] = h.Value;
            r.ContentLength64 = response.Body.Length;
            r.OutputStream.Write(response.Body, 0, response.Body.Length);
            r.Close();
        }

        /// <summary>Finds the route of the request and runs its handler under the state lock.</summary>
        private Response Dispatch(Request request)
        {
            lock (Gate) Requests.Add(request.Method + " " + request.Path);
            string[] path = request.Path.Trim('/').Split('/');
            foreach (var route in routes.Where(r => r.method == request.Method && r.path.Length == path.Length))
            {
                var args = new Dictionary<string, string>();
                int i = 0;
                for (; i < path.Length; i++)
                {
                    if (route.path[i].StartsWith("{")) args[route.path[i].Trim('{', '}')] = Uri.UnescapeDataString(path[i]);
                    else if (route.path[i] != path[i]) break;
                }
                if (i < path.Length) continue;
                request.Params = args;
                lock (Gate)
                {
                    string auth = request.Headers?["Authorization"];
                    request.Account = auth != null && auth.StartsWith("Bearer ") ? AccountByToken(auth.Substring(7)) : null;
                    if (route.route.Auth && request.Account == null) return Response.Error(401, "not signed in");
                    try { return (Response)route.handler.Invoke(this, new object[] { request }); }
                    catch (TargetInvocationException e) { return Response.Error(400, e.InnerException.Message); }
                }
            }
            return Response.Error(404, "no route for " + request.Method + " " + request.Path);
        }
    }
}

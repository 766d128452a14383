// Stand-in for UnityEngine.Networking (Unity engine): UnityWebRequest sends real HTTP requests with
// HttpClient; like Unity, it completes on the main thread, in a frame after the response arrives
// (posted to the engine's SynchronizationContext).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public partial class UnityWebRequest
    {
        /// <summary>
        /// Unity's UnityWebRequest.Result also has DataProcessingError, which this stub lacks, so a
        /// finished request here ends only as Success, ConnectionError or ProtocolError.
        /// </summary>
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        private static readonly HttpClient client = new HttpClient();
        private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> responseHeaders;

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public void SetRequestHeader(string name, string value) { requestHeaders[name] = value; }

        public string GetResponseHeader(string name)
        {
            return responseHeaders != null && responseHeaders.TryGetValue(name, out string v) ? v : null;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            SynchronizationContext context = SynchronizationContext.Current;
            Task.Run(Exchange).ContinueWith(t =>
            {
                // When the calling thread has no SynchronizationContext, the outcome is applied
                // and the operation completed on a thread-pool thread as soon as the response
                // arrives, whereas Unity always completes a request on its main thread during a
                // frame.
                if (context == null) Finish(op, t.Result); else context.Post(_ => Finish(op, t.Result), null);
            });
            return op;
        }

        /// <summary>Sends the request off the main thread; the returned action applies the outcome.</summary>
        private async Task<Action> Exchange()
        {
            try
            {
                var message = new HttpRequestMessage(new HttpMethod(method), url);
                if (uploadHandler != null)
                {
                    message.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
                    message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                }
                foreach (var h in requestHeaders)
                {
                    if (message.Headers.TryAddWithoutValidation(h.Key, h.Value) || message.Content == null) continue;
                    message.Content.Headers.Remove(h.Key);
                    message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                using (HttpResponseMessage response = await client.SendAsync(message).ConfigureAwait(false))
                {
                    byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    var headers = response.Headers.Concat(response.Content.Headers)
                        .ToDictionary(h => h.Key, h => string.Join(", ", h.Value), StringComparer.OrdinalIgnoreCase);
                    int code = (int)response.StatusCode;
                    return () =>
                    {
                        responseHeaders = headers;
                        if (downloadHandler != null) downloadHandler.bytes = body;
                        result = code >= 400 ? Result.ProtocolError : Result.Success;
                        if (code >= 400) error = "HTTP/1.1 " + code + " " + response.ReasonPhrase;
                    };
                }
            }
            catch (Exception e)
            {
                return () =>
                {
                    result = Result.ConnectionError;
                    error = e is HttpRequestException ? "Cannot connect to destination host" : e.Message;
                };
            }
        }

        private void Finish(UnityWebRequestAsyncOperation op, Action apply)
        {
            apply();
            op.Complete();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation() { }
    }

    public class DownloadHandler
    {
        internal byte[] bytes;

        public byte[] data { get { return bytes; } }
        public string text { get { return bytes == null ? "" : Encoding.UTF8.GetString(bytes); } }
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UploadHandler
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; } = "application/octet-stream";
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }
}

// Stands in for the Unity engine: UnityWebRequest, done with real HTTP on a background thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Threading;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly List<UnityWebRequestAsyncOperation> inFlight = new List<UnityWebRequestAsyncOperation>();
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        readonly string url, method;

        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }

        /// <summary>
        /// This certificate rule applies to the whole process through ServicePointManager, so it
        /// covers every HttpWebRequest there; Unity's UnityWebRequest checks certificates per
        /// request and takes custom rules only from its certificateHandler.
        /// </summary>
        static UnityWebRequest()
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            // A loopback host's self-signed certificate is accepted; any other host is checked as usual.
            ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, errors) =>
                errors == SslPolicyErrors.None || sender is HttpWebRequest r && r.RequestUri.IsLoopback;
        }

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        /// <summary>
        /// Sending the same request again starts a second transfer here, whereas Unity throws
        /// InvalidOperationException when a request already sent is sent again.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            result = Result.InProgress;
            lock (inFlight) inFlight.Add(op);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try { Send(); }
                catch (Exception e) { Fail(Result.ConnectionError, e.Message); }
                op.done = true;
            });
            return op;
        }

        void Send()
        {
            var req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = method;
            foreach (var h in headers)
                switch (h.Key.ToLowerInvariant())
                {
                    case "content-type": req.ContentType = h.Value; break;
                    case "accept": req.Accept = h.Value; break;
                    case "user-agent": req.UserAgent = h.Value; break;
                    default: req.Headers[h.Key] = h.Value; break;
                }
            HttpWebResponse resp;
            try
            {
                if (uploadHandler != null)
                {
                    if (req.ContentType == null) req.ContentType = "application/octet-stream";
                    req.ContentLength = uploadHandler.data.Length;
                    using (var s = req.GetRequestStream()) s.Write(uploadHandler.data, 0, uploadHandler.data.Length);
                }
                resp = (HttpWebResponse)req.GetResponse();
            }
            catch (WebException e) when (e.Response is HttpWebResponse r) { resp = r; }
            catch (WebException e) { Fail(Result.ConnectionError, ConnectionMessage(e)); return; }
            using (resp)
            {
                var responseCode = (long)resp.StatusCode;
                var body = new MemoryStream();
                using (var s = resp.GetResponseStream()) s.CopyTo(body);
                if (downloadHandler != null) downloadHandler.data = body.ToArray();
                if (responseCode >= 400) Fail(Result.ProtocolError, "HTTP/" + resp.ProtocolVersion + " " + responseCode + " " + resp.StatusDescription);
                else result = Result.Success;
            }
        }

        /// <summary>Requests sent whose end no frame has seen yet.</summary>
        internal static int Pending { get { lock (inFlight) return inFlight.Count; } }

        /// <summary>The requests already done when a frame starts; that frame delivers them.</summary>
        internal static UnityWebRequestAsyncOperation[] Done() { lock (inFlight) return inFlight.FindAll(o => o.isDone).ToArray(); }
        internal static void Delivered(UnityWebRequestAsyncOperation[] ops) { lock (inFlight) inFlight.RemoveAll(o => Array.IndexOf(ops, o) >= 0); }

        void Fail(Result r, string message) { result = r; error = message; }

        static string ConnectionMessage(WebException e)
        {
            switch (e.Status)
            {
                case WebExceptionStatus.NameResolutionFailure: return "Cannot resolve destination host";
                case WebExceptionStatus.ConnectFailure: return "Cannot connect to destination host";
                case WebExceptionStatus.TrustFailure:
                case WebExceptionStatus.SecureChannelFailure: return "Unable to complete SSL connection";
                case WebExceptionStatus.Timeout: return "Request timeout";
                default: return e.Message;
            }
        }

        /// <summary>
        /// Does nothing in this stub; Unity's Dispose frees the request's native resources and, by
        /// default, disposes its upload and download handlers.
        /// </summary>
        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UploadHandler
    {
        internal byte[] data;
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }
}

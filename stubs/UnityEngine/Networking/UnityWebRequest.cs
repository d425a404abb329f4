// Stand-in for Unity's UnityEngine.Networking.UnityWebRequest: real HTTP through HttpClient on a background task; the result and `completed` reach the main thread from UnityPlayer.OnUpdate,
// on the second frame after the request was sent at the earliest (a round trip to a server takes longer than a frame, even when the server is on loopback), never for a request sent before a UnityPlayer.Reset().
// Only loopback is ever contacted. The environment variable GAME_SERVER_MAP (read once) maps the host:port of a URL to a
// loopback host:port, e.g. "listener.logz.io:8071=127.0.0.1:5081;koth.game-server.example=127.0.0.1:5080" (no port: the
// scheme's default); a mapped https URL is sent as plain http to that listener. A URL to any other non-loopback host
// fails at once with a connection error; no request is sent. UnityWebRequest.MapServer(from, to) adds or replaces one such
// entry in code (the host maps the game's fixed server addresses to the stand-in servers it starts).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        public const string kHttpVerbGET = "GET";

        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        static readonly ConcurrentQueue<(int sent, Action finish)> finished = new ConcurrentQueue<(int, Action)>();
        // Counts UnityPlayer.Reset()s: a request sent before a reset never finishes (its process is gone).
        static int run;

        static readonly Dictionary<string, string> serverMap = ReadServerMap(Environment.GetEnvironmentVariable("GAME_SERVER_MAP"));

        static UnityWebRequest()
        {
            UnityPlayer.OnUpdate += DeliverFinished;
        }

        static Dictionary<string, string> ReadServerMap(string setting)
        {
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var entry in (setting ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var parts = entry.Split('=', 2, StringSplitOptions.TrimEntries);
                if (parts.Length == 2)
                    map[parts[0]] = parts[1];
            }
            return map;
        }

        // One GAME_SERVER_MAP entry: from = "host:port" (or "host" for the scheme's default port), to = a loopback "host:port".
        public static void MapServer(string from, string to)
        {
            serverMap[from] = to;
        }

        // The URL to send to: loopback as is, a mapped host:port replaced by its loopback target, anything else null.
        static Uri Redirect(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
                return null;
            if (uri.IsLoopback)
                return uri;
            if (!serverMap.TryGetValue(uri.Host + ":" + uri.Port, out var target) && !(uri.IsDefaultPort && serverMap.TryGetValue(uri.Host, out target)))
                return null;
            var builder = new UriBuilder(uri) { Scheme = Uri.UriSchemeHttp };
            var colon = target.LastIndexOf(':');
            builder.Host = colon < 0 ? target : target.Substring(0, colon);
            if (colon >= 0)
                builder.Port = int.Parse(target.Substring(colon + 1));
            return builder.Uri.IsLoopback ? builder.Uri : null;
        }

        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        UnityWebRequestAsyncOperation operation;

        public UnityWebRequest()
        {
        }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public int timeout { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;

        public void SetRequestHeader(string name, string value)
        {
            headers[name] = value;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null)
                throw new InvalidOperationException("UnityWebRequest has already been sent");
            operation = new UnityWebRequestAsyncOperation(this);
            int sent = Time.frameCount;
            int sentRun = run;
            var target = Redirect(url);
            if (target == null)
            {
                finished.Enqueue((sent, () => Finish(sentRun, 0, null, null, "Cannot connect to destination host")));
                return operation;
            }
            var message = new HttpRequestMessage(new HttpMethod(method), target);
            if (uploadHandler != null)
            {
                message.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
                message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
            }
            foreach (var header in headers)
            {
                if (message.Content != null && header.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                {
                    message.Content.Headers.Remove(header.Key);
                    message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                else
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            var cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            Task.Run(async () =>
            {
                long code = 0;
                byte[] body = null;
                string failure = null;
                string reason = null;
                try
                {
                    using (var response = await client.SendAsync(message, cancel.Token).ConfigureAwait(false))
                    {
                        code = (long)response.StatusCode;
                        reason = response.ReasonPhrase;
                        body = await response.Content.ReadAsByteArrayAsync(cancel.Token).ConfigureAwait(false);
                    }
                }
                catch (OperationCanceledException)
                {
                    failure = "Request timeout";
                }
                catch (Exception e)
                {
                    failure = e.InnerException?.Message ?? e.Message;
                }
                finally
                {
                    cancel.Dispose();
                    message.Dispose();
                }
                finished.Enqueue((sent, () => Finish(sentRun, code, reason, body, failure)));
            });
            return operation;
        }

        internal static void Reset()
        {
            run++;
        }

        // On the main thread.
        void Finish(int sentRun, long code, string reason, byte[] body, string failure)
        {
            if (sentRun != run)
                return;
            responseCode = code;
            if (failure != null)
            {
                result = Result.ConnectionError;
                error = failure;
            }
            else if (code >= 400)
            {
                result = Result.ProtocolError;
                error = $"HTTP/1.1 {code} {reason}";
            }
            else
                result = Result.Success;
            downloadHandler?.SetData(body ?? new byte[0]);
            isDone = true;
            operation.Complete();
        }

        static void DeliverFinished()
        {
            var later = new List<(int, Action)>();
            while (finished.TryDequeue(out var entry))
            {
                if (entry.sent >= Time.frameCount - 1)
                {
                    later.Add(entry);
                    continue;
                }
                try
                {
                    entry.finish();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            foreach (var entry in later)
                finished.Enqueue(entry);
        }

        public void Dispose()
        {
            downloadHandler?.Dispose();
            uploadHandler?.Dispose();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest webRequest)
        {
            this.webRequest = webRequest;
        }

        public UnityWebRequest webRequest { get; }
    }

    public class DownloadHandler : IDisposable
    {
        byte[] received;

        public bool isDone { get; private set; }
        public byte[] data => received;
        public string text => received == null ? null : Encoding.UTF8.GetString(received);

        internal void SetData(byte[] bytes)
        {
            received = bytes;
            isDone = true;
        }

        public void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; } = "application/octet-stream";

        public void Dispose()
        {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }
}

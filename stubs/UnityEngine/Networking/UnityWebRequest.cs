// Stand-in for Unity's UnityEngine.Networking.UnityWebRequest: real HTTP through HttpClient on a background task; the result and `completed` reach the main thread from UnityPlayer.OnUpdate.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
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
        public const string kHttpVerbPOST = "POST";

        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        static readonly ConcurrentQueue<Action> finished = new ConcurrentQueue<Action>();

        static UnityWebRequest()
        {
            UnityPlayer.OnUpdate += DeliverFinished;
        }

        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        UnityWebRequestAsyncOperation operation;

        public UnityWebRequest()
        {
        }

        public UnityWebRequest(string url) : this(url, kHttpVerbGET)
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

        public string GetRequestHeader(string name) => headers.TryGetValue(name, out var value) ? value : null;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null)
                throw new InvalidOperationException("UnityWebRequest has already been sent");
            operation = new UnityWebRequestAsyncOperation(this);
            var message = new HttpRequestMessage(new HttpMethod(method), url);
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
                finished.Enqueue(() => Finish(code, reason, body, failure));
            });
            return operation;
        }

        // On the main thread.
        void Finish(long code, string reason, byte[] body, string failure)
        {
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
            while (finished.TryDequeue(out var finish))
            {
                try
                {
                    finish();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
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
        public static string GetContent(UnityWebRequest www) => www.downloadHandler?.text;
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; } = "application/octet-stream";
        public float progress => 1f;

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

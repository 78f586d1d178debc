// Stand-in for the BestHTTP library: a small replacement over System.Net.Http. A request posts its fields as an
// application/x-www-form-urlencoded form, honours ConnectTimeout and Timeout, and is an IEnumerator that a
// coroutine can yield until the request ends (Finished, Error, TimedOut or ConnectionTimedOut). As BestHTTP hands a
// finished request to Unity's main thread in its per-frame update, the end shows from the frame after Send on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP
{
    public enum HTTPMethods { Get, Post }

    public enum HTTPRequestStates { Initial, Queued, Processing, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }

    public class HTTPResponse
    {
        public int StatusCode { get; }
        public byte[] Data { get; }
        public string DataAsText => Encoding.UTF8.GetString(Data);

        internal HTTPResponse(int statusCode, byte[] data)
        {
            StatusCode = statusCode;
            Data = data;
        }
    }

    public class HTTPRequest : IEnumerator
    {
        private readonly Uri m_uri;
        private readonly HTTPMethods m_method;
        private readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();
        private readonly Dictionary<string, string> m_headers = new Dictionary<string, string>();
        private volatile HTTPRequestStates m_state = HTTPRequestStates.Initial, m_outcome = HTTPRequestStates.Initial;
        private int m_sentFrame;

        public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(20);
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);
        public HTTPRequestStates State => m_state;
        public Exception Exception { get; private set; }
        /// <summary>Set when an HTTP answer came (state Finished), whatever its status; null otherwise.</summary>
        public HTTPResponse Response { get; private set; }

        public HTTPRequest(Uri uri, HTTPMethods method)
        {
            m_uri = uri;
            m_method = method;
        }

        public void AddField(string name, string value) => m_fields.Add(new KeyValuePair<string, string>(name, value));

        /// <summary>Request headers only; content headers such as Content-Type are ignored, since the fields
        /// always go as a form.</summary>
        public void SetHeader(string name, string value) => m_headers[name] = value;

        public HTTPRequest Send()
        {
            m_state = HTTPRequestStates.Processing;
            m_sentFrame = UnityEngine.Time.frameCount;
            Task.Run(RunAsync);
            return this;
        }

        private async Task RunAsync()
        {
            bool connectTimedOut = false;
            var handler = new SocketsHttpHandler
            {
                UseProxy = false,
                ConnectCallback = async (ctx, ct) =>
                {
                    var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
                    using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
                    cts.CancelAfter(ConnectTimeout);
                    try
                    {
                        await socket.ConnectAsync(ctx.DnsEndPoint, cts.Token);
                        return new NetworkStream(socket, true);
                    }
                    catch (OperationCanceledException) when (!ct.IsCancellationRequested)
                    {
                        socket.Dispose();
                        connectTimedOut = true;
                        throw new TimeoutException("Connection timed out");
                    }
                    catch
                    {
                        socket.Dispose();
                        throw;
                    }
                }
            };
            using var client = new HttpClient(handler) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
            using var timeout = new CancellationTokenSource(Timeout);
            try
            {
                var req = new HttpRequestMessage(m_method == HTTPMethods.Post ? HttpMethod.Post : HttpMethod.Get, m_uri);
                if (m_fields.Count > 0) req.Content = new FormUrlEncodedContent(m_fields);
                foreach (var h in m_headers) req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                using HttpResponseMessage res = await client.SendAsync(req, timeout.Token);
                byte[] data = await res.Content.ReadAsByteArrayAsync(timeout.Token);
                Response = new HTTPResponse((int)res.StatusCode, data);
                m_outcome = HTTPRequestStates.Finished;
            }
            catch (Exception e)
            {
                Exception = e;
                m_outcome = connectTimedOut ? HTTPRequestStates.ConnectionTimedOut
                        : timeout.IsCancellationRequested ? HTTPRequestStates.TimedOut
                        : HTTPRequestStates.Error;
            }
        }

        // IEnumerator: keeps going while the request is queued or running; the outcome shows in a later frame than Send.
        public object Current => null;
        public bool MoveNext()
        {
            if (m_outcome != HTTPRequestStates.Initial && UnityEngine.Time.frameCount != m_sentFrame) m_state = m_outcome;
            return m_state == HTTPRequestStates.Queued || m_state == HTTPRequestStates.Processing;
        }
        public void Reset() { }
    }
}

// Stand-in for Unity's WWW and UnityEngine.Networking.UnityWebRequest, over HttpClient: a request runs in
// the background while the coroutine that yields it waits; error is null on a 2xx answer, else the status
// line or the exception's message.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    internal static class Http
    {
        /// <summary>
        /// Requests here fail after 10 seconds. Unity's UnityWebRequest has no timeout unless its
        /// timeout is set, and WWW has none.
        /// </summary>
        internal static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        internal static async Task<(string text, string error)> Send(string url, byte[] body, Dictionary<string, string> headers)
        {
            try
            {
                var request = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (body != null)
                {
                    request.Content = new ByteArrayContent(body);
                    request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
                }
                if (headers != null)
                    foreach (var h in headers)
                        if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase) && request.Content != null)
                            request.Content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(h.Value);
                        else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                using (HttpResponseMessage response = await client.SendAsync(request))
                {
                    string text = await response.Content.ReadAsStringAsync();
                    return (text, response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase);
                }
            }
            catch (Exception e)
            {
                return (string.Empty, e.InnerException?.Message ?? e.Message);
            }
        }
    }

    public class WWW : CustomYieldInstruction
    {
        readonly Task<(string text, string error)> task;
        public string url { get; }

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            task = Http.Send(url, postData, headers);
        }

        public bool isDone => task.IsCompleted;
        public override bool keepWaiting => !task.IsCompleted;
        public string text => task.Result.text;
        public string error => task.Result.error;
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; } = string.Empty;
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public string url { get; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public string error { get; private set; }
        public bool isDone { get; private set; }

        UnityWebRequest(string url) { this.url = url; }
        public static UnityWebRequest Get(string url) { return new UnityWebRequest(url); }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            Http.Send(url, null, null).ContinueWith(t =>
            {
                downloadHandler.text = t.Result.text;
                error = t.Result.error;
                isDone = true;
                op.isDone = true;
            });
            return op;
        }

        public void Dispose() { }
    }
}

// Stands in for Unity's WWW, WWWForm over real HTTP on a background thread, results handed to the main thread.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        internal static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        byte[] data = new byte[0];
        Texture2D tex;
        public string url { get; }
        public bool isDone { get; private set; }
        public string error { get; private set; }
        public byte[] bytes => data;
        public string text => Encoding.UTF8.GetString(data);
        public Texture2D texture { get { if (tex == null) { tex = new Texture2D(2, 2); tex.LoadImage(data); } return tex; } }
        public override bool keepWaiting => !isDone;
        public WWW(string url) : this(url, (WWWForm)null) { }
        public WWW(string url, WWWForm form)
        {
            this.url = url;
            var req = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, StandIn.Settings.Redirect(url));
            if (form != null) req.Content = new FormUrlEncodedContent(form.fields);
            Send(req, (body, err) => { data = body; error = err; isDone = true; });
        }
        /// <summary>
        /// Does nothing; Unity's Dispose aborts a request still in progress.
        /// </summary>
        public void Dispose() { }

        internal static void Send(HttpRequestMessage req, Action<byte[], string> done)
        {
            Task.Run(async () =>
            {
                byte[] body = new byte[0]; string err = null;
                try
                {
                    using (var resp = await http.SendAsync(req))
                    {
                        body = await resp.Content.ReadAsByteArrayAsync();
                        if (!resp.IsSuccessStatusCode) err = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                    }
                }
                catch (Exception e) { err = e.InnerException?.Message ?? e.Message; }
                StandIn.MainThread.Post(() => done(body, err));
            });
        }
    }
}

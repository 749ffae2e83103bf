// Stand-in for the game engine: web requests. A form is POSTed as application/x-www-form-urlencoded (GET without
// a form) on a background task; coroutines wait while isDone is false.
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        public List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }

    public class WWW
    {
        static readonly HttpClient client = new HttpClient();

        public readonly string url;
        public string text = "";
        public string error;            // null on success; the failure or the non-2xx status otherwise
        public volatile bool isDone;

        public WWW(string url) : this(url, null) { }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            var fields = form == null ? null : new List<KeyValuePair<string, string>>(form.fields);
            Task.Run(async () =>
            {
                try
                {
                    using (HttpResponseMessage response = fields == null ? await client.GetAsync(url)
                        : await client.PostAsync(url, new FormUrlEncodedContent(fields)))
                    {
                        text = await response.Content.ReadAsStringAsync();
                        if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
                catch (System.Exception e) { error = e.Message; }
                isDone = true;
            });
        }
    }
}

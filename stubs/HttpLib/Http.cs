// Stand-in for the JumpKick.HttpLib package, which no registry here serves: only the members the
// library calls, doing real HTTP over HttpClient. Go() returns at once; the callbacks run later on a
// pool thread, as with the package.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace JumpKick.HttpLib
{
    public static class Http
    {
        internal static readonly HttpClient Client = new HttpClient();

        public static Request Get(string url)
        {
            return new Request(HttpMethod.Get, url);
        }

        public static Request Post(string url)
        {
            return new Request(HttpMethod.Post, url);
        }
    }

    public class Request
    {
        private readonly HttpMethod method;
        private readonly string url;
        private HttpContent content;
        private Action<string> success;
        private Action<WebException> fail;
        private string downloadFile;
        private Action<long, long?> downloadProgress;
        private Action<WebHeaderCollection> downloadDone;

        internal Request(HttpMethod method, string url)
        {
            this.method = method;
            this.url = url;
        }

        public Request Form(object fields)
        {
            content = new FormUrlEncodedContent(fields.GetType().GetProperties()
                .Select(p => new KeyValuePair<string, string>(p.Name, Convert.ToString(p.GetValue(fields, null)) ?? "")));
            return this;
        }

        public Request Body(string contentType, string text)
        {
            content = new StringContent(text ?? "");
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(contentType);
            return this;
        }

        public Request OnSuccess(Action<string> action)
        {
            success = action;
            return this;
        }

        public Request OnFail(Action<WebException> action)
        {
            fail = action;
            return this;
        }

        public Request DownloadTo(string file, Action<long, long?> progress, Action<WebHeaderCollection> done)
        {
            downloadFile = file;
            downloadProgress = progress;
            downloadDone = done;
            return this;
        }

        public void Go()
        {
            Task.Run(Send);
        }

        private async Task Send()
        {
            string text;
            try
            {
                HttpResponseMessage response = await Http.Client.SendAsync(new HttpRequestMessage(method, url) { Content = content },
                    HttpCompletionOption.ResponseHeadersRead);
                if (!response.IsSuccessStatusCode)
                {
                    throw new WebException("The remote server returned an error: (" + (int)response.StatusCode + ") " + response.ReasonPhrase + ".",
                        WebExceptionStatus.ProtocolError);
                }
                if (downloadFile != null)
                {
                    await Download(response);
                    return;
                }
                text = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                fail?.Invoke(ex as WebException ?? new WebException(ex.Message, ex));
                return;
            }
            success?.Invoke(text);
        }

        private async Task Download(HttpResponseMessage response)
        {
            long? total = response.Content.Headers.ContentLength;
            using (Stream input = await response.Content.ReadAsStreamAsync())
            using (FileStream output = File.Create(downloadFile))
            {
                byte[] buffer = new byte[8192];
                long copied = 0;
                int read;
                while ((read = await input.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    copied += read;
                    downloadProgress?.Invoke(copied, total);
                }
            }
            WebHeaderCollection headers = new WebHeaderCollection();
            foreach (var header in response.Headers.Concat(response.Content.Headers))
            {
                headers.Add(header.Key, string.Join(",", header.Value));
            }
            downloadDone?.Invoke(headers);
        }
    }
}

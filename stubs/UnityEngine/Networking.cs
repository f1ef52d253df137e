// Engine stand-in: forms and web requests, really posted as multipart/form-data through HttpClient
// (which honours the http_proxy setting). Own code, only the members the project calls.
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;

namespace UnityEngine {
    public class WWWForm {
        internal readonly MultipartFormDataContent content = new MultipartFormDataContent();

        public void AddField(string fieldName, string value) => content.Add(new StringContent(value), fieldName);
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType = null) {
            var part = new ByteArrayContent(contents);
            part.Headers.ContentType = new MediaTypeHeaderValue(mimeType ?? "application/octet-stream");
            content.Add(part, fieldName, fileName);
        }
    }
}

namespace UnityEngine.Networking {
    public class UnityWebRequestAsyncOperation : AsyncOperation {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable {
        readonly string url;
        readonly HttpContent content;

        UnityWebRequest(string url, HttpContent content) { this.url = url; this.content = content; }

        public static UnityWebRequest Post(string uri, WWWForm formData) => new UnityWebRequest(uri, formData.content);

        /// <summary>Posts the form; the operation is done when it is answered or has failed.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest() {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            try {
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
                client.PostAsync(url, content).GetAwaiter().GetResult().Dispose();
            } catch (HttpRequestException) {
            } catch (TaskCanceledException) {
            }
            op.isDone = true;
            return op;
        }

        public void Dispose() => content.Dispose();
    }
}

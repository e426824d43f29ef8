// Stand-in for the Unity engine's web requests (UnityWebRequest, WWWForm, WWW): real HTTP through
// HttpClient and real file reads, finished on a later frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public enum AudioType { OGGVORBIS }

    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
    }

    /// <summary>Reads a file:// URL.</summary>
    public class WWW : IDisposable
    {
        readonly string url;
        readonly Task<byte[]> read;

        public WWW(string url)
        {
            this.url = url;
            read = Task.Run(() => File.ReadAllBytes(new Uri(url).LocalPath));
        }

        /// <summary>
        /// Jumps from 0 to 1 once the whole file is read, with no values between.
        /// </summary>
        public float progress => read.IsCompleted ? 1 : 0;

        /// <summary>
        /// Gives a clip named by the URL even if the read failed, with no audio decoded.
        /// </summary>
        public AudioClip GetAudioClip() => new AudioClip { name = url };

        public void Dispose() { }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        readonly HttpRequestMessage request;
        Task sending;

        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public string error { get; private set; }
        public bool isDone => sending != null && sending.IsCompleted;
        public float downloadProgress => isDone ? 1 : 0;

        UnityWebRequest(HttpMethod method, string url) { request = new HttpRequestMessage(method, url); }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(HttpMethod.Get, uri);

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var www = new UnityWebRequest(HttpMethod.Post, uri);
            www.request.Content = new FormUrlEncodedContent(formData.fields);
            return www;
        }

        public void Dispose() => request.Dispose();

        public void SetRequestHeader(string name, string value) => request.Headers.TryAddWithoutValidation(name, value);

        public AsyncOperation SendWebRequest()
        {
            sending = Send();
            return new AsyncOperation(sending);
        }

        async Task Send()
        {
            try
            {
                using var response = await client.SendAsync(request);
                downloadHandler.data = await response.Content.ReadAsByteArrayAsync();
                isHttpError = (int)response.StatusCode >= 400;
                if (isHttpError) error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = e.Message;
            }
        }
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; } = Array.Empty<byte>();
        public string text => Encoding.UTF8.GetString(data);
    }

    public static class UnityWebRequestMultimedia
    {
        /// <summary>
        /// audioType is ignored; this is a plain GET, so the result holds bytes, not a clip.
        /// </summary>
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => UnityWebRequest.Get(uri);
    }
}

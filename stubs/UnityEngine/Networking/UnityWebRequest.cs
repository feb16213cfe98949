// Stand-in for UnityEngine.Networking's UnityWebRequest, UnityWebRequestTexture, DownloadHandler(Buffer/Texture) and
// UploadHandler(Raw) (the Unity engine is not available here). There is no network: SendWebRequest completes at once, and
// any request but one for a local file:// URL ends in a connection error with response code 0. A local file is read as
// Unity reads it: its text, or its texture when it is a PNG (as Texture2D.EncodeToPNG/EncodeToJPG write); a missing file is
// a connection error too, a file that is no such image a data processing error.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] data = new byte[0];
        public string text => Encoding.UTF8.GetString(data);
        internal virtual string Receive(byte[] bytes) { data = bytes; return null; }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        public Texture2D texture { get; private set; }
        internal override string Receive(byte[] bytes)
        {
            base.Receive(bytes);
            texture = Texture2D.Decode(bytes);
            return texture == null ? "Data Processing Error, see Download Handler error" : null;
        }
    }

    public class UploadHandler { }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation { }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
    }

    public class UnityWebRequest
    {
        readonly string method;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public string url { get; }
        public int timeout { get; set; }
        public int redirectLimit { get; set; } = 32;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool isDone { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => false;
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public void SetRequestHeader(string name, string value) { }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            if (!isDone)
            {
                string path = LocalPath();
                if (path == null || !File.Exists(path))
                {
                    isNetworkError = true;
                    error = "Cannot connect to destination host";
                }
                else if (downloadHandler != null) error = downloadHandler.Receive(File.ReadAllBytes(path));
                isDone = true;
            }
            op.Complete();
            return op;
        }

        string LocalPath() =>
            Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && uri.IsFile && method == "GET" ? uri.LocalPath : null;
    }
}

// Stand-in for UnityEngine.Networking download handlers (buffer, file, script, texture, audio clip) and
// UnityWebRequestTexture / UnityWebRequestMultimedia: they receive the body in chunks on the main thread, as Unity calls them.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        public bool isDone { get; private set; }
        public byte[] data { get { return GetData(); } }
        public string text { get { return GetText(); } }

        internal DownloadHandler() { }

        protected virtual byte[] GetData() { return null; }

        protected virtual string GetText()
        {
            byte[] bytes = GetData();
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }

        protected virtual bool ReceiveData(byte[] data, int dataLength) { return true; }

        protected virtual void ReceiveContentLengthHeader(ulong contentLength)
        {
#pragma warning disable 618
            ReceiveContentLength((int)contentLength);
#pragma warning restore 618
        }

        [Obsolete("Use ReceiveContentLengthHeader")]
        protected virtual void ReceiveContentLength(int contentLength) { }

        protected virtual void CompleteContent() { }

        protected virtual float GetProgress() { return 0f; }

        internal virtual void OnAbort() { }

        public virtual void Dispose() { }

        internal bool InvokeReceiveData(byte[] bytes, int length) { return ReceiveData(bytes, length); }
        internal void InvokeContentLength(ulong length) { ReceiveContentLengthHeader(length); }
        internal void InvokeAbort() { OnAbort(); }

        internal void InvokeComplete()
        {
            isDone = true;
            CompleteContent();
        }

        internal static T GetCheckedDownloader<T>(UnityWebRequest www) where T : DownloadHandler
        {
            if (www == null) throw new NullReferenceException("Cannot get content from a null UnityWebRequest object");
            if (!www.isDone) throw new InvalidOperationException("Cannot get content from an unfinished UnityWebRequest object");
            if (www.isNetworkError) throw new InvalidOperationException(www.error);
            return (T)www.downloadHandler;
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        private readonly MemoryStream buffer = new MemoryStream();

        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            buffer.Write(data, 0, dataLength);
            return true;
        }

        protected override byte[] GetData() { return buffer.ToArray(); }

        public static string GetContent(UnityWebRequest www) { return GetCheckedDownloader<DownloadHandlerBuffer>(www).text; }
    }

    /// <summary>Writes the body to a file whatever the status; the file is closed when the request ends.</summary>
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        private readonly string path;
        private FileStream stream;

        public bool removeFileOnAbort { get; set; }

        public DownloadHandlerFile(string path)
        {
            this.path = path;
        }

        private void Open()
        {
            if (stream != null) return;
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(dir);
            stream = new FileStream(path, FileMode.Create, FileAccess.Write);
        }

        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            Open();
            stream.Write(data, 0, dataLength);
            return true;
        }

        protected override void CompleteContent()
        {
            Open();
            Close();
        }

        internal override void OnAbort()
        {
            Close();
            if (removeFileOnAbort && File.Exists(path)) File.Delete(path);
        }

        private void Close()
        {
            stream?.Dispose();
            stream = null;
        }

        public override void Dispose() { Close(); }
    }

    public class DownloadHandlerScript : DownloadHandler
    {
        public DownloadHandlerScript() { }
        /// <summary>
        /// The preallocated buffer is ignored here, whereas Unity reuses it for the chunks it
        /// passes to ReceiveData.
        /// </summary>
        public DownloadHandlerScript(byte[] preallocatedBuffer) { }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        private readonly MemoryStream buffer = new MemoryStream();
        private readonly bool readable;
        private Texture2D decoded;

        public DownloadHandlerTexture() : this(true) { }

        public DownloadHandlerTexture(bool readable)
        {
            this.readable = readable;
        }

        /// <summary>The decoded image; a body that is no PNG/JPEG gives Unity's 8×8 question-mark texture (red centre).</summary>
        public Texture2D texture
        {
            get
            {
                if (decoded == null)
                {
                    decoded = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    if (!decoded.LoadImage(buffer.ToArray()))
                        decoded.MakeQuestionMark();
                    if (!readable) decoded.Apply(false, true);
                }
                return decoded;
            }
        }

        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            buffer.Write(data, 0, dataLength);
            return true;
        }

        protected override byte[] GetData() { return buffer.ToArray(); }

        public static Texture2D GetContent(UnityWebRequest www) { return GetCheckedDownloader<DownloadHandlerTexture>(www).texture; }
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        private readonly MemoryStream buffer = new MemoryStream();
        private readonly string url;
        private readonly AudioType audioType;
        private AudioClip clip;
        private bool decodedOnce;

        public DownloadHandlerAudioClip(string url, AudioType audioType)
        {
            this.url = url;
            this.audioType = audioType;
        }

        public AudioClip audioClip
        {
            get
            {
                if (!decodedOnce)
                {
                    decodedOnce = true;
                    clip = AudioDecoder.Decode(buffer.ToArray(), audioType, Path.GetFileNameWithoutExtension(url ?? ""));
                }
                return clip;
            }
        }

        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            buffer.Write(data, 0, dataLength);
            return true;
        }

        protected override byte[] GetData() { return buffer.ToArray(); }

        public static AudioClip GetContent(UnityWebRequest www) { return GetCheckedDownloader<DownloadHandlerAudioClip>(www).audioClip; }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) { return GetTexture(uri, false); }

        public static UnityWebRequest GetTexture(string uri, bool nonReadable)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAudioClip(uri, audioType), null);
        }
    }
}

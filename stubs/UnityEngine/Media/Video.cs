// Stand-in for UnityEngine.Video (VideoPlayer, VideoClip, VideoSource): a plain decoder stand-in. Prepare opens the file
// or url (real HTTP range reads), reads the MP4 header (duration, size, frame count and rate); Play advances time with
// the frames and raises the player's events. Pixels are renderer work: texture stays a blank Texture2D of the video size.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Video
{
    public enum VideoSource
    {
        VideoClip = 0,
        Url = 1,
    }

    public sealed class VideoClip : Object
    {
        public string originalPath { get; private set; }
        public uint width { get; private set; }
        public uint height { get; private set; }
        public ulong frameCount { get; private set; }
        public double frameRate { get; private set; }
        public double length { get; private set; }

        /// <summary>Stand-in for an imported clip: made from a video file whose header gives the metadata (all zero when unreadable).</summary>
        public VideoClip(string originalPath)
        {
            this.originalPath = originalPath;
            name = Path.GetFileNameWithoutExtension(originalPath);
            try
            {
                Mp4Info info = Mp4Info.Read(originalPath);
                width = info.width;
                height = info.height;
                frameCount = info.frameCount;
                frameRate = info.frameRate;
                length = info.length;
            }
            catch (Exception)
            {
            }
        }

        internal Mp4Info Info()
        {
            return new Mp4Info { width = width, height = height, frameCount = frameCount, frameRate = frameRate, length = length };
        }
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        [field: NonSerialized] public event EventHandler prepareCompleted;
        [field: NonSerialized] public event EventHandler loopPointReached;
        [field: NonSerialized] public event EventHandler started;
        /// <summary>
        /// This stub never raises frameDropped because it decodes no frames; Unity raises it when
        /// the player drops a frame.
        /// </summary>
        [field: NonSerialized] public event EventHandler frameDropped;
        [field: NonSerialized] public event EventHandler seekCompleted;
        [field: NonSerialized] public event ErrorEventHandler errorReceived;

        private VideoSource m_Source = VideoSource.VideoClip;
        private string m_Url = "";
        private VideoClip m_Clip;
        private bool m_IsLooping;
        private bool m_PlayOnAwake = true;
        private bool m_WaitForFirstFrame = true;
        private bool m_SkipOnDrop = true;
        private float m_PlaybackSpeed = 1f;

        [NonSerialized] private Task<Mp4Info> preparing;
        [NonSerialized] private Mp4Info info;
        [NonSerialized] private bool playing, paused, startPending, seekPending;
        [NonSerialized] private double t;
        [NonSerialized] private Texture2D tex;
        [NonSerialized] private Dictionary<ushort, float> directVolume = new Dictionary<ushort, float>();
        [NonSerialized] private Dictionary<ushort, bool> directMute = new Dictionary<ushort, bool>();

        public VideoSource source { get { return m_Source; } set { m_Source = value; } }

        /// <summary>Setting a url selects the Url source; a new url unloads the current one.</summary>
        public string url
        {
            get { return m_Url; }
            set
            {
                if (value != m_Url) Unload();
                m_Url = value;
                m_Source = VideoSource.Url;
            }
        }

        public VideoClip clip
        {
            get { return m_Clip; }
            set
            {
                if (value != m_Clip) Unload();
                m_Clip = value;
                if (value != null) m_Source = VideoSource.VideoClip;
            }
        }

        public bool isLooping { get { return m_IsLooping; } set { m_IsLooping = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        /// <summary>
        /// waitForFirstFrame and skipOnDrop are only stored in this stub and change nothing in
        /// Update. Unity uses waitForFirstFrame to hold the start until a frame is ready and
        /// skipOnDrop to skip frames to catch up with time.
        /// </summary>
        public bool waitForFirstFrame { get { return m_WaitForFirstFrame; } set { m_WaitForFirstFrame = value; } }
        public bool skipOnDrop { get { return m_SkipOnDrop; } set { m_SkipOnDrop = value; } }
        public float playbackSpeed { get { return m_PlaybackSpeed; } set { m_PlaybackSpeed = value; } }
        /// <summary>
        /// This stub always returns true; in Unity it is false for sources that cannot seek.
        /// </summary>
        public bool canSetTime { get { return true; } }

        public bool isPrepared { get { return info != null; } }
        public bool isPlaying { get { return playing; } }
        public bool isPaused { get { return paused; } }
        public Texture texture { get { return tex; } }
        public ulong frameCount { get { return info != null ? info.frameCount : 0; } }
        public float frameRate { get { return info != null ? (float)info.frameRate : 0f; } }
        public double length { get { return info != null ? info.length : 0; } }

        public double time
        {
            get { return info != null ? t : 0; }
            set { Seek(value); }
        }

        /// <summary>Index of the frame shown at the current time; -1 before the player is prepared.</summary>
        public long frame
        {
            get { return info != null ? (long)Math.Floor(t * info.frameRate + 1e-6) : -1; }
            set { if (info != null && info.frameRate > 0) Seek(value / info.frameRate); }
        }

        private void Seek(double seconds)
        {
            if (info == null) return;
            t = Math.Max(0, Math.Min(seconds, info.length));
            seekPending = true;
        }

        /// <summary>
        /// This stub reads only MP4 headers, so other containers Unity can play, such as WebM, fail
        /// to prepare and raise errorReceived on the next Update.
        /// </summary>
        public void Prepare()
        {
            if (info != null || preparing != null) return;
            if (m_Source == VideoSource.VideoClip)
            {
                Mp4Info clipInfo = m_Clip == null || m_Clip.frameCount == 0 ? null : m_Clip.Info();
                preparing = clipInfo != null ? Task.FromResult(clipInfo)
                    : Task.FromException<Mp4Info>(new IOException("VideoPlayer cannot play clip : " + (m_Clip == null ? "no clip" : m_Clip.originalPath)));
            }
            else
            {
                string u = m_Url;
                preparing = Task.Run(() =>
                {
                    try
                    {
                        return Mp4Info.Read(u);
                    }
                    catch (Exception e)
                    {
                        throw new IOException(string.Format("VideoPlayer cannot play url : {0} ({1})", u, e.Message));
                    }
                });
            }
        }

        public void Play()
        {
            playing = true;
            paused = false;
            startPending = true;
            Prepare();
        }

        public void Pause()
        {
            playing = false;
            paused = true;
            Prepare();
        }

        public void Stop()
        {
            Unload();
        }

        private void Unload()
        {
            playing = paused = startPending = seekPending = false;
            preparing = null;
            info = null;
            tex = null;
            t = 0;
        }

        /// <summary>
        /// These four methods only store a value per track in this stub and produce no audio; Unity
        /// applies the values to that track's sound output.
        /// </summary>
        public void SetDirectAudioMute(ushort trackIndex, bool mute) { directMute[trackIndex] = mute; }
        public bool GetDirectAudioMute(ushort trackIndex) { bool m; return directMute.TryGetValue(trackIndex, out m) && m; }
        public void SetDirectAudioVolume(ushort trackIndex, float volume) { directVolume[trackIndex] = volume; }
        public float GetDirectAudioVolume(ushort trackIndex) { float v; return directVolume.TryGetValue(trackIndex, out v) ? v : 1f; }

        private void OnEnable()
        {
            if (m_PlayOnAwake && (m_Source == VideoSource.Url ? !string.IsNullOrEmpty(m_Url) : m_Clip != null)) Play();
        }

        private void OnDisable()
        {
            Unload();
        }

        private void Update()
        {
            if (preparing != null && preparing.IsCompleted)
            {
                Task<Mp4Info> done = preparing;
                preparing = null;
                if (done.IsFaulted)
                {
                    playing = paused = false;
                    string message = done.Exception.InnerException.Message;
                    Debug.LogError(message);
                    errorReceived?.Invoke(this, message);
                    return;
                }
                info = done.Result;
                t = 0;
                tex = new Texture2D((int)info.width, (int)info.height, TextureFormat.RGBA32, false) { name = "VideoTexture" };
                prepareCompleted?.Invoke(this);
            }
            if (info == null) return;
            if (seekPending)
            {
                seekPending = false;
                seekCompleted?.Invoke(this);
            }
            if (!playing) return;
            if (startPending)
            {
                startPending = false;
                started?.Invoke(this);
            }
            t += Time.deltaTime * m_PlaybackSpeed;
            if (t >= info.length)
            {
                if (m_IsLooping && info.length > 0)
                {
                    t %= info.length;
                }
                else
                {
                    t = info.length;
                    playing = false;
                }
                loopPointReached?.Invoke(this);
            }
        }
    }

    /// <summary>What the MP4 header says: moov/mvhd duration, the video track's tkhd size, mdhd timescale and stts sample counts.</summary>
    internal sealed class Mp4Info
    {
        public uint width, height;
        public ulong frameCount;
        public double frameRate, length;

        /// <summary>Reads the header of a local path, a file url or an http(s) url (range requests).</summary>
        internal static Mp4Info Read(string url)
        {
            string path = MediaPump.LocalPath(url);
            if (path != null)
            {
                using (FileStream fs = File.OpenRead(path))
                {
                    return Parse((off, n) =>
                    {
                        byte[] b = new byte[Math.Max(0, Math.Min(n, fs.Length - off))];
                        fs.Position = off;
                        int got = 0, r;
                        while (got < b.Length && (r = fs.Read(b, got, b.Length - got)) > 0) got += r;
                        return b;
                    });
                }
            }
            byte[] whole = null;
            return Parse((off, n) =>
            {
                if (whole == null)
                {
                    using (HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Get, url))
                    {
                        req.Headers.Range = new RangeHeaderValue(off, off + n - 1);
                        using (HttpResponseMessage resp = MediaPump.http.Send(req))
                        {
                            if (resp.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable) return new byte[0];
                            if ((int)resp.StatusCode >= 400) throw new IOException(string.Format("HTTP/1.1 {0} {1}", (int)resp.StatusCode, resp.ReasonPhrase));
                            byte[] body = resp.Content.ReadAsByteArrayAsync().Result;
                            if (resp.StatusCode == HttpStatusCode.PartialContent) return body;
                            whole = body;
                        }
                    }
                }
                byte[] slice = new byte[Math.Max(0, Math.Min(n, whole.Length - off))];
                Array.Copy(whole, off, slice, 0, slice.Length);
                return slice;
            });
        }

        private static Mp4Info Parse(Func<long, int, byte[]> read)
        {
            long pos = 0;
            while (true)
            {
                byte[] h = read(pos, 16);
                if (h.Length < 8) throw new InvalidDataException("no moov box, not an MP4 file");
                long size = BE32(h, 0);
                int hdr = 8;
                if (size == 1 && h.Length >= 16)
                {
                    size = (long)BE64(h, 8);
                    hdr = 16;
                }
                string type = Encoding.ASCII.GetString(h, 4, 4);
                if (type == "moov")
                {
                    long body = size == 0 ? 64 << 20 : size - hdr;
                    if (body > 256 << 20) throw new InvalidDataException("moov box too large");
                    return ParseMoov(read(pos + hdr, (int)body));
                }
                if (size < hdr) throw new InvalidDataException("bad box size, not an MP4 file");
                pos += size;
            }
        }

        private static IEnumerable<KeyValuePair<string, int[]>> Children(byte[] b, int start, int end)
        {
            int pos = start;
            while (pos + 8 <= end)
            {
                long size = BE32(b, pos);
                int hdr = 8;
                if (size == 1)
                {
                    size = (long)BE64(b, pos + 8);
                    hdr = 16;
                }
                else if (size == 0)
                {
                    size = end - pos;
                }
                if (size < hdr || pos + size > end) yield break;
                yield return new KeyValuePair<string, int[]>(Encoding.ASCII.GetString(b, pos + 4, 4), new[] { pos + hdr, (int)(pos + size) });
                pos += (int)size;
            }
        }

        private static Mp4Info ParseMoov(byte[] b)
        {
            Mp4Info info = null;
            double movieLength = 0;
            foreach (KeyValuePair<string, int[]> box in Children(b, 0, b.Length))
            {
                int s = box.Value[0];
                if (box.Key == "mvhd")
                {
                    bool v1 = b[s] == 1;
                    double scale = BE32(b, s + (v1 ? 20 : 12));
                    double duration = v1 ? BE64(b, s + 24) : BE32(b, s + 16);
                    if (scale > 0) movieLength = duration / scale;
                }
                else if (box.Key == "trak" && info == null)
                {
                    info = ParseTrak(b, s, box.Value[1]);
                }
            }
            if (info == null) throw new InvalidDataException("no video track");
            info.length = movieLength > 0 ? movieLength : (info.frameRate > 0 ? info.frameCount / info.frameRate : 0);
            return info;
        }

        private static Mp4Info ParseTrak(byte[] b, int start, int end)
        {
            uint width = 0, height = 0, scale = 0, firstDelta = 0;
            double duration = 0;
            ulong count = 0;
            string handler = null;
            foreach (KeyValuePair<string, int[]> box in Children(b, start, end))
            {
                int s = box.Value[0];
                if (box.Key == "tkhd")
                {
                    int o = s + (b[s] == 1 ? 88 : 76);
                    width = BE32(b, o) >> 16;
                    height = BE32(b, o + 4) >> 16;
                }
                if (box.Key != "mdia") continue;
                foreach (KeyValuePair<string, int[]> m in Children(b, s, box.Value[1]))
                {
                    int ms = m.Value[0];
                    if (m.Key == "mdhd")
                    {
                        bool v1 = b[ms] == 1;
                        scale = BE32(b, ms + (v1 ? 20 : 12));
                        duration = v1 ? BE64(b, ms + 24) : BE32(b, ms + 16);
                    }
                    else if (m.Key == "hdlr")
                    {
                        handler = Encoding.ASCII.GetString(b, ms + 8, 4);
                    }
                    else if (m.Key == "minf")
                    {
                        foreach (KeyValuePair<string, int[]> stbl in Children(b, ms, m.Value[1]))
                        {
                            if (stbl.Key != "stbl") continue;
                            foreach (KeyValuePair<string, int[]> st in Children(b, stbl.Value[0], stbl.Value[1]))
                            {
                                if (st.Key != "stts") continue;
                                uint entries = BE32(b, st.Value[0] + 4);
                                for (int i = 0; i < entries; i++)
                                {
                                    int e = st.Value[0] + 8 + i * 8;
                                    count += BE32(b, e);
                                    if (i == 0) firstDelta = BE32(b, e + 4);
                                }
                            }
                        }
                    }
                }
            }
            if (handler != "vide") return null;
            double rate = duration > 0 && scale > 0 ? count / (duration / scale) : (firstDelta > 0 ? (double)scale / firstDelta : 0);
            return new Mp4Info { width = width, height = height, frameCount = count, frameRate = rate };
        }

        private static uint BE32(byte[] b, int o)
        {
            return (uint)(b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3]);
        }

        private static ulong BE64(byte[] b, int o)
        {
            return (ulong)BE32(b, o) << 32 | BE32(b, o + 4);
        }
    }
}

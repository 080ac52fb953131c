// Stand-in for RenderHeads AVPro Video: MediaPlayer opens a file or url, reads the clip's duration from its MP4 header, runs a clock while playing and raises its events; no frames are decoded.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;

namespace RenderHeads.Media.AVProVideo
{
    public enum ErrorCode { None = 0, LoadFailed = 100, DecodeFailed = 200 }

    public interface IMediaControl
    {
        bool CanPlay();
        bool IsPlaying();
        bool IsSeeking();
        void Seek(float timeMs);
        float GetCurrentTimeMs();
        void SetVolume(float volume);
    }

    public interface IMediaInfo
    {
        float GetDurationMs();
    }

    [Serializable]
    public class MediaPlayerEvent : UnityEvent<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode>
    {
        public enum EventType { MetaDataReady, ReadyToPlay, Started, FirstFrameReady, FinishedPlaying, Closing, Error }
    }

    public class MediaPlayer : MonoBehaviour
    {
        public enum FileLocation { AbsolutePathOrURL, RelativeToStreamingAssetsFolder, RelativeToPersistentDataFolder }

        public bool m_AutoOpen = true;
        public bool m_AutoStart = true;
        public bool m_Loop = false;
        public FileLocation m_VideoLocation = FileLocation.RelativeToStreamingAssetsFolder;
        public string m_VideoPath;

        [NonSerialized] private MediaPlayerEvent m_events = new MediaPlayerEvent();
        [NonSerialized] private Playback m_Control;

        public MediaPlayerEvent Events => m_events;
        public IMediaControl Control => m_Control;
        public IMediaInfo Info => m_Control;

        private void Start()
        {
            if (m_AutoOpen && m_Control == null && !string.IsNullOrEmpty(m_VideoPath))
                OpenVideoFromFile(m_VideoLocation, m_VideoPath, m_AutoStart);
        }

        public bool OpenVideoFromFile(FileLocation location, string path, bool autoPlay = true)
        {
            CloseVideo();
            m_VideoLocation = location;
            m_VideoPath = path;
            m_AutoStart = autoPlay;
            if (string.IsNullOrEmpty(path))
            {
                Debug.LogError("MediaPlayer: no file path given");
                return false;
            }
            if (location == FileLocation.RelativeToStreamingAssetsFolder)
                path = Path.Combine(Application.streamingAssetsPath, path);
            else if (location == FileLocation.RelativeToPersistentDataFolder)
                path = Path.Combine(Application.persistentDataPath, path);
            m_Control = m_Control ?? new Playback();
            m_Control.Open(path);
            return true;
        }

        public void CloseVideo()
        {
            if (m_Control == null || m_Control.state == Playback.State.Closed)
                return;
            m_events.Invoke(this, MediaPlayerEvent.EventType.Closing, ErrorCode.None);
            m_Control.Close();
        }

        public void Play()
        {
            if (m_Control == null || !m_Control.CanPlay() || m_Control.playing)
                return;
            m_Control.playing = true;
            if (!m_Control.started)
            {
                m_Control.started = true;
                m_events.Invoke(this, MediaPlayerEvent.EventType.Started, ErrorCode.None);
            }
        }

        public void Pause()
        {
            if (m_Control != null)
                m_Control.playing = false;
        }

        // As in AVPro, Stop halts playback and keeps the position.
        public void Stop()
        {
            Pause();
        }

        private void Update()
        {
            var c = m_Control;
            if (c == null)
                return;
            if (c.state == Playback.State.Opening && c.header.IsCompleted && Time.frameCount > c.openFrame)
            {
                if (c.header.IsFaulted || c.header.IsCanceled)
                {
                    var e = c.header.Exception?.GetBaseException();
                    // Only MP4 files whose moov box holds an mvhd box get a duration here, and any
                    // other file ends in DecodeFailed or LoadFailed, while AVPro hands other
                    // containers and codecs to the platform decoder.
                    var code = e is InvalidDataException ? ErrorCode.DecodeFailed : ErrorCode.LoadFailed;
                    Debug.LogErrorFormat("MediaPlayer: cannot open {0}: {1}", m_VideoPath, e?.Message);
                    c.state = Playback.State.Error;
                    m_events.Invoke(this, MediaPlayerEvent.EventType.Error, code);
                    return;
                }
                c.durationMs = (float)(c.header.Result * 1000.0);
                c.state = Playback.State.Ready;
                m_events.Invoke(this, MediaPlayerEvent.EventType.MetaDataReady, ErrorCode.None);
                m_events.Invoke(this, MediaPlayerEvent.EventType.ReadyToPlay, ErrorCode.None);
                // FirstFrameReady fires in the same frame as MetaDataReady and ReadyToPlay even
                // though no frame is decoded, whereas AVPro raises it only after the first frame
                // has actually been decoded.
                m_events.Invoke(this, MediaPlayerEvent.EventType.FirstFrameReady, ErrorCode.None);
                if (m_AutoStart)
                    Play();
                return;
            }
            if (!c.playing)
                return;
            c.timeMs += Time.deltaTime * 1000f;
            if (c.timeMs < c.durationMs)
                return;
            if (m_Loop && c.durationMs > 0f)
            {
                c.timeMs %= c.durationMs;
                return;
            }
            c.timeMs = c.durationMs;
            c.playing = false;
            m_events.Invoke(this, MediaPlayerEvent.EventType.FinishedPlaying, ErrorCode.None);
        }

        private class Playback : IMediaControl, IMediaInfo
        {
            public enum State { Closed, Opening, Ready, Error }

            public State state;
            public Task<double> header;
            public int openFrame;
            public bool playing, started;
            public float timeMs, durationMs, volume = 1f;

            public void Open(string path)
            {
                state = State.Opening;
                openFrame = Time.frameCount;
                header = path.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || path.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
                    ? Task.Run(() => ReadRemoteDuration(path))
                    : ReadLocalDuration(ToLocalPath(path));
            }

            public void Close()
            {
                state = State.Closed;
                header = null;
                playing = started = false;
                timeMs = durationMs = 0f;
            }

            public bool CanPlay() => state == State.Ready;
            public bool IsPlaying() => playing;
            /// <summary>
            /// IsSeeking is always false because Seek below moves the clock at once, unlike AVPro,
            /// where seeking is asynchronous and IsSeeking stays true until the new position is
            /// reached.
            /// </summary>
            public bool IsSeeking() => false;
            public float GetCurrentTimeMs() => timeMs;
            public float GetDurationMs() => durationMs;
            /// <summary>
            /// The volume is only stored after clamping to 0..1 and no sound is ever produced,
            /// whereas AVPro applies it to the audio output.
            /// </summary>
            public void SetVolume(float v) => volume = Mathf.Clamp01(v);

            public void Seek(float ms)
            {
                if (CanPlay())
                    timeMs = Mathf.Clamp(ms, 0f, durationMs);
            }
        }

        private static string ToLocalPath(string path)
        {
            if (!path.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                return path;
            path = Uri.UnescapeDataString(path.Substring(5)).TrimStart('/');
            return path.Length > 1 && path[1] == ':' ? path : "/" + path;
        }

        private static Task<double> ReadLocalDuration(string path)
        {
            try
            {
                using (var stream = File.OpenRead(path))
                    return Task.FromResult(ReadMp4Duration(stream));
            }
            catch (Exception e)
            {
                return Task.FromException<double>(e);
            }
        }

        private static async Task<double> ReadRemoteDuration(string url)
        {
            using (var client = new HttpClient())
            using (var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
            {
                response.EnsureSuccessStatusCode();
                using (var stream = await response.Content.ReadAsStreamAsync())
                    return ReadMp4Duration(stream);
            }
        }

        // Walks the MP4 boxes into moov to mvhd and returns duration / timescale in seconds.
        private static double ReadMp4Duration(Stream s)
        {
            var buf = new byte[16];
            while (true)
            {
                if (!ReadFully(s, buf, 8))
                    throw new InvalidDataException("no mvhd box");
                long size = ReadUInt(buf, 0, 4);
                int headerSize = 8;
                for (int i = 4; i < 8; i++)
                    if (buf[i] < 0x20 || buf[i] > 0x7E)
                        throw new InvalidDataException("not an MP4 file");
                string type = System.Text.Encoding.ASCII.GetString(buf, 4, 4);
                if (size == 1)
                {
                    if (!ReadFully(s, buf, 8))
                        throw new InvalidDataException("truncated box");
                    size = ReadUInt(buf, 0, 8);
                    headerSize = 16;
                }
                if (type == "moov")
                    continue;
                if (type == "mvhd")
                {
                    if (!ReadFully(s, buf, 4))
                        throw new InvalidDataException("truncated mvhd");
                    bool v1 = buf[0] == 1;
                    Skip(s, v1 ? 16 : 8);
                    if (!ReadFully(s, buf, v1 ? 12 : 8))
                        throw new InvalidDataException("truncated mvhd");
                    long timescale = ReadUInt(buf, 0, 4);
                    if (timescale == 0)
                        throw new InvalidDataException("mvhd timescale 0");
                    return (double)ReadUInt(buf, 4, v1 ? 8 : 4) / timescale;
                }
                if (size < headerSize)
                    throw new InvalidDataException("no mvhd box");
                Skip(s, size - headerSize);
            }
        }

        private static long ReadUInt(byte[] b, int offset, int count)
        {
            long v = 0;
            for (int i = 0; i < count; i++)
                v = (v << 8) | b[offset + i];
            return v;
        }

        private static bool ReadFully(Stream s, byte[] b, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = s.Read(b, read, count - read);
                if (n <= 0)
                    return false;
                read += n;
            }
            return true;
        }

        private static void Skip(Stream s, long count)
        {
            if (s.CanSeek)
            {
                s.Seek(count, SeekOrigin.Current);
                return;
            }
            var b = new byte[81920];
            while (count > 0)
            {
                int n = s.Read(b, 0, (int)Math.Min(b.Length, count));
                if (n <= 0)
                    throw new InvalidDataException("truncated box");
                count -= n;
            }
        }
    }

    /// <summary>
    /// This class only holds its player and renderer and never puts a video texture on the mesh,
    /// while AVPro's ApplyToMesh assigns the player's texture to the renderer's material.
    /// </summary>
    public class ApplyToMesh : MonoBehaviour
    {
        [SerializeField] private MediaPlayer _media;
        [SerializeField] private MeshRenderer _mesh;

        public MediaPlayer Player { get { return _media; } set { _media = value; } }
        public MeshRenderer MeshRenderer { get { return _mesh; } set { _mesh = value; } }
    }

    /// <summary>
    /// The fields are kept but nothing is ever updated, unlike AVPro's UpdateStereoMaterial, which
    /// feeds camera data to the stereo material so each eye sees its half of the video.
    /// </summary>
    public class UpdateStereoMaterial : MonoBehaviour
    {
        public Camera _camera;
        public MeshRenderer _renderer;
        public Material _material;
    }
}

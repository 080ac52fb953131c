// Stand-in for UnityEngine.AudioSource / AudioClip / AudioSettings: clips hold real decoded samples (MP3 via NLayer,
// Ogg Vorbis via NVorbis, PCM WAV); a source is a plain output device that plays the clip's length in game time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum AudioType
    {
        UNKNOWN = 0,
        ACC = 1,
        AIFF = 2,
        MPEG = 13,
        OGGVORBIS = 14,
        WAV = 20,
    }

    public enum FFTWindow
    {
        Rectangular = 0,
        Triangle = 1,
        Hamming = 2,
        Hanning = 3,
        Blackman = 4,
        BlackmanHarris = 5,
    }

    public enum AudioDataLoadState
    {
        Unloaded = 0,
        Loading = 1,
        Loaded = 2,
        Failed = 3,
    }

    public struct AudioConfiguration
    {
        public int dspBufferSize;
        public int sampleRate;
        public int numRealVoices;
        public int numVirtualVoices;
    }

    public sealed class AudioSettings
    {
        /// <summary>
        /// Fixed at 48000 in this stub, where Unity reports the sample rate of the actual output
        /// device.
        /// </summary>
        public static int outputSampleRate { get { return 48000; } }

        public static AudioConfiguration GetConfiguration()
        {
            // These values are constants here, while Unity returns the audio system's current
            // configuration.
            return new AudioConfiguration { dspBufferSize = 1024, sampleRate = outputSampleRate, numRealVoices = 32, numVirtualVoices = 512 };
        }
    }

    public sealed class AudioClip : Object
    {
        private float[] data = new float[0];

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
        /// <summary>
        /// Always Loaded in this stub, and LoadAudioData always returns true, whereas Unity reports
        /// the clip's real loading progress and failures.
        /// </summary>
        public AudioDataLoadState loadState { get { return AudioDataLoadState.Loaded; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (channels < 1 || frequency < 1 || lengthSamples < 0) throw new ArgumentException("AudioClip.Create: invalid channels, frequency or length");
            // The stream argument is ignored, so every clip keeps all its samples in memory, while
            // Unity's streamed clips fetch their data on demand.
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[(long)lengthSamples * channels] };
        }

        public bool LoadAudioData() { return true; }

        /// <summary>Interleaved samples starting at sample frame offsetSamples.</summary>
        public bool SetData(float[] source, int offsetSamples)
        {
            int start = offsetSamples * channels;
            if (source == null || start < 0 || start > data.Length) return false;
            // Samples past the clip's end are cut off here, whereas Unity wraps such a write
            // around to the start of the clip.
            Array.Copy(source, 0, data, start, Math.Min(source.Length, data.Length - start));
            return true;
        }

        public bool GetData(float[] dest, int offsetSamples)
        {
            int start = offsetSamples * channels;
            if (dest == null || start < 0 || start > data.Length) return false;
            // A read that runs past the end stops there, leaving the rest of dest unchanged,
            // whereas Unity wraps the read around to the clip's start.
            Array.Copy(data, start, dest, 0, Math.Min(dest.Length, data.Length - start));
            return true;
        }

        internal float Sample(int frame, int channel)
        {
            long i = (long)frame * channels + Math.Min(channel, channels - 1);
            return i >= 0 && i < data.Length ? data[i] : 0f;
        }
    }

    /// <summary>Decodes a downloaded body into an AudioClip; the container is recognised from its first bytes.</summary>
    internal static class AudioDecoder
    {
        internal static AudioClip Decode(byte[] bytes, AudioType type, string name)
        {
            try
            {
                string magic = bytes.Length >= 4 ? Encoding.ASCII.GetString(bytes, 0, 4) : "";
                if (magic == "RIFF") return DecodeWav(bytes, name);
                if (magic == "OggS")
                {
                    using (NVorbis.VorbisReader r = new NVorbis.VorbisReader(new MemoryStream(bytes), true))
                        return Build(name, r.Channels, r.SampleRate, (buf, n) => r.ReadSamples(buf, 0, n));
                }
                using (NLayer.MpegFile m = new NLayer.MpegFile(new MemoryStream(bytes)))
                    return Build(name, m.Channels, m.SampleRate, (buf, n) => m.ReadSamples(buf, 0, n));
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("Error: Cannot create audio clip \"{0}\" from {1} data ({2})", name, type, e.Message);
                return null;
            }
        }

        private static AudioClip Build(string name, int channels, int rate, Func<float[], int, int> read)
        {
            List<float> all = new List<float>();
            float[] buf = new float[8192 * channels];
            int n;
            while ((n = read(buf, buf.Length)) > 0)
                all.AddRange(new ArraySegment<float>(buf, 0, n));
            if (all.Count == 0) throw new InvalidDataException("no audio frames");
            AudioClip clip = AudioClip.Create(name, all.Count / channels, channels, rate, false);
            clip.SetData(all.ToArray(), 0);
            return clip;
        }

        /// <summary>PCM WAV, 8/16/24/32-bit integer or 32-bit float.</summary>
        private static AudioClip DecodeWav(byte[] b, string name)
        {
            int pos = 12, channels = 0, rate = 0, bits = 0, format = 0;
            while (pos + 8 <= b.Length)
            {
                string id = Encoding.ASCII.GetString(b, pos, 4);
                int size = BitConverter.ToInt32(b, pos + 4);
                int body = pos + 8;
                if (id == "fmt ")
                {
                    format = BitConverter.ToInt16(b, body);
                    channels = BitConverter.ToInt16(b, body + 2);
                    rate = BitConverter.ToInt32(b, body + 4);
                    bits = BitConverter.ToInt16(b, body + 14);
                }
                else if (id == "data")
                {
                    int bytesPer = bits / 8;
                    int count = Math.Min(size, b.Length - body) / bytesPer;
                    float[] samples = new float[count];
                    for (int i = 0; i < count; i++)
                    {
                        int o = body + i * bytesPer;
                        samples[i] = format == 3 ? BitConverter.ToSingle(b, o)
                            : bits == 8 ? (b[o] - 128) / 128f
                            : bits == 16 ? BitConverter.ToInt16(b, o) / 32768f
                            : bits == 24 ? ((b[o] << 8 | b[o + 1] << 16 | b[o + 2] << 24) >> 8) / 8388608f
                            : BitConverter.ToInt32(b, o) / 2147483648f;
                    }
                    AudioClip clip = AudioClip.Create(name, count / channels, channels, rate, false);
                    clip.SetData(samples, 0);
                    return clip;
                }
                pos = body + size + (size & 1);
            }
            throw new InvalidDataException("no WAV data chunk");
        }
    }

    public sealed class AudioSource : Behaviour
    {
        private AudioClip m_Clip;
        private bool m_Loop;
        private float m_Volume = 1f;
        private float m_Pitch = 1f;
        private bool m_Mute;
        private bool m_Spatialize;
        private float m_SpatialBlend;
        private bool m_PlayOnAwake = true;
        [NonSerialized] private bool playing, paused;
        [NonSerialized] private float delay, position;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
        public bool mute { get { return m_Mute; } set { m_Mute = value; } }
        public bool spatialize { get { return m_Spatialize; } set { m_Spatialize = value; } }
        public float spatialBlend { get { return m_SpatialBlend; } set { m_SpatialBlend = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }

        /// <summary>True from Play/PlayDelayed until the clip ends (never when looping), Stop, Pause or disable.</summary>
        public bool isPlaying { get { return playing && !paused && m_Clip != null && isActiveAndEnabled; } }

        public float time
        {
            get { return position; }
            set { position = m_Clip == null ? 0f : Mathf.Clamp(value, 0f, m_Clip.length); }
        }

        public void Play()
        {
            if (playing && !paused) position = 0f;
            playing = true;
            paused = false;
            delay = 0f;
        }

        public void PlayDelayed(float delaySeconds)
        {
            Play();
            delay = Mathf.Max(0f, delaySeconds);
        }

        public void Stop()
        {
            playing = paused = false;
            position = delay = 0f;
        }

        public void Pause() { if (playing) paused = true; }
        public void UnPause() { paused = false; }

        private void OnEnable()
        {
            if (m_PlayOnAwake && m_Clip != null) Play();
        }

        private void OnDisable() { Stop(); }

        private void Update()
        {
            if (!playing || paused || m_Clip == null) return;
            // Playback follows scaled game time, so Time.timeScale slows or freezes it, whereas
            // Unity audio runs on the audio clock whatever the time scale.
            float dt = Time.deltaTime;
            if (delay > 0f)
            {
                delay -= dt;
                if (delay > 0f) return;
                dt = -delay;
                delay = 0f;
            }
            position += dt * m_Pitch;
            float len = m_Clip.length;
            if (position >= len)
            {
                if (m_Loop && len > 0f) position %= len;
                else Stop();
            }
        }

        /// <summary>Magnitudes of a DFT over the 2N clip samples at the play position (zeros when not playing).</summary>
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            Array.Clear(samples, 0, samples.Length);
            if (!isPlaying || delay > 0f) return;
            // Any array length is accepted here, where Unity requires a power of two from 64 to
            // 8192. The input is the raw clip samples times volume, not the mixed output that
            // Unity analyses.
            int n = samples.Length, m = 2 * n;
            int start = (int)(position * m_Clip.frequency);
            float[] x = new float[m];
            for (int i = 0; i < m; i++)
            {
                double t = (double)i / (m - 1), w;
                switch (window)
                {
                    case FFTWindow.Triangle: w = 1 - Math.Abs(2 * t - 1); break;
                    case FFTWindow.Hamming: w = 0.54 - 0.46 * Math.Cos(2 * Math.PI * t); break;
                    case FFTWindow.Hanning: w = 0.5 - 0.5 * Math.Cos(2 * Math.PI * t); break;
                    case FFTWindow.Blackman: w = 0.42 - 0.5 * Math.Cos(2 * Math.PI * t) + 0.08 * Math.Cos(4 * Math.PI * t); break;
                    case FFTWindow.BlackmanHarris: w = 0.35875 - 0.48829 * Math.Cos(2 * Math.PI * t) + 0.14128 * Math.Cos(4 * Math.PI * t) - 0.01168 * Math.Cos(6 * Math.PI * t); break;
                    default: w = 1; break;
                }
                x[i] = (float)(w * m_Clip.Sample(start + i, channel) * (m_Mute ? 0f : m_Volume));
            }
            for (int k = 0; k < n; k++)
            {
                double re = 0, im = 0;
                for (int i = 0; i < m; i++)
                {
                    double a = 2 * Math.PI * k * i / m;
                    re += x[i] * Math.Cos(a);
                    im -= x[i] * Math.Sin(a);
                }
                samples[k] = (float)(Math.Sqrt(re * re + im * im) / n);
            }
        }
    }
}

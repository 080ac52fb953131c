/*
 * Decodes a whole mp3 byte array with NLayer into one non-streamed AudioClip. It reads samples
 * block by block into a list and then copies them into the clip in one call.
 */
using System.Collections.Generic;
using System.IO;
using NLayer;
using UnityEngine;

namespace PanoramaVideoDemo.PlatformExtra.WindowsUtility
{
    /// <summary>
    /// Windows only: Unity's player can't stream mp3 there, so mp3 data is decoded here into an
    /// AudioClip.
    /// </summary>
    public static class NAudioPlayer
    {
        public static AudioClip FromMp3Data(byte[] data)
        {
            using (MpegFile mpegFile = new MpegFile(new MemoryStream(data)))
            {
                // Samples come interleaved by channel.
                List<float> sampleList = new List<float>();
                // One block holds 4096 frames: with 2 channels that is 8192 floats.
                float[] buffer = new float[4096 * mpegFile.Channels];
                int readCount;
                while ((readCount = mpegFile.ReadSamples(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < readCount; i++)
                    {
                        sampleList.Add(buffer[i]);
                    }
                }

                // The clip length counts frames per channel. For example, 88200 interleaved
                // samples at 2 channels give 44100 frames, one second at 44100 Hz.
                AudioClip clip = AudioClip.Create("NAudioMp3Clip", sampleList.Count / mpegFile.Channels, mpegFile.Channels, mpegFile.SampleRate, false);
                clip.SetData(sampleList.ToArray(), 0);

                Debug.LogFormat("NAudioPlayer.FromMp3Data(): decoded, channels={0} sampleRate={1} samples={2}", mpegFile.Channels, mpegFile.SampleRate, sampleList.Count);
                return clip;
            }
        }
    }
}

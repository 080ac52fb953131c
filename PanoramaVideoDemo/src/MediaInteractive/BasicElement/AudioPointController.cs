/*
 * Loads one audio clip from a scene media source into the attached AudioSource, plays or stops it
 * on request and, when asked, measures how loud it currently is. LoadAudio picks a loading path by
 * platform and by which quality exists, and the loaders report back through SetAudioClip or
 * LoadFailed, which set loadFinished and decide whether the source holds a clip. SwitchPlayAudio
 * may be called before the clip arrives, because the stored shouldAudioPlay flag lets SetAudioClip
 * start playback later. While playing with checking on, Update samples the spectrum into strength
 * for GetAudioStrength, and ResetValue clears clip, load flag and checking for pool reuse.
 */
using UnityEngine;
using GalvaRio;
using GalvaRio.Network;
using GalvaRio.ObjectPool;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Service;
using System.Collections.Generic;
using MEC;
using PanoramaVideoDemo.PlatformExtra.WindowsUtility;
using GalvaRio.IO;

namespace PanoramaVideoDemo.MediaInteractive.BasicElement
{
    [RequireComponent(typeof(AudioSource))]
    public class AudioPointController : MonoBehaviour, IRecyclableGameObject
    {
        /// <summary>
        /// Number of qualifying Update calls skipped between spectrum samples; with 5, a sample is
        /// taken on every sixth one.
        /// </summary>
        private const int VALUE_UPDATE_INTERVAL = 5;

        [SerializeField]
        private AudioSource spotAudioSource;

        /// <summary>
        /// Last requested play state, kept so a clip that finishes loading after
        /// SwitchPlayAudio(true) still starts.
        /// </summary>
        private bool shouldAudioPlay;
        /// <summary>
        /// True once a load attempt has ended, either with a clip through SetAudioClip or through
        /// LoadFailed.
        /// </summary>
        private bool loadFinished;
        private bool enableCheckStrength;
        /// <summary>
        /// Frame counter for UpdateAudioEffect, counting from 0 up to VALUE_UPDATE_INTERVAL before
        /// a sample is taken.
        /// </summary>
        private int strengthCalcThreshold;
        private float strength;

        /// <summary>
        /// Loader options naming the audio format; targetAudioParam hands one of these two to the
        /// cache and data loaders.
        /// </summary>
        private static readonly Dictionary<string, object> PARAM_MP3 = new Dictionary<string, object>() { { "AudioType", AudioType.MPEG } };
        private static readonly Dictionary<string, object> PARAM_OGG = new Dictionary<string, object>() { { "AudioType", AudioType.OGGVORBIS } };
        private static Dictionary<string, object> targetAudioParam
        {
            // Chosen on each read: Ogg device quality gives the Ogg Vorbis options, any other
            // quality gives MPEG.
            get { return (MediaQualityHelperService.deviceAudioQuality == MediaQualityType.typeOgg)? PARAM_OGG : PARAM_MP3; }
        }

        #region MonoBehaviour Functions

        void Awake()
        {
            strength = 0;
            strengthCalcThreshold = 0;
            loadFinished = false;
        }

        void Start()
        {
        }

        #endregion

        #region IRecyclableGameObject

        public void ResetValue()
        {
            if (spotAudioSource != null)
                spotAudioSource.clip = null;
            loadFinished = false;
            strengthCalcThreshold = 0;
            SetCheckStrength(false);
        }

        #endregion

        #region Public Function
        /// <summary>
        /// loadSuccess only means a request was started; the clip arrives later through
        /// SetAudioClip or LoadFailed. With no AudioSource reference the call does nothing at all.
        /// </summary>
        public void LoadAudio(AudioContentModel audioContent)
        {
            bool loadSuccess = false;
            if (spotAudioSource != null)
            {
                if (audioContent != null)
                {
                    // check ogg
                    bool oggQualityNotExist = false;
                    // Only the Windows player checks for an Ogg rendition; elsewhere
                    // oggQualityNotExist stays false and the first loading branch is always taken.
                    if (Application.platform == RuntimePlatform.WindowsPlayer)
                    {
                        MediaSourceData source = DataContainer.instance.sceneDataManager.GetMediaSource(audioContent.audioSourceId);
                        if (source != null)
                        {
                            oggQualityNotExist = !source.HasQuality(MediaQualityType.typeOgg);
                        }
                    }

                    // set url url
                    MediaSourceUrlStruct audioUrlStruct = DataContainer.instance.sceneDataManager.GetMediaSourceMainUrl(audioContent.audioSourceId, MediaQualityHelperService.deviceAudioQuality);
                    // An invalid URL leaves loadSuccess false, so LoadFailed runs below and
                    // disables the source.
                    if (GalvaRioUtility.IsUrlValid(audioUrlStruct.url))
                    {
                        // Clearing the old clip keeps IsAudioLoaded false until the new one
                        // arrives; the source is re-enabled because an earlier LoadFailed may have
                        // disabled it.
                        spotAudioSource.clip = null;
                        if (!spotAudioSource.enabled)
                            spotAudioSource.enabled = true;

                        // Three paths: other platforms stream the clip through the cache; Windows
                        // with Ogg caches the file first and reads it in LoadAudio_Windows;
                        // Windows without Ogg fetches raw bytes and decodes them as MP3 in
                        // SetAudioClip_NAudio.
                        if (!oggQualityNotExist)
                        {
                            if (Application.platform != RuntimePlatform.WindowsPlayer)
                            {
                                // load/cache audio from url
                                CacheManager.RetrieveUnityObjAsync<AudioClip>(
                               audioUrlStruct, audioUrlStruct.fileName, MIManager.instance,
                               SetAudioClip, LoadFailed, targetAudioParam);
                            }
                            else
                            {
                                // windows: cache後再讀取
                                Timing.RunCoroutine(LoadAudio_Windows(audioUrlStruct, audioUrlStruct.fileName).CancelWith(MIManager.instance.gameObject));
                            }
                        }
                        else
                        {
                            // windows only: mp3
                            CacheManager.RetrieveUnityObjAsync<byte[]>(audioUrlStruct, audioUrlStruct.fileName, MIManager.instance,
                                SetAudioClip_NAudio, LoadFailed);
                        }
                        spotAudioSource.loop = audioContent.audioLoop;
                        // Maps a percent to Unity's 0 to 1 volume, e.g. 80 gives 0.8 and 100 gives
                        // 1.
                        spotAudioSource.volume = 1f * audioContent.audioVolumePercent / 100f;
                        spotAudioSource.spatialize = audioContent.audioSpatialize;
                        loadSuccess = true;
                    }
                }

                // Covers both a null audioContent and an invalid URL.
                if (!loadSuccess)
                    LoadFailed(null);
            }
        }

        /// <summary>
        /// unity web request不支持mp3的windows streaming,使用cache &NAudio代替
        /// </summary>
        private IEnumerator<float> LoadAudio_Windows(MediaSourceUrlStruct audioUrlStruct, string fileName)
        {
            // Starts caching the file; the waits below hold off reading it until the downloader
            // reports finished and two more frames have passed.
            FileDownloader downloader = CacheManager.CacheContent(audioUrlStruct, fileName, MIManager.instance);

            yield return Timing.WaitForOneFrame;

            // wait cache finished
            yield return Timing.WaitUntilDone(new WaitUntil(() => downloader.finished));

            yield return Timing.WaitForOneFrame;

            // wait one frame
            yield return Timing.WaitForOneFrame;

            // 透過NAudio讀取音源，必因為cache內容為cachedfile種類，須用DataLoader
            DataLoader.Create<AudioClip>(CacheManager.GetCachedFilePath(audioUrlStruct, true),
                SetAudioClip, LoadFailed, true, targetAudioParam);
        }

        /// <summary>
        /// Failure end state: the load counts as finished, with no clip and the source disabled so
        /// nothing can play; the message is not used.
        /// </summary>
        private void LoadFailed(string errorMsg)
        {
            loadFinished = true;
            spotAudioSource.clip = null;
            spotAudioSource.enabled = false;
        }

        public bool IsAudioLoadFinished()
        {
            // Together with IsAudioLoaded this tells a pending load from one that ended without a
            // clip.
            return loadFinished;
        }

        public bool IsAudioLoaded()
        {
            return (spotAudioSource.clip != null);
        }

        public bool IsAudioPlaying()
        {
            // Needs a clip as well as isPlaying, so a source without a clip never counts as
            // playing.
            return IsAudioLoaded() && spotAudioSource.isPlaying;
        }

        public void SetCheckStrength(bool enableStrength)
        {
            // Switching checking either way zeroes strength, so no stale value is read afterwards.
            enableCheckStrength = enableStrength;
            strength = 0;
        }

        /// <summary>
        /// 切換音效播放與否
        /// </summary>
        /// <param name="shouldPlay"></param>
        public void SwitchPlayAudio(bool shouldPlay)
        {
            // Stored even when no clip is loaded yet, so SetAudioClip can act on it later.
            shouldAudioPlay = shouldPlay;
            if (shouldPlay && spotAudioSource.clip != null)
            {
                // Playback starts after a 0.2 second delay; with no clip, or when asked to stop,
                // the source stops and strength drops to 0 at once.
                spotAudioSource.PlayDelayed(0.2f);
            }
            else
            {
                spotAudioSource.Stop();
                strength = 0;
            }
        }

        public float GetAudioStrength()
        {
            return strength;
        }
        #endregion

        #region Private Function

        void Update()
        {
            // Spectrum sampling only runs while a clip is playing and SetCheckStrength(true) has
            // been called.
            if (IsAudioPlaying() && enableCheckStrength)
            {
                UpdateAudioEffect();
            }
        }

        /// <summary>
        /// windows專用:NAudio播放mp3
        /// </summary>
        private void SetAudioClip_NAudio(byte[] audioData)
        {
            // A null array is logged as an error and the method returns before SetAudioClip, so no
            // clip is set from it.
            if(audioData == null)
            {
                Debug.LogError("AudioPointController.SetAudioClip_NAudio(byte[]): byte array is null, NAudio not available?!");
                return;
            }
            // Decodes the MP3 bytes into an AudioClip and passes it to the shared success path.
            SetAudioClip(NAudioPlayer.FromMp3Data(audioData));
        }

        private void SetAudioClip(AudioClip clip)
        {
            // A null clip still marks the load finished but leaves nothing to play.
            loadFinished = true;
            spotAudioSource.clip = clip;
            if (clip == null)
                return;

            // Honors a SwitchPlayAudio(true) that came in before loading ended, with the same 0.2
            // second delay.
            if (shouldAudioPlay)
            {
                spotAudioSource.PlayDelayed(0.2f);
            }
        }


        /// <summary>
        /// 影響建築物的脈動(但不包含掩體&連心線)
        /// </summary>
        private void UpdateAudioEffect()
        {
            // Calls 1 to 5 only increment the counter; the 6th samples and resets it to 0.
            if (strengthCalcThreshold < VALUE_UPDATE_INTERVAL)
            {
                strengthCalcThreshold++;
                return;
            }

            if (spotAudioSource.isPlaying)
            {
                // 64 bins from channel 0; the loop adds bins 0 to 62 and the sum becomes strength.
                float[] spectrum = new float[64];
                // 分析左右聲道音源
                spotAudioSource.GetSpectrumData(spectrum, 0, FFTWindow.Rectangular);

                float generatedEffect = 0;
                for (int i = 0; i < spectrum.Length - 1; ++i)
                {
                    generatedEffect += spectrum[i];
                }
                strength = generatedEffect;
            }
            else
            {
                strength = 0;
            }

            strengthCalcThreshold = 0;
        }

        #endregion
    }
}

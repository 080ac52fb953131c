/*
 * Picks which quality tier of a media source to load, based on the URLs the source lists per tier.
 * GetQuality dispatches by source type to the image, video or audio picker. Each picker checks the
 * requested tier first, then falls back by fixed rules and ends at raw when nothing fits. The tier
 * lists run from raw first to resHD last, and the video picker relies on their index positions.
 */
using GalvaRio;
using PanoramaVideoDemo.MediaInteractive.Hotspot;
using PanoramaVideoDemo.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PanoramaVideoDemo.Service
{
    //Get recommend and suitable MediaQualityType to load
    public static class MediaQualityHelperService
    {
        //The sequence is unchangeable, do NOT modify sequence in service level
        private static readonly List<MediaQualityType> resQualityOrderAll = new List<MediaQualityType>()
        {
            MediaQualityType.raw,
            MediaQualityType.resOrigin,
            MediaQualityType.res4k,
            MediaQualityType.res3k,
            MediaQualityType.res2k,
            MediaQualityType.resFullHD,
            MediaQualityType.resHD
        };

        //The sequence is unchangeable, do NOT modify sequence in service level
        private static readonly List<MediaQualityType> resQualityOrderVideo = new List<MediaQualityType>()
        {
            MediaQualityType.raw,
            MediaQualityType.resOrigin,
            MediaQualityType.res4k,
            MediaQualityType.res3k,
            MediaQualityType.res2k,
            MediaQualityType.resFullHD,
            MediaQualityType.resHD
        };

        private static readonly List<MediaQualityType> resQualityOrderImage = new List<MediaQualityType>() {
            MediaQualityType.raw,
            MediaQualityType.res4k,
            MediaQualityType.res2k,
            MediaQualityType.thumb
        };

        /// <summary>
        /// Works on a copy, so the caller's set is untouched. This list only filters membership,
        /// and its order plays no part. First throws InvalidOperationException when no tier
        /// overlaps.
        /// </summary>
        public static MediaQualityType GetResQualityIntersect(HashSet<MediaQualityType> qualityCol)
        {
            HashSet<MediaQualityType> resCloned = new HashSet<MediaQualityType>(qualityCol);
            resCloned.IntersectWith(resQualityOrderAll);
            return resCloned.First();
        }

        public static MediaQualityType GetTargetQuality_Hotspot(HotspotType keyWord, Vector2 size, float distance)
        {
            // Only the hotspot type decides: imageBox gets resFullHD, videoBox gets resHD and any
            // other type gets raw.
            switch (keyWord)
            {
                case HotspotType.imageBox:
                    return MediaQualityType.resFullHD;

                case HotspotType.videoBox:
                    return MediaQualityType.resHD;

                default:
                    return MediaQualityType.raw;
            }
        }

        /// <summary>
        /// For UI
        /// </summary>
        public static MediaQualityType GetQuality(MediaSourceData mediaSource, MediaQualityType maxQualiType) 
        {
            // Sources of any other type get raw, and audio ignores maxQualiType.
            if (mediaSource.sourceType == MediaSourceType.image)
            {
                return GetQuality_Image(mediaSource, maxQualiType);
            }
            else if (mediaSource.sourceType == MediaSourceType.video)
            {
                return GetQuality_Video(mediaSource, maxQualiType);
            }
            else if (mediaSource.sourceType == MediaSourceType.audio)
            {
                return GetQuality_Audio(mediaSource);
            }

            return MediaQualityType.raw;
        }

        public static MediaQualityType GetQuality_Image(MediaSourceData mediaSource, MediaQualityType maxQualiType)
        {
            // Fix A frame which is too big in size error on CPP
            if (SystemInfo.maxTextureSize < 4096 && maxQualiType == MediaQualityType.res4k)
            {
                // Example: a device with maxTextureSize 2048 asking for res4k is lowered to res2k
                // before any URL lookup.
                maxQualiType = MediaQualityType.res2k;
            }

            // A tier counts only when its key exists and its URL is non-empty.
            if (mediaSource.urls.ContainsKey(maxQualiType) && !string.IsNullOrEmpty(mediaSource.urls[maxQualiType]))
            {
                return maxQualiType;
            }

            //Find next lower resolution source
            switch (maxQualiType)
            {
                case MediaQualityType.res3k:
                    //Auto replace image with no res3k source to res4k
                    maxQualiType = MediaQualityType.res4k;
                    break;

                case MediaQualityType.resFullHD:
                    // The substitutes below are chosen on key presence alone; the URL text is
                    // checked once more after the switch.
                    if (mediaSource.urls.ContainsKey(MediaQualityType.res2k))
                    {
                        maxQualiType = MediaQualityType.res2k;
                    }
                    break;

                // resHD tries resFullHD first, then res2k. Example: a request for resHD on a
                // source listing only res2k and raw gives res2k if its URL is non-empty.
                case MediaQualityType.resHD:
                    if (mediaSource.urls.ContainsKey(MediaQualityType.resFullHD))
                    {
                        maxQualiType = MediaQualityType.resFullHD;
                    }
                    else if (mediaSource.urls.ContainsKey(MediaQualityType.res2k))
                    {
                        maxQualiType = MediaQualityType.res2k;
                    }
                    break;

                case MediaQualityType.resOrigin:
                    //Image should use raw instead of origin
                    maxQualiType = MediaQualityType.raw;
                    break;

                default:
                    // Every other tier, raw included, falls straight to raw.
                    maxQualiType = MediaQualityType.raw;
                    break;
            }

            //Load the next res type, empty check again
            if (mediaSource.urls.ContainsKey(maxQualiType) && !string.IsNullOrEmpty(mediaSource.urls[maxQualiType]))
            {
                return maxQualiType;
            }

            return MediaQualityType.raw;
        }

        /// <summary>
        /// Tries the requested tier, then resOrigin, then the tiers listed after the request, then
        /// the request and the tiers before it. Example: a request for res3k with no res3k or
        /// resOrigin URL, an empty res2k and a set resHD goes to the upward loop. That loop skips
        /// res2k, finds no resFullHD key and returns resHD.
        /// </summary>
        public static MediaQualityType GetQuality_Video(MediaSourceData mediaSource, MediaQualityType maxQualiType)
        {
            if (mediaSource.urls.ContainsKey(maxQualiType) && !string.IsNullOrEmpty(mediaSource.urls[maxQualiType]))
            {
                return maxQualiType;
            }

            //Video will use original quality media as a last attempt to find video playable
            if (mediaSource.urls.ContainsKey(MediaQualityType.resOrigin) && !string.IsNullOrEmpty(mediaSource.urls[MediaQualityType.resOrigin]))
            {
                return MediaQualityType.resOrigin;
            }

            int qualityMaterOrderIndex = resQualityOrderVideo.IndexOf(maxQualiType);

            // The search runs down to the last entry, so resHD can be chosen here.
            // Starting from res4k, for example, res3k, res2k, resFullHD and resHD are tried.
            for (int i = qualityMaterOrderIndex + 1; i < resQualityOrderVideo.Count; i++)
            {
                if (mediaSource.urls.ContainsKey(resQualityOrderVideo[i]) && !string.IsNullOrEmpty(mediaSource.urls[resQualityOrderVideo[i]]))
                {
                    return resQualityOrderVideo[i];
                }
            }

            // Starts at the requested index itself, which was already checked. If the request is
            // not in the list, IndexOf gives -1: the first loop scans the whole list and this one
            // never runs.
            for (int i = qualityMaterOrderIndex; i >= 0; i--)
            {
                if (mediaSource.urls.ContainsKey(resQualityOrderVideo[i]) && !string.IsNullOrEmpty(mediaSource.urls[resQualityOrderVideo[i]]))
                {
                    return resQualityOrderVideo[i];
                }
            }

            Debug.LogErrorFormat("MediaQualityHelperService.GetQuality_MainMedia() No suitable quality found! sourceId={0}, maxQualiType={1}", mediaSource.id, maxQualiType);
            // Reached only when no listed tier has a URL, and raw is returned regardless.
            return MediaQualityType.raw;
        }

        /// <summary>
        /// Set once when the class initializes: mobile platforms use the mobile audio tier and all
        /// others the console tier.
        /// </summary>
        public static readonly MediaQualityType deviceAudioQuality = GalvaRio.PlatformSpec.IsMobilePlatform() ? MediaQualityType.resMobileAudio : MediaQualityType.resConsoleAudio;

        public static MediaQualityType GetQuality_Audio(MediaSourceData mediaSource)
        {
            // A null source is allowed and gets the device tier. A non-audio source logs an error
            // and gets raw.
            if (mediaSource != null && mediaSource.sourceType != MediaSourceType.audio)
            {
                Debug.LogError("MediaQualityHelperService.GetQuality_Audio() sourceType is not audio! Check code");
                return MediaQualityType.raw;
            }

            if (mediaSource == null)
            {
                return deviceAudioQuality;
            }

            // Only key presence is checked here, not whether the URL is empty. Without the key,
            // the result is raw.
            if (mediaSource.urls.ContainsKey(deviceAudioQuality))
            {
                return deviceAudioQuality;
            }

            return MediaQualityType.raw;
        }
    }
}

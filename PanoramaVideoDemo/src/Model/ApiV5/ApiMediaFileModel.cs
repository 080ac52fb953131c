/*
 * Converts one API media file description into a MediaSourceData. The MIME type picks the source
 * kind and subtype, and vrType picks view type, stereo layout and view angles. The created string
 * is parsed as a date. Only URL and file-size entries whose keys appear in qualityTypeDict are
 * carried over.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PanoramaVideoDemo.Model.ApiV5
{
    public class ApiMediaFileModel
    {
        /// <summary>
        /// Maps API quality and format keys to MediaQualityType. Lookups use the default
        /// case-sensitive comparer, so "hd" would not match "HD". Every key maps to a different
        /// value.
        /// </summary>
        public static readonly Dictionary<string, MediaQualityType> qualityTypeDict = new Dictionary<string, MediaQualityType>
        {
            { "raw",MediaQualityType.raw},
            { "thumb",MediaQualityType.thumb},
            { "originalRes",MediaQualityType.resOrigin},
            { "4k",MediaQualityType.res4k},
            { "3k",MediaQualityType.res3k},
            { "2k",MediaQualityType.res2k},
            { "fullHD",MediaQualityType.resFullHD},
            { "HD",MediaQualityType.resHD},
            { "ogg",MediaQualityType.typeOgg},
            { "mp3",MediaQualityType.typeMp3},
            { "wav",MediaQualityType.typeWav},
            { "aac",MediaQualityType.typeAac},
        };


        public int mediaId;
        public string name;
        public string mime;
        public string created;
        public string vrType;
        public string stereoType;
        /// <summary>
        /// Keyed by the same quality strings as qualityTypeDict; filesizes uses the same keys.
        /// </summary>
        public Dictionary<string, string> urls;
        public Dictionary<string, long> filesizes;

        public MediaSourceData CreateMediaSource()
        {
            //mime
            MediaSourceType mediaSrcType = MediaSourceType.video;
            var viewType = MediaViewType.none;
            // This local shadows the stereoType field; only vrType decides the stereo layout here,
            // and the field's string is not read.
            var stereoType = MediaStereoType.none;
            string mimeType1 = string.Empty, mimeType2 = string.Empty;
            // Example: "video/mp4" gives "video" and "mp4"; with more slashes only the first two
            // parts are used. A null or slash-free mime leaves both empty.
            if (!string.IsNullOrEmpty(mime) && mime.Contains("/"))
            {
                var splitted = mime.Split('/');
                mimeType1 = splitted[0];
                mimeType2 = splitted[1];
            }

            switch (mimeType1)
            {
                case "image":
                    mediaSrcType = MediaSourceType.image;
                    break;
                case "audio":
                    mediaSrcType = MediaSourceType.audio;
                    break;
                case "video":
                    mediaSrcType = MediaSourceType.video;
                    break;
                // Empty or unrecognised top-level types, including a missing mime, become other.
                default:
                    mediaSrcType = MediaSourceType.other;
                    break;
            }


            //view type
            Dictionary<string, string> viewParam = new Dictionary<string, string>();
            // Exact, case-sensitive match. A null or unknown vrType gives no view type and no
            // angle parameters.
            switch (vrType)
            {
                case "2D":
                    viewType = MediaViewType.none;
                    break;
                case "360":
                    // Non-media files stay flat, yet the 360 angle parameters are still recorded.
                    if (mediaSrcType != MediaSourceType.other)
                    {
                        viewType = MediaViewType.sphere;
                    }
                    else
                    {
                        viewType = MediaViewType.none;
                    }
                    // Angles are stored as strings keyed by the enum names, e.g. xAngle "360" and
                    // yAngle "180".
                    viewParam.Add(MediaViewTypeParameter.xAngle.ToString(), 360.ToString());
                    viewParam.Add(MediaViewTypeParameter.yAngle.ToString(), 180.ToString());
                    break;
                // The 180 variants cover half the horizontal circle: xAngle 180 with yAngle 180.
                case "180":
                    viewType = MediaViewType.sphere;
                    viewParam.Add(MediaViewTypeParameter.xAngle.ToString(), 180.ToString());
                    viewParam.Add(MediaViewTypeParameter.yAngle.ToString(), 180.ToString());
                    break;
                case "1803DLR":
                    viewType = MediaViewType.sphere;
                    stereoType = MediaStereoType.leftRight;
                    viewParam.Add(MediaViewTypeParameter.xAngle.ToString(), 180.ToString());
                    viewParam.Add(MediaViewTypeParameter.yAngle.ToString(), 180.ToString());
                    break;
                case "1803DTB":
                    viewType = MediaViewType.sphere;
                    stereoType = MediaStereoType.topBottom;
                    viewParam.Add(MediaViewTypeParameter.xAngle.ToString(), 180.ToString());
                    viewParam.Add(MediaViewTypeParameter.yAngle.ToString(), 180.ToString());
                    break;
                case "3DLR":
                    viewType = MediaViewType.sphere;
                    stereoType = MediaStereoType.leftRight;
                    viewParam.Add(MediaViewTypeParameter.xAngle.ToString(), 360.ToString());
                    viewParam.Add(MediaViewTypeParameter.yAngle.ToString(), 180.ToString());
                    break;
                case "3DTB":
                    viewType = MediaViewType.sphere;
                    stereoType = MediaStereoType.topBottom;
                    viewParam.Add(MediaViewTypeParameter.xAngle.ToString(), 360.ToString());
                    viewParam.Add(MediaViewTypeParameter.yAngle.ToString(), 180.ToString());
                    break;
                // Cube layouts get no angle parameters.
                case "CUBE32":
                    viewType = MediaViewType.cube;
                    break;
                default:
                    viewType = MediaViewType.none;
                    break;
            }

            DateTime dt = DateTime.MinValue;
            // A null or unparseable date leaves dt as DateTime.MinValue; parsing follows the
            // current culture.
            DateTime.TryParse(created, out dt);
            var model = new MediaSourceData(mediaId, mediaSrcType, name, dt, mimeType2, viewType, stereoType);
            foreach (var item in viewParam)
            {
                // viewParameter is created only when there is at least one parameter. Otherwise it
                // stays as the constructor left it.
                if (model.viewParameter == null) model.viewParameter = new Dictionary<string, string>();
                model.viewParameter.Add(item.Key, item.Value);
            }

            //url&filesize
            if (urls != null)
            {
                foreach (var item in urls)
                {
                    // Unknown keys are skipped. Source keys are unique and map to distinct quality
                    // types, so entries from this loop never collide.
                    if (qualityTypeDict.ContainsKey(item.Key))
                    {
                        model.urls.Add(qualityTypeDict[item.Key], item.Value);
                    }
                }
            }

            // File sizes are filtered by the same key table as the URLs.
            if (filesizes != null)
            {
                foreach (var item in filesizes)
                {
                    if (qualityTypeDict.ContainsKey(item.Key))
                    {
                        model.fileSizes.Add(qualityTypeDict[item.Key], item.Value);
                    }
                }
            }

            return model;
        }
    }
}

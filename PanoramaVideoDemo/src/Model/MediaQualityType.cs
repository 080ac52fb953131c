/*
 * Lists media qualities: image and video resolutions, audio formats, and -1 for unspecified.
 */
namespace PanoramaVideoDemo.Model
{
    /// <summary>
    /// Media Quality
    /// </summary>
    public enum MediaQualityType
    {
        raw = 0,

        //image
        thumb = 1,
        resOrigin = 2,
        res4k = 3,
        res3k = 4,
        res2k = 5,

        resFullHD = 6,
        resHD = 7,

        typeWav = 8,
        typeOgg = 9,
        typeMp3 = 10,
        typeAac = 11,

        unspecified = -1,
        /// <summary>
        /// These aliases share values with typeMp3 and typeOgg, so ToString may return either name.
        /// </summary>
        resMobileAudio = typeMp3,
        resConsoleAudio = typeOgg
    }
}

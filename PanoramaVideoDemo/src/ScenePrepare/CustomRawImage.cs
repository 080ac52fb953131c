/*
 * Subclass of Unity UI RawImage that adds no members of its own.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PanoramaVideoDemo.ScenePrepare
{
    public class CustomRawImage : RawImage
    {
    }
}

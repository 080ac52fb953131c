/*
 * Overrides nothing, so it behaves exactly like PublishPlatformAPIBase.
 */
using UnityEngine;

namespace PanoramaVideoDemo.Service.PublishPlatfom
{
    public class PublishPlatformAPIOculus : PublishPlatformAPIBase
    {
    }
}

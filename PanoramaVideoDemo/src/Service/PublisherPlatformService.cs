/*
 * Exposes the publish target and its API object. The static constructor sets them to Steam and the
 * base API before first use, and the private setters stop other classes from changing them.
 */
using GalvaRio;
using PanoramaVideoDemo.Service.PublishPlatfom;
using UnityEngine;

namespace PanoramaVideoDemo.Service
{
    public static class PublisherPlatformService
    {
        public static PublishPlatformType publishType { get; private set; }

        public static PublishPlatformAPIBase publishApi { get; private set; }

        static PublisherPlatformService()
        {
            publishType = PublishPlatformType.Steam;
            publishApi = new PublishPlatformAPIBase();
        }
    }
}

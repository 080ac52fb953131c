// Stand-in engine internals for media work: finishes background work (web requests, asset-bundle loads) on the main
// thread at the start of each frame through the player loop's next-frame hook; url/path helpers.
using System;
using System.Net.Http;
using System.Threading;

namespace UnityEngine
{
    internal static class MediaPump
    {
        /// <summary>Runs job at the start of each following frame until it returns true (EngineLoop.Reset drops it).</summary>
        internal static void Add(Func<bool> job)
        {
            EngineLoop.NextFrame(() =>
            {
                if (!job()) Add(job);
            });
        }

        internal static readonly HttpClient http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        /// <summary>Local file path of a file url ("file:///C:/x", "file:////abs", "file:///abs") or a plain path; null for other schemes.</summary>
        internal static string LocalPath(string url)
        {
            if (string.IsNullOrEmpty(url))
                return null;
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                string s = url.Substring(7);
                while (s.StartsWith("//"))
                    s = s.Substring(1);
                if (s.Length >= 3 && s[0] == '/' && s[2] == ':')
                    s = s.Substring(1);
                return s;
            }
            return url.Contains("://") ? null : url;
        }
    }
}

/*
 * Models one scene from the API and records which other scenes it points to. After Newtonsoft
 * fills the properties, the deserialization callback scans hotspots, control elements and the
 * endAction meta entry for target scene ids. It collects them into relatedSceneIds, and the two
 * meta helpers read the string-valued meta dictionary as int or bool.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using PanoramaVideoDemo.MediaInteractive.Hotspot;
using UnityEngine;

namespace PanoramaVideoDemo.Model.ApiV5
{
    public class ApiSceneModel
    {
        /// <summary>
        /// Meta key whose value is read as a scene id when related scenes are gathered.
        /// </summary>
        public const string META_KEY_ENDACTION = "endAction";

        public int sceneId { set; get; }
        public string title { set; get; }

        public string lastUpdate { set; get; }
        public int contentMedia { set; get; }
        public int spatialAudioMedia { set; get; }

        public int yaw { set; get; }

        public ApiSceneHotspotModel[] hotspots { set; get; }
        public ApiSceneControlElementModel[] controls { set; get; }
        public Dictionary<string, string> meta{ set; get; }

        // related scene ids
        [JsonIgnore]
        public HashSet<int> relatedSceneIds { get; private set; }

        /// <summary>
        /// Newtonsoft calls this once the properties are populated. It is the only caller of
        /// GatherRelatedSceneIds, so an instance built without deserialization keeps
        /// relatedSceneIds null.
        /// </summary>
        [OnDeserialized]
        public void OnDeserialized(StreamingContext context)
        {
            GatherRelatedSceneIds();
        }

        private void GatherRelatedSceneIds()
        {
            // A fresh set each time, so an id named by several hotspots or controls is stored
            // once.
            relatedSceneIds = new HashSet<int>();

            // NOTE: all types from all media is stored in one place
            // check hotspots
            if (hotspots != null)
            {
                foreach (var aHs in hotspots)
                {
                    // mediaLink accepts any target id of zero or more, while the menu, control and
                    // meta checks require a value above zero.
                    if (aHs.type.Equals(HotspotType.mediaLink.ToString()) &&
                        aHs.attributes.targetMediaId >= 0)
                    {
                        relatedSceneIds.Add(aHs.attributes.targetMediaId);
                    }

                    if (aHs.type.Equals(HotspotType.menu.ToString()) && aHs.attributes.endActionOverride > 0)
                    {
                        relatedSceneIds.Add(aHs.attributes.endActionOverride);
                    }
                }
            }

            // check control elements
            if (controls != null)
            {
                foreach (var aControl in controls)
                {
                    // Only back, forward, home and previous controls add a target scene; other
                    // control types are ignored.
                    if (aControl.type == CommandType.back.ToString() ||
                        aControl.type == CommandType.forward.ToString() ||
                        aControl.type == CommandType.home.ToString() ||
                        aControl.type == CommandType.previous.ToString())
                    {
                        if (aControl.attr.targetMediaId > 0)
                        {
                            relatedSceneIds.Add(aControl.attr.targetMediaId);
                        }
                    }
                }
            }

            // check meta
            if (meta != null && meta.ContainsKey(META_KEY_ENDACTION) && !string.IsNullOrEmpty(meta[META_KEY_ENDACTION]))
            {
                int endActionScene = -1;
                // On a failed parse TryParse sets the value to 0, so "12" adds scene 12, while
                // "abc" yields 0 and is skipped by the check below.
                int.TryParse(meta[META_KEY_ENDACTION], out endActionScene);
                if (endActionScene > 0)
                {
                    relatedSceneIds.Add(endActionScene);
                }
            }
        }

        /// <summary>
        /// Returns defaultValue when meta is null, the key is missing or the text is not an
        /// integer. With the default of 0, "42" gives 42 and "x" gives 0.
        /// </summary>
        public int GetMetaInt(string key, int defaultValue=0)
        {
            if (meta == null || !meta.ContainsKey(key))
            {
                return defaultValue;
            }
            int intValue = defaultValue;
            if (!int.TryParse(meta[key], out intValue))
            {
                return defaultValue;
            }
            return intValue;
        }

        /// <summary>
        /// Only the exact strings "true", "True" and "1" count as true. "TRUE", "yes" and a missing
        /// key all give false.
        /// </summary>
        public bool GetMetaBool(string key)
        {
            if (meta == null || !meta.ContainsKey(key))
            {
                return false;
            }

            var aStr = meta[key];
            if (aStr == "true" || aStr == "True" || aStr == "1")
            {
                return true;
            }
            return false;
        }
    }
}

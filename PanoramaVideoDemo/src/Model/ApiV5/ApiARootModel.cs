/*
 * Holds the parsed API root (loading messages, settings, scenes, media files and variables) and
 * serves scene lookups by id. After deserialization, OnDeserialized creates the missing-id log
 * set, indexes scenes by sceneId into mediaDict, and then widens every scene's relatedSceneIds to
 * all scenes reachable through related links. GetMedia depends on that index, so it works only
 * after OnDeserialized has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using PanoramaVideoDemo.Model.ApiV5;
using GalvaRio;


namespace PanoramaVideoDemo.Model.ApiV5
{
    public class ApiARootModel
    {
        public long updated { get; set; }

        //Chapter: Loading Screen
        public ApiLoadingMsgModel[] loadingStory { get; set; }

        //Chapte: Settings
        public APISettingModel settings { get; set; }

        //Chapter: SceneList
        public ApiSceneModel[] scenes { get; set; }

        //Chapter: MediaList
        public ApiMediaFileModel[] media { get; set; }

        //Chapter: Global variables
        public ApiLogicVariableModel[] variables { get; set; } = new ApiLogicVariableModel[0];

        /// <summary>
        /// Ids already reported as missing, so GetMedia logs each unknown id once instead of on
        /// every lookup.
        /// </summary>
        [NonSerialized]
        private HashSet<int> mediaIdNotFoundSet; //for debug, don't spammm

        [OnDeserialized]
        public void OnDeserialized(StreamingContext context)
        {
            mediaIdNotFoundSet = new HashSet<int>();

            mediaDict = new Dictionary<int, int>();
            // If two scenes share a sceneId, the later array position overwrites the earlier one
            // in the index.
            for (int i = 0; i < scenes.Length; i++)
            {
                mediaDict[scenes[i].sceneId] = i;
            }

            ScanRelatedId();
        }

        private void ScanRelatedId()
        {
            var mediaList = scenes;

            foreach (var media in mediaList)
            {
                // The search starts from a copy of the scene's own related ids.
                HashSet<int> relatedIds = new HashSet<int>(media.relatedSceneIds);
                var relatedIdsOfRelatedMedias = RetrieveAllRelatedIds(relatedIds);
                relatedIds.UnionWith(relatedIdsOfRelatedMedias);
                // Cycles such as A→B→A would otherwise list a scene as related to itself.
                relatedIds.Remove(media.sceneId); //exclude self
                // Example: A relates to {B} and B relates to {C}, so A ends with {B, C}.
                media.relatedSceneIds.UnionWith(relatedIds);
            }
        }

        /// <summary>
        /// Breadth-first closure. idsToCheck is the frontier. Each round adds the related ids of
        /// frontier scenes, and the next frontier is only the ids not seen before. The loop ends
        /// once a round finds nothing new. Unknown ids yield null from GetMedia and are skipped
        /// after one warning.
        /// </summary>
        private HashSet<int> RetrieveAllRelatedIds(HashSet<int> initIds)
        {
            HashSet<int> allFoundSet = new HashSet<int>(initIds);
            HashSet<int> idsToCheck = new HashSet<int>(initIds);

            while (idsToCheck.Count > 0)
            {
                HashSet<int> newSet = new HashSet<int>(allFoundSet);
                foreach (var id in idsToCheck)
                {
                    var media = GetMedia(id);
                    if (media != null) newSet.UnionWith(media.relatedSceneIds);
                }

                idsToCheck = new HashSet<int>(newSet);
                idsToCheck.ExceptWith(allFoundSet);

                allFoundSet = newSet;
            }

            return allFoundSet;
        }

        /// <summary>
        /// Maps sceneId to its index in scenes; built in OnDeserialized.
        /// </summary>
        [JsonIgnore]
        private Dictionary<int, int> mediaDict;

        /// <summary>
        /// Returns null, after a warning, when settings.startScene matches no scene.
        /// </summary>
        public ApiSceneModel GetStartMedia()
        {
            return GetMedia(settings.startScene);

        }

        public ApiSceneModel GetMedia(int id)
        {
            if (mediaDict.ContainsKey(id)) return scenes[mediaDict[id]];

            // HashSet.Add is true only on first insertion; the message lists every missing id seen
            // so far.
            if (mediaIdNotFoundSet.Add(id)) Debug.LogWarningFormat("RootModel: media not found! full list={0}", mediaIdNotFoundSet.EnumerableToString(false));
            return null;
        }

        public ApiSceneModel[] GetMedias(params int[] ids)
        {
            List<ApiSceneModel> list = new List<ApiSceneModel>();
            for (int i = 0; i < ids.Length; i++)
            {
                // Unknown ids are dropped, so the result can be shorter than ids; order and
                // duplicates are kept.
                if (GetMedia(ids[i]) != null) list.Add(GetMedia(ids[i]));
            }
            return list.ToArray();
        }
    }
}

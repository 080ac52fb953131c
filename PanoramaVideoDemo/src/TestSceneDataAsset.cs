/*
 * Editor-created asset that describes a test playback setup: a scene JSON path, a main media
 * source, extra sources, a start position and an autoplay flag. InitTestProcess loads the shared
 * assets, clears the global scene data manager and registers each source, after which
 * GetMediaSourceUrl can look up the main one.
 */
using Newtonsoft.Json;
using GalvaRio;
using GalvaRio.IO;
using PanoramaVideoDemo.Model;
using UnityEngine;

namespace PanoramaVideoDemo
{
    [CreateAssetMenu(fileName = "TestSceneDataAsset", menuName = "Player360/TestSceneDataAsset")]
    public class TestSceneDataAsset : ScriptableObject
    {
        [System.Serializable]
        public class SourceData
        {
            public int id;
            public MediaSourceType sourceType;
            public MediaViewType viewType;
            public MediaStereoType stereoType;
            public string uri;
            public string[] customDataKey;
            public string[] customDataValue;

            /// <summary>
            /// Builds a source with only a raw url, which is the file protocol prefixed to uri.
            /// customDataKey drives the loop, so customDataValue needs at least as many entries,
            /// paired by index.
            /// </summary>
            public MediaSourceData CreateMediaSourceData()
            {
                var mdata = new MediaSourceData(id, sourceType, string.Empty, viewType, stereoType);
                mdata.urls.Add(MediaQualityType.raw, PlatformSpec.fileProtocol + uri);
                for (int i = 0; i < customDataKey.Length; i++)
                {
                    mdata.viewParameter.Add(customDataKey[i], customDataValue[i]);
                }
                return mdata;
            }

        }



        public string sceneDataPath;
        public SourceData mainSourceData;
        public SourceData[] sourceDataCollection;
        public int startPosMS;
        public bool autoPlay;

        public void InitTestProcess()
        {
            DefaultMediaAssetContainer.Load();
            AppFeatureAsset.Load();

            var dataCon = DataContainer.instance;
            dataCon.sceneDataManager.ClearData();
            // The main source is registered first, then each source in sourceDataCollection in
            // array order.
            dataCon.sceneDataManager.AddMediaSourceData(mainSourceData.CreateMediaSourceData());
            foreach (var data in sourceDataCollection)
            {
                dataCon.sceneDataManager.AddMediaSourceData(data.CreateMediaSourceData());
            }
        }

        /// <summary>
        /// Reads and deserializes the scene JSON at sceneDataPath again on each call.
        /// </summary>
        public SceneDataModel GetSceneDataModel()
        {
            var text = FileManager.LoadFileText(sceneDataPath);
            return JsonConvert.DeserializeObject<SceneDataModel>(text);
        }

        public MediaSourceUrlStruct GetMediaSourceUrl()
        {
            return DataContainer.instance.sceneDataManager.GetMediaSourceMainUrl(mainSourceData.id);
        }

        /// <summary>
        /// Hands the path to the operating system, which opens it with its default program.
        /// </summary>
        [ContextMenu("Open scene json")]
        void OpenSceneDataJson()
        {
            Debug.LogWarningFormat("Open file {0}", sceneDataPath);
            System.Diagnostics.Process.Start(sceneDataPath);
        }
    }
}

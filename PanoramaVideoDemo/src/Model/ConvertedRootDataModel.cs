/*
 * Holds one converted content set in lists, dictionaries and a set. The constructor creates each
 * collection empty so callers can add to it at once, while hubSetting stays null and the two
 * numbers stay zero.
 */
using System.Collections.Generic;

namespace PanoramaVideoDemo.Model
{
    public class ConvertedRootDataModel
    {
        public long updated;
        public List<SceneDataModel> sceneDataList;
        public Dictionary<int, MediaSourceData> mediaSourceDict;
        public HashSet<int> mediaSourceDeleteSet;
        public Dictionary<string, string> logicValueDict;
        public List<RollingTextGroupModel> loadingTextList;
        public HubSettingModel hubSetting;
        public int startSceneId;

        public ConvertedRootDataModel()
        {
            this.sceneDataList = new List<SceneDataModel>();
            this.mediaSourceDict = new Dictionary<int, MediaSourceData>();
            this.logicValueDict = new Dictionary<string, string>();
            this.loadingTextList = new List<RollingTextGroupModel>();
            this.mediaSourceDeleteSet = new HashSet<int>();
        }

        public SceneDataModel GetSceneById(int id)
        {
            // Linear scan that returns the first scene with a matching id, or the default value
            // when none matches.
            return this.sceneDataList.Find(x => x.id == id);
        }
    }
}

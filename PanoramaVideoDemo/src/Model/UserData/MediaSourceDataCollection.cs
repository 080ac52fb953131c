/*
 * Persists all MediaSourceData records as one map from int key to record, in MediaSourceList.json
 * under the cache root. The map starts empty.
 */
using System.Collections.Generic;

namespace PanoramaVideoDemo.Model.UserData
{
	public class MediaSourceDataCollection : SavableData<MediaSourceDataCollection>
	{
		public Dictionary<int, MediaSourceData> dataDict;

		public override string filePath { get { return System.IO.Path.Combine( GalvaRio.Network.CacheManager.GetDataRootPath(), "MediaSourceList.json" ); } }


		public MediaSourceDataCollection()
		{
			this.dataDict = new Dictionary<int, MediaSourceData>();
		}
	}
}

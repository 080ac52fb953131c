/*
 * Persists the scene list in SceneList.json under the cache root, keeping the current and new
 * start scene and scene lists side by side. Both lists start empty, so a newly created object
 * never holds null lists.
 */
using System.Collections.Generic;
using UnityEngine;

using GalvaRio.Network;

namespace PanoramaVideoDemo.Model.UserData
{
	/// <summary>
	/// startScene和newStartScene的意义都为通过REST请求拿到的服务器端数据
	/// 即，由于新版本更新产生的（服务端新分配的）startScene编号，存储在newStartScene中。
	/// </summary>
	public class SceneListData : SavableData<SceneListData>
	{
		//NOTE: startScene值为数据库中真实设置的值。会以newStartScene作为依据进行更新
		public int startScene;
		public int newStartScene;
		public List<int> sceneList;
		public List<int> newSceneList;


		public override string filePath { get { return System.IO.Path.Combine( CacheManager.GetDataRootPath(), "SceneList.json" ); } }


		public SceneListData()
		{
			this.sceneList = new List<int>();
			this.newSceneList = new List<int>();
		}
	}
}

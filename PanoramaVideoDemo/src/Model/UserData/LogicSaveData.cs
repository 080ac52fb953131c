/*
 * Persistent string variables kept in LogicSaveData.json under the cache root. updatedTime is
 * stamped at construction, and a loaded file's value replaces it when present.
 */
using System;
using System.Collections.Generic;

namespace PanoramaVideoDemo.Model.UserData
{
	public class LogicSaveData : SavableData<LogicSaveData>
	{
		public override string filePath { get { return System.IO.Path.Combine( GalvaRio.Network.CacheManager.GetDataRootPath(), "LogicSaveData.json" ); } }


		public DateTimeOffset updatedTime { get; set; }
		public Dictionary<string, string> permanentVariableDict { get; set; }


		public LogicSaveData()
		{
			this.permanentVariableDict = new Dictionary<string, string>();

			this.updatedTime = DateTimeOffset.Now;
		}
	}
}

/*
 * Hub list settings saved as HubList.json in the app's persistent data path rather than under the
 * cache root. They include when to show the library button and the description and placeholder
 * texts.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;

namespace PanoramaVideoDemo.Model.UserData
{
	public class HubLibraryData : SavableData<HubLibraryData>
	{
		public enum ShowLibraryButtonCondition
		{
			always,
			startscene,
			never
		}

		public ShowLibraryButtonCondition showProjectLibraryButton;
		public string descriptionText1;
		public string descriptionText2;
		public string placeholderText;
		public List<HubInfoModel> hubList;


		public override string filePath { get { return Path.Combine( Application.persistentDataPath, "HubList.json" ); } }
	}
}

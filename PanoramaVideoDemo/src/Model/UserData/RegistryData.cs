/*
 * Stores a registration code in Registry.json under the app's persistent data path.
 */
using System.IO;
using UnityEngine;

namespace PanoramaVideoDemo.Model.UserData
{
	public class RegistryData : SavableData<RegistryData>
	{
		public string registrationCode;

		public override string filePath { get { return Path.Combine( Application.persistentDataPath, "Registry.json" ); } }
	}
}

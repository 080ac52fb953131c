/*
 * Maps string keys to prefabs through two serialized parallel lists, where keys[i] names
 * elements[i]. Load must run first: both lookups return null until the loader's callback sets the
 * static instance. GetPrefabInstance returns a component on the stored prefab itself, while
 * CreateObjectInstance clones the prefab and returns the component on the clone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GalvaRio;
using GalvaRio.IO;

namespace PanoramaVideoDemo
{
	[CreateAssetMenu(fileName = "FeatureAssetCollection", menuName = "Player360/AppFeatureAsset")]
	public class AppFeatureAsset : ScriptableObject
	{
		private const string RESOURCE_SUB_PATH = "FeatureAssetCollection";
		public static AppFeatureAsset instance;

		[SerializeField]
		private List<string> keys;
		[SerializeField]
		private GameObject[] elements;

		public static void Load()
		{
			if (instance == null)
			{
				new ResourceLoader<AppFeatureAsset>(RESOURCE_SUB_PATH, result =>
				{
					instance = result;
				});
			}
		}


		public static T GetPrefabInstance<T>(string requestKey) where T : UnityEngine.Object
		{
			if (instance == null)
			{
				return null;
			}

			if (!instance.keys.Contains(requestKey))
			{
				return null;
			}

			// IndexOf gives the first match, so with duplicate keys only the earliest entry is
			// reachable; a key whose index is past the end of elements yields null.
			int index = instance.keys.IndexOf(requestKey);
			if (instance.elements.Length <= index)
			{
				return null;
			}

			return instance.elements[index].GetComponent<T>();
		}

		public static T CreateObjectInstance<T>(string requestKey, Transform parent = null, Vector3 position = default, string objectName = "") where T : UnityEngine.Object
		{
			if (instance == null)
			{
				return null;
			}

			if (!instance.keys.Contains(requestKey))
			{
				return null;
			}

			int index = instance.keys.IndexOf(requestKey);
			if (instance.elements.Length <= index)
			{
				return null;
			}

			// Checked on the prefab before cloning, so no clone is left behind when the component
			// is missing.
			if (instance.elements[index].GetComponent<T>() == null)
			{
				return null;
			}

			//create client
			GameObject ins = GameObject.Instantiate(instance.elements[index], position, Quaternion.identity, parent);
			if (!string.IsNullOrEmpty(objectName))
			{
				ins.name = objectName;
			}
			return ins.GetComponent<T>();
		}
	}

}

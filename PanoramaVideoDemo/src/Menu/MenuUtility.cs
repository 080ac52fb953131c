/*
 * Helpers for the menu: one decides whether a scene entry can be offered given its download state
 * and offline mode, and one filters, shuffles and caps a menu list according to the menu's
 * settings.
 */
using System.Collections.Generic;
using GalvaRio;
using PanoramaVideoDemo.Model;
using UnityEngine;

namespace PanoramaVideoDemo.Menu
{
	public static class MenuUtility
	{
		/// <summary>
		/// Null is unavailable, and a playable scene the user has downloaded is available; any
		/// other scene is available only while not in offline mode.
		/// </summary>
		public static bool IsMenuItemAvailable(SceneDataModel sdm)
		{
			if (sdm == null)
			{
				return false;
			}

			if (DataContainer.instance.sceneDataManager.IsScenePlayable(sdm) && sdm.userDownloaded)
			{
				return true;
			}

			if (DataContainer.instance.offlineMode)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// menuItemDataList must line up index for index with richMenuArray, because watched
		/// entries are removed by array index. The order of hide, then shuffle, then cap keeps
		/// those indices valid, and the cap then keeps a random subset.
		/// </summary>
		public static void ProcessMenuList<T>(ref List<T> menuItemDataList,
			SceneMenuDataModel menuDataModel)
		{
			if (menuDataModel.richMenuArray.Length == 0)
			{
				return;
			}

			int count = menuDataModel.richMenuArray.Length;

			Debug.LogFormat(
				"MenuUtility.SortMenuItem(): start sorting menu list. menu entry at this point: {0}",
				menuItemDataList.EnumerableToString());

			if (menuDataModel.menuHideWatched)
			{
				// Walking backwards keeps the lower indices valid after each RemoveAt; scenes that
				// cannot be found are kept.
				for (int i = count - 1; i >= 0; i--)
				{
					SceneDataModel sdm = DataContainer.instance.sceneDataManager
						.GetSceneData(menuDataModel.richMenuArray[i].targetSceneEntry.targetSceneId);
					if (sdm != null && sdm.watchCount > 0)
					{
						menuItemDataList.RemoveAt(i);
					}
				}
 
				Debug.LogFormat(
					"MenuUtility.SortMenuItem(): hide watched scene enabled. menu entry remains:{0}",
					menuItemDataList.EnumerableToString());
			}

			if (menuDataModel.isMenuRandom && menuItemDataList.Count > 1)
			{
				Debug.Log("MenuUtility.SortMenuItem(): randomize menu enabled.");
				GalvaRioUtility.RandomizeList(menuItemDataList);
			}

			// A menuMaxEntry of 0 or less means no cap. GetRange returns a new list, which is why
			// the list is passed by ref.
			if (menuDataModel.menuMaxEntry > 0 && menuItemDataList.Count > menuDataModel.menuMaxEntry)
			{
				menuItemDataList = menuItemDataList.GetRange(0, menuDataModel.menuMaxEntry);
				Debug.LogFormat(
					"MenuUtility.SortMenuItem(): menu limit count enabled. menu entry remains:{0}",
					menuItemDataList.EnumerableToString());
			}
		}
	}
}

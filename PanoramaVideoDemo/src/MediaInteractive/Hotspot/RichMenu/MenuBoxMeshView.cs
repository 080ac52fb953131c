/*
 * Builds a paged 3D menu from a scene menu model as an MEC coroutine. LoadMenu copies and
 * processes the item list and resolves each item's target scene. It skips unavailable scenes and
 * places the rest six to a page, taking item views from the object pool. UnloadMenu returns every
 * placed item to the pool and clears the pages. A play click loads the scene through
 * NavigationManager, using the menu's end-scene override.
 */
using System.Collections;
using System.Collections.Generic;
using GalvaRio;
using GalvaRio.Network;
using GalvaRio.ObjectPool;
using MEC;
using PanoramaVideoDemo.Menu;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using PanoramaVideoDemo.MediaInteractive.PagingSystem;
using PanoramaVideoDemo.Model;
using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot.RichMenu
{
    public class MenuBoxMeshView : MonoBehaviour
    {
        #region Variables
        [SerializeField]
        private MenuItemViewBase menuItemPrefab;
        [SerializeField]
        private MenuMeshPage menuItemPagePrefab;

        [SerializeField] 
        private StandardPagingManager pagingManager;

        private SceneMenuDataModel menuDataModel;
        private List<MenuItemViewBase> menuItemList = new List<MenuItemViewBase>();
        /// <summary>
        /// Counts only items that were actually placed, not every entry in the model.
        /// </summary>
        public int menuCount
        {
            get { return menuItemList.Count; }
        }
        #endregion

        #region Methods
        public IEnumerator<float> LoadMenu(SceneMenuDataModel _menuModel)
        {
            // Starts at -1 so the first pre-increment gives 0; 0 % 6 == 0 opens the first page,
            // and items 6, 12 and so on open the next ones.
            int itemIndex = -1;
            MenuMeshPage currentPage = null;
            menuDataModel = _menuModel;
            // Building starts one frame after the coroutine is started.
            yield return Timing.WaitForOneFrame;
            // A copy, so ProcessMenuList changes this list rather than the model's richMenuArray.
            List<MenuElementItemDataModel> itemArray = new List<MenuElementItemDataModel>(menuDataModel.richMenuArray);
            MenuUtility.ProcessMenuList(ref itemArray, menuDataModel);

            foreach (MenuElementItemDataModel meidm in itemArray)
            {
                // When online, the first lookup passes true and a null result is retried with
                // false; when offline there is one lookup, with false.
                SceneDataModel sdm =
                    DataContainer.instance.sceneDataManager.GetSceneData(meidm.targetSceneEntry.targetSceneId, !DataContainer.instance.offlineMode);
                if (sdm == null && !DataContainer.instance.offlineMode)
                {
                    sdm = DataContainer.instance.sceneDataManager.GetSceneData(meidm.targetSceneEntry.targetSceneId, false);
                }
                if (MenuUtility.IsMenuItemAvailable(sdm))
                {
                    if ((++itemIndex) % 6 == 0)
                    {
                        currentPage = Instantiate(menuItemPagePrefab);
                        pagingManager.AddPage(currentPage);
                        // Yielding after each new page spreads page creation over several frames.
                        yield return Timing.WaitForOneFrame;
                    }

                    // currentPage is never null here, because the first available item always
                    // creates a page.
                    MenuItemMeshView newItem = ObjectPoolSystem.RetrieveFromPooling(menuItemPrefab.gameObject, currentPage.transform,
                        Vector3.zero).GetComponent<MenuItemMeshView>();
                    newItem.SetView(meidm, sdm, MenuItem_PlayClicked);
                    // Lets the item ask for its own return to the pool through RecycleMenuItem.
                    newItem.recycleRequestEvent += RecycleMenuItem;
                    newItem.InitializeStatus();
                    menuItemList.Add(newItem);
                    currentPage.AddItem(newItem);
                }
            }
        }

        public void UnloadMenu()
        {
            if (menuItemList.Count > 0)
            {
                foreach (MenuItemViewBase item in menuItemList)
                {
                    RecycleMenuItem(item);
                }
                // Clearing after recycling keeps a second UnloadMenu from returning the same
                // objects to the pool twice.
                menuItemList.Clear();
            }
                
            pagingManager.ClearPages();
        }

        private void RecycleMenuItem(MenuItemViewBase item)
        {
            // The item is reset before it goes back into the pool keyed by menuItemPrefab, so the
            // next retrieval starts clean.
            item.ResetValue();
            ObjectPoolSystem.AddToPooling(menuItemPrefab.gameObject, item.gameObject);
        }
        
        private void MenuItem_PlayClicked(int sceneId, bool streaming = false)
        {
            NavigationManager.StartLoadScene(sceneId, streaming, 0, true, true, menuDataModel.endSceneCommandOverride);
        }
        #endregion
    }
}

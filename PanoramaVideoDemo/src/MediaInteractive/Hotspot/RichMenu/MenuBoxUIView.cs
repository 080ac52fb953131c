/*
 * Screen-space menu box. LoadPaging creates a slider under the paging manager. The LoadMenu
 * coroutine fills pages six items at a time from a ready-made list, taking item views from the
 * object pool. UnloadMenu recycles the items and UnloadPaging clears the pages and destroys the
 * slider. The slider and the items are therefore created and released separately. Play clicks are
 * passed on through menuItemPlayClickEvent instead of loading a scene here.
 */
using System;
using System.Collections.Generic;
using GalvaRio;
using GalvaRio.ObjectPool;
using MEC;
using PanoramaVideoDemo.Menu;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using PanoramaVideoDemo.MediaInteractive.PagingSystem;
using PanoramaVideoDemo.Model;
using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot.RichMenu
{
    public class MenuBoxUIView : BaseBoxUIView
    {
        #region Variable
        [Header("MenuUIView")]
        [SerializeField]
        private UIPageItem contentPagePrefab;
        [SerializeField]
        private UIPagingManager contentPagingManager;
        [SerializeField]
        private UIPagingSlider contentPagingSliderPrefab;
        [SerializeField]
        private Vector3 sliderRelativePosition;
        
        [SerializeField]
        private MenuMediaItemUIView sceneItemPrefab;
        
        private UIPagingSlider pagingSlider;
        private List<MenuMediaItemUIView> menuItemList = new List<MenuMediaItemUIView>();
        #endregion

        #region Method & Event
        public override void ResetValue()
        {
            base.ResetValue();
            
            // Clearing it keeps a recycled box from passing clicks to listeners from its previous
            // use.
            menuItemPlayClickEvent = null;
        }

        public event Action<int, bool> menuItemPlayClickEvent; 
        
        /// <summary>
        /// Load paging
        /// </summary>
        public void LoadPaging()
        {
            // worldPositionStays is false, so sliderRelativePosition is measured in the paging
            // manager's local space.
            pagingSlider = Instantiate(contentPagingSliderPrefab, contentPagingManager.transform, false);
            pagingSlider.transform.localPosition = sliderRelativePosition;
            contentPagingManager.SetSlider(pagingSlider);
        }

        /// <summary>
        /// Unload paging
        /// </summary>
        public void UnloadPaging()
        {
            contentPagingManager.ClearPages();
            // The null check lets UnloadPaging run even when LoadPaging never created a slider.
            if (pagingSlider != null)
            {
                Destroy(pagingSlider.gameObject);
            }
        }
        
        public void UnloadMenu()
        {
            if (menuItemList.Count > 0)
            {
                foreach (MenuMediaItemUIView item in menuItemList)
                {
                    RecycleMenuItem(item);
                }
                // Clearing after recycling keeps a second call from returning the same objects to
                // the pool twice.
                menuItemList.Clear();
            }
        }
        
        /// <summary>
        /// Takes the list as given; unlike the mesh view, it neither copies it nor runs
        /// ProcessMenuList.
        /// </summary>
        public IEnumerator<float> LoadMenu(List<MenuElementItemDataModel> menuItemDataList)
        {
            // Starts at -1 so the first available item gives index 0 and opens page one; every
            // sixth item opens another page.
            int itemIndex = -1;
            UIPageItem currentPage = null;
            yield return Timing.WaitForOneFrame;
            foreach (MenuElementItemDataModel meidm in menuItemDataList)
            {
                SceneDataModel sdm =
                    DataContainer.instance.sceneDataManager.GetSceneData(meidm.targetSceneEntry.targetSceneId, !DataContainer.instance.offlineMode);
                // When online, a failed lookup is retried with false; offline only the false
                // lookup runs.
                if (sdm == null && !DataContainer.instance.offlineMode)
                {
                    sdm = DataContainer.instance.sceneDataManager.GetSceneData(meidm.targetSceneEntry.targetSceneId, false);
                }
                if (MenuUtility.IsMenuItemAvailable(sdm))
                {
                    if ((++itemIndex) % 6 == 0)
                    {
                        currentPage = Instantiate(contentPagePrefab);
                        contentPagingManager.AddPage(currentPage);
                        // Pages are created one per frame as the coroutine runs.
                        yield return Timing.WaitForOneFrame;
                    }

                    // The item is parented under the current page; unlike the mesh view, no
                    // AddItem call is made.
                    MenuMediaItemUIView newItem = ObjectPoolSystem.RetrieveFromPooling(sceneItemPrefab.gameObject, currentPage.transform,
                        Vector3.zero).GetComponent<MenuMediaItemUIView>();
                    newItem.SetView(meidm, sdm, MenuVideoItem_PlayClicked);
                    newItem.recycleRequestEvent += RecycleMenuItem;
                    newItem.InitializeStatus();
                    menuItemList.Add(newItem);
                }
            }
        }

        private void RecycleMenuItem(MenuItemViewBase item)
        {
            item.ResetValue();
            // The pool is keyed by sceneItemPrefab, the same prefab LoadMenu retrieves from.
            ObjectPoolSystem.AddToPooling(sceneItemPrefab.gameObject, item.gameObject);
        }
        
        private void MenuVideoItem_PlayClicked(int sceneId, bool streaming = false)
        {
            menuItemPlayClickEvent?.Invoke(sceneId, streaming);
        }
        #endregion
    }
}

/*
 * One page of the 3D menu. AddItem collects each item's fade controller and lays every item out
 * again through a GridHelper spaced distanceX by distanceY. SetFadeValue fades all collected items
 * together.
 */
using System.Collections.Generic;
using GalvaRio;
using GalvaRio.ObjectPool;
using PanoramaVideoDemo.Menu;
using PanoramaVideoDemo.MediaInteractive.PagingSystem;
using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot.RichMenu
{
    public class MenuMeshPage : PagingItemBase
    {
        #region Variable
        [SerializeField] 
        private Transform pageHolder;
        [SerializeField]
        private CurvedViewDriver curveDriver;

        [SerializeField] 
        private float distanceX = 3.36f;
        [SerializeField] 
        private float distanceY = 1.96f;
        
        /// <summary>
        /// Fade controllers in the order they were added; item i takes grid position i.
        /// </summary>
        List<MenuItemMeshFadeController> menuFadeItemArray = new List<MenuItemMeshFadeController>(6);
        private GridHelper gridHelper;
        private float fadeValue;
        #endregion

        #region Method
        public void AddItem(MenuItemMeshView menuItem)
        {
            if (gridHelper == null)
            {
                // Created lazily with the first item, using the spacing serialized at that moment.
                gridHelper = new GridHelper(1, distanceX, distanceY);
            }
            menuFadeItemArray.Add(menuItem.GetComponent<MenuItemMeshFadeController>());
            gridHelper.SetItemCount(menuFadeItemArray.Count);
            // Three or fewer items get different row and column limits (1, 0) from four or more
            // (0, 0).
            if (menuFadeItemArray.Count <= 3)
            {
                gridHelper.SetMaxRowColumn(1, 0);
            }
            else
            {
                gridHelper.SetMaxRowColumn(0,0);
            }
            // All items are moved, not just the new one, because the grid changes with the item
            // count.
            RePositionElements();
        }

        public void ClearItem()
        {
            // Only forgets the controllers; gridHelper keeps its last item count until the next
            // AddItem.
            menuFadeItemArray.Clear();
        }
        
        private void RePositionElements()
        {
            for (int i = 0; i < menuFadeItemArray.Count; i++)
            {
                menuFadeItemArray[i].transform.localPosition = gridHelper.GetPosition(i);
            }
        }
        
        protected override Transform GetPageTransform()
        {
            return pageHolder;
        }
        
        public override void SetFadeValue(float targetValue)
        {
            // The value is stored for GetFadeValue; items added afterwards do not get it until the
            // next call.
            fadeValue = targetValue;
            foreach (MenuItemMeshFadeController menuItem in menuFadeItemArray)
            {
                menuItem.SetFade(targetValue);
            }
        }

        public override float GetFadeValue()
        {
            return fadeValue;
        }
        #endregion
    }
}

using System.Collections.Generic;
using GalvaRio.ObjectPool;
using MEC;
using PanoramaVideoDemo.Menu;
using PanoramaVideoDemo.Model;
using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot.RichMenu
{
    /// <summary>
    /// Canvas menu hotspot: a pooled MenuBoxUIView with paged scene tiles; a played tile starts
    /// the scene with the menu's end command override.
    /// </summary>
    public class Hotspot_MenuBoxUI : HotspotElementUIBase
    {
        [Header("Hotspot_MenuBoxUI")]
        [SerializeField] private MenuBoxUIView menuBoxUIPrefab;

        private MenuBoxUIView menuBoxUI;
        private SceneMenuDataModel menuModel;

        /// <summary>
        /// Requires the "MenuModel" entry; the indexer throws if it is missing.
        /// </summary>
        protected override void SetAdditionalData(Dictionary<string, object> additionalData)
        {
            base.SetAdditionalData(additionalData);
            menuModel = AppUtility.JObjectToObject<SceneMenuDataModel>(additionalData["MenuModel"]);
        }

        protected override void Load_Step_Immediate()
        {
            base.Load_Step_Immediate();
            menuBoxUI = ObjectPoolSystem.RetrieveFromPooling<MenuBoxUIView>(menuBoxUIPrefab.gameObject, parentContainer, Vector3.zero, true);
            menuBoxUI.ResetValue();
            menuBoxUI.transform.localPosition = Vector3.zero;
            menuBoxUI.CloseRequestEvent += OnFeatureClose;
            menuBoxUI.SetShowCloseButton(!model.hideCloseButton);
            menuBoxUI.menuItemPlayClickEvent += MenuItem_PlayClicked;
            menuBoxUI.LoadPaging();

            if (contentSwitcher != null)
            {
                contentSwitcher.SetContentBox(menuBoxUI.GetComponent<RectTransform>());
                // The menu switcher fades the box through its CanvasGroup instead of scaling it.
                MenuOnOffAnim menuSwitcher = contentSwitcher as MenuOnOffAnim;
                if (menuSwitcher != null)
                {
                    menuSwitcher.SetContentBoxCanvasGroup(menuBoxUI.GetComponent<CanvasGroup>());
                }
            }
        }

        protected override IEnumerator<float> Load_Step_Async()
        {
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(base.Load_Step_Async()));
            // Watched entries, shuffle and the entry limit are applied before the pages are built.
            List<MenuElementItemDataModel> itemList = new List<MenuElementItemDataModel>(menuModel.richMenuArray);
            MenuUtility.ProcessMenuList(ref itemList, menuModel);
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(menuBoxUI.LoadMenu(itemList)));
        }

        public override void Unload()
        {
            base.Unload();
            if (menuBoxUI != null)
            {
                menuBoxUI.UnloadMenu();
                menuBoxUI.UnloadPaging();
                menuBoxUI.ResetValue();
                ObjectPoolSystem.AddToPooling(menuBoxUIPrefab.gameObject, menuBoxUI.gameObject);
                menuBoxUI = null;
            }
        }

        private void MenuItem_PlayClicked(int sceneId, bool streaming)
        {
            NavigationManager.StartLoadScene(sceneId, streaming, 0, true, true, menuModel.endSceneCommandOverride);
        }
    }
}

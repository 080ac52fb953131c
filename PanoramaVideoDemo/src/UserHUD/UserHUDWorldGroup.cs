/*
 * World-space HUD that follows the head and lays control elements out in a curved row in its
 * bottom area. CreateElement sorts each new element into a middle list or, for Stream_Stall, a
 * right list. InitializeElements then joins the two lists, middle first, places the elements on
 * the grid centered on the middle row, bends them with the curved view and hands them to the fade
 * animation. The bottom area's trigger and cursor panel are enabled only when there are middle
 * elements, and OnVRModeChanged also requires VR mode.
 */
using GalvaRio;
using GalvaRio.CustomInput;
using GalvaRio.ObjectPool;
using Newtonsoft.Json;
using PanoramaVideoDemo.MediaInteractive;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using PanoramaVideoDemo.MediaInteractive.UserControl;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.UserHUD.UserMessage;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR;

namespace PanoramaVideoDemo.UserHUD
{
    public class UserHUDWorldGroup : UserHUDGroup
    {
        [Header("UserHUDWorldGroup")]
        [SerializeField]
        private TransformFollower camFollower;
        [Header("BottomArea")]
        [SerializeField]
        private Grid bottomAreaContainer;
        [SerializeField]
        private CurvedViewDriver bottomAreaCurvedView;
        [SerializeField]
        private InteractiveMeshButton bottomTrigger;
        [SerializeField]
        private Collider bottomCursorPanel;
        [SerializeField]
        private HUDWorldFadeAnimation bottomFadeAnim;

        /// <summary>
        /// Middle and right elements share the bottom container; totalCenterElements is their
        /// joined order, middle first.
        /// </summary>
        private List<MIControlElementBase> bottomElementsMiddle = new List<MIControlElementBase>();
        private List<MIControlElementBase> bottomElementsRight = new List<MIControlElementBase>();  //they will be in the same container transform
        private List<MIControlElementBase> totalCenterElements = new List<MIControlElementBase>();  // these element are actually showed at center

        protected override void Awake()
        {
            base.Awake();
            bottomFadeAnim.SetTrigger(bottomTrigger);

            // Starts with the bottom area inactive and hidden until elements are built.
            SetBottomAreaActive(false);
            HideBottomArea();
        }

        //Start is called before the first execution of Update after the MonoBehaviour is created
        void Start()
        {
            // Follows the head node's transform; Start runs after Awake, where the message view
            // was created.
            camFollower.SetSourceTransform(UserRigManager.GetNodeTransform(XRNode.Head));
            AppUtility.TransformLookAt(userMessage.transform, Vector3.zero, transform);

            SetupTrigger();
        }

        private void SetupTrigger()
        {
            bottomTrigger.SetSize(bottomAreaContainer.cellSize);
            SetTriggerFade();
            AppUtility.TransformLookAt(bottomTrigger.transform, Vector3.zero, transform);
        }

        public override void OnVRModeChanged(bool vrEnable)
        {
            // Enabled only in VR and when at least one middle element exists.
            SetBottomAreaActive(vrEnable && bottomElementsMiddle.Count > 0);
        }

        public override void InitializeElements(List<MediaInteractionDataModel> dataList)
        {
            base.InitializeElements(dataList);

            // The middle and right lists are filled by CreateElement during the base call above.
            totalCenterElements.Clear();
            bottomAreaCurvedView.ClearTrackTransform();

            foreach (var item in bottomElementsMiddle)
            {
                totalCenterElements.Add(item);
            }
            foreach (var item in bottomElementsRight)
            {
                totalCenterElements.Add(item);
            }

            if(dataList == null || dataList.Count <= 0 || totalCenterElements.Count <= 0)
            {
                SetBottomAreaActive(false);
                return;
            }

            if(bottomElementsMiddle.Count > 0)
            {
                SetBottomAreaActive(true);
            }
            else
            {
                SetBottomAreaActive(false);
            }

            // its center position
            float offSetX = (bottomElementsMiddle.Count - 1f)/ 2f;
            for (int i = 0; i < totalCenterElements.Count; i++)
            {
                var element = totalCenterElements[i];
                float offsetX = -offSetX + i;

                element.transform.localPosition = bottomAreaContainer.CellToLocalInterpolated(new Vector3(offsetX, 0, 0));

                //curved view
                bottomAreaCurvedView.AddTrackTransform(element.transform);
            }

            // The radius is the horizontal distance from this HUD to the bottom container, after
            // SetOneValue sets each Y to 0.
            bottomAreaCurvedView.SetRadius(Vector3.Distance(bottomAreaContainer.transform.position.SetOneValue(MethodExtend.CoordinateAxis.Y, 0),
            this.transform.position.SetOneValue(MethodExtend.CoordinateAxis.Y, 0)));

            bottomAreaCurvedView.ApplyCurve();

            // looktargetdirection
            foreach (var elelemt in totalCenterElements)
            {
                AppUtility.TransformLookAt(elelemt.transform, Vector3.zero, this.transform);
            }
            bottomFadeAnim.SetElements(totalCenterElements);
        }

        protected override MIControlElementBase CreateElement(MediaInteractionDataModel miData)
        {
            // set physic data
            miData.SetPhysicData(Vector3.zero, Quaternion.identity, bottomAreaContainer.cellSize);
            MIControlElementBase newElement = base.CreateElement(miData);
            // Stream_Stall elements go to the right list, and all others go to the middle list.
            if(newElement != null && !miData.miType.Equals("Stream_Stall"))
            {
                bottomElementsMiddle.Add(newElement);
            }
            else if(newElement != null)
            {
                bottomElementsRight.Add(newElement);
            }   
            return newElement;
        }

        public override void RemoveAllElements()
        {
            base.RemoveAllElements();

            // Runs even when the base returns early on an empty createdElements.
            totalCenterElements.Clear();
            bottomElementsMiddle.Clear();
            bottomElementsRight.Clear();

            SetBottomAreaActive(false);
        }

        protected override Transform GetContainerTransform(MediaInteractionDataModel miData)
        {
            return bottomAreaContainer.transform;
        }

        protected void SetBottomAreaActive(bool setActive)
        {
            bottomTrigger.gameObject.SetActive(setActive);
            bottomCursorPanel.enabled = setActive;
        }

        public void ShowBottomArea()
        {
            bottomFadeAnim.Switch(true, false);
        }

        public void HideBottomArea()
        {
            bottomFadeAnim.Switch(false, false);
        }

        public void SetTriggerFade()
        {
            bottomTrigger.SetBackgroundColor(Color.clear);
        }

        public void SetTriggerShow()
        {
            // Shows the trigger in the dark shade at half alpha; SetTriggerFade makes it fully
            // clear.
            bottomTrigger.SetBackgroundColor(DefaultMediaAssetContainer.colorDarkShade.SetAlpha(0.5f));
        }
    }
}

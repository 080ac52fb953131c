/*
 * Lays out a row of child objects centred on a rounded panel that grows to fit them. AddElement
 * records each child's width and paddings by instance ID and schedules one delayed
 * RefreshElements, so several adds in a row lead to a single layout pass. RefreshElements sizes
 * the panel to the summed widths and places children left to right in the dictionary's enumeration
 * order, slightly in front of the panel. ResetValue forgets all entries for pool reuse.
 */
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Service;
using PanoramaVideoDemo.SceneVideo;
using UnityEngine;
using MEC;
using System.Collections.Generic;
using GalvaRio.ObjectPool;
using GalvaRio.ProceduralMesh;
using GalvaRio.Network;

namespace PanoramaVideoDemo.MediaInteractive.BasicElement
{
    public class ControlSlideBehaviour : MonoBehaviour, IRecyclableGameObject
    {
        [SerializeField]
        private RoundCornerQuad panelQuad;
        [SerializeField]
        private RendererController panelRenderController;

        /// <summary>
        /// 只作為z值變化使用
        /// </summary>
        public float elementFloatHeight { get; private set; } = 0.05f;

        public float panelHeight { get; private set; } = 0.64f;

        /// <summary>
        /// Both dictionaries use the same key, the child's instance ID; RefreshElements reads sizes
        /// from one and objects from the other.
        /// </summary>
        private Dictionary<int, GameObject> slideElementDict = new Dictionary<int, GameObject>(8);
        private Dictionary<int, (float width, float leftPadding, float rightPadding)> elementSizeDict = new Dictionary<int, (float width, float leftPadding, float rightPadding)>(8);

        /// <summary>
        /// Handle of the pending delayed refresh; not valid while none is scheduled.
        /// </summary>
        private CoroutineHandle refreshCoroutine;
        #region MonoBehaviour Functions

        void Awake()
        {
        }

        void Start()
        {
            RefreshElements();
        }

        #endregion

        #region IRecyclableGameObject

        public void ResetValue()
        {
            slideElementDict.Clear();
            elementSizeDict.Clear();
        }

        #endregion

        #region Public Function

        public void SetPanelColor(Color newColor)
        {
            panelRenderController.SetColor(newColor);
        }

        public void SetPanelHeight(float newHeight)
        {
            panelHeight = newHeight;
            panelQuad.quadSize = new Vector2(panelQuad.quadSize.x, newHeight);
            // Corners are half the height, so the ends form semicircles; 0.64 gives corners of
            // 0.32.
            panelQuad.cornerSize = new Vector2(newHeight/ 2.0f, newHeight / 2.0f);
            panelQuad.UpdateMesh();
        }

        /// <summary>
        /// 加入子物件，寬度與左右padding決定其排列位置
        /// </summary>
        public void AddElement(GameObject newGO, float width, float leftPadding, float rightPadding)
        {
            // Dictionary.Add throws on a repeated instance ID, so the same GameObject cannot be
            // added twice.
            slideElementDict.Add(newGO.GetInstanceID(), newGO);
            elementSizeDict.Add(newGO.GetInstanceID(), (width, leftPadding, rightPadding));
            newGO.transform.parent = transform;

            // Only one refresh is pending at a time; further adds within the 0.03 second wait are
            // picked up by that same refresh.
            if (!refreshCoroutine.IsValid)
            {
                // wait
                refreshCoroutine = Timing.CallDelayed(0.03f, RefreshElements);
            }
        }

        /// <summary>
        /// 更新黑色背板大小及icon位置
        /// </summary>
        private void RefreshElements()
        {
            if (slideElementDict.Count > 0)
            {
                // 計算共同寬度
                float totalWidth = 0;
                foreach (KeyValuePair<int, (float width, float leftPadding, float rightPadding)> row in elementSizeDict)
                {
                    // Each slot is left padding + width + right padding; two elements of width 0.4
                    // with 0.1 on each side give 1.2.
                    totalWidth += row.Value.width + row.Value.leftPadding + row.Value.rightPadding;
                }

                // 根據寬度調整quad
                panelQuad.quadSize = new Vector2(totalWidth, panelQuad.quadSize.y);
                panelQuad.UpdateMesh();

                // 依序移動子系物件
                float currentX = 0;
                foreach (KeyValuePair<int, (float width, float leftPadding, float rightPadding)> row in elementSizeDict)
                {
                    // 計算新位置
                    float newXPos = -totalWidth / 2.0f + currentX + row.Value.leftPadding  + row.Value.width / 2;
                    // Centre = left edge + earlier slots + left padding + half width; in that
                    // example -0.6 + 0 + 0.1 + 0.2 = -0.3 and then 0.3. Negative z sets the child
                    // elementFloatHeight in front of the panel.
                    slideElementDict[row.Key].transform.localPosition = new Vector3(newXPos, 0, -elementFloatHeight);

                    // 位移
                    currentX += row.Value.width + row.Value.leftPadding + row.Value.rightPadding;
                }
            }

            // Resetting the handle lets the next AddElement schedule a new refresh.
            if (refreshCoroutine.IsValid)
                refreshCoroutine = new CoroutineHandle();
        }
        #endregion
    }
}

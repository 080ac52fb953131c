/*
 * Content box whose size lives in a rounded-corner mesh quad, so GetBoxSize reads back whatever
 * SetBoxSize last wrote to bottomPanel.
 */
using GalvaRio.ProceduralMesh;
using MEC;
using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive.BasicElement
{
    /// <summary>
    /// 半圓角mesh面板
    /// </summary>
    public abstract class ContentRoundMeshBoxBase : ContentBoxBase
    {
        [Header("ContentMeshBoxBase")]
        [SerializeField]
        protected RoundCornerQuad bottomPanel;

        [SerializeField]
        protected Transform closeObjectHolder;

        public override void ResetValue()
        {
        }

        public void SetBoxSize(float sizeX)
        {
            // Float 16:9 height, e.g. 1.6 gives 0.9.
            SetBoxSize(sizeX, sizeX * 9.0f / 16.0f);
        }

        public override void SetBoxSize(float sizeX, float sizeY)
        {
            bottomPanel.quadSize = new Vector2(sizeX, sizeY);
            // The new size takes effect once UpdateMesh rebuilds the quad.
            bottomPanel.UpdateMesh();
        }

        public override Vector2 GetBoxSize()
        {
            return bottomPanel.quadSize;
        }
    }
}

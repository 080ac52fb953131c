/*
 * Replaces a UI graphic's mesh with a RoundCornerQuad built from the RectTransform's rect, the
 * graphic color and the serialized corner settings. The uvScale setters store their value and mark
 * the graphic's vertices dirty, so the next rebuild passes the new scale through ModifyMesh.
 */
using UnityEngine;
using UnityEngine.UI;
using GalvaRio.ProceduralMesh;

namespace GalvaRio.UI.Effect
{
    /// <summary>
    /// Rebuilds the graphic as a RoundCornerQuad. A uvScale above 1 shows only the middle
    /// 1/scale of the texture, so a cover can fill the frame without stretching.
    /// </summary>
    public class CornerCutEffect : BaseMeshEffect
    {
        #region Inspector
        [SerializeField] private Vector2 cornerSize = new Vector2(10f, 10f);
        [SerializeField] [Range(0, 64)] private int roundQuality = 8;
        [SerializeField] private float m_UVScaleX = 1f;
        [SerializeField] private float m_UVScaleY = 1f;
        [SerializeField] private bool cutUL = true;
        [SerializeField] private bool cutUR = true;
        [SerializeField] private bool cutLL = true;
        [SerializeField] private bool cutLR = true;
        #endregion

        public float uvScaleX
        {
            get { return m_UVScaleX; }
            set
            {
                m_UVScaleX = value;
                graphic.SetVerticesDirty();
            }
        }

        public float uvScaleY
        {
            get { return m_UVScaleY; }
            set
            {
                m_UVScaleY = value;
                graphic.SetVerticesDirty();
            }
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive())
                return;

            // Drops the vertices the graphic generated so only the rebuilt shape remains; an
            // inactive effect returns first and leaves the graphic's own mesh as is.
            vh.Clear();
            RoundCornerQuad.ProcessVertexHelper(vh, graphic.rectTransform.rect, new Vector2(m_UVScaleX, m_UVScaleY),
                cornerSize, roundQuality, graphic.color, cutUL, cutUR, cutLL, cutLR);
        }
    }
}

/*
 * Draws a coloured overlay over the whole RectTransform with a rectangular hole, and lets pointer
 * events through only at that hole. Every Update copies the arrow's anchoredPosition and sizeDelta
 * into center and size; if either changed, it marks the graphic dirty. That makes OnPopulateMesh
 * rebuild four quads (left, top, right, bottom) around the hole. Raycasts inside the arrow rect
 * are rejected, so clicks there reach UI below, while the empty click handler lets the overlay
 * take clicks elsewhere.
 */
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.UI
{
    /// <summary>
    /// UI镂空区域实现
    /// </summary> 
    public class GuideHighlightMask : MaskableGraphic, ICanvasRaycastFilter, IPointerClickHandler
    {
        public RectTransform arrow;
        public Vector2 center = Vector2.zero;
        public Vector2 size = new Vector2 (100f, 100f);

        public void OnPointerClick (PointerEventData eventData)
        {
        }

        /// <summary>
        /// 自动刷新
        /// </summary>
        public void DoUpdate(){
            // With no arrow assigned, center and size keep their last values and the mesh is not
            // rebuilt.
            if (arrow && (center != arrow.anchoredPosition || size != arrow.sizeDelta)) {
                center = arrow.anchoredPosition;
                size = arrow.sizeDelta;
                SetAllDirty ();
            }
        }

        /// <summary>
        /// 获取有效区域
        /// </summary>
        public bool IsRaycastLocationValid (Vector2 sp, Camera eventCamera)
        {
            // Returns false inside the arrow's screen rect, so the raycast ignores this graphic
            // there.
            return !RectTransformUtility.RectangleContainsScreenPoint (arrow, sp, eventCamera);
        }

        protected override void OnPopulateMesh (VertexHelper vh)
        {
            // Gives the graphic's own bounds relative to its pivot as (xMin, yMin, xMax, yMax).
            // For example, 800×600 with pivot 0.5 gives (−400, −300, 400, 300).
            Vector4 round = new Vector4 (-this.rectTransform.pivot.x * this.rectTransform.rect.width, -this.rectTransform.pivot.y * this.rectTransform.rect.height, 
                (1 - this.rectTransform.pivot.x) * this.rectTransform.rect.width, (1 - this.rectTransform.pivot.y) * this.rectTransform.rect.height);
            // Gives the hole bounds in the same local space. The default center (0, 0) and size
            // 100 give (−50, −50, 50, 50).
            Vector4 rect = new Vector4 (center.x - size.x / 2, center.y - size.y / 2, center.x + size.x * 0.5f, center.y + size.y * 0.5f);

            vh.Clear ();

            //Left
            List<UIVertex> verts = new List<UIVertex>();
            // UIVertex is a struct, so each Add stores a copy and the single vertex can be reused.
            UIVertex vertex = UIVertex.simpleVert;
            // The left quad spans the full height, from the left edge to the hole's left side.
            vertex.position = new Vector2(round.x, round.y);
            vertex.color = color;
            verts.Add(vertex);

            vertex.position = new Vector2(round.x, round.w);
            vertex.color = color;
            verts.Add(vertex);

            vertex.position = new Vector2(rect.x, round.w);
            vertex.color = color;
            verts.Add(vertex);

            vertex.position = new Vector2(rect.x, round.y);
            vertex.color = color;
            verts.Add(vertex);

            vh.AddUIVertexQuad(verts.ToArray());

            //Top
            verts = new List<UIVertex>();
            // The top quad spans only the hole's width, from the hole's top to the top edge.
            vertex.position = new Vector2(rect.x, rect.w);
            vertex.color = color;
            verts.Add(vertex);

            vertex.position = new Vector2(rect.x, round.w);
            vertex.color = color;
            verts.Add(vertex);

            vertex.position = new Vector2(rect.z, round.w);
            vertex.color = color;
            verts.Add(vertex);

            vertex.position = new Vector2(rect.z, rect.w);
            vertex.color = color;
            verts.Add(vertex);

            vh.AddUIVertexQuad(verts.ToArray());


            //right
            verts = new List<UIVertex>();
            // The right quad spans the full height, from the hole's right side to the right edge.
            vertex.position = new Vector2(rect.z, round.y);
            vertex.color = color;
            verts.Add(vertex);

            vertex.position = new Vector2(rect.z, round.w);
            vertex.color = color;
            verts.Add(vertex);

            vertex.position = new Vector2(round.z, round.w);
            vertex.color = color;
            verts.Add(vertex);

            vertex.position = new Vector2(round.z, round.y);
            vertex.color = color;
            verts.Add(vertex);

            vh.AddUIVertexQuad(verts.ToArray());

            //bottom
            verts = new List<UIVertex>();
            // The bottom quad spans the hole's width, from the bottom edge up to the hole's
            // bottom.
            vertex.position = new Vector2(rect.x, round.y);
            vertex.color = color;
            verts.Add(vertex);

            vertex.position = new Vector2(rect.x, rect.y);
            vertex.color = color;
            verts.Add(vertex);

            vertex.position = new Vector2(rect.z, rect.y);
            vertex.color = color;
            verts.Add(vertex);

            vertex.position = new Vector2(rect.z, round.y);
            vertex.color = color;
            verts.Add(vertex);

            vh.AddUIVertexQuad(verts.ToArray());
        }

        /// <summary>
        /// Polls the arrow every frame, so moving or resizing it retraces the hole automatically.
        /// </summary>
        void Update(){
            DoUpdate ();
        }
    }
}

/*
 * Stand-in for Unity UI's graphics (UnityEngine.UI: Graphic, MaskableGraphic, VertexHelper, Image,
 * Text, Mask, RectMask2D, LayoutRebuilder). A graphic builds its mesh whenever a camera renders it:
 * by default its rect in its colour; an Image sliced by its sprite's border, without the centre
 * when fillCenter is off; a Text one quad per character from the text generator.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        internal readonly List<UIVertex> Vertices = new List<UIVertex>();
        internal readonly List<int> Indices = new List<int>();
        public int currentVertCount => Vertices.Count;
        public void Clear() { Vertices.Clear(); Indices.Clear(); }
        public void AddVert(Vector3 position, Color32 color, Vector2 uv0) => Vertices.Add(new UIVertex { position = position, color = color, uv0 = new Vector4(uv0.x, uv0.y, 0f, 0f) });
        public void AddVert(UIVertex vertex) => Vertices.Add(vertex);
        public void AddTriangle(int first, int second, int third) { Indices.Add(first); Indices.Add(second); Indices.Add(third); }

        /// <summary>
        /// Every corner gets a UV of zero, so no texture coordinates reach the mesh, unlike Unity's
        /// Image, which maps its sprite's UVs.
        /// </summary>
        internal void AddQuad(Rect area, Color32 color)
        {
            int start = Vertices.Count;
            AddVert(new Vector3(area.xMin, area.yMin), color, Vector2.zero);
            AddVert(new Vector3(area.xMin, area.yMax), color, Vector2.zero);
            AddVert(new Vector3(area.xMax, area.yMax), color, Vector2.zero);
            AddVert(new Vector3(area.xMax, area.yMin), color, Vector2.zero);
            AddTriangle(start, start + 1, start + 2);
            AddTriangle(start + 2, start + 3, start);
        }
    }

    [DisallowMultipleComponent]
    public abstract class Graphic : UIBehaviour
    {
        private Color _color = Color.white;
        public virtual Color color { get => _color; set => _color = value; }
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();

        /// <summary>
        /// Meshes are rebuilt at every render, so a dirty mark needs no bookkeeping.
        /// </summary>
        public virtual void SetVerticesDirty() { }

        /// <summary>
        /// The point comes back unchanged, unlike Unity, which snaps it to the pixel grid on a
        /// pixel-perfect canvas.
        /// </summary>
        public Vector2 PixelAdjustPoint(Vector2 point) => point;

        /// <summary>
        /// The colour is set at once on the canvas renderer, with duration, time scale and useAlpha
        /// ignored, unlike Unity, which tweens over the duration and keeps the alpha when useAlpha
        /// is false.
        /// </summary>
        public void CrossFadeColor(Color target, float duration, bool ignoreTimeScale, bool useAlpha) => canvasRenderer.SetColor(target);

        internal void BuildMesh(VertexHelper mesh) => OnPopulateMesh(mesh);

        protected virtual void OnPopulateMesh(VertexHelper mesh)
        {
            mesh.Clear();
            mesh.AddQuad(rectTransform.rect, color);
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        private Sprite _overrideSprite;
        public Sprite sprite { get; set; }
        public Sprite overrideSprite { get => _overrideSprite != null ? _overrideSprite : sprite; set => _overrideSprite = value; }
        public Type type { get; set; }
        public bool fillCenter { get; set; } = true;
        public bool preserveAspect { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;

        protected override void OnPopulateMesh(VertexHelper mesh)
        {
            mesh.Clear();
            Rect area = rectTransform.rect;
            Sprite active = overrideSprite;
            // Tiled and Filled images fall through to one plain quad here, unlike Unity, which
            // repeats the sprite or draws only the filled part.
            if (active != null && type == Type.Sliced && active.border.sqrMagnitude > 0f)
            {
                Slice(mesh, area, active);
                return;
            }
            if (active != null && preserveAspect && active.rect.height > 0f && area.height > 0f)
            {
                float aspect = active.rect.width / active.rect.height;
                Vector2 size = aspect > area.width / area.height ? new Vector2(area.width, area.width / aspect) : new Vector2(area.height * aspect, area.height);
                area = new Rect(area.center - size / 2f, size);
            }
            mesh.AddQuad(area, color);
        }

        /// <summary>
        /// Nine quads whose borders are the sprite's border in canvas units, shrunk together when
        /// they do not fit the rect.
        /// </summary>
        private void Slice(VertexHelper mesh, Rect area, Sprite active)
        {
            Canvas owner = canvas;
            float unit = active.pixelsPerUnit / (owner != null ? owner.referencePixelsPerUnit : 100f) * pixelsPerUnitMultiplier;
            Vector4 border = active.border;
            float left = border.x / unit, bottom = border.y / unit, right = border.z / unit, top = border.w / unit;
            float fitX = left + right > area.width && left + right > 0f ? area.width / (left + right) : 1f;
            float fitY = bottom + top > area.height && bottom + top > 0f ? area.height / (bottom + top) : 1f;
            float[] xs = { area.xMin, area.xMin + left * fitX, area.xMax - right * fitX, area.xMax };
            float[] ys = { area.yMin, area.yMin + bottom * fitY, area.yMax - top * fitY, area.yMax };
            for (int row = 0; row < 3; row++)
                for (int column = 0; column < 3; column++)
                    if ((row != 1 || column != 1 || fillCenter) && xs[column + 1] > xs[column] && ys[row + 1] > ys[row])
                        mesh.AddQuad(Rect.MinMaxRect(xs[column], ys[row], xs[column + 1], ys[row + 1]), color);
        }
    }

    public class Text : MaskableGraphic
    {
        private TextGenerator _generator, _layoutGenerator;
        public virtual string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
        public bool supportRichText { get; set; } = true;
        public float lineSpacing { get; set; } = 1f;
        public TextGenerator cachedTextGenerator => _generator ??= new TextGenerator();
        public TextGenerator cachedTextGeneratorForLayout => _layoutGenerator ??= new TextGenerator();

        public float pixelsPerUnit
        {
            get
            {
                Canvas owner = canvas;
                return owner == null ? 1f : owner.scaleFactor;
            }
        }

        public TextGenerationSettings GetGenerationSettings(Vector2 extents) => new TextGenerationSettings
        {
            font = font, color = color, fontSize = fontSize, lineSpacing = lineSpacing, richText = supportRichText,
            scaleFactor = pixelsPerUnit, fontStyle = fontStyle, textAnchor = alignment,
            resizeTextForBestFit = resizeTextForBestFit, resizeTextMinSize = resizeTextMinSize, resizeTextMaxSize = resizeTextMaxSize,
            verticalOverflow = verticalOverflow, horizontalOverflow = horizontalOverflow,
            generationExtents = extents, pivot = rectTransform.pivot
        };

        public float preferredWidth => cachedTextGeneratorForLayout.GetPreferredWidth(text, GetGenerationSettings(Vector2.zero)) / pixelsPerUnit;

        protected override void OnPopulateMesh(VertexHelper mesh)
        {
            mesh.Clear();
            if (font == null || string.IsNullOrEmpty(text)) return;
            cachedTextGenerator.Populate(text, GetGenerationSettings(rectTransform.rect.size));
            float unitsPerPixel = 1f / pixelsPerUnit;
            IList<UIVertex> verts = cachedTextGenerator.verts;
            for (int quad = 0; quad + 3 < verts.Count; quad += 4)
            {
                int start = mesh.currentVertCount;
                for (int corner = 0; corner < 4; corner++)
                {
                    UIVertex vertex = verts[quad + corner];
                    vertex.position *= unitsPerPixel;
                    mesh.AddVert(vertex);
                }
                mesh.AddTriangle(start, start + 1, start + 2);
                mesh.AddTriangle(start + 2, start + 3, start);
            }
        }
    }

    /// <summary>
    /// Nothing is clipped by this Mask or by RectMask2D, unlike Unity, where a mask hides children
    /// outside its graphic or rect.
    /// </summary>
    public class Mask : UIBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
    }

    public class RectMask2D : UIBehaviour { }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// No layout groups or fitters exist here, so every rect is already final.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}

/*
 * Stand-in for the Unity engine's textures, sprites, fonts, cameras and canvases (UnityEngine:
 * Texture2D, RenderTexture, Graphics.Blit, ImageConversion.EncodeToPNG, Sprite, Font, Camera,
 * Canvas, CanvasGroup, CanvasRenderer). Textures hold float pixels with row 0 at the bottom.
 * Camera.Render clears its target and fills, in hierarchy order, the triangles of every active,
 * enabled UI Graphic under a world-space canvas on a layer in its culling mask: vertex colours
 * with alpha blending, CanvasGroup alphas, and clipping by the rects of Mask and RectMask2D
 * parents. There is no sprite sampling and no glyph shapes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum SpriteMeshType { FullRect, Tight }
    public enum SpritePackingRotation { None = 0, Any = 15 }
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    [Flags] public enum AdditionalCanvasShaderChannels { None = 0, TexCoord1 = 1, TexCoord2 = 2, TexCoord3 = 4, Normal = 8, Tangent = 16 }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class Texture : Object
    {
        internal Color[] Pixels;
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }

        protected Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
            Pixels = new Color[width * height];
        }

        /// <summary>
        /// Bilinear sample at a UV position, clamped at the edges.
        /// </summary>
        internal Color Sample(float u, float v)
        {
            float x = Mathf.Clamp(u * width - 0.5f, 0f, width - 1), y = Mathf.Clamp(v * height - 0.5f, 0f, height - 1);
            int x0 = (int)x, y0 = (int)y, x1 = Math.Min(x0 + 1, width - 1), y1 = Math.Min(y0 + 1, height - 1);
            float fx = x - x0, fy = y - y0;
            Color bottom = Color.Lerp(Pixels[y0 * width + x0], Pixels[y0 * width + x1], fx);
            Color top = Color.Lerp(Pixels[y1 * width + x0], Pixels[y1 * width + x1], fx);
            return Color.Lerp(bottom, top, fy);
        }
    }

    public sealed class Texture2D : Texture
    {
        public TextureFormat format { get; }
        public bool isReadable { get; private set; } = true;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : base(width, height)
        {
            this.format = format;
            Array.Fill(Pixels, format == TextureFormat.RGB24 ? Color.black : Color.clear);
        }

        private void CheckReadable()
        {
            if (!isReadable) throw new InvalidOperationException($"Texture '{name}' is not readable.");
        }

        private Color Store(Color color) => format == TextureFormat.RGB24 ? new Color(color.r, color.g, color.b, 1f) : color;

        public Color[] GetPixels() { CheckReadable(); return (Color[])Pixels.Clone(); }
        public Color32[] GetPixels32() { CheckReadable(); return Pixels.Select(p => (Color32)p).ToArray(); }

        public void SetPixels(Color[] colors)
        {
            CheckReadable();
            for (int i = 0; i < Pixels.Length; i++) Pixels[i] = Store(colors[i]);
        }

        public void SetPixels32(Color32[] colors)
        {
            CheckReadable();
            for (int i = 0; i < Pixels.Length; i++) Pixels[i] = Store(colors[i]);
        }


        /// <summary>
        /// Copies a block of the active render texture to (destX, destY).
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            CheckReadable();
            // A null active render texture throws here, unlike Unity, which then reads from the
            // screen.
            RenderTexture from = RenderTexture.active ?? throw new InvalidOperationException("ReadPixels needs an active render texture.");
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (sx < 0 || sy < 0 || sx >= from.width || sy >= from.height || dx >= width || dy >= height) continue;
                    Pixels[dy * width + dx] = Store(from.Pixels[sy * from.width + sx]);
                }
        }

        /// <summary>
        /// Apply only changes readability here, since SetPixels, SetPixels32 and ReadPixels already
        /// write the pixels that Blit samples, unlike Unity, where the GPU copy is updated only by
        /// Apply.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            if (makeNoLongerReadable) isReadable = false;
        }
    }

    public sealed class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTextureFormat format { get; }
        public int depth { get; }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default) : base(width, height)
        {
            this.depth = depth;
            this.format = format;
        }

        public bool Create() => width > 0 && height > 0;
        public void Release() { }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default) => new RenderTexture(width, height, depthBuffer, format);
        /// <summary>
        /// GetTemporary always makes a new texture and this destroys it at the end of the frame,
        /// unlike Unity, which keeps released temporaries in a pool for reuse.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture texture) => Object.Destroy(texture);

        internal void Clear(Color color) => Array.Fill(Pixels, color);
    }

    public static class Graphics
    {
        /// <summary>
        /// RenderTexture.active is left as it was, unlike Unity, where Blit makes dest the active
        /// render target.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) => Blit(source, dest, Vector2.one, Vector2.zero);

        /// <summary>
        /// Each destination pixel samples the source at its UV times scale plus offset.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset)
        {
            // Sampling is always bilinear and clamped at the edges, whatever the source's
            // filterMode and wrapMode, unlike Unity, which follows both. A Repeat texture with
            // scale or offset past 0..1 therefore shows its edge pixels here instead of tiling.
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    dest.Pixels[y * dest.width + x] = source.Sample((x + 0.5f) / dest.width * scale.x + offset.x, (y + 0.5f) / dest.height * scale.y + offset.y);
        }
    }

    public static class ImageConversion
    {
        /// <summary>
        /// Writes an 8-bit PNG, RGB for an RGB24 texture and RGBA otherwise, top row first.
        /// </summary>
        public static byte[] EncodeToPNG(this Texture2D texture)
        {
            bool alpha = texture.format != TextureFormat.RGB24;
            int channels = alpha ? 4 : 3;
            var raw = new byte[(texture.width * channels + 1) * texture.height];
            int index = 0;
            for (int y = texture.height - 1; y >= 0; y--)
            {
                raw[index++] = 0;
                for (int x = 0; x < texture.width; x++)
                {
                    Color32 pixel = texture.Pixels[y * texture.width + x];
                    raw[index++] = pixel.r; raw[index++] = pixel.g; raw[index++] = pixel.b;
                    if (alpha) raw[index++] = pixel.a;
                }
            }
            using var output = new MemoryStream();
            output.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            WriteInt(header, 0, texture.width);
            WriteInt(header, 4, texture.height);
            header[8] = 8;
            header[9] = (byte)(alpha ? 6 : 2);
            WriteChunk(output, "IHDR", header);
            using (var compressed = new MemoryStream())
            {
                using (var zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true)) zlib.Write(raw);
                WriteChunk(output, "IDAT", compressed.ToArray());
            }
            WriteChunk(output, "IEND", Array.Empty<byte>());
            return output.ToArray();
        }

        private static void WriteInt(byte[] data, int offset, int value)
        {
            data[offset] = (byte)(value >> 24); data[offset + 1] = (byte)(value >> 16);
            data[offset + 2] = (byte)(value >> 8); data[offset + 3] = (byte)value;
        }

        private static void WriteChunk(Stream output, string kind, byte[] data)
        {
            var head = new byte[8];
            WriteInt(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)kind[i];
            output.Write(head);
            output.Write(data);
            uint crc = 0xFFFFFFFFu;
            foreach (byte value in head.Skip(4).Concat(data))
            {
                crc ^= value;
                for (int bit = 0; bit < 8; bit++) crc = (crc >> 1) ^ ((crc & 1u) != 0 ? 0xEDB88320u : 0u);
            }
            var tail = new byte[4];
            WriteInt(tail, 0, (int)~crc);
            output.Write(tail);
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Vector4 border { get; private set; }
        public bool packed => false;
        public SpritePackingRotation packingRotation => SpritePackingRotation.None;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, border = border };
    }

    public sealed class Font : Object
    {
        public Font(string name) { this.name = name; }
        public bool dynamic => true;
    }

    public sealed class CanvasRenderer : Component
    {
        private Color _color = Color.white;
        public void SetColor(Color color) => _color = color;
        public Color GetColor() => _color;
        public void SetAlpha(float alpha) => _color.a = alpha;
        public float GetAlpha() => _color.a;
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public float referencePixelsPerUnit { get; set; } = 100f;
        public float scaleFactor { get; set; } = 1f;
        public int sortingOrder { get; set; }
        public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }

        /// <summary>
        /// Meshes are built when a camera renders, so there is nothing pending to bring up to date.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public sealed class Camera : Behaviour
    {
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        /// <summary>
        /// The aspect stays 16:9 until set, unlike Unity, which derives it from the target texture
        /// or screen. With orthographicSize 5 on a 100 by 100 target, ToPixel maps one world unit
        /// to 5.625 pixels across but 10 pixels up.
        /// </summary>
        public float aspect { get; set; } = 16f / 9f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public int cullingMask { get; set; } = -1;
        public bool allowHDR { get; set; }
        public bool allowMSAA { get; set; }
        public RenderTexture targetTexture { get; set; }

        public void Render()
        {
            RenderTexture target = targetTexture;
            if (target == null) return;
            // Skybox clears to backgroundColor here, unlike Unity, which draws the skybox.
            if (clearFlags == CameraClearFlags.SolidColor || clearFlags == CameraClearFlags.Skybox) target.Clear(backgroundColor);
            // Canvas.sortingOrder is ignored, so only hierarchy order decides what lands on top,
            // unlike Unity, which sorts canvases by it.
            foreach (GameObject root in Engine.Roots.ToArray())
                foreach (Transform node in root.transform.Hierarchy(false))
                    foreach (Graphic graphic in node.gameObject.Components.OfType<Graphic>().ToArray())
                        Draw(graphic, target);
        }

        private void Draw(Graphic graphic, RenderTexture target)
        {
            if (!graphic.enabled || (cullingMask & (1 << graphic.gameObject.layer)) == 0) return;
            Canvas canvas = graphic.canvas;
            if (canvas == null || !canvas.enabled || canvas.renderMode == RenderMode.ScreenSpaceOverlay) return;
            if (canvas.renderMode == RenderMode.ScreenSpaceCamera && canvas.worldCamera != this) return;
            Mask ownMask = graphic.GetComponent<Mask>();
            if (ownMask != null && ownMask.enabled && !ownMask.showMaskGraphic) return;
            float alpha = 1f;
            var clip = new Rect(0f, 0f, target.width, target.height);
            for (Transform node = graphic.transform; node != null; node = node.parent)
            {
                CanvasGroup group = node.GetComponent<CanvasGroup>();
                // Every enabled group up the chain multiplies in, even past a group with
                // ignoreParentGroups set, unlike Unity, which stops at such a group.
                if (group != null && group.enabled) alpha *= group.alpha;
                if (node == graphic.transform) continue;
                bool clips = node.GetComponent<RectMask2D>() is RectMask2D rectMask && rectMask.enabled
                    || node.GetComponent<Mask>() is Mask mask && mask.enabled;
                if (clips && node is RectTransform area) clip = Intersect(clip, PixelBounds(area, target));
            }
            if (clip.width <= 0f || clip.height <= 0f || alpha <= 0f) return;
            var mesh = new VertexHelper();
            graphic.BuildMesh(mesh);
            Color tint = graphic.canvasRenderer.GetColor();
            tint.a *= alpha;
            Vector2[] points = mesh.Vertices.Select(v => ToPixel(graphic.transform.TransformPoint(v.position), target)).ToArray();
            Color[] colors = mesh.Vertices.Select(v => (Color)v.color * tint).ToArray();
            for (int i = 0; i + 2 < mesh.Indices.Count; i += 3)
            {
                int a = mesh.Indices[i], b = mesh.Indices[i + 1], c = mesh.Indices[i + 2];
                Rasterizer.Fill(target, clip, points[a], points[b], points[c], colors[a], colors[b], colors[c]);
            }
        }

        /// <summary>
        /// Every camera is treated as orthographic, using only x and y of the point and the camera
        /// position, unlike Unity, which uses a perspective projection when orthographic is false
        /// and also applies the camera's rotation.
        /// </summary>
        private Vector2 ToPixel(Vector3 world, RenderTexture target)
        {
            Vector3 eye = transform.position;
            float halfHeight = orthographicSize, halfWidth = orthographicSize * aspect;
            return new Vector2(((world.x - eye.x) / (2f * halfWidth) + 0.5f) * target.width, ((world.y - eye.y) / (2f * halfHeight) + 0.5f) * target.height);
        }

        private Rect PixelBounds(RectTransform area, RenderTexture target)
        {
            var corners = new Vector3[4];
            area.GetWorldCorners(corners);
            Vector2 low = ToPixel(corners[0], target), high = ToPixel(corners[2], target);
            return Rect.MinMaxRect(Math.Min(low.x, high.x), Math.Min(low.y, high.y), Math.Max(low.x, high.x), Math.Max(low.y, high.y));
        }

        private static Rect Intersect(Rect a, Rect b) => Rect.MinMaxRect(Math.Max(a.xMin, b.xMin), Math.Max(a.yMin, b.yMin), Math.Max(Math.Max(a.xMin, b.xMin), Math.Min(a.xMax, b.xMax)), Math.Max(Math.Max(a.yMin, b.yMin), Math.Min(a.yMax, b.yMax)));
    }

    /// <summary>
    /// Fills a triangle at pixel centres inside a clip rect, interpolating vertex colours and
    /// blending over what is there. Edges follow the top-left rule, so triangles sharing an edge
    /// do not cover its pixels twice.
    /// </summary>
    internal static class Rasterizer
    {
        internal static void Fill(RenderTexture target, Rect clip, Vector2 p0, Vector2 p1, Vector2 p2, Color c0, Color c1, Color c2)
        {
            float area = Edge(p0, p1, p2);
            if (Math.Abs(area) < 1e-6f) return;
            if (area < 0f) { (p1, p2) = (p2, p1); (c1, c2) = (c2, c1); area = -area; }
            int xMin = Math.Max((int)Math.Floor(Math.Max(clip.xMin, Math.Min(p0.x, Math.Min(p1.x, p2.x)))), 0);
            int xMax = Math.Min((int)Math.Ceiling(Math.Min(clip.xMax, Math.Max(p0.x, Math.Max(p1.x, p2.x)))), target.width);
            int yMin = Math.Max((int)Math.Floor(Math.Max(clip.yMin, Math.Min(p0.y, Math.Min(p1.y, p2.y)))), 0);
            int yMax = Math.Min((int)Math.Ceiling(Math.Min(clip.yMax, Math.Max(p0.y, Math.Max(p1.y, p2.y)))), target.height);
            for (int y = yMin; y < yMax; y++)
                for (int x = xMin; x < xMax; x++)
                {
                    var point = new Vector2(x + 0.5f, y + 0.5f);
                    if (point.x < clip.xMin || point.x >= clip.xMax || point.y < clip.yMin || point.y >= clip.yMax) continue;
                    float w0 = Edge(p1, p2, point), w1 = Edge(p2, p0, point), w2 = Edge(p0, p1, point);
                    if (!Inside(w0, p1, p2) || !Inside(w1, p2, p0) || !Inside(w2, p0, p1)) continue;
                    Color source = c0 * (w0 / area);
                    Color second = c1 * (w1 / area), third = c2 * (w2 / area);
                    source = new Color(source.r + second.r + third.r, source.g + second.g + third.g, source.b + second.b + third.b, source.a + second.a + third.a);
                    ref Color dest = ref target.Pixels[y * target.width + x];
                    float a = Mathf.Clamp01(source.a);
                    dest = new Color(source.r * a + dest.r * (1f - a), source.g * a + dest.g * (1f - a), source.b * a + dest.b * (1f - a), a + dest.a * (1f - a));
                }
        }

        private static float Edge(Vector2 a, Vector2 b, Vector2 p) => (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x);

        private static bool Inside(float weight, Vector2 a, Vector2 b)
        {
            if (weight > 0f) return true;
            if (weight < 0f) return false;
            Vector2 edge = b - a;
            return (edge.y == 0f && edge.x < 0f) || edge.y > 0f;
        }
    }
}

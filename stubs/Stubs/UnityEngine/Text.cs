/*
 * Stand-in for the Unity engine's text generation (UnityEngine: TextGenerator,
 * TextGenerationSettings, UIVertex, UILineInfo, TextAnchor and the wrap modes). The metric is
 * plain: every character advances half its font size, lines are 1.2 font sizes apart, a visible
 * glyph is a quad 0.45 font sizes wide and 0.7 high on the baseline, and a space is a quad of zero
 * size. Measuring, wrapping, best fit and the four vertices per character all come from it.
 * Positions are in pixels: local units times the scale factor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public Vector4 uv0;
    }

    public struct UILineInfo
    {
        public int startCharIdx;
        public int height;
        public float topY;
    }

    public struct TextGenerationSettings
    {
        public Font font;
        public Color color;
        public int fontSize;
        public float lineSpacing;
        public bool richText;
        public float scaleFactor;
        public FontStyle fontStyle;
        public TextAnchor textAnchor;
        public bool resizeTextForBestFit;
        public int resizeTextMinSize;
        public int resizeTextMaxSize;
        public VerticalWrapMode verticalOverflow;
        public HorizontalWrapMode horizontalOverflow;
        public Vector2 generationExtents;
        public Vector2 pivot;
    }

    public sealed class TextGenerator
    {
        internal const float Advance = 0.5f, LineHeight = 1.2f, GlyphWidth = 0.45f, GlyphHeight = 0.7f;
        /// <summary>
        /// Only color tags change the output here: b, i and size tags are stripped without any
        /// effect. A size tag therefore leaves its characters at the settings' font size, unlike
        /// Unity, where it changes the size of the enclosed characters.
        /// </summary>
        private static readonly Regex Tag = new Regex("<(/?)(color|b|i|size)(=[^>]*)?>", RegexOptions.IgnoreCase);
        private readonly List<UIVertex> _verts = new List<UIVertex>();
        private readonly List<UILineInfo> _lines = new List<UILineInfo>();
        public IList<UIVertex> verts => _verts;
        public IList<UILineInfo> lines => _lines;

        /// <summary>
        /// The visible characters and their colours once rich-text tags are taken out.
        /// </summary>
        private static List<(char Character, Color Color)> Characters(string text, TextGenerationSettings settings)
        {
            var result = new List<(char, Color)>();
            var colors = new Stack<Color>();
            colors.Push(settings.color);
            int index = 0;
            foreach (Match match in settings.richText ? Tag.Matches(text) : (IEnumerable<Match>)Array.Empty<Match>())
            {
                result.AddRange(text.Substring(index, match.Index - index).Select(c => (c, colors.Peek())));
                index = match.Index + match.Length;
                if (!match.Groups[2].Value.Equals("color", StringComparison.OrdinalIgnoreCase)) continue;
                if (match.Groups[1].Value == "/") { if (colors.Count > 1) colors.Pop(); }
                else colors.Push(ColorUtility.TryParseHtmlString(match.Groups[3].Value.TrimStart('='), out Color color) ? color : colors.Peek());
            }
            result.AddRange(text.Substring(index).Select(c => (c, colors.Peek())));
            return result;
        }

        /// <summary>
        /// Splits into lines at newlines and, when wrapping, before the word that would cross the
        /// width; a word longer than the width is cut between characters.
        /// </summary>
        private static List<List<(char Character, Color Color)>> Lines(List<(char Character, Color Color)> characters, float size, float width, bool wrap)
        {
            var lines = new List<List<(char, Color)>> { new List<(char, Color)>() };
            float advance = size * Advance;
            foreach (var item in characters)
            {
                var line = lines[^1];
                if (item.Character == '\n') { lines.Add(new List<(char, Color)>()); continue; }
                if (wrap && width > 0f && (line.Count + 1) * advance > width + 0.001f && item.Character != ' ')
                {
                    int space = line.FindLastIndex(c => c.Item1 == ' ');
                    var next = new List<(char, Color)>();
                    if (space >= 0)
                    {
                        next.AddRange(line.Skip(space + 1));
                        line.RemoveRange(space + 1, line.Count - space - 1);
                    }
                    if (line.Count > 0 || next.Count > 0) lines.Add(next);
                    line = lines[^1];
                }
                line.Add(item);
            }
            return lines;
        }

        private static float Fits(List<(char Character, Color Color)> characters, float size, TextGenerationSettings settings, Vector2 extents)
        {
            var lines = Lines(characters, size, extents.x, settings.horizontalOverflow == HorizontalWrapMode.Wrap);
            return lines.Count * size * LineHeight * Math.Max(settings.lineSpacing, 0.01f);
        }

        public float GetPreferredWidth(string text, TextGenerationSettings settings)
        {
            float size = settings.fontSize * Scale(settings);
            return Lines(Characters(text ?? "", settings), size, 0f, false).Max(line => line.Count) * size * Advance;
        }

        private static float Scale(TextGenerationSettings settings) => settings.scaleFactor > 0f ? settings.scaleFactor : 1f;

        /// <summary>
        /// settings.font and settings.fontStyle are never read, so a bold or italic style leaves
        /// the layout unchanged. Unity takes its metrics from the font.
        /// </summary>
        public bool Populate(string text, TextGenerationSettings settings)
        {
            _verts.Clear();
            _lines.Clear();
            float scale = Scale(settings);
            Vector2 extents = settings.generationExtents * scale;
            var characters = Characters(text ?? "", settings);
            int fontSize = settings.fontSize;
            if (settings.resizeTextForBestFit)
            {
                fontSize = settings.resizeTextMinSize;
                for (int candidate = settings.resizeTextMaxSize; candidate >= settings.resizeTextMinSize; candidate--)
                {
                    var lines = Lines(characters, candidate * scale, extents.x, settings.horizontalOverflow == HorizontalWrapMode.Wrap);
                    bool wide = settings.horizontalOverflow == HorizontalWrapMode.Overflow && lines.Max(l => l.Count) * candidate * scale * Advance > extents.x + 0.001f;
                    if (!wide && Fits(characters, candidate * scale, settings, extents) <= extents.y + 0.001f) { fontSize = candidate; break; }
                }
            }
            float size = fontSize * scale, lineHeight = size * LineHeight * Math.Max(settings.lineSpacing, 0.01f);
            var laid = Lines(characters, size, extents.x, settings.horizontalOverflow == HorizontalWrapMode.Wrap);
            if (settings.verticalOverflow == VerticalWrapMode.Truncate)
                laid = laid.Take(Math.Max(0, (int)Math.Floor((extents.y + 0.001f) / lineHeight))).ToList();
            int anchor = (int)settings.textAnchor;
            float left = -settings.pivot.x * extents.x, top = (1f - settings.pivot.y) * extents.y;
            float blockTop = top - (anchor / 3 == 0 ? 0f : anchor / 3 == 1 ? (extents.y - laid.Count * lineHeight) / 2f : extents.y - laid.Count * lineHeight);
            int start = 0;
            for (int row = 0; row < laid.Count; row++)
            {
                var line = laid[row];
                float lineTop = blockTop - row * lineHeight, width = line.Count * size * Advance;
                float x = left + (anchor % 3 == 0 ? 0f : anchor % 3 == 1 ? (extents.x - width) / 2f : extents.x - width);
                _lines.Add(new UILineInfo { startCharIdx = start, height = (int)Math.Ceiling(lineHeight), topY = lineTop });
                float baseline = lineTop - lineHeight + size * 0.25f;
                foreach (var (character, color) in line)
                {
                    bool visible = !char.IsWhiteSpace(character);
                    float glyph = visible ? size * GlyphWidth : 0f, height = visible ? size * GlyphHeight : 0f;
                    AddQuad(new Vector2(x, baseline), glyph, height, color);
                    x += size * Advance;
                }
                start += line.Count;
            }
            // This always returns true, even with no font. Unity's generator returns false when
            // generation fails, for example when the font is missing.
            return true;
        }

        private void AddQuad(Vector2 origin, float width, float height, Color color)
        {
            _verts.Add(new UIVertex { position = new Vector3(origin.x, origin.y + height), color = color });
            _verts.Add(new UIVertex { position = new Vector3(origin.x + width, origin.y + height), color = color });
            _verts.Add(new UIVertex { position = new Vector3(origin.x + width, origin.y), color = color });
            _verts.Add(new UIVertex { position = new Vector3(origin.x, origin.y), color = color });
        }
    }
}

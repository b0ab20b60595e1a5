/*
 * Jobs 16-18 (text and amounts, markers and tooltips, the game's art), called as another plug-in
 * calls the library, then the rules and fallbacks they rest on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace NorroLor.Tests
{
    /// <summary>
    /// Calls the component library from a world-mode game that loads only the modding library, as
    /// another plug-in would, and checks fitted and struck-through text, amount labels, step
    /// markers, native and rounded tooltips, sprite lookup and recolouring, outlined panels, item
    /// icons and the interaction check. Each test starts its own TestGame and puts its controls on
    /// a fresh panel. The helpers send pointer enter and exit events directly, read the visible
    /// tooltip's text, turn a graphic's placement back into the top-down Rect it was created with,
    /// and rebuild a graphic's mesh to measure its bars. The current culture is set to invariant
    /// for each test and restored afterwards, so grouped numbers read like "1,500".
    /// </summary>
    public sealed class TextAndArtTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so the constructor and Dispose surround
        /// each test with the culture change and its undo.
        /// </summary>
        private readonly CultureInfo _culture = CultureInfo.CurrentCulture;
        public TextAndArtTests() => CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        public void Dispose() => CultureInfo.CurrentCulture = _culture;

        /// <summary>
        /// Events go straight to the target through ExecuteEvents, with no raycast, so the target
        /// does not need to be under the mouse.
        /// </summary>
        private static void Enter(GameObject target) =>
            ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current), ExecuteEvents.pointerEnterHandler);
        private static void Exit(GameObject target) =>
            ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current), ExecuteEvents.pointerExitHandler);
        /// <summary>
        /// Returns null when no native tooltip is showing; otherwise returns the text of the shown
        /// tooltip's child named Text.
        /// </summary>
        private static string Shown() => UITooltip.Shown?.transform.Find("Text").GetComponent<Text>().text;
        /// <summary>
        /// The y value is negated so that a control created at Rect(0, 130, …), which sits at
        /// anchored y -130, reads back as 130.
        /// </summary>
        private static Rect Placed(Graphic graphic) => new Rect(graphic.rectTransform.anchoredPosition.x,
            -graphic.rectTransform.anchoredPosition.y, graphic.rectTransform.sizeDelta.x, graphic.rectTransform.sizeDelta.y);
        /// <summary>
        /// Compares to three decimal places.
        /// </summary>
        private static void Near(float expected, float actual) => Assert.Equal(expected, actual, 3);

        // The quads of a graphic's mesh as (left, right, middle height) in its local units.
        private static List<(float Left, float Right, float Middle)> Bars(Graphic graphic)
        {
            // OnPopulateMesh is protected and the vertex list is internal, so both are reached by
            // reflection; the mesh is built fresh and not taken from the renderer.
            var mesh = new VertexHelper();
            typeof(Graphic).GetMethod("OnPopulateMesh", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(graphic, new object[] { mesh });
            var vertices = (List<UIVertex>)typeof(VertexHelper).GetField("Vertices", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(mesh);
            // Every four consecutive vertices are grouped into one quad, which is reduced to its x
            // range and the midpoint of its y range.
            return vertices.Select((vertex, index) => (vertex.position, quad: index / 4)).GroupBy(item => item.quad, item => item.position)
                .Select(quad => (quad.Min(p => p.x), quad.Max(p => p.x), (quad.Min(p => p.y) + quad.Max(p => p.y)) / 2f)).ToList();
        }

        [Fact]
        public void TextAndAmounts_FitStrikeAndFormat()
        {
            using var game = TestGame.World();
            Transform panel = TestGame.Panel();

            Text longLabel = NativeUI.CreateText(panel, "A very long label for the chest", new Rect(10f, 10f, 100f, 30f));
            // The text is cut with an ellipsis to fit 100 px; it stays a raycast target so that
            // hovering can show the full text in a tooltip.
            UI.FitText(longLabel, panel, 100f);
            Assert.Equal("A very long…", longLabel.text);
            Assert.True(longLabel.raycastTarget);
            Enter(longLabel.gameObject);
            Assert.Equal("A very long label for the chest", Shown());
            Exit(longLabel.gameObject);
            Text shortLabel = NativeUI.CreateText(panel, "Short", new Rect(10f, 50f, 100f, 30f));
            UI.FitText(shortLabel, panel, 100f);
            Assert.Equal("Short", shortLabel.text);
            // Text that already fits is left alone and gets no tooltip.
            Assert.Null(shortLabel.GetComponent<UITooltip>());

            // 16 px glyphs advance 8 and are 7.2 wide and 11.2 high, on a baseline 20.6 below the
            // top of the middle-aligned 30 px rect.
            Text struck = NativeUI.CreateText(panel, "Iron ore", new Rect(10f, 90f, 300f, 30f));
            // One line of text gives exactly one bar.
            var bar = Assert.Single(Bars(UI.StrikeText(struck)));
            Near(0f, bar.Left);
            // Eight glyphs: seven advances of 8 plus the last glyph's 7.2 width gives 63.2.
            Near(63.2f, bar.Right);
            // The bar sits 0.53 of the glyph height above the baseline: -20.6 + 5.936 = -14.664.
            Near(-20.6f + 0.53f * 11.2f, bar.Middle);

            // A negative amount is shown as a minus sign in the negative colour inside rich text,
            // then a space, then the grouped magnitude.
            string minus = "<color=#" + ColorUtility.ToHtmlStringRGB(UI.NativeNegativeColor) + ">−</color> ";
            UI.Amount amount = UI.CreateIconAmount(panel, -1500, "Coins", new Rect(0f, 130f, 200f, 40f));
            Assert.Equal(minus + "1,500", amount.Label.text);
            Assert.True(amount.Label.supportRichText);
            // With false as the second argument, the result is the bare magnitude.
            Assert.Equal("1,500", UI.NativeSignedQuantity(-1500, false));
            // Below the requirement the label reads have / need; at or above it, only the need is
            // shown.
            Assert.Equal("3 / 12", UI.NativeRequirementQuantity(3, 12));
            Assert.Equal("12", UI.NativeRequirementQuantity(15, 12));
            Assert.Equal("12", UI.NativeRequirementQuantity(12, 12));
        }

        [Fact]
        public void MarkersAndTooltips_StepColoursAndTips()
        {
            using var game = TestGame.World();
            Transform panel = TestGame.Panel();

            // Four markers with step 2 current, starting at (10, 5) and spaced 33 apart, with no
            // hint text; the final true also outlines the step after the current one.
            UI.StepMarker[] markers = UI.CreateMarkerGroup(panel, 4, 2, new Vector2(10f, 5f), 33f, null, step => "Step " + step, true);
            // Steps before the current one are shown in the heading colour blended toward the
            // progress track, the current step is active and later steps are inactive.
            Color muted = Color.Lerp(UI.NativeHeadingColor, UI.NativeProgressTrack, UI.NativeMutedMarkerBlend);
            Assert.Equal(new[] { muted, UI.NativeActiveMarkerColor, UI.NativeInactiveMarkerColor, UI.NativeInactiveMarkerColor },
                markers.Select(marker => marker.Marker.color));
            // The current step is outlined, and the next one too when asked.
            Assert.Equal(new[] { false, true, true, false }, markers.Select(marker => marker.Marker.Rim == UI.NativeGoldBorder));
            // Each marker is placed at 10 + 33 × index.
            Assert.Equal(new[] { 10f, 43f, 76f, 109f }, markers.Select(marker => marker.Root.GetComponent<RectTransform>().anchoredPosition.x));
            // Set(3) makes the third marker the current step, so it turns active.
            markers[2].Set(3);
            Assert.Equal(UI.NativeActiveMarkerColor, markers[2].Marker.color);

            // Native tooltips from the craft button's template, each naming its own step.
            GameObject template = InventoryGui.instance.m_craftButton.GetComponent<UITooltip>().m_tooltipPrefab;
            // Every marker shares the template of the inventory craft button rather than making
            // its own copy.
            Assert.All(markers, marker => Assert.Same(template, marker.Root.GetComponent<UITooltip>().m_tooltipPrefab));
            Enter(markers[2].Root);
            Assert.Equal("Step 3", Shown());
            // Setting the text while the tooltip is open updates it right away.
            UI.SetTooltipText(markers[2].Root, "Third step");
            Assert.Equal("Third step", Shown());
            Exit(markers[2].Root);
            Assert.Null(UITooltip.Shown);

            Image target = NativeUI.CreateImage(panel, Color.white, new Rect(100f, 200f, 80f, 30f));
            // The rounded tooltip stays hidden until the pointer enters its target and hides again
            // on exit.
            HoverHint hint = UI.CreateRoundedTooltip(target.gameObject, panel, "Rounded", new Rect(0f, 0f, 160f, 36f), target.rectTransform);
            Assert.False(hint.Tip.activeSelf);
            Enter(target.gameObject);
            Assert.True(hint.Tip.activeSelf);
            Exit(target.gameObject);
            Assert.False(hint.Tip.activeSelf);
        }

        [Fact]
        public void GameArt_SpritesPanelsIconsAndInteraction()
        {
            using var game = TestGame.World();
            Transform panel = TestGame.Panel();

            Sprite cached = null;
            // The first lookup fills the ref cache; after that the cached sprite is returned even
            // when a different name is asked for.
            Sprite border = UI.NativeSprite("panel_border_128", ref cached);
            Assert.Equal("panel_border_128", border.name);
            Assert.Same(border, UI.NativeSprite("button", ref cached));

            // The callback fills the copied pixels and returns true to keep them; the name comes
            // from the format "{0}", and the trailing true copies the slicing border.
            Sprite copy = UI.RecolourSprite(border, "Gold", pixels => { Array.Fill(pixels, UI.NativeGoldBorder); return true; }, "{0}", true);
            Assert.Equal("Gold", copy.name);
            Assert.Equal(new Rect(0f, 0f, 32f, 32f), copy.rect);
            Assert.Equal(border.border, copy.border);
            // A callback that returns false produces no sprite.
            Assert.Null(UI.RecolourSprite(border, "None", pixels => false, "{0}"));

            GameObject outlined = UI.CreateOutlinedPanel(panel, new Rect(0f, 0f, 200f, 100f));
            // The outlined panel uses the border sprite as a sliced frame, with the centre left
            // unfilled so the panel shows through.
            Image frame = Assert.Single(outlined.GetComponents<Image>(), image => image.sprite == border);
            Assert.Equal(Image.Type.Sliced, frame.type);
            Assert.False(frame.fillCenter);
            NativeUI.AddDivider(panel, 0f, 120f, 200f);
            // The divider is added as the panel's last child and uses the separator sprite.
            Assert.Equal("panel_separator", panel.GetChild(panel.childCount - 1).GetComponent<Image>().sprite.name);

            Image icon = UI.CreateItemIcon(panel, "Coins", new Rect(0f, 0f, 28f, 28f));
            // The icon reuses the item's own icon sprite; an unknown prefab name gives null.
            Assert.Same(ObjectDB.instance.GetItemPrefab("Coins").GetComponent<ItemDrop>().m_itemData.GetIcon(), icon.sprite);
            Assert.Null(UI.CreateItemIcon(panel, "NoSuchItem", new Rect(0f, 0f, 28f, 28f)));

            Assert.False(UI.IsInteracting(panel.gameObject));
            // A held left mouse button counts as interacting even when no root is given.
            Input.SetMouseButton(0, true);
            Assert.True(UI.IsInteracting(null));
            Input.SetMouseButton(0, false);
            Assert.False(UI.IsInteracting(null));
        }

        [Fact]
        public void FitText_TrimsBeforeEllipsis_CutsMarkupAsText_RoundedTipWithoutTemplate()
        {
            using var game = TestGame.World();
            // Unloading the world takes away the native tooltip template, so FitText falls back to
            // a HoverHint rounded tooltip.
            GameWorld.UnloadWorld();
            Transform panel = TestGame.Panel();

            // "Tin   …" would fit 57 px, but the spaces before the ellipsis go.
            Text spaced = NativeUI.CreateText(panel, "Tin   bars", new Rect(10f, 10f, 60f, 30f));
            UI.FitText(spaced, panel, 60f);
            // "Tin   …" would fit in 57 px, but the spaces before the ellipsis are trimmed, giving
            // "Tin…".
            Assert.Equal("Tin…", spaced.text);
            HoverHint hint = spaced.GetComponent<HoverHint>();
            Assert.Equal("Tin   bars", hint.Label.text);
            // The tooltip width follows the full text: 120 for "Tin   bars" and 440 for sixty w's.
            Assert.Equal(120f, hint.Tip.GetComponent<RectTransform>().rect.width);
            Text wide = NativeUI.CreateText(panel, new string('w', 60), new Rect(10f, 50f, 100f, 30f));
            UI.FitText(wide, panel, 100f);
            Assert.Equal(440f, wide.GetComponent<HoverHint>().Tip.GetComponent<RectTransform>().rect.width);

            Text marked = NativeUI.CreateText(panel, "<b>Gold</b>", new Rect(10f, 90f, 100f, 30f));
            UI.FitText(marked, panel, 60f);
            // Markup is measured and cut as plain characters, and rich text is switched off so the
            // half-cut tag is shown as written.
            Assert.Equal("<b>Gol…", marked.text);
            Assert.False(marked.supportRichText);
            Text tiny = NativeUI.CreateText(panel, "Gold", new Rect(10f, 130f, 5f, 30f));
            UI.FitText(tiny, panel, 5f);
            // When not even one character fits, only the ellipsis is left.
            Assert.Equal("…", tiny.text);
        }

        [Fact]
        public void StrikeText_OneBarPerLine_EndsAtLastGlyph_InLocalUnits()
        {
            using var game = TestGame.World();
            // A canvas scale of 2 must not change the bars, which are measured in the label's
            // local units.
            GUIManager.CustomGUIFront.GetComponent<Canvas>().scaleFactor = 2f;
            Transform panel = TestGame.Panel();

            // Wraps as "Iron ore " and "copper"; the block of two 19.2 lines is centred in 60.
            Text label = NativeUI.CreateText(panel, "Iron ore copper", new Rect(10f, 10f, 80f, 60f));
            UI.NativeStrikethrough strike = UI.StrikeText(label);
            var bars = Bars(strike);
            Assert.Equal(2, bars.Count);
            // The trailing space of "Iron ore " is left out, so the first bar ends at 63.2 just as
            // on a single line.
            Near(63.2f, bars[0].Right);
            Near(0f, bars[1].Left);
            // Six glyphs: five advances of 8 plus 7.2 gives 47.2.
            Near(47.2f, bars[1].Right);
            Near(-26f + 0.53f * 11.2f, bars[0].Middle);
            Near(-45.2f + 0.53f * 11.2f, bars[1].Middle);

            // Changing the text rebuilds the strike; text made only of spaces gets no bars.
            label.text = "   ";
            Assert.Empty(Bars(strike));
        }

        [Fact]
        public void Amounts_SkipSameValue_DimTogether_LayOutZeroCompactAndPrefix()
        {
            using var game = TestGame.World();
            Transform panel = TestGame.Panel();

            UI.Amount prefixed = UI.CreatePrefixedAmount(panel, 1234567, "Cost", new Rect(0f, 0f, 200f, 40f));
            Assert.Equal("1,234,567", prefixed.Label.text);
            // Prefix 36 + 4, amount 81 + 4, an 8 px gap: left = (200 − 40 − 8 − 85) / 2.
            Assert.Equal(new Rect(33.5f, 0f, 40f, 40f), Placed(prefixed.Prefix));
            // The label starts after the 40 px prefix and the 8 px gap: 33.5 + 40 + 8 = 81.5.
            Assert.Equal(new Rect(81.5f, 0f, 85f, 40f), Placed(prefixed.Label));
            // The text is overwritten so the test can tell whether Set rewrites it.
            prefixed.Label.text = "stale";
            // Setting the same value again leaves the text untouched, even when the dim state
            // changes.
            prefixed.Set(1234567);
            Assert.Equal("stale", prefixed.Label.text);
            // Dimming colours the label and the prefix together with the disabled text colour.
            prefixed.Set(1234567, true);
            Assert.Equal("stale", prefixed.Label.text);
            Assert.Equal(UI.NativeDisabledText, prefixed.Label.color);
            Assert.Equal(UI.NativeDisabledText, prefixed.Prefix.color);
            // A new value is written again, and the label keeps the disabled colour.
            prefixed.Set(-5);
            Assert.EndsWith("−</color> 5", prefixed.Label.text);
            Assert.Equal(UI.NativeDisabledText, prefixed.Label.color);

            // A first amount of zero is laid out too: "0" is 8 + 4 wide, centred with the icon.
            UI.Amount zero = UI.CreateIconAmount(panel, 0, "Coins", new Rect(0f, 50f, 200f, 40f));
            // Icon 28 + gap 8 + label 12 makes 48; (200 − 48) / 2 = 76 for the icon, 76 + 28 + 8 =
            // 112 for the label, and the icon is centred vertically at (40 − 28) / 2 = 6.
            Assert.Equal(new Rect(76f, 6f, 28f, 28f), Placed(zero.Icon));
            Assert.Equal(new Rect(112f, 0f, 12f, 40f), Placed(zero.Label));
            zero.SetDimmed(true);
            Assert.Equal(UI.NativeDimIcon, zero.Icon.color);

            // With an unknown item there is no icon, so the label fills the width less 4 on each
            // side: 120 − 8 = 112.
            UI.Amount bare = UI.CreateAmount(panel, 42, new Rect(0f, 100f, 120f, 24f), "NoSuchItem");
            Assert.Equal(new Rect(4f, 0f, 112f, 24f), Placed(bare.Label));
            UI.Amount withIcon = UI.CreateAmount(panel, 42, new Rect(0f, 130f, 120f, 24f), "Coins");
            // With an icon, the label narrows to 94.
            Assert.Equal(new Rect(4f, 0f, 94f, 24f), Placed(withIcon.Label));
        }

        [Fact]
        public void MarkerGroup_WithoutTemplate_HintNamesOwnStepOnEnter_ClearsOnExit()
        {
            using var game = TestGame.World();
            // Without a world there is no tooltip template, so hovering writes the step's text
            // into the given hint label.
            GameWorld.UnloadWorld();
            Transform panel = TestGame.Panel();
            Text hint = NativeUI.CreateText(panel, "", new Rect(0f, 40f, 200f, 30f));
            var names = new Dictionary<int, string> { [1] = "Gather", [2] = "Smelt", [3] = "Forge" };

            // markers[1] is step 2, so entering it shows "Smelt".
            UI.StepMarker[] markers = UI.CreateMarkerGroup(panel, 3, 1, Vector2.zero, 33f, hint, step => names[step]);
            Enter(markers[1].Root);
            Assert.Equal("Smelt", hint.text);
            Exit(markers[1].Root);
            Assert.Equal("", hint.text);
            // The text is read again on every enter.
            names[3] = "Temper";
            Enter(markers[2].Root);
            Assert.Equal("Temper", hint.text);
            Exit(markers[2].Root);

            // Without a hint label, hovering writes nowhere and the existing hint stays empty.
            UI.StepMarker[] silent = UI.CreateMarkerGroup(panel, 2, 1, new Vector2(0f, 80f), 33f, null, step => names[step]);
            Enter(silent[0].Root);
            Exit(silent[0].Root);
            Assert.Equal("", hint.text);
        }

        [Fact]
        public void Tooltips_TextReachesEitherKind_RoundedTipClampsAndFollowsTarget()
        {
            using var game = TestGame.World();
            Transform panel = TestGame.Panel();

            Image native = NativeUI.CreateImage(panel, Color.white, new Rect(0f, 0f, 40f, 20f));
            UITooltip tooltip = NativeUI.CreateTooltip(native.gameObject, "One");
            // Asking for a native tooltip on the same object again returns the existing component
            // and replaces its text.
            Assert.Same(tooltip, NativeUI.CreateTooltip(native.gameObject, "Two"));
            Assert.Equal("Two", tooltip.m_text);

            Image target = NativeUI.CreateImage(panel, Color.white, new Rect(560f, 200f, 30f, 20f));
            HoverHint hint = UI.CreateRoundedTooltip(target.gameObject, panel, "Old", new Rect(0f, 0f, 160f, 36f), target.rectTransform);
            // A sibling added after the tip, so that showing the tip has to move it back to the
            // end.
            NativeUI.CreateImage(panel, Color.white, new Rect(0f, 300f, 10f, 10f));
            UI.SetTooltipText(target.gameObject, "New");
            Assert.Equal("New", hint.Label.text);
            // A null target is ignored without an exception.
            UI.SetTooltipText(null, "Nothing");
            Enter(target.gameObject);
            // 3 px above the anchor, kept 8 px inside the panel's right edge, drawn last.
            Assert.Equal(new Vector2(600f - 160f - 8f, -200f + 3f + 36f), hint.Tip.GetComponent<RectTransform>().anchoredPosition);
            Assert.Equal(panel.childCount - 1, hint.Tip.transform.GetSiblingIndex());
            // Hiding the target also hides its tip.
            target.gameObject.SetActive(false);
            Assert.False(hint.Tip.activeSelf);
            UnityEngine.Object.Destroy(target.gameObject);
            // Destroying the target destroys the tip after the next frame; Unity's == null catches
            // a destroyed object.
            Engine.Step();
            Assert.True(hint.Tip == null);

            // On a window page, which hangs from its top centre, the tip still opens at its target.
            var window = new NativeUI.Window(340f, 200f, 40f);
            window.Show(true, "W", new Vector2(380f, 260f));
            Image onPage = NativeUI.CreateImage(window.MountPage(), Color.white, new Rect(150f, 100f, 30f, 20f));
            HoverHint pageHint = UI.CreateRoundedTooltip(onPage.gameObject, onPage.transform.parent, "Tip", new Rect(0f, 0f, 100f, 36f), onPage.rectTransform);
            Enter(onPage.gameObject);
            // The tip uses the page's own coordinates, x 150 and y -100 + 3 + 36, even though the
            // page is anchored at its top centre.
            Assert.Equal(new Vector2(150f, -100f + 3f + 36f), pageHint.Tip.GetComponent<RectTransform>().anchoredPosition);

            GameWorld.UnloadWorld();
            // Once the world is unloaded there is no template, so no native tooltip can be made.
            Assert.Null(NativeUI.CreateTooltip(native.gameObject, "Gone"));
        }

        [Fact]
        public void RecolourSprite_CopiesRegion_NullWhenEmptyOrFailing_RestoresTarget()
        {
            using var game = TestGame.World();
            Color inside = new Color(0f, 0f, 1f, 1f), outside = new Color(1f, 0f, 0f, 1f);
            var texture = new Texture2D(64, 64, TextureFormat.RGBA32, false) { filterMode = FilterMode.Point };
            // Pixel i is at x = i % 64 and y = i / 64; only the top-right quarter, where x ≥ 32
            // and y ≥ 32, is blue.
            texture.SetPixels(Enumerable.Range(0, 64 * 64).Select(i => i % 64 >= 32 && i / 64 >= 32 ? inside : outside).ToArray());
            // The sprite covers exactly that blue quarter and has a non-zero border and 50 pixels
            // per unit, so the copy can be checked for each.
            Sprite source = Sprite.Create(texture, new Rect(32f, 32f, 32f, 32f), new Vector2(0.5f, 0.5f), 50f, 0,
                SpriteMeshType.FullRect, new Vector4(4f, 5f, 6f, 7f));
            // A render texture is made active first, to prove that recolouring puts it back
            // afterwards.
            var previous = new RenderTexture(8, 8, 0);
            RenderTexture.active = previous;

            Color[] seen = null;
            Sprite sliced = UI.RecolourSprite(source, "Sliced", copy => { seen = copy; return true; }, "{0}", true);
            // The callback receives only the pixels of the sprite's region, not the whole texture.
            Assert.All(seen, pixel => Assert.Equal(inside, pixel));
            Assert.Equal(50f, sliced.pixelsPerUnit);
            Assert.Equal(FilterMode.Point, sliced.texture.filterMode);
            Assert.Equal(TextureWrapMode.Clamp, sliced.texture.wrapMode);
            // Without the trailing true, the copy has no border.
            Assert.Equal(Vector4.zero, UI.RecolourSprite(source, "Plain", copy => true, "{0}").border);
            Assert.Same(previous, RenderTexture.active);

            // A region 0.4 px wide holds no whole pixel, so no copy is made.
            Sprite empty = Sprite.Create(texture, new Rect(0f, 0f, 0.4f, 32f), new Vector2(0.5f, 0.5f));
            Assert.Null(UI.RecolourSprite(empty, "Empty", copy => true, "{0}"));
            // An exception from the callback is caught, written to the output through the format
            // string, and returns null; the active render texture is still restored.
            Assert.Null(UI.RecolourSprite(source, "Broken", copy => throw new InvalidOperationException("bad art"), "Recolour failed: {0}"));
            Assert.Contains("Recolour failed: bad art", game.Output.ToString());
            Assert.Same(previous, RenderTexture.active);
        }

        [Fact]
        public void MissingArt_GoldStripsAndLine_SpriteRescan_IconsNeedWorld()
        {
            using var game = TestGame.World();
            Transform panel = TestGame.Panel();
            // A destroyed cached sprite counts as missing.
            Sprite cached = GUIManager.Instance.GetSprite("scrollbar");
            UnityEngine.Object.DestroyImmediate(cached);
            Assert.Null(UI.NativeSprite("scrollbar", ref cached));

            // Border art without a slicing border gets the strips.
            UnityEngine.Object.DestroyImmediate(GUIManager.Instance.GetSprite("panel_border_128"));
            Sprite.Create(new Texture2D(32, 32), new Rect(0f, 0f, 32f, 32f), Vector2.zero).name = "panel_border_128";
            GameObject outlined = UI.CreateOutlinedPanel(panel, new Rect(0f, 0f, 200f, 100f));
            Image[] strips = outlined.GetComponentsInChildren<Image>().Where(image => image.gameObject != outlined).ToArray();
            Assert.All(strips, strip => Assert.Equal(UI.NativeGoldBorder, strip.color));
            var corners = new Vector3[4];
            // Each strip's world corners are converted into the panel's local space so they can be
            // compared with its 200 by 100 rect.
            Rect[] bounds = strips.Select(strip =>
            {
                strip.rectTransform.GetWorldCorners(corners);
                Vector3 low = outlined.transform.InverseTransformPoint(corners[0]), high = outlined.transform.InverseTransformPoint(corners[2]);
                return Rect.MinMaxRect(low.x, low.y, high.x, high.y);
            }).ToArray();
            // Top and bottom span the width; the sides fill the height between them.
            Assert.Equal(new[] { Rect.MinMaxRect(0f, -1.5f, 200f, 0f), Rect.MinMaxRect(0f, -100f, 200f, -98.5f),
                Rect.MinMaxRect(0f, -98.5f, 1.5f, -1.5f), Rect.MinMaxRect(198.5f, -98.5f, 200f, -1.5f) }, bounds);

            UnityEngine.Object.DestroyImmediate(GUIManager.Instance.GetSprite("panel_separator"));
            NativeUI.AddDivider(panel, 10f, 120f, 180f);
            Image line = panel.GetChild(panel.childCount - 1).GetComponent<Image>();
            Assert.Null(line.sprite);
            Assert.Equal(UI.NativeGoldBorder, line.color);
            Assert.Equal(new Rect(10f, 120f, 180f, 1.5f), Placed(line));

            // An empty item name returns null, and so does a known item once the world is gone.
            Assert.Null(UI.CreateItemIcon(panel, "", new Rect(0f, 0f, 28f, 28f)));
            GameWorld.UnloadWorld();
            Assert.Null(UI.CreateItemIcon(panel, "Coins", new Rect(0f, 0f, 28f, 28f)));
        }

        [Fact]
        public void IsInteracting_OnlyForFocusedFieldUnderRoot()
        {
            using var game = TestGame.World();
            Transform root = TestGame.Panel();
            Transform elsewhere = TestGame.Panel();
            InputField field = UI.CreateInputField(root, null, "", new Rect(0f, 0f, 120f, 30f));
            Button button = NativeUI.CreateButton(root, null, "Go", new Rect(0f, 40f, 120f, 30f));

            // Selected but not yet focused: focus arrives in the next frame.
            EventSystem.current.SetSelectedGameObject(field.gameObject);
            Assert.False(UI.IsInteracting(root.gameObject));
            Engine.Step();
            Assert.True(UI.IsInteracting(root.gameObject));
            // A focused field counts only for the root it sits under.
            Assert.False(UI.IsInteracting(elsewhere.gameObject));
            field.DeactivateInputField();
            Assert.False(UI.IsInteracting(root.gameObject));
            // Only a focused input field counts; a selected button does not.
            EventSystem.current.SetSelectedGameObject(button.gameObject);
            Assert.False(UI.IsInteracting(root.gameObject));
            // With the event system disabled, nothing counts as interacting.
            EventSystem.current.enabled = false;
            Assert.False(UI.IsInteracting(root.gameObject));
        }
    }
}

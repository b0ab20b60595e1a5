/*
 * Builds game-styled uGUI elements (panels, images, dividers, wrapped text, buttons and tooltips)
 * and positions each one with SetRect in a top-left coordinate system where y grows downward.
 * Buttons come from Jotunn's GUIManager and are then restyled by ButtonKind, given an optional
 * caption pulse, and colored through ApplyButtonEnabled, which is the shared place that recolors
 * captions later too. The nested Window holds one root object and a registry of pages keyed by
 * int. RefreshPage rebuilds the page only when the key, identity or variant changes or the page
 * was invalidated, and otherwise calls the page's refresh callback. SetSize, MountPage and
 * MountOverlay read Root, so Show(true, ...) has to run first to create it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Jotunn.Managers;

namespace NorroLor
{
    public static class NativeUI
    {
        /// <summary>
        /// Anchors and pivot all sit at the parent's top-left, so rect.x and rect.y are offsets
        /// from that corner with y measured downward, and sizeDelta equals the real size. For
        /// example, Rect(10, 20, 100, 30) gives anchoredPosition (10, -20) and sizeDelta (100, 30).
        /// Each property is written only when it differs, so an unchanged rect is left untouched.
        /// </summary>
        public static void SetRect(GameObject element, Rect rect)
        {
            var target = element.GetComponent<RectTransform>();
            var topLeft = new Vector2(0f, 1f);
            var position = new Vector2(rect.x, -rect.y);
            var size = new Vector2(rect.width, rect.height);
            if (target.anchorMin != topLeft)
            {
                target.anchorMin = topLeft;
            }
            if (target.anchorMax != topLeft)
            {
                target.anchorMax = topLeft;
            }
            if (target.pivot != topLeft)
            {
                target.pivot = topLeft;
            }
            if (target.anchoredPosition != position)
            {
                target.anchoredPosition = position;
            }
            if (target.sizeDelta != size)
            {
                target.sizeDelta = size;
            }
        }

        public static void AddDivider(Transform parent, float x, float y, float width)
        {
            var separator = GUIManager.Instance.GetSprite("panel_separator");
            // When the separator sprite cannot be found, the same 1.5-unit strip is drawn with
            // CreateImage and UI.NativeGoldBorder instead.
            if (separator == null)
            {
                CreateImage(parent, UI.NativeGoldBorder, new Rect(x, y, width, 1.5f));
                return;
            }

            var line = CreatePanel(parent, new Rect(x, y, width, 1.5f), false);
            var image = line.AddComponent<Image>();
            image.sprite = separator;
            image.type = Image.Type.Simple;
            image.color = Color.white;
            image.raycastTarget = false;
        }

        public static IEnumerable<Graphic> ButtonCaptions(Button button)
        {
            // Passing true includes inactive children, and both legacy Text and TextMeshPro
            // captions are matched.
            return button.GetComponentsInChildren<Graphic>(true).Where(graphic => graphic is Text || graphic is TMP_Text);
        }

        public static void ApplyButtonEnabled(Button button, bool enabled, bool force)
        {
            // Unless force is set, nothing happens when interactable already matches, so repeated
            // calls with the same state cost nothing. CreateButtonCore passes force so a new
            // button is always colored once.
            if (button == null || (!force && button.interactable == enabled))
            {
                return;
            }

            button.interactable = enabled;
            // A NativeInfoButtonVisual takes over the whole appearance, so the caption recoloring
            // below is skipped.
            var visual = button.GetComponent<NativeInfoButtonVisual>();
            if (visual != null)
            {
                visual.Refresh();
                return;
            }

            var style = button.GetComponent<ButtonCaptionStyle>();
            // Disabled buttons use UI.NativeDisabledText. Enabled buttons use the
            // ButtonCaptionStyle color when one was attached, otherwise UI.NativeButtonText.
            var color = enabled ? style != null ? style.EnabledColor : UI.NativeButtonText : UI.NativeDisabledText;
            foreach (var graphic in ButtonCaptions(button))
            {
                var pulse = graphic.GetComponent<NativePulseGraphic>();
                if (pulse != null)
                {
                    // A pulse component is switched on only while the button is enabled. The
                    // caption color is still assigned afterwards in both cases.
                    pulse.enabled = enabled;
                }

                graphic.color = color;
            }
        }

        public static Button CreateButton(Transform parent, Action onClick, string caption, Rect rect, bool enabled = true, Font font = null)
        {
            // Plain button: Normal kind, single click, no caption pulse.
            return CreateButtonCore(parent, onClick, caption, rect, enabled, false, ButtonKind.Normal, false, font);
        }

        /// <summary>
        /// Order matters here. The style and pulse components are added before ApplyButtonEnabled
        /// so that it picks them up, and the action is bound last.
        /// </summary>
        public static Button CreateButtonCore(Transform parent, Action onClick, string caption, Rect rect, bool enabled, bool repeat, ButtonKind kind, bool pulseCaption = false, Font font = null)
        {
            // GUIManager creates the button centered; SetRect then replaces those anchors with the
            // top-left layout used everywhere else.
            var element = GUIManager.Instance.CreateButton(caption ?? "", parent, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, rect.width, rect.height);
            SetRect(element, rect);
            var button = element.GetComponent<Button>();
            if (font != null)
            {
                UI.SetButtonFont(button, font);
            }

            if (kind == ButtonKind.Increase || kind == ButtonKind.Decrease)
            {
                ApplySmallButtonArtwork(button);
            }

            // Primary captions use UI.NativeHeadingColor when enabled, while Increase and Decrease
            // captions use white.
            if (kind != ButtonKind.Normal)
            {
                element.AddComponent<ButtonCaptionStyle>().EnabledColor = kind == ButtonKind.Primary
                    ? UI.NativeHeadingColor
                    : Color.white;
            }

            // Pulsing is applied only to Primary buttons, even when pulseCaption is requested for
            // another kind.
            if (kind == ButtonKind.Primary && pulseCaption)
            {
                AddCaptionPulse(button);
            }

            ApplyButtonEnabled(button, enabled, true);
            BindButtonAction(button, onClick, repeat);
            return button;
        }

        private static void ApplySmallButtonArtwork(Button button)
        {
            // The default artwork stays unless the target graphic is an Image and all four
            // small-button sprites resolve.
            var image = button.targetGraphic as Image;
            if (image == null)
            {
                return;
            }

            var sprite = GUIManager.Instance.GetSprite("button_small");
            var highlighted = GUIManager.Instance.GetSprite("button_small_highlight");
            var pressed = GUIManager.Instance.GetSprite("button_small_pressed");
            var disabled = GUIManager.Instance.GetSprite("button_small_disabled");
            if (sprite == null || highlighted == null || pressed == null || disabled == null)
            {
                return;
            }

            image.sprite = sprite;
            // Sprites with a border are drawn nine-sliced so they stretch cleanly to the button
            // size; borderless ones are drawn as simple images.
            image.type = sprite.border.sqrMagnitude > 0f ? Image.Type.Sliced : Image.Type.Simple;
            image.color = Color.white;
            var states = button.spriteState;
            states.highlightedSprite = highlighted;
            // The selected state reuses the highlight sprite, so a button that keeps focus after a
            // click looks hovered rather than pressed.
            states.selectedSprite = highlighted;
            states.pressedSprite = pressed;
            states.disabledSprite = disabled;
            button.spriteState = states;
            button.transition = Selectable.Transition.SpriteSwap;
        }

        private static void AddCaptionPulse(Button button)
        {
            // Every caption graphic gets its own pulse, moving between the heading color and white
            // at speed 5/7 (about 0.714).
            foreach (var graphic in ButtonCaptions(button))
            {
                var pulse = graphic.gameObject.AddComponent<NativePulseGraphic>();
                pulse.Target = graphic;
                pulse.BaseColor = UI.NativeHeadingColor;
                pulse.PulseColor = Color.white;
                pulse.Speed = 5f / 7f;
            }
        }

        private static void BindButtonAction(Button button, Action onClick, bool repeat)
        {
            // A null action leaves the button without any listener.
            if (onClick == null)
            {
                return;
            }

            if (!repeat)
            {
                button.onClick.AddListener(() => onClick());
                return;
            }

            // In repeat mode the click is routed through NativeRepeatButton.Click, which receives
            // both the button and the action, instead of calling the action directly.
            var repeater = button.gameObject.AddComponent<NativeRepeatButton>();
            repeater.Button = button;
            repeater.Action = onClick;
            button.onClick.AddListener(repeater.Click);
        }

        public static Font NativeHeadingFont()
        {
            var font = GUIManager.Instance.NorseBold;
            // The Unity null comparison also treats a destroyed font as missing, in which case the
            // call falls back to AveriaSerifBold.
            return font != null ? font : GUIManager.Instance.AveriaSerifBold;
        }

        public static Font ResolveTextFont(Font font)
        {
            return font ?? GUIManager.Instance.AveriaSerif;
        }

        public static Text CreateText(Transform parent, string value, Rect rect, int size = 16, Font font = null, Color? tint = null, TextAnchor alignment = TextAnchor.MiddleLeft)
        {
            // The arguments give a centered element with a black outline and no content size
            // fitter. SetRect then moves it into the top-left layout, and the tint defaults to
            // white.
            var element = GUIManager.Instance.CreateText(
                value ?? "",
                parent,
                new Vector2(0.5f, 0.5f),
                new Vector2(0.5f, 0.5f),
                Vector2.zero,
                ResolveTextFont(font),
                size,
                tint ?? Color.white,
                true,
                Color.black,
                rect.width,
                rect.height,
                false);
            SetRect(element, rect);
            var text = element.GetComponent<Text>();
            ConfigureTextLayout(text, size, alignment);
            return text;
        }

        /// <summary>
        /// Text wraps horizontally, truncates vertically, and shrinks to fit between max(12, size -
        /// 2) and size. For example, size 16 allows 14 to 16. Captions are not raycast targets, so
        /// clicks pass through to whatever lies beneath.
        /// </summary>
        public static void ConfigureTextLayout(Text text, int size, TextAnchor alignment)
        {
            text.alignment = alignment;
            text.horizontalOverflow = HorizontalWrapMode.Wrap;
            text.verticalOverflow = VerticalWrapMode.Truncate;
            text.resizeTextForBestFit = true;
            text.resizeTextMinSize = Mathf.Max(12, size - 2);
            text.resizeTextMaxSize = size;
            text.raycastTarget = false;
        }

        public static Image CreateImage(Transform parent, Color color, Rect rect)
        {
            // The panel is created without its own background, so the returned Image is the only
            // graphic on it.
            var panel = CreatePanel(parent, rect, false);
            var image = panel.AddComponent<Image>();
            image.color = color;
            image.raycastTarget = false;
            return image;
        }

        public static Image CreateImage(Transform parent, Sprite sprite, Rect rect)
        {
            // A white tint keeps the sprite's own colors, and preserveAspect stops the sprite from
            // being stretched to the rect's proportions.
            var image = CreateImage(parent, Color.white, rect);
            image.sprite = sprite;
            image.preserveAspect = true;
            return image;
        }

        public static GameObject CreatePanel(Transform parent, Rect rect, bool background = false, Color? color = null)
        {
            // Each panel is named UI_Group and takes the parent's layer. Passing false to
            // SetParent keeps the rect relative to the parent rather than to world space.
            var panel = new GameObject("UI_Group", typeof(RectTransform));
            panel.transform.SetParent(parent, false);
            panel.layer = parent.gameObject.layer;
            SetRect(panel, rect);
            if (background)
            {
                var image = panel.AddComponent<Image>();
                image.color = color ?? UI.NativePanelColor;
                image.raycastTarget = false;
            }

            return panel;
        }

        public static void NativeHoverLabel(Button button, Rect rect, string caption)
        {
            // The game's own tooltip is preferred. The rounded label below is built only when
            // CreateTooltip returns null.
            if (button == null || CreateTooltip(button.gameObject, caption) != null)
            {
                return;
            }

            var labelWidth = 120f;
            // The 120-wide label is centered on the button, then clamped inside the parent's
            // width. For example, x 10 and width 40 give 10 + (40 - 120) / 2 = -30, which is
            // clamped to 0.
            var x = Mathf.Clamp(
                rect.x + (rect.width - labelWidth) / 2f,
                0f,
                Mathf.Max(0f, ((RectTransform)button.transform.parent).rect.width - labelWidth));
            // Buttons near the top (y < 50) get the label 3 units below them; others get it 27
            // units above, which is the 24-unit label plus a 3-unit gap.
            UI.CreateRoundedTooltip(
                button.gameObject,
                button.transform.parent,
                caption,
                new Rect(x, rect.y + (rect.y < 50f ? rect.height + 3f : -27f), labelWidth, 24f));
        }

        public static UITooltip CreateTooltip(GameObject target, string caption)
        {
            // Returns null when the inventory GUI does not exist yet, so callers must handle a
            // missing tooltip.
            if (target == null || InventoryGui.instance == null)
            {
                return null;
            }

            // The tooltip prefab is borrowed from the craft button's UITooltip, so the tooltip
            // matches the game's look.
            var templateButton = InventoryGui.instance.m_craftButton;
            var template = templateButton == null ? null : templateButton.GetComponent<UITooltip>();
            if (template == null || template.m_tooltipPrefab == null)
            {
                return null;
            }

            // An existing UITooltip on the target is reused, so calling this again only updates
            // the prefab and text.
            var tooltip = target.GetComponent<UITooltip>();
            if (tooltip == null)
            {
                tooltip = target.AddComponent<UITooltip>();
            }

            tooltip.m_tooltipPrefab = template.m_tooltipPrefab;
            SetNativeTooltipText(tooltip, caption);
            tooltip.enabled = true;
            return tooltip;
        }

        public static void SetNativeTooltipText(UITooltip tooltip, string caption)
        {
            if (tooltip != null)
            {
                // The topic is left empty and the caption becomes the tooltip body; a null caption
                // becomes an empty string.
                tooltip.Set("", caption ?? "", null, Vector2.zero);
            }
        }

        public static void DestroyPanel(ref GameObject panel)
        {
            // Destroy takes effect only at the end of the frame, so the panel is deactivated first
            // to hide it at once. The ref parameter clears the caller's field in every case.
            if (panel != null)
            {
                panel.SetActive(false);
                UnityEngine.Object.Destroy(panel);
            }
            panel = null;
        }

        public static Image CreateWindowBackground(Transform parent, float width, float height)
        {
            return CreateWindowBackground(parent, width, height, DefaultBackgroundOpacity);
        }

        public const float DefaultBackgroundOpacity = 0.44f;

        public static Image CreateWindowBackground(Transform parent, float width, float height, float opacity)
        {
            // The fill is clamped to the 0..1 alpha range. Its anchors are then stretched with a
            // 12-unit inset on every side, so it follows later resizes of its parent and the
            // initial rect no longer matters.
            var background = CreateImage(parent, UI.NativeWithAlpha(UI.NativeRowColor, Mathf.Clamp01(opacity)), new Rect(12f, 12f, width - 24f, height - 24f));
            var rect = background.rectTransform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = new Vector2(12f, 12f);
            rect.offsetMax = new Vector2(-12f, -12f);
            return background;
        }

        private static void FitWindow(GameObject root, float maxScale = 1f, Vector2? padding = null)
        {
            if (root == null)
            {
                return;
            }

            var target = root.GetComponent<RectTransform>();
            var parent = target.parent as RectTransform;
            // A parent with zero size, such as one not yet laid out, leaves the scale unchanged.
            if (parent == null || parent.rect.width <= 0f || parent.rect.height <= 0f)
            {
                return;
            }

            var pad = padding ?? Vector2.zero;
            // The scale is the smallest of maxScale and the parent-to-window ratios on each axis,
            // padding included. For example, a parent of 1920 by 1000, a window of 800 by 960 and
            // padding (40, 40) give min(1, 2.29, 1.0) = 1.0; a parent 900 high gives about 0.9.
            // The scale is uniform, so the window keeps its aspect ratio.
            var scale = Mathf.Min(
                maxScale,
                parent.rect.width / (target.rect.width + pad.x),
                parent.rect.height / (target.rect.height + pad.y));
            var uniformScale = Vector3.one * scale;
            if (target.localScale != uniformScale)
            {
                target.localScale = uniformScale;
            }
        }

        private static GameObject CreateWindowContent(GameObject root, string name, float width, float height, float topInset)
        {
            var element = CreatePanel(root.transform, new Rect(0f, 0f, width, height), false);
            element.name = name;
            var rect = element.GetComponent<RectTransform>();
            // Content hangs from the top center of the window, topInset below its top edge.
            rect.pivot = new Vector2(0.5f, 1f);
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 1f);
            rect.anchoredPosition = new Vector2(0f, -topInset);
            return element;
        }

        private static GameObject CreateWindow(Transform parent, string name, Vector2 size)
        {
            // The window is centered in its parent, takes the parent's layer, and has a fixed
            // size.
            var element = new GameObject(name, typeof(RectTransform)) { layer = parent.gameObject.layer };
            element.transform.SetParent(parent, false);
            var rect = element.GetComponent<RectTransform>();
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = Vector2.zero;
            rect.sizeDelta = size;
            return element;
        }

        public sealed class Window
        {
            private readonly Dictionary<int, (Action<Transform> Build, Action Refresh, Action Clear, Func<Vector2> Size, Action Tick, Action Frame, Func<int> Availability)> _pages =
                new Dictionary<int, (Action<Transform> Build, Action Refresh, Action Clear, Func<Vector2> Size, Action Tick, Action Frame, Func<int> Availability)>();
            public GameObject Root;
            public GameObject Page;
            public GameObject Overlay;
            private GameObject _backdrop;
            private Image _backgroundFill;
            private readonly float _width;
            private readonly float _height;
            private readonly float _inset;
            /// <summary>
            /// Null whenever no page is built. Identity and variant record what the current page
            /// was built for.
            /// </summary>
            private int? _activePage;
            private string _pageIdentity;
            private int _pageVariant;
            private int _availability;
            private bool _pageInvalidated;
            /// <summary>
            /// The unscaled time before which Tick does nothing; 0 lets the first call through.
            /// </summary>
            private float _nextTick;
            private float _backgroundOpacity = NativeUI.DefaultBackgroundOpacity;

            public Window(float width, float height, float inset)
            {
                _width = width;
                _height = height;
                _inset = inset;
            }

            public bool Visible => Root != null && Root.activeSelf;

            public float BackgroundOpacity
            {
                get => _backgroundOpacity;
                // The value is clamped and applied to the live fill at once. Before a fill exists
                // it is stored and used when SetSize creates one.
                set
                {
                    _backgroundOpacity = Mathf.Clamp01(value);
                    if (_backgroundFill != null)
                    {
                        _backgroundFill.color = UI.NativeWithAlpha(_backgroundFill.color, _backgroundOpacity);
                    }
                }
            }

            public void RegisterPage(int key, Action<Transform> build, Action refresh, Action clear, Func<Vector2> size, Action tick = null, Action frame = null, Func<int> availability = null)
            {
                // Dictionary.Add throws when the same key is registered twice.
                _pages.Add(key, (build, refresh, clear, size, tick, frame, availability));
            }

            public void InvalidatePage()
            {
                _pageInvalidated = true;
            }

            public bool NeedsPage(int key, string identity, int variant)
            {
                return Page == null || _pageInvalidated || _activePage != key || _pageIdentity != identity || _pageVariant != variant;
            }

            public Vector2 PageSize(int key)
            {
                // Throws for a key that was never registered.
                return _pages[key].Size();
            }

            public void RefreshPage(int key, string identity, int variant, bool ready)
            {
                // The lookup comes first, so an unknown key throws before the current page is torn
                // down.
                var page = _pages[key];
                if (NeedsPage(key, identity, variant))
                {
                    // On a rebuild, the old page's clear callback runs, MountPage replaces the
                    // Page object, and the new page's build callback fills it. The refresh
                    // callback runs only on the no-rebuild path, and only when ready is true.
                    ClearActivePage();
                    page.Build(MountPage());
                    _activePage = key;
                    _pageIdentity = identity;
                    _pageVariant = variant;
                    _pageInvalidated = false;
                }
                else if (ready)
                {
                    page.Refresh?.Invoke();
                }
            }

            private void ClearActivePage()
            {
                if (_activePage.HasValue)
                {
                    // Calls the clear callback of the page that was active, not the one about to
                    // be built.
                    _pages[_activePage.Value].Clear?.Invoke();
                }

                _activePage = null;
            }

            public void RefreshFrame()
            {
                if (_activePage.HasValue)
                {
                    _pages[_activePage.Value].Frame?.Invoke();
                }
            }

            public bool Tick(float interval)
            {
                // Uses unscaled time, so ticking continues while game time is slowed or paused.
                // For example, interval 0.5 at time 10 blocks further ticks until 10.5. The method
                // returns true even when no page is active.
                if (Time.unscaledTime < _nextTick)
                {
                    return false;
                }

                _nextTick = Time.unscaledTime + interval;
                if (_activePage.HasValue)
                {
                    _pages[_activePage.Value].Tick?.Invoke();
                }
                return true;
            }

            public bool ObserveAvailability()
            {
                // Pages without an availability callback count as 0, and so does having no active
                // page. A change is reported once; the next call with the same value returns
                // false.
                var availability = _activePage.HasValue ? _pages[_activePage.Value].Availability?.Invoke() ?? 0 : 0;
                var changed = availability != _availability;
                _availability = availability;
                return changed;
            }

            public bool Show(bool visible, string name, Vector2 size)
            {
                // Becoming visible invalidates the page, so the next RefreshPage rebuilds it. The
                // name and size are used only when Root is first created, and hiding never creates
                // Root.
                var changed = Visible != visible;
                if (visible && changed)
                {
                    InvalidatePage();
                }

                if (visible && Root == null)
                {
                    Root = CreateWindow(GUIManager.CustomGUIFront.transform, name, size);
                }

                if (Root != null && Root.activeSelf != visible)
                {
                    Root.SetActive(visible);
                }

                return changed;
            }

            public void SetSize(Vector2 size, bool background)
            {
                var rect = Root.GetComponent<RectTransform>();
                if (rect.sizeDelta != size)
                {
                    rect.sizeDelta = size;
                }

                // Without a background, the wooden backdrop and its fill are destroyed and the
                // fill reference is cleared with them.
                if (!background)
                {
                    NativeUI.DestroyPanel(ref _backdrop);
                    _backgroundFill = null;
                    return;
                }

                if (_backdrop == null)
                {
                    _backdrop = GUIManager.Instance.CreateWoodpanel(
                        Root.transform,
                        new Vector2(0.5f, 0.5f),
                        new Vector2(0.5f, 0.5f),
                        Vector2.zero,
                        size.x,
                        size.y,
                        false);
                    // The backdrop moves to the first sibling so it draws behind the page and
                    // overlay. Its fill uses the current BackgroundOpacity.
                    _backdrop.transform.SetAsFirstSibling();
                    _backgroundFill = NativeUI.CreateWindowBackground(_backdrop.transform, size.x, size.y, BackgroundOpacity);
                }

                // An existing backdrop is resized on every call; the fill follows through its
                // stretched anchors.
                _backdrop.GetComponent<RectTransform>().sizeDelta = size;
            }

            public Transform MountPage()
            {
                NativeUI.DestroyPanel(ref Page);
                Page = NativeUI.CreateWindowContent(Root, "Page", _width, _height, _inset);
                // The overlay is moved back to the last sibling so it stays on top of the newly
                // created page.
                if (Overlay != null)
                {
                    Overlay.transform.SetAsLastSibling();
                }

                return Page.transform;
            }

            public Transform MountOverlay()
            {
                // Only one overlay exists at a time; mounting a new one destroys the previous one.
                CloseOverlay();
                Overlay = NativeUI.CreateWindowContent(Root, "Overlay", _width, _height, _inset);
                return Overlay.transform;
            }

            public void CloseOverlay()
            {
                NativeUI.DestroyPanel(ref Overlay);
            }

            public void Fit(float scale, Vector2 margin)
            {
                NativeUI.FitWindow(Root, scale, margin);
            }

            public void Reset()
            {
                // The clear callback runs while _activePage still names the page. Destroying Root
                // also destroys its children, so those references are only set to null here.
                // Identity and variant are kept, but a null Page makes NeedsPage true anyway.
                ClearActivePage();
                NativeUI.DestroyPanel(ref Root);
                _backdrop = Page = Overlay = null;
                _backgroundFill = null;
                _nextTick = 0f;
                _availability = 0;
            }
        }

        /// <summary>
        /// Increase and Decrease get small-button artwork and white captions, Primary gets
        /// heading-colored captions with an optional pulse, and Normal keeps GUIManager's defaults.
        /// </summary>
        public enum ButtonKind
        {
            Normal,
            Increase,
            Decrease,
            Primary
        }
    }
}

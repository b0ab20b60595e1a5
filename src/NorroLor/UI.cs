/*
 * Builds the mod's interface controls in the game's own look and keeps a registry of open mod
 * windows so input can be routed to them. The static UI class holds the shared palette and layout
 * constants, sprite caches and window registrations. Factory methods create a control's
 * GameObjects under a parent transform and return a small handle class whose Set methods later
 * update those same objects in place instead of rebuilding them. Lists of rows sit in keyed
 * dictionaries and are brought in line with fresh data by ReconcileRows. Native sprites are looked
 * up once by name and cached in static fields. Recoloured copies of those sprites are cached per
 * source sprite.
 */
using BepInEx.Logging;
using Jotunn.Managers;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;


namespace NorroLor
{
    public static class UI
    {
        /// <summary>
        /// Shared log source for warnings raised while building controls, such as a failed sprite
        /// recolour or a missing native tab underline.
        /// </summary>
        private static readonly ManualLogSource UiLog = BepInEx.Logging.Logger.CreateLogSource("NorroLor");
        /// <summary>
        /// Base fill for list rows. Static initialisers run in textual order, so this field must
        /// stay above the three colours derived from it; otherwise they would read a default Color.
        /// Those three keep its RGB and change only the alpha: panel 0.56, selected 0.28, dim 0.20.
        /// </summary>
        public static readonly Color NativeRowColor = new Color(0.10f, 0.08f, 0.055f, 0.44f);
        public static readonly Color NativePanelColor = NativeWithAlpha(NativeRowColor, 0.56f);
        public static readonly Color NativeSelectedRowColor = NativeWithAlpha(NativeRowColor, 0.28f);
        public static readonly Color NativeDimRowColor = NativeWithAlpha(NativeRowColor, 0.20f);
        public static readonly Color NativeGoldBorder = new Color(0.94f, 0.72f, 0.32f, 1f);
        public static readonly Color NativeNegativeColor = new Color(1f, 0.50f, 0.42f);
        public static readonly Color NativePositiveColor = new Color(0.74f, 0.88f, 0.64f);
        public static readonly Color NativeProgressColor = new Color(0.90f, 0.64f, 0.23f, 1f);
        public static readonly Color NativeProgressTrack = new Color(0.16f, 0.14f, 0.12f, 1f);
        /// <summary>
        /// Recoloured progress artwork, keyed by the native source sprite. The amber map serves
        /// progress bars and the neutral map serves slider tracks. A failed recolour is stored as
        /// null, so the same source is not processed again.
        /// </summary>
        private static readonly Dictionary<Sprite, Sprite> NativeAmberProgressSprites = new Dictionary<Sprite, Sprite>();
        private static readonly Dictionary<Sprite, Sprite> NativeNeutralProgressSprites = new Dictionary<Sprite, Sprite>();
        public static readonly Color NativeDisabledText = new Color(0.53f, 0.51f, 0.48f);
        public static readonly Color NativeButtonText = new Color(0.88f, 0.85f, 0.78f);
        /// <summary>
        /// Cache for the native "refresh_icon" sprite, filled by NativeSprite on first use.
        /// </summary>
        private static Sprite _refreshSprite;
        public static readonly Color NativeResetTint = new Color(0.88f, 0.82f, 0.72f, 0.82f);
        private static readonly Color NativeTooltipColor = new Color(0.12f, 0.09f, 0.06f, 0.97f);
        /// <summary>
        /// Read from Jotunn's GUIManager on every access, so GUIManager.Instance has to exist
        /// whenever heading or marker colours are evaluated.
        /// </summary>
        public static Color NativeHeadingColor => GUIManager.Instance.ValheimOrange;
        public static readonly Color NativeSecondaryText = new Color(0.80f, 0.76f, 0.70f);
        public static readonly Color NativeOldValueColor = new Color(0.72f, 0.69f, 0.63f);
        public static readonly Color NativeDimIcon = new Color(0.57f, 0.57f, 0.57f, 0.8f);
        private static readonly Color NativeScrollBackground = new Color(0.07f, 0.055f, 0.045f, 0.30f);
        public static readonly Color NativeGridLine = new Color(0.57f, 0.47f, 0.37f, 0.18f);
        public static readonly Color NativeModalShade = new Color(0f, 0f, 0f, 0.9f);
        public static readonly Color NativeHitArea = new Color(0f, 0f, 0f, 0.01f);
        /// <summary>
        /// Slider segment tints. Withdrawal colours a negative signed change and addition a
        /// positive one. Available marks the selectable span and unavailable the rest of the inner
        /// track.
        /// </summary>
        private static readonly Color NativeSliderWithdrawal = new Color(0.68f, 0.36f, 0.24f, 1f);
        private static readonly Color NativeSliderAddition = new Color(0.47f, 0.52f, 0.34f, 1f);
        private static readonly Color NativeSliderAvailable = new Color(0.36f, 0.23f, 0.085f, 1f);
        private static readonly Color NativeSliderUnavailable = new Color(0.12f, 0.105f, 0.09f, 1f);
        private static readonly Color NativeScrollbarTrack = new Color(0.12f, 0.08f, 0.045f, 0.72f);
        /// <summary>
        /// Window registrations in the order they were added. CloseActiveWindow depends on this
        /// order, because it closes the most recently registered window that reports open.
        /// </summary>
        private static readonly List<InputRegistration> InputWindows = new List<InputRegistration>();

        /// <summary>
        /// Confirmation dialog geometry. The 390 px width minus two 20 px side paddings leaves a
        /// 350 px list. The 36 px row pitch is a 32 px row plus a 4 px gap.
        /// </summary>
        public const float ConfirmationWidth = 390f;
        public const float ConfirmationSidePadding = 20f;
        public const float ConfirmationRowHeight = 32f;
        public const float ConfirmationRowPitch = 36f;
        public const float ConfirmationRowWidth = 332f;
        public const float ConfirmationLeftPadding = 12f;
        public const float ConfirmationRightPadding = 20f;
        /// <summary>
        /// Y offset where a ListDialog's scroll list begins, below the title and the divider drawn
        /// at y 53.
        /// </summary>
        private const float ListDialogTop = 68.5f;
        public const float NativeDialogBottomPadding = 27f;
        public const float NativeDialogButtonHeight = 40f;
        public const float NativeDialogContentGap = 14f;
        /// <summary>
        /// Footer height equals bottom padding plus button height plus content gap: 27 + 40 + 14 =
        /// 81. ListDialog adds it below the list when sizing the dialog.
        /// </summary>
        public const float NativeDialogFooterHeight = 81f;
        /// <summary>
        /// Slider geometry. A 14 px outer track inset by 2 px on each side leaves the 10 px inner
        /// track (14 − 2 × 2 = 10). SliderTravelInset keeps the value positions 1 px inside the
        /// ends of that track.
        /// </summary>
        private const float SliderOuterHeight = 14f;
        private const float SliderFrameInset = 2f;
        private const float SliderTrackHeight = 10f;
        private const float SliderTravelInset = 1f;
        /// <summary>
        /// Native tab sprites, resolved once per process by ResolveTabSprite and shared by every
        /// tab.
        /// </summary>
        private static Sprite _tabNormal;
        private static Sprite _tabActive;
        private static Sprite _tabHover;
        private static Sprite _tabDisabled;
        /// <summary>
        /// Ensures the missing-underline warning is logged at most once per process, however many
        /// underlined tabs are created.
        /// </summary>
        private static bool _missingTabUnderlineLogged;
        public const float NativeIndicatorSize = 24f;
        public const float NativeMarkerSize = 21f;
        public const float NativeBorderWidth = 1.5f;
        /// <summary>
        /// Alpha of the plain amber rectangle that a progress bar falls back to when its frame
        /// sprite cannot be recoloured.
        /// </summary>
        private const float NativeProgressOpacity = 0.4f;
        public const float NativeMutedMarkerBlend = 0.22f;
        public const float NativeRowGap = 4f;
        public const float NativeRowHeight = 32f;
        public const float NativeRowPitch = 36f;
        public const float NativeLargeRowHeight = 36f;
        public const float NativeActionHeight = 43f;
        public const float NativePanelPadding = 12f;
        public const float NativeModalPadding = 20f;
        public const float NativeItemIconSize = 28f;
        public const float NativeMarkerPitch = 33f;

        /// <summary>
        /// Handle returned by RegisterWindowInput. Dispose removes it from InputWindows, and a
        /// second Dispose does nothing because List.Remove just returns false.
        /// </summary>
        private sealed class InputRegistration : IDisposable
        {
            internal Func<bool> Open;
            internal Func<bool> GuardCamera;
            internal Action Close;
            public void Dispose() => InputWindows.Remove(this);
        }

        /// <summary>
        /// Both isOpen and close are required. A null guardCamera falls back to isOpen, so by
        /// default the camera is guarded exactly while the window is open. Each call adds a new
        /// entry, so registering the same callbacks twice yields two entries, and each must be
        /// disposed separately.
        /// </summary>
        public static IDisposable RegisterWindowInput(Func<bool> isOpen, Func<bool> guardCamera, Action close)
        {
            if (isOpen == null) throw new ArgumentNullException(nameof(isOpen));
            if (close == null) throw new ArgumentNullException(nameof(close));
            var window = new InputRegistration { Open = isOpen, GuardCamera = guardCamera ?? isOpen, Close = close };
            InputWindows.Add(window);
            return window;
        }

        /// <summary>
        /// Calls every registered Open callback on each read and reports whether any window is
        /// open.
        /// </summary>
        internal static bool WindowOpen
        { get { return InputWindows.Any(window => window.Open()); } }

        /// <summary>
        /// Like WindowOpen, but asks each registration's camera guard, which may differ from its
        /// open state.
        /// </summary>
        internal static bool WindowCameraGuarded
        { get { return InputWindows.Any(window => window.GuardCamera()); } }

        /// <summary>
        /// Searches from the end, so the latest registered window that is open gets its Close
        /// callback. When nothing is open, nothing is called.
        /// </summary>
        internal static void CloseActiveWindow() => InputWindows.LastOrDefault(window => window.Open())?.Close();

        /// <summary>
        /// Holding the left mouse button counts as interacting anywhere on screen, whatever root
        /// is. Otherwise it returns true only while the selected UI object lies under root and is a
        /// focused legacy InputField. With no EventSystem or a null root, the answer is false
        /// unless the mouse is held.
        /// </summary>
        public static bool IsInteracting(GameObject root)
        {
            if (Input.GetMouseButton(0)) return true;
            GameObject current = EventSystem.current?.currentSelectedGameObject;
            return root != null && current != null && current.transform.IsChildOf(root.transform) &&
                (current.GetComponent<InputField>()?.isFocused ?? false);
        }

        /// <summary>
        /// Either Shift key. QuantitySelector.Step uses it to jump straight to the minimum or
        /// maximum.
        /// </summary>
        private static bool ShiftHeld
        { get { return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift); } }

        /// <summary>
        /// Copies the sprite's rectangle out of its texture through a temporary RenderTexture and
        /// lets recolour edit the pixel array in place. The result is wrapped in a new sprite with
        /// the source's pixels-per-unit. It returns null for a rotated packed sprite, an empty
        /// rect, a recolour that returns false, or any exception. An exception is logged through
        /// warningFormat, a format string whose {0} receives the message.
        /// </summary>
        public static Sprite RecolourSprite(Sprite source, string name, Func<Color[], bool> recolour,
            string warningFormat, bool preserveBorder = false)
        {
            RenderTexture target = null;
            // Saved so the finally block can restore whatever render target was active before the
            // blit.
            RenderTexture previousTarget = RenderTexture.active;
            Texture2D readable = null;
            try
            {
                // A rotated packed sprite is not stored as an upright block of its texture, so its
                // rect cannot be copied as one.
                if (source.packed && source.packingRotation != SpritePackingRotation.None) return null;
                Rect bounds = source.textureRect;
                int width = Mathf.RoundToInt(bounds.width);
                int height = Mathf.RoundToInt(bounds.height);
                if (width < 1 || height < 1) return null;
                Texture2D sourceTexture = source.texture;
                target = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.ARGB32);
                // The scale and offset are in UV space and select only the sprite's rect. For
                // example, a 32 px wide rect at x 64 in a 256 px wide texture gives scale 0.125
                // and offset 0.25, so the 32 px target receives just that region.
                Graphics.Blit(
                    sourceTexture,
                    target,
                    new Vector2(bounds.width / sourceTexture.width, bounds.height / sourceTexture.height),
                    new Vector2(bounds.x / sourceTexture.width, bounds.y / sourceTexture.height));
                // ReadPixels reads from the active RenderTexture, so the blitted target has to be
                // made active first.
                RenderTexture.active = target;
                readable = new Texture2D(width, height, TextureFormat.RGBA32, false);
                readable.ReadPixels(new Rect(0, 0, width, height), 0, 0);
                readable.Apply(false);
                Color[] pixels = readable.GetPixels();
                if (!recolour(pixels)) return null;
                readable.SetPixels(pixels);
                // Nine-slice artwork keeps its filter mode and clamps at the edges, and
                // Sprite.Create below receives the source border. Sliced images using the copy
                // then stretch like the original.
                if (preserveBorder)
                {
                    readable.filterMode = sourceTexture.filterMode;
                    readable.wrapMode = TextureWrapMode.Clamp;
                }
                // The second argument releases the CPU copy and makes the texture unreadable, so
                // this must come after SetPixels and the texture cannot be read again.
                readable.Apply(false, true);
                readable.name = name;
                Sprite derived = Sprite.Create(
                    readable,
                    new Rect(0, 0, width, height),
                    new Vector2(0.5f, 0.5f),
                    source.pixelsPerUnit,
                    0,
                    SpriteMeshType.FullRect,
                    preserveBorder ? source.border : Vector4.zero);
                derived.name = name;
                // Cleared so the finally block does not destroy the texture the returned sprite
                // now uses.
                readable = null;
                return derived;
            }
            catch (Exception error)
            {
                UiLog.LogWarning(string.Format(warningFormat, error.Message));
                return null;
            }
            finally
            {
                RenderTexture.active = previousTarget;
                if (target != null) RenderTexture.ReleaseTemporary(target);
                if (readable != null) UnityEngine.Object.Destroy(readable);
            }
        }

        /// <summary>
        /// Scans every loaded Sprite for an exact name match only while cached is null. A miss
        /// therefore repeats the full Resources scan on each call, while a hit is kept in the
        /// caller's field. If several sprites share the name, the first one found wins.
        /// </summary>
        public static Sprite NativeSprite(string name, ref Sprite cached)
        {
            if (cached == null)
                cached = Resources.FindObjectsOfTypeAll<Sprite>()
                    .FirstOrDefault(sprite => sprite != null && sprite.name == name);
            return cached;
        }

        /// <summary>
        /// Returns a shaded copy of a native sprite, cached per source; null input or a failed
        /// recolour gives null. The amber variant bakes in the progress colour. The neutral variant
        /// is white-tinted, so the Image colour set later decides its hue.
        /// </summary>
        private static Sprite NativeProgressSprite(Sprite source, bool neutral = false)
        {
            if (source == null) return null;
            Dictionary<Sprite, Sprite> cache = neutral ? NativeNeutralProgressSprites : NativeAmberProgressSprites;
            Sprite cached;
            if (cache.TryGetValue(source, out cached)) return cached;
            Color tint = neutral ? Color.white : NativeProgressColor;
            Sprite derived = RecolourSprite(source, neutral ? "UI_NeutralProgress" : "UI_AmberProgress", pixels =>
            {
                for (int index = 0; index < pixels.Length; index++)
                {
                    Color pixel = pixels[index];
                    // Brightness is clamp01(0.36 + 1.5 × grayscale). For example, grayscale 0.2
                    // gives 0.66, and any grayscale of about 0.427 or more saturates to full
                    // tint. The original alpha is kept so the shape of the artwork survives.
                    float glow = Mathf.Clamp01(0.36f + 1.5f * pixel.grayscale);
                    pixels[index] = new Color(tint.r * glow, tint.g * glow, tint.b * glow, pixel.a);
                }
                return true;
            }, "Could not recolour native progress artwork; using amber overlay: {0}", true);
            // A null result is cached as well, so a source that cannot be recoloured is not
            // retried.
            cache[source] = derived;
            return derived;
        }

        /// <summary>
        /// Color is a struct, so the parameter is a copy: the caller's colour is untouched and the
        /// modified copy is returned.
        /// </summary>
        public static Color NativeWithAlpha(Color color, float alpha) { color.a = alpha; return color; }

        /// <summary>
        /// Shows "have / need" while the requirement is unmet and only the requirement once met.
        /// For example, 3 and 12 give "3 / 12", while 15 and 12 give "12". N0 adds the current
        /// culture's group separators.
        /// </summary>
        public static string NativeRequirementQuantity(int contributed, int required)
        {
            if (contributed < required) return contributed.ToString("N0") + " / " + required.ToString("N0");
            return required.ToString("N0");
        }

        /// <summary>
        /// Formats the absolute value and, for negative numbers when signed, puts a rich-text minus
        /// in NativeNegativeColor in front. For example, −1500 becomes a coloured "−", a space and
        /// "1,500" in a culture that groups with commas. long.MinValue has no positive counterpart,
        /// so Math.Abs throws OverflowException for it.
        /// </summary>
        public static string NativeSignedQuantity(long value, bool signed = true, string format = "N0")
        {
            string magnitude = Math.Abs(value).ToString(format);
            if (!signed || value >= 0L) return magnitude;
            return "<color=#" + ColorUtility.ToHtmlStringRGB(NativeNegativeColor) + ">−</color> " + magnitude;
        }

        /// <summary>
        /// Handle for a number shown with an item icon or a text prefix. It remembers the last
        /// amount and dim state so repeated Set calls with the same values skip text and layout
        /// work.
        /// </summary>
        public sealed class Amount
        {
            public GameObject Root;
            public Image Icon;
            public Text Label;
            public Text Prefix;
            public Rect Bounds;
            public AmountLayout Layout;
            private bool _dimmed;
            /// <summary>
            /// Separates "never set" from an amount of zero, so the first Set always formats and
            /// lays out even for 0.
            /// </summary>
            private bool _hasAmount;
            private long _amount;

            /// <summary>
            /// With a null font, a compact amount falls back to the bold serif font, while the
            /// other layouts pass null on to SetTextFont's resolver. Layout is recomputed because
            /// preferred widths change with the font.
            /// </summary>
            public void SetFont(Font font)
            {
                SetTextFont(Label, font ?? (Layout == AmountLayout.Compact ? GUIManager.Instance.AveriaSerifBold : null));
                SetTextFont(Prefix, font);
                LayoutContent();
            }

            /// <summary>
            /// Keeps the current dim state and only changes the number.
            /// </summary>
            public void Set(long amount) => Set(amount, _dimmed);

            /// <summary>
            /// A dimmed amount greys its label, prefix and icon together so the whole control reads
            /// as inactive.
            /// </summary>
            public void SetDimmed(bool dimmed)
            {
                _dimmed = dimmed;
                Label.color = dimmed ? NativeDisabledText : Color.white;
                if (Prefix != null) Prefix.color = Label.color;
                if (Icon != null) Icon.color = dimmed ? NativeDimIcon : Color.white;
            }

            /// <summary>
            /// An unchanged amount only re-applies the dim state when that differs. Rich text is
            /// switched on because NativeSignedQuantity wraps a negative sign in a colour tag.
            /// Without it the tag would show as literal characters.
            /// </summary>
            public void Set(long amount, bool dimmed)
            {
                if (_hasAmount && _amount == amount)
                {
                    if (_dimmed != dimmed) SetDimmed(dimmed);
                    return;
                }
                _hasAmount = true;
                _amount = amount;
                string text = NativeSignedQuantity(amount);
                if (Label.text != text) Label.text = text;
                Label.supportRichText = true;
                SetDimmed(dimmed);
                LayoutContent();
            }

            /// <summary>
            /// Compact amounts are positioned once at creation and never moved here. The two
            /// centred layouts place their parts as one group centred in Bounds, sized from the
            /// label's preferred width.
            /// </summary>
            private void LayoutContent()
            {
                if (Layout == AmountLayout.CenteredPrefix && Prefix != null)
                {
                    // Prefix, an 8 px gap and the amount are centred together. For example, with
                    // Bounds 200 wide, a prefix preferring 30 px and an amount preferring 60 px:
                    // the prefix takes 34, the amount 64 (clamped between 18 and 200 − 34 − 20 =
                    // 146), and left = (200 − 34 − 8 − 64) / 2 = 47. The prefix sits at 47 and the
                    // amount at 89.
                    float prefixWidth = Prefix.preferredWidth + 4f;
                    float amountWidth = Mathf.Clamp(Label.preferredWidth + 4f,
                        18f, Bounds.width - prefixWidth - 8f - 12f);
                    float left = (Bounds.width - prefixWidth - 8f - amountWidth) / 2f;
                    NativeUI.SetRect(Prefix.gameObject, new Rect(left, 0f, prefixWidth, Bounds.height));
                    NativeUI.SetRect(Label.gameObject, new Rect(left + prefixWidth + 8f, 0f, amountWidth, Bounds.height));
                }
                else if (Layout == AmountLayout.CenteredPrefix || Layout == AmountLayout.CenteredIcon)
                {
                    float amountWidth = Mathf.Min(Label.preferredWidth + 4f, Bounds.width - NativeItemIconSize - 8f - 8f);
                    Label.resizeTextMinSize = 8;
                    Label.horizontalOverflow = HorizontalWrapMode.Wrap;
                    float left = (Bounds.width - NativeItemIconSize - 8f - amountWidth) / 2f;
                    if (Icon != null)
                        NativeUI.SetRect(Icon.gameObject, new Rect(left, (Bounds.height - NativeItemIconSize) / 2f, NativeItemIconSize, NativeItemIconSize));
                    NativeUI.SetRect(Label.gameObject, new Rect(left + NativeItemIconSize + 8f, 0f,
                        amountWidth, Bounds.height));
                }
            }
        }

        public enum AmountLayout
        {
            Compact,
            CenteredIcon,
            CenteredPrefix
        }

        /// <summary>
        /// Compact amount: small icon on the right, right-aligned bold number.
        /// </summary>
        public static Amount CreateAmount(Transform parent, long amount, Rect rect,
            string iconPrefab = null, Font font = null)
            => CreateAmount(parent, amount, rect, AmountLayout.Compact, iconPrefab, font: font);

        /// <summary>
        /// Amount with an item icon, centred on a row-coloured backdrop.
        /// </summary>
        public static Amount CreateIconAmount(Transform parent, long amount, string iconPrefab, Rect rect, Font font = null)
            => CreateAmount(parent, amount, rect, AmountLayout.CenteredIcon, iconPrefab, font: font);

        /// <summary>
        /// Amount with a text prefix instead of an icon, centred on a row-coloured backdrop.
        /// </summary>
        public static Amount CreatePrefixedAmount(Transform parent, long amount, string prefix, Rect rect, Font font = null)
            => CreateAmount(parent, amount, rect, AmountLayout.CenteredPrefix, prefix: prefix, font: font);

        /// <summary>
        /// Builds the shared structure for all three layouts. Non-compact layouts get a
        /// row-coloured backdrop. Compact places a 14 px icon 18 px from the right edge, with text
        /// starting at 4. The others place a 20 px icon at x 8, with text starting at 34. The
        /// prefixed layout never creates an icon.
        /// </summary>
        private static Amount CreateAmount(Transform parent, long amount, Rect rect, AmountLayout layout,
            string iconPrefab = null, string prefix = null, Font font = null)
        {
            Transform root = NativeUI.CreatePanel(parent, rect).transform;
            bool compact = layout == AmountLayout.Compact;
            bool hasPrefix = layout == AmountLayout.CenteredPrefix;
            if (!compact)
            {
                NativeUI.CreateImage(root, NativeRowColor, new Rect(0f, 0f, rect.width, rect.height));
            }
            float iconSize = compact ? 14f : 20f;
            float iconX = compact ? rect.width - 18f : 8f;
            float textX = compact ? 4f : 34f;
            float width = compact ? rect.width - 26f : rect.width - textX - 6f;
            Image icon = hasPrefix ? null : CreateItemIcon(root, iconPrefab,
                new Rect(iconX, (rect.height - iconSize) / 2f, iconSize, iconSize));
            Text prefixLabel = hasPrefix
                ? NativeUI.CreateText(root, prefix, new Rect(8f, 0f, 50f, rect.height), 18, font, Color.white,
                    TextAnchor.MiddleCenter)
                : null;
            // The label starts with the unsigned N0 text. The Set call at the end re-formats it
            // with the coloured sign and applies the centred layout.
            Text label = NativeUI.CreateText(root, amount.ToString("N0"), new Rect(textX, 0f, width, rect.height),
                hasPrefix ? 18 : 16, font, Color.white, compact ? TextAnchor.MiddleRight : TextAnchor.MiddleCenter);
            if (compact)
            {
                // No icon was found for the prefab, so the number spreads over the full width less
                // 4 px margins.
                if (icon == null)
                    NativeUI.SetRect(label.gameObject, new Rect(4f, 0f, rect.width - 8f, rect.height));
                SetTextFont(label, font ?? GUIManager.Instance.AveriaSerifBold);
            }
            Amount control = new Amount
                { Root = root.gameObject, Icon = icon, Label = label, Prefix = prefixLabel, Bounds = rect, Layout = layout };
            // Because _hasAmount is still false, this first Set always formats, applies the dim
            // state and lays out, even for zero.
            control.Set(amount);
            return control;
        }

        public static void SetButtonEnabled(Button button, bool enabled)
            => NativeUI.ApplyButtonEnabled(button, enabled, false);

        /// <summary>
        /// Every caption graphic on the button is updated, whether legacy Text or TextMeshPro. A
        /// null caption becomes an empty string.
        /// </summary>
        public static void SetButtonText(Button button, string caption)
        {
            if (button == null) return;
            foreach (Graphic graphic in NativeUI.ButtonCaptions(button))
            {
                if (graphic is Text text) text.text = caption ?? "";
                else if (graphic is TMP_Text tmp) tmp.text = caption ?? "";
            }
        }

        /// <summary>
        /// Only legacy Text captions take the font, because TextMeshPro uses different font assets.
        /// A null font resolves to the bold serif font.
        /// </summary>
        public static void SetButtonFont(Button button, Font font)
        {
            if (button == null) return;
            foreach (Graphic graphic in NativeUI.ButtonCaptions(button))
            {
                if (graphic is Text text)
                    SetTextFont(text, font ?? GUIManager.Instance.AveriaSerifBold);
            }
        }

        /// <summary>
        /// Same as a normal button but with the repeat flag set, which CreateButtonCore receives
        /// for held-down presses.
        /// </summary>
        public static Button CreateRepeatButton(Transform parent, Action onClick,
            string caption, Rect rect, bool enabled = true, Font font = null)
            => NativeUI.CreateButtonCore(parent, onClick, caption, rect, enabled, true, NativeUI.ButtonKind.Normal, font: font);

        public static Button CreatePrimaryButton(Transform parent, Action onClick,
            string caption, Rect rect, bool enabled = true, bool pulseCaption = false, Font font = null)
            => NativeUI.CreateButtonCore(parent, onClick, caption, rect, enabled, false,
                NativeUI.ButtonKind.Primary, pulseCaption, font);

        /// <summary>
        /// Plus and minus steppers repeat by default, so holding them keeps stepping.
        /// </summary>
        public static Button CreateIncrementButton(Transform parent, Action onClick, Rect rect, bool enabled = true, bool repeat = true)
            => NativeUI.CreateButtonCore(parent, onClick, "+", rect, enabled, repeat, NativeUI.ButtonKind.Increase);

        public static Button CreateDecrementButton(Transform parent, Action onClick, Rect rect, bool enabled = true, bool repeat = true)
            => NativeUI.CreateButtonCore(parent, onClick, "−", rect, enabled, repeat, NativeUI.ButtonKind.Decrease);

        public static Button CreateResetButton(Transform parent, Action onClick, Rect rect, bool enabled = true)
            => CreateResetButton(parent, onClick, rect, enabled, false);

        public static Button CreateRefreshButton(Transform parent, Action onClick, Rect rect, bool enabled = true)
            => CreateResetButton(parent, onClick, rect, enabled, true);

        /// <summary>
        /// Uses the native "refresh_icon" sprite when it can be found. In that case the caption is
        /// empty and a tinted icon is centred on the button. Otherwise the caption shows "↻" for
        /// refresh or the word "Reset". The hover label always shows the word.
        /// </summary>
        private static Button CreateResetButton(Transform parent, Action onClick, Rect rect, bool enabled, bool refresh)
        {
            Sprite icon = NativeSprite("refresh_icon", ref _refreshSprite);
            string label = refresh ? "Refresh" : "Reset";
            string fallback = refresh ? "↻" : label;
            Button button = NativeUI.CreateButton(parent, onClick, icon == null ? fallback : "", rect, enabled);
            if (button != null && icon != null)
            {
                // The icon is at most 8 px and shrinks with small buttons. For example, a 32 × 32
                // button gives min(8, 32 − 20) = 8, and a 24 px button gives 4.
                float size = Mathf.Min(8f, Mathf.Min(rect.width, rect.height) - 20f);
                NativeUI.CreateImage(button.transform, icon,
                    new Rect((rect.width - size) / 2f, (rect.height - size) / 2f, size, size)).color = NativeResetTint;
            }
            if (button != null) NativeUI.NativeHoverLabel(button, rect, label);
            return button;
        }

        public static Color NativeActiveMarkerColor => NativeHeadingColor;

        /// <summary>
        /// Inactive markers start from a muted heading colour (heading moved 22% toward the track
        /// colour) and then sit 35% of the way from the track colour to that muted tone. They read
        /// as dim amber rather than grey.
        /// </summary>
        public static Color NativeInactiveMarkerColor =>
            Color.Lerp(NativeProgressTrack, Color.Lerp(NativeHeadingColor, NativeProgressTrack,
                NativeMutedMarkerBlend), 0.35f);

        /// <summary>
        /// The marker ignores raycasts, so clicks and hovers pass through to whatever it decorates.
        /// </summary>
        public static NativeMarkerGraphic CreateMarker(Transform parent, Color color, Rect rect, bool outlined = true)
        {
            NativeMarkerGraphic image = NativeUI.CreatePanel(parent, rect).AddComponent<NativeMarkerGraphic>();
            image.Track = NativeProgressTrack;
            image.Set(color);
            image.SetOutlined(outlined);
            image.raycastTarget = false;
            return image;
        }

        /// <summary>
        /// One numbered step in a progress row; Step is compared with the current step to choose
        /// its look.
        /// </summary>
        public sealed class StepMarker
        {
            public GameObject Root;
            public NativeMarkerGraphic Marker;
            public int Step;
            public bool HighlightNext;

            /// <summary>
            /// Earlier steps use the muted heading colour, the current step full heading colour and
            /// later steps the inactive colour. For example, with current 3: step 2 is muted, step
            /// 3 is bright and outlined, and step 4 is inactive, outlined too when HighlightNext is
            /// set.
            /// </summary>
            public void Set(int current)
            {
                Color colour = UI.NativeInactiveMarkerColor;
                if (Step == current) colour = UI.NativeActiveMarkerColor;
                else if (Step < current) colour = Color.Lerp(UI.NativeHeadingColor, UI.NativeProgressTrack, NativeMutedMarkerBlend);
                Marker.Set(colour);
                Marker.SetOutlined(Step == current || (HighlightNext && Step == current + 1));
            }
        }

        /// <summary>
        /// The root's near-transparent Image gives the marker a hit area, so hover tooltips work
        /// even though the marker graphic ignores raycasts.
        /// </summary>
        public static StepMarker CreateMarker(Transform parent, int step, int current, Rect rect,
            bool highlightNext = false)
        {
            GameObject root = NativeUI.CreatePanel(parent, rect);
            root.AddComponent<Image>().color = NativeHitArea;
            StepMarker control = new StepMarker
            {
                Root = root,
                Step = step,
                HighlightNext = highlightNext,
                Marker = CreateMarker(root.transform, NativeInactiveMarkerColor, new Rect(0f, 0f,
                    rect.width, rect.height))
            };
            control.Set(current);
            return control;
        }

        /// <summary>
        /// Steps are numbered from 1 and laid out left to right at origin.x + index × pitch. step
        /// is copied inside the loop so each tooltip callback captures its own number rather than
        /// the shared loop variable.
        /// </summary>
        public static StepMarker[] CreateMarkerGroup(Transform parent, int count, int current,
            Vector2 origin, float pitch, Text hint, Func<int, string> label, bool highlightNext = false)
        {
            var markers = new StepMarker[count];
            for (int index = 0; index < count; index++)
            {
                int step = index + 1;
                StepMarker marker = CreateMarker(parent, step, current,
                    new Rect(origin.x + index * pitch, origin.y, NativeMarkerSize, NativeMarkerSize), highlightNext);
                if (label != null)
                    NativeMarkerTooltip(marker.Root, hint, () => label(step));
                markers[index] = marker;
            }
            return markers;
        }

        /// <summary>
        /// First tries a native tooltip with text evaluated once. If NativeUI.CreateTooltip returns
        /// null, it falls back to a shared hint Text. That fallback re-evaluates text on each
        /// pointer enter and clears it on exit, and a null hint makes it do nothing.
        /// </summary>
        public static void NativeMarkerTooltip(GameObject marker, Text hint, Func<string> text)
        {
            if (NativeUI.CreateTooltip(marker, text()) != null) return;
            var trigger = marker.AddComponent<EventTrigger>();
            var enter = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
            enter.callback.AddListener(_ => { if (hint != null) hint.text = text(); });
            trigger.triggers.Add(enter);
            var exit = new EventTrigger.Entry { eventID = EventTriggerType.PointerExit };
            exit.callback.AddListener(_ => { if (hint != null) hint.text = ""; });
            trigger.triggers.Add(exit);
        }

        /// <summary>
        /// Root is the full-screen shade when one was requested, otherwise the wood panel. Content
        /// is always the panel, so children go inside the frame; destroying Root removes
        /// everything.
        /// </summary>
        public sealed class Dialog
        {
            public GameObject Root;
            public Transform Content;
            public Text Title;

            public void SetTitle(string title) { Title.text = title; }

            public void SetTitleFont(Font font)
            {
                SetTextFont(Title, font ?? NativeUI.NativeHeadingFont());
            }
        }

        public static Dialog CreateDialog(Transform parent, string title, Rect rect, Rect? shade = null,
            bool leftAlignedTitle = false, Font font = null)
            => CreateDialog(parent, title, rect, shade, leftAlignedTitle, font, 0.44f);

        /// <summary>
        /// With a shade, the shade panel becomes the parent and rect is shifted into its local
        /// space. For example, a shade at (−100, −50) moves a rect at (200, 100) to (300, 150). A
        /// centred title spans the width minus 40 and gets a divider under it. A left-aligned title
        /// stops 260 px short of the right edge and has no divider.
        /// </summary>
        public static Dialog CreateDialog(Transform parent, string title, Rect rect, Rect? shade,
            bool leftAlignedTitle, Font font, float backgroundOpacity)
        {
            GameObject modal = null;
            if (shade.HasValue)
            {
                Rect bounds = shade.Value;
                modal = NativeUI.CreatePanel(parent, bounds);
                Graphic backdrop = modal.AddComponent<Image>();
                backdrop.color = NativeModalShade;
                backdrop.raycastTarget = true;
                parent = modal.transform;
                rect.x -= bounds.x;
                rect.y -= bounds.y;
            }
            GameObject panel = GUIManager.Instance.CreateWoodpanel(parent, new Vector2(0.5f, 0.5f),
                new Vector2(0.5f, 0.5f), Vector2.zero, rect.width, rect.height, false);
            panel.name = "UI_Dialog";
            NativeUI.SetRect(panel, rect);
            NativeUI.CreateWindowBackground(panel.transform, rect.width, rect.height, backgroundOpacity);
            Text heading = NativeUI.CreateText(panel.transform, title, new Rect(20f, 9f,
                rect.width - (leftAlignedTitle ? 280f : 40f), 49f), 25,
                font ?? NativeUI.NativeHeadingFont(), NativeHeadingColor,
                leftAlignedTitle ? TextAnchor.MiddleLeft : TextAnchor.MiddleCenter);
            if (!leftAlignedTitle) NativeUI.AddDivider(panel.transform, 22f, 53f, rect.width - 44f);
            return new Dialog { Root = modal != null ? modal : panel, Content = panel.transform, Title = heading };
        }

        public static Transform CreateWindowDialog(Transform root, string title, Rect rect, bool shaded,
            bool leftAlignedTitle = false)
            => CreateWindowDialog(root, title, rect, shaded, leftAlignedTitle, 0.44f);

        /// <summary>
        /// Builds the dialog vertically centred in the window's parent, with a full-parent shade
        /// when shaded is set. Only the content transform is returned.
        /// </summary>
        public static Transform CreateWindowDialog(Transform root, string title, Rect rect, bool shaded,
            bool leftAlignedTitle, float backgroundOpacity)
        {
            rect = WindowDialogBounds(root, rect);
            Rect? shade = shaded ? WindowDialogShade(root) : null;
            return CreateDialog(root, title, rect, shade, leftAlignedTitle, null, backgroundOpacity).Content;
        }

        /// <summary>
        /// One line of a confirmation list. Key identifies the row across Set calls. Metadata
        /// entries become label/value rows, the rest become item rows with an optional prefab icon
        /// or explicit sprite.
        /// </summary>
        public readonly struct ConfirmationEntry
        {
            public readonly string Key;
            public readonly string Label;
            public readonly string Value;
            public readonly string Prefab;
            public readonly string Tooltip;
            public readonly Sprite Icon;
            public readonly bool Metadata;

            public ConfirmationEntry(string key, string label, string value, string prefab = null,
                string tooltip = null, Sprite icon = null, bool metadata = false)
            {
                Key = key;
                Label = label;
                Value = value;
                Prefab = prefab;
                Tooltip = tooltip;
                Icon = icon;
                Metadata = metadata;
            }
        }

        /// <summary>
        /// Scrollable confirmation dialog whose height follows its entry count up to a maximum. It
        /// can be refreshed later with new entries without rebuilding the window.
        /// </summary>
        public sealed class ListDialog
        {
            public readonly Transform Root;
            public readonly string Title;
            public readonly Button Confirm;
            public readonly Transform Content;
            private readonly ScrollView _scroll;
            private readonly Button _cancel;
            private readonly Text _warning;
            private readonly float _width;
            private readonly float _minimumListHeight;
            private readonly float _maximumListHeight;
            private readonly float _warningHeight;
            private readonly float _rowPitch;
            private readonly float _listTop;
            /// <summary>
            /// Rows keyed by entry Key with ordinal comparison. Each tuple holds either an ItemRow
            /// or a ValueRow, never both, Root is the object to destroy and Label the label the
            /// row was built with.
            /// </summary>
            private readonly Dictionary<string, (GameObject Root, ItemRow Item, ValueRow Value, string Label)> _rows =
                new Dictionary<string, (GameObject, ItemRow, ValueRow, string)>(StringComparer.Ordinal);
            public Transform Rows => _scroll.content;

            /// <summary>
            /// Builds the frame for the entry count with the confirmation defaults, then fills the
            /// rows through Set.
            /// </summary>
            public ListDialog(Transform root, string title, IReadOnlyList<ConfirmationEntry> entries,
                IDictionary<string, float> positions, bool shaded, Action cancel, Action execute,
                bool enabled, string scrollId = null, string confirmLabel = "Confirm",
                float width = ConfirmationWidth, float minimumListHeight = 68f, float maximumListHeight = 450f,
                string warning = null)
                : this(root, title, entries.Count, positions, shaded, cancel, execute, enabled,
                    scrollId, confirmLabel, width, minimumListHeight, maximumListHeight,
                    ConfirmationRowPitch, ListDialogTop, false, warning, ConfirmationRowPitch)
            {
                Set(entries, enabled);
            }

            /// <summary>
            /// Builds the window dialog, scroll list, optional warning line and action buttons
            /// sized for count rows. Any warning text reserves an extra 36 px above the footer.
            /// </summary>
            public ListDialog(Transform root, string title, int count, IDictionary<string, float> positions,
                bool shaded, Action cancel, Action execute, bool enabled, string scrollId, string confirmLabel,
                float width, float minimumListHeight, float maximumListHeight, float rowPitch, float listTop,
                bool leftAlignedTitle, string warning = null, float wheelStep = 36f)
            {
                Root = root;
                Title = title;
                _rowPitch = rowPitch;
                _listTop = listTop;
                _width = width;
                _minimumListHeight = minimumListHeight;
                _maximumListHeight = maximumListHeight;
                _warningHeight = string.IsNullOrEmpty(warning) ? 0f : 36f;
                (float wantedHeight, float listHeight, float dialogHeight) = Measure(count);
                Content = CreateWindowDialog(root, title, ConfirmationBounds(root, width, dialogHeight),
                    shaded, leftAlignedTitle);
                _scroll = UI.CreateScrollView(Content, ListBounds(listHeight), wantedHeight,
                    false, wheelStep, 6f, positions: positions, id: scrollId ?? "accounting_" + title);
                if (_warningHeight > 0f)
                    _warning = NativeUI.CreateText(Content, warning,
                        WarningBounds(dialogHeight), 16, null, NativeSecondaryText, TextAnchor.MiddleCenter);
                // Without a cancel action only a single centred "Okay" button runs execute, and
                // _cancel stays null.
                if (cancel == null)
                    Confirm = UI.CreateDialogAction(Content, execute, "Okay", width, dialogHeight);
                else
                    Confirm = UI.CreateDialogActions(Content, cancel, execute,
                        confirmLabel, width, dialogHeight, out _cancel, enabled);
                UI.SetButtonEnabled(Confirm, enabled);
            }

            /// <summary>
            /// wanted = count × pitch + 4, and the list height is wanted clamped to the minimum and
            /// maximum. The dialog adds listTop, the warning and the footer. For example, 3 rows
            /// give wanted 112, list 112, dialog 68.5 + 112 + 81 = 261.5. 20 rows want 724 but the
            /// list stops at 450 and scrolls.
            /// </summary>
            private (float Wanted, float List, float Dialog) Measure(int count)
            {
                float wanted = count * _rowPitch + 4f;
                float listHeight = Mathf.Clamp(wanted, _minimumListHeight, _maximumListHeight);
                return (wanted, listHeight, _listTop + listHeight + _warningHeight + NativeDialogFooterHeight);
            }

            private Rect ListBounds(float height)
            {
                return new Rect(ConfirmationSidePadding, _listTop, _width - 2f * ConfirmationSidePadding, height);
            }

            /// <summary>
            /// Places the warning 4 px below the list, just above the footer. For example, with 3
            /// rows and a warning, the dialog is 297.5 high. The warning's top is then 297.5 − 81 −
            /// 36 + 4 = 184.5, while the list ends at 180.5.
            /// </summary>
            private Rect WarningBounds(float height)
            {
                return new Rect(ConfirmationSidePadding, height - NativeDialogFooterHeight - _warningHeight + 4f,
                    _width - 2f * ConfirmationSidePadding, 32f);
            }

            /// <summary>
            /// 390 − 40 − 18 = 332, the confirmation row width. The 18 px keeps rows clear of the 9
            /// px scrollbar.
            /// </summary>
            private float RowWidth => _width - 2f * ConfirmationSidePadding - 18f;

            /// <summary>
            /// Resizes the dialog, list and warning for the new count, then reconciles rows by key.
            /// Finally it moves the buttons, since their y depends on the dialog height. A row's
            /// kind is chosen only when its key first appears; later updates branch on which kind
            /// the stored row holds.
            /// </summary>
            public void Set(IReadOnlyList<ConfirmationEntry> entries, bool enabled)
            {
                (float wanted, float listHeight, float dialogHeight) = Measure(entries.Count);
                UI.ResizeWindowDialog(Root, Content, ConfirmationBounds(Root, _width, dialogHeight));
                UI.ResizeScroll(_scroll, ListBounds(listHeight), wanted);
                if (_warning != null) NativeUI.SetRect(_warning.gameObject, WarningBounds(dialogHeight));
                UI.ReconcileRows(_rows, entries, entry => entry.Key,
                    (entry, index) =>
                    {
                        if (entry.Metadata)
                        {
                            ValueRow valueRow = UI.CreateValueRowHandle(_scroll.content, entry.Label,
                                entry.Value, ConfirmationRowRect(index, RowWidth), size: 17, tooltip: entry.Tooltip);
                            return (valueRow.Root, null, valueRow, entry.Label);
                        }
                        ItemRow item = UI.CreateConfirmationRow(_scroll.content, index, entry.Prefab,
                            entry.Label, entry.Value, entry.Icon, RowWidth);
                        return (item.Root, item, null, entry.Label);
                    },
                    (row, entry, index) =>
                    {
                        Rect bounds = ConfirmationRowRect(index, RowWidth);
                        if (row.Value != null)
                        {
                            row.Value.Set(entry.Value, bounds, 17, entry.Tooltip);
                            return;
                        }
                        // Item rows are moved to their new index slot, and only the quantity is
                        // refreshed; icons stay as created. A changed label rebuilds the row, so
                        // FitText fits the new name.
                        NativeUI.SetRect(row.Root, bounds);
                        row.Item.SetQuantity(entry.Value);
                    },
                    row => row.Root, (row, entry) => row.Item == null || row.Label == entry.Label);
                if (_cancel != null) NativeUI.SetRect(_cancel.gameObject,
                    UI.DialogActionBounds(_width, dialogHeight, false));
                // With no cancel button the confirm button takes the single centred 240 px slot.
                NativeUI.SetRect(Confirm.gameObject, UI.DialogActionBounds(_width, dialogHeight, true, _cancel == null));
                UI.SetButtonEnabled(Confirm, enabled);
            }
        }

        /// <summary>
        /// Clickable column header. The caption and sort triangle share one colour that marks the
        /// active sort column, and the triangle flips for the direction.
        /// </summary>
        public sealed class Header
        {
            public Button Button;
            public Text Heading;
            public NativeSortTriangle Triangle;

            public GameObject Root => Button.gameObject;

            public void SetSelected(bool selected)
            {
                Color colour = selected ? UI.NativeHeadingColor : Color.white;
                Heading.color = colour;
                Triangle.color = colour;
            }

            public void SetAscending(bool ascending)
            {
                Triangle.Ascending = ascending;
                // The triangle draws its own mesh, so a changed direction needs a vertex rebuild
                // to show.
                Triangle.SetVerticesDirty();
            }

            public void SetFont(Font font)
            {
                SetTextFont(Heading, font);
                LayoutCaption();
            }

            /// <summary>
            /// The heading is first given the maximum width so its preferredWidth is measured
            /// against it. The caption and the 8 px triangle, with a 4 px gap between them, are
            /// then centred. For example, a 120 px header with a 50 px caption: width 52, caption
            /// starts at (120 − 52 − 12) / 2 = 28, and the triangle sits at 84.
            /// </summary>
            public void LayoutCaption()
            {
                Rect bounds = ((RectTransform)Root.transform).rect;
                float maximumWidth = Mathf.Max(1f, bounds.width - 14f);
                NativeUI.SetRect(Heading.gameObject, new Rect(0f, 0f, maximumWidth, bounds.height));
                float width = Mathf.Min(maximumWidth, Heading.preferredWidth + 2f);
                float captionX = (bounds.width - width - 12f) / 2f;
                NativeUI.SetRect(Heading.gameObject, new Rect(captionX, 0f, width, bounds.height));
                NativeUI.SetRect(Triangle.gameObject, new Rect(captionX + width + 4f,
                    (bounds.height - 6f) / 2f, 8f, 6f));
            }

            public void SetEnabled(bool enabled) => Button.interactable = enabled;

            public void Set(bool selected, bool ascending)
            {
                SetSelected(selected);
                SetAscending(ascending);
            }
        }

        public sealed class Notification
        {
            public GameObject Root;
            public Text Title;
            public Text Detail;

            /// <summary>
            /// Both setters only assign when the text actually differs.
            /// </summary>
            public void SetTitle(string title) { if (Title.text != title) Title.text = title; }
            public void SetText(string detail) { if (Detail.text != detail) Detail.text = detail; }
            public void SetTitleFont(Font font)
            {
                SetTextFont(Title, font ?? NativeUI.NativeHeadingFont());
            }
            public void SetDetailFont(Font font) { SetTextFont(Detail, font); }
        }

        /// <summary>
        /// Single centred 240 px primary button in the dialog footer.
        /// </summary>
        public static Button CreateDialogAction(Transform content, Action action, string label,
            float width, float height, Font font = null)
            => CreatePrimaryButton(content, action, label, DialogActionBounds(width, height, true, true),
                font: font);

        public static Button CreateDialogActions(Transform content, Action cancel, Action execute,
            string confirm, float width, float height, bool enabled = true, Font font = null)
            => CreateDialogActions(content, cancel, execute, confirm, width, height, out _, enabled, font);

        /// <summary>
        /// Cancel goes in the left slot and the primary action in the right. Only the primary
        /// button receives the enabled flag, so Cancel is always clickable.
        /// </summary>
        private static Button CreateDialogActions(Transform content, Action cancel, Action execute,
            string confirm, float width, float height, out Button cancelButton, bool enabled = true, Font font = null)
        {
            cancelButton = NativeUI.CreateButton(content, cancel, "Cancel",
                DialogActionBounds(width, height, false), font: font);
            return CreatePrimaryButton(content, execute, confirm, DialogActionBounds(width, height, true),
                enabled, font: font);
        }

        /// <summary>
        /// The near-transparent Image is the click target, so the whole header area sorts. onSort
        /// may be null.
        /// </summary>
        public static Header CreateHeader(Transform parent, Action onSort, string label, Rect rect,
            bool enabled = true, bool selected = false, bool ascending = false, Font font = null)
        {
            GameObject root = NativeUI.CreatePanel(parent, rect);
            Image target = root.AddComponent<Image>();
            target.color = NativeHitArea;
            Button button = root.AddComponent<Button>();
            button.targetGraphic = target;
            button.interactable = enabled;
            button.onClick.AddListener(() => onSort?.Invoke());
            Text heading = NativeUI.CreateText(root.transform, label, new Rect(0f, 0f, Mathf.Max(1f, rect.width - 14f),
                rect.height), 16, font, Color.white, TextAnchor.MiddleCenter);
            NativeSortTriangle triangle = NativeUI.CreatePanel(root.transform,
                new Rect(0f, 0f, 8f, 6f)).AddComponent<NativeSortTriangle>();
            triangle.raycastTarget = false;
            Header control = new Header { Button = button, Heading = heading, Triangle = triangle };
            control.LayoutCaption();
            control.Set(selected, ascending);
            return control;
        }


        /// <summary>
        /// Returns null when the item database is not ready, the name is empty, the prefab or its
        /// ItemDrop is missing, or it has no icon. Callers lay out around a missing icon.
        /// </summary>
        public static Image CreateItemIcon(Transform parent, string prefabName, Rect rect)
        {
            if (ObjectDB.instance == null || string.IsNullOrEmpty(prefabName)) return null;
            GameObject prefab = ObjectDB.instance.GetItemPrefab(prefabName);
            ItemDrop item = prefab == null ? null : prefab.GetComponent<ItemDrop>();
            Sprite icon = item?.m_itemData?.GetIcon();
            return icon == null ? null : NativeUI.CreateImage(parent, icon, rect);
        }

        /// <summary>
        /// The button's own graphic is hidden and its transitions and keyboard navigation are
        /// turned off. A circular marker becomes the target graphic and takes raycasts.
        /// NativeInfoButtonVisual receives the face and the "i" caption, and a hover label is
        /// attached only when tooltip text is given.
        /// </summary>
        public static Button CreateInfoButton(Transform parent, string tooltip, Rect rect)
        {
            Button button = NativeUI.CreateButton(parent, null, "", rect);
            if (button == null) return null;

            Graphic normal = button.targetGraphic;
            if (normal != null) normal.enabled = false;
            button.transition = Selectable.Transition.None;
            Navigation navigation = button.navigation;
            navigation.mode = Navigation.Mode.None;
            button.navigation = navigation;
            NativeMarkerGraphic circle = CreateMarker(button.transform, NativeInactiveMarkerColor,
                new Rect(0f, 0f, rect.width, rect.height));
            circle.Track = Color.Lerp(NativeProgressTrack, NativeInactiveMarkerColor, NativeMutedMarkerBlend);
            circle.FaceInner = Color.Lerp(NativeInactiveMarkerColor, Color.white, 0.14f);
            circle.FaceOuter = Color.Lerp(NativeInactiveMarkerColor, NativeProgressTrack, 0.15f);
            circle.raycastTarget = true;
            button.targetGraphic = circle;

            Text label = NativeUI.CreateText(button.transform, "i", new Rect(0f, 0f, rect.width, rect.height),
                15, null, NativeButtonText, TextAnchor.MiddleCenter);
            label.fontStyle = FontStyle.Bold;
            label.raycastTarget = false;

            NativeInfoButtonVisual visuals = button.gameObject.AddComponent<NativeInfoButtonVisual>();
            visuals.Face = circle;
            visuals.Caption = label;

            if (!string.IsNullOrEmpty(tooltip)) NativeUI.NativeHoverLabel(button, rect, tooltip);
            return button;
        }

        /// <summary>
        /// Creates Jotunn's input field anchored top-left, then copies the parent's layer to every
        /// descendant so the field renders on the same layer as the window. The starting value is
        /// set without notification and the listener is added afterwards, so onChanged never fires
        /// for the initial text.
        /// </summary>
        public static InputField CreateInputField(Transform parent, Action<string> onChanged, string value,
            Rect rect, Rect? textRect = null, int fontSize = 16, TextAnchor alignment = TextAnchor.MiddleLeft,
            InputField.ContentType contentType = InputField.ContentType.Standard, Font font = null,
            string placeholderText = "")
        {
            GameObject created = GUIManager.Instance.CreateInputField(parent,
                new Vector2(0f, 1f), new Vector2(0f, 1f), Vector2.zero, contentType,
                placeholderText, fontSize, rect.width, rect.height);
            NativeUI.SetRect(created, rect);
            foreach (Transform descendant in created.GetComponentsInChildren<Transform>(true))
                descendant.gameObject.layer = parent.gameObject.layer;
            InputField field = created.GetComponent<InputField>();
            field.customCaretColor = true;
            field.caretColor = Color.white;
            field.caretWidth = 2;
            field.selectionColor = NativeWithAlpha(NativeHeadingColor, 0.32f);
            if (field.targetGraphic is Image backdrop)
            {
                Sprite highlighted = GUIManager.Instance.GetSprite("text_field_highlight");
                Sprite disabled = GUIManager.Instance.GetSprite("text_field_disabled");
                // Native highlight and disabled sprites are swapped in only when both exist and
                // the backdrop already uses a sprite. Otherwise the field keeps its default
                // transition.
                if (backdrop.sprite != null && highlighted != null && disabled != null)
                {
                    SpriteState states = field.spriteState;
                    states.highlightedSprite = highlighted;
                    states.selectedSprite = highlighted;
                    states.pressedSprite = highlighted;
                    states.disabledSprite = disabled;
                    field.spriteState = states;
                    field.transition = Selectable.Transition.SpriteSwap;
                }
            }
            ConfigureNativeInputText(field.textComponent, textRect, fontSize, font, alignment, Color.white);
            if (field.placeholder is Text placeholder)
            {
                ConfigureNativeInputText(placeholder, textRect, fontSize, font, alignment,
                    NativeWithAlpha(NativeSecondaryText, 0.68f));
                placeholder.text = placeholderText;
                placeholder.fontStyle = FontStyle.Italic;
            }
            field.SetTextWithoutNotify(value ?? "");
            if (onChanged != null) field.onValueChanged.AddListener(raw => onChanged(raw));
            return field;
        }

        public static void SetInputFieldFont(InputField field, Font font)
        {
            if (field == null) return;
            SetTextFont(field.textComponent, font);
            if (field.placeholder is Text placeholder) SetTextFont(placeholder, font);
            // Forces the visible label to regenerate with the new font instead of waiting for the
            // next edit.
            field.ForceLabelUpdate();
        }

        /// <summary>
        /// Disabling greys the typed text and the placeholder as well as blocking input, so the
        /// field reads as inactive.
        /// </summary>
        public static void SetInputFieldEnabled(InputField field, bool enabled)
        {
            if (field == null) return;
            field.interactable = enabled;
            if (field.textComponent != null)
                field.textComponent.color = enabled ? Color.white : NativeDisabledText;
            if (field.placeholder is Text placeholder)
                placeholder.color = enabled ? NativeWithAlpha(NativeSecondaryText, 0.68f)
                    : NativeWithAlpha(NativeDisabledText, 0.65f);
        }

        /// <summary>
        /// With an explicit rect the text is moved into it. Without one, best-fit is switched off
        /// after ConfigureTextLayout so the size stays fixed. Rich text is off so characters like
        /// "&lt;" that a player types show literally.
        /// </summary>
        private static void ConfigureNativeInputText(Text text, Rect? rect, int size, Font font,
            TextAnchor alignment, Color color)
        {
            if (rect.HasValue) NativeUI.SetRect(text.gameObject, rect.Value);
            SetTextFont(text, font);
            text.fontSize = size;
            NativeUI.ConfigureTextLayout(text, size, alignment);
            if (!rect.HasValue) text.resizeTextForBestFit = false;
            text.color = color;
            text.supportRichText = false;
        }

        /// <summary>
        /// Wood panel 560 × 90 anchored at 86% of the parent's height, with a 35 px title line from
        /// y 9 and a 33 px detail line from y 44.
        /// </summary>
        public static Notification CreateNotification(Transform parent, string title, string detail,
            Font titleFont = null, Font detailFont = null)
        {
            GameObject root = GUIManager.Instance.CreateWoodpanel(parent,
                new Vector2(0.5f, 0.86f), new Vector2(0.5f, 0.86f), Vector2.zero, 560f, 90f, false);
            root.name = "UI_Notification";

            return new Notification
            {
                Root = root,
                Title = NativeUI.CreateText(root.transform, title, new Rect(12f, 9f, 536f, 35f), 23,
                    titleFont ?? NativeUI.NativeHeadingFont(), NativeHeadingColor, TextAnchor.MiddleLeft),
                Detail = NativeUI.CreateText(root.transform, detail, new Rect(12f, 44f, 536f, 33f), 16,
                    detailFont, alignment: TextAnchor.MiddleLeft)
            };
        }

        /// <summary>
        /// When the native "panel_border_128" sprite has nine-slice borders, the panel gets two
        /// sliced frames without a centre: a full-opacity one and a 65% copy stretched over the
        /// same area. Otherwise four gold strips are anchored along the edges.
        /// </summary>
        public static GameObject CreateOutlinedPanel(Transform parent, Rect rect)
        {
            GameObject panel = NativeUI.CreatePanel(parent, rect);
            Sprite border = GUIManager.Instance.GetSprite("panel_border_128");
            if (border != null && border.border.sqrMagnitude > 0f)
            {
                Image frame = panel.AddComponent<Image>();
                frame.sprite = border;
                frame.type = Image.Type.Sliced;
                frame.fillCenter = false;
                frame.color = Color.white;
                frame.raycastTarget = false;

                Image glow = NativeUI.CreatePanel(panel.transform,
                    new Rect(0f, 0f, rect.width, rect.height)).AddComponent<Image>();
                glow.sprite = border;
                glow.type = Image.Type.Sliced;
                glow.fillCenter = false;
                glow.color = NativeWithAlpha(Color.white, 0.65f);
                glow.raycastTarget = false;
                StretchOutline(glow.rectTransform, Vector2.zero, Vector2.one,
                    Vector2.zero, Vector2.zero);
                return panel;
            }

            // Fallback strips: the top one is anchored to the top edge, 1.5 px high, and the
            // bottom one to the bottom edge. The left and right strips fill the height between
            // them, so the corners are not drawn twice.
            Color colour = NativeGoldBorder;
            StretchOutline(NativeUI.CreateImage(panel.transform, colour, new Rect()).rectTransform,
                new Vector2(0f, 1f), Vector2.one, new Vector2(0f, -NativeBorderWidth), Vector2.zero);
            StretchOutline(NativeUI.CreateImage(panel.transform, colour, new Rect()).rectTransform,
                Vector2.zero, new Vector2(1f, 0f), Vector2.zero, new Vector2(0f, NativeBorderWidth));
            StretchOutline(NativeUI.CreateImage(panel.transform, colour, new Rect()).rectTransform,
                Vector2.zero, new Vector2(0f, 1f), new Vector2(0f, NativeBorderWidth),
                new Vector2(NativeBorderWidth, -NativeBorderWidth));
            StretchOutline(NativeUI.CreateImage(panel.transform, colour, new Rect()).rectTransform,
                new Vector2(1f, 0f), Vector2.one, new Vector2(-NativeBorderWidth, NativeBorderWidth),
                new Vector2(0f, -NativeBorderWidth));
            return panel;
        }

        /// <summary>
        /// Sets anchors and offsets together, which makes a strip follow the panel's size instead
        /// of a fixed rect.
        /// </summary>
        private static void StretchOutline(RectTransform rect, Vector2 min, Vector2 max,
            Vector2 offsetMin, Vector2 offsetMax)
        {
            rect.anchorMin = min;
            rect.anchorMax = max;
            rect.offsetMin = offsetMin;
            rect.offsetMax = offsetMax;
        }

        /// <summary>
        /// A disabled, non-interactive native button supplies the frame art, with raycasts and
        /// tinting off. The inner track is inset 6 px, rounded with radius 4 and acts as a mask.
        /// The fill is an amber copy of the frame sprite when recolouring works, otherwise a flat
        /// 40% amber rectangle. The track's RectTransform becomes Fill, so progress changes its
        /// width.
        /// </summary>
        public static ProgressBar CreateProgressBar(Transform parent, float ratio, Rect rect, string caption = "",
            Font font = null)
        {
            GameObject root = NativeUI.CreatePanel(parent, rect);
            root.name = "UI_ProgressBar";
            parent = root.transform;
            rect = new Rect(0f, 0f, rect.width, rect.height);
            Button bar = NativeUI.CreateButton(parent, null, "", rect);
            Image border = bar == null ? null : bar.targetGraphic as Image;
            if (bar != null)
            {
                bar.transition = Selectable.Transition.None;
                bar.interactable = false;
                foreach (Graphic graphic in bar.GetComponentsInChildren<Graphic>(true))
                    graphic.raycastTarget = false;
                if (bar.targetGraphic != null)
                    bar.targetGraphic.canvasRenderer.SetColor(Color.white);
            }

            float width = Mathf.Max(0f, rect.width - 12f);
            float height = Mathf.Max(0f, rect.height - 12f);
            NativeRoundedSurface track = CreateRoundedSurface(parent, Color.white,
                new Rect(rect.x + 6f, rect.y + 6f, width, height));
            track.SetRadius(4f);
            track.gameObject.AddComponent<Mask>().showMaskGraphic = false;
            Sprite amber = border == null ? null : NativeProgressSprite(border.overrideSprite ?? border.sprite, false);
            if (amber != null)
            {
                Image fill = NativeUI.CreatePanel(track.transform,
                    new Rect(-6f, -6f, rect.width, rect.height)).AddComponent<Image>();
                fill.sprite = amber;
                fill.type = border.type;
                fill.fillCenter = border.fillCenter;
                fill.preserveAspect = border.preserveAspect;
                fill.pixelsPerUnitMultiplier = border.pixelsPerUnitMultiplier;
                fill.color = Color.white;
                fill.raycastTarget = false;
            }
            else NativeUI.CreateImage(track.transform, NativeWithAlpha(NativeProgressColor, NativeProgressOpacity),
                new Rect(0f, 0f, width, height));

            // Width is the inner track width, rect.width − 12, the width shown at ratio 1.
            var control = new ProgressBar
            {
                Root = root,
                Width = width,
                Fill = track.transform.GetComponent<RectTransform>(),
                Caption = NativeUI.CreateText(parent, "", rect, 17, font,
                    Color.white, TextAnchor.MiddleCenter)
            };
            control.Set(ratio, caption);
            return control;
        }

        public sealed class ProgressBar
        {
            public GameObject Root;
            public RectTransform Fill;
            public Text Caption;
            public float Width;

            /// <summary>
            /// The fill width is Width × clamp01(ratio); for example, Width 188 and ratio 0.5 give
            /// 94. At zero width the fill object is deactivated.
            /// </summary>
            public void Set(float ratio)
            {
                if (Fill != null)
                {
                    float width = Width * Mathf.Clamp01(ratio);
                    if (Fill.sizeDelta.x != width)
                        Fill.sizeDelta = new Vector2(width, Fill.sizeDelta.y);
                    if (Fill.gameObject.activeSelf != width > 0f)
                        Fill.gameObject.SetActive(width > 0f);
                }
            }

            public void SetCompletion(float ratio, bool complete, Button action, bool enabled)
            {
                SetCompletion(ratio, complete, action, enabled, false);
            }

            /// <summary>
            /// Shows the action button instead of the bar once complete. With
            /// showProgressWhenBlocked set, a complete but disabled action keeps the bar visible.
            /// The percentage is floored and capped at 99 until complete, so ratio 0.996 shows "99%
            /// Complete" and only completion shows 100.
            /// </summary>
            public void SetCompletion(float ratio, bool complete, Button action, bool enabled,
                bool showProgressWhenBlocked)
            {
                bool showAction = complete && (enabled || !showProgressWhenBlocked);
                action.gameObject.SetActive(showAction);
                Root.SetActive(!showAction);
                SetButtonEnabled(action, enabled && complete);
                int shown = complete ? 100 : Mathf.Min(99, Mathf.FloorToInt(Mathf.Clamp01(ratio) * 100f));
                Set(complete ? 1f : ratio, shown + "% Complete");
            }

            public void SetFont(Font font) => SetTextFont(Caption, font);

            public void SetText(string caption)
            { if (Caption != null && Caption.text != caption) Caption.text = caption; }

            public void Set(float ratio, string caption)
            {
                Set(ratio);
                SetText(caption);
            }
        }

        /// <summary>
        /// Numeric stepper: an integer field between minus and plus buttons. It clamps every value
        /// into its range and can mirror a linked slider.
        /// </summary>
        public sealed class QuantitySelector
        {
            public GameObject Root;
            public InputField Field;
            public Text Stock;
            public Text Slash;
            public Button Minus;
            public Button Plus;
            private int _minimum;
            private int _maximum;
            private int _value;
            /// <summary>
            /// _requestedEnabled holds what the caller asked for. _enabled is the effective state,
            /// which is also false whenever the range holds a single value.
            /// </summary>
            private bool _enabled;
            private bool _requestedEnabled;
            /// <summary>
            /// Set after the first ratio layout. Set re-runs that layout only when the range
            /// changes.
            /// </summary>
            private bool _ratioInitialized;
            public Action<int> Changed;
            public SliderControl LinkedSlider;

            public int Value => _value;

            public void SetSliderRange(int value, int minimum, int maximum, int cap, bool complete)
                => SetSliderRange(value, minimum, maximum, minimum, cap, complete);

            /// <summary>
            /// The stepper is limited to the selectable span and enabled only when the cap exceeds
            /// that span's minimum. The linked slider gets the full range plus the span, so
            /// LinkedSlider must be assigned before this is called.
            /// </summary>
            public void SetSliderRange(int value, int minimum, int maximum, int selectableMinimum,
                int cap, bool complete)
            {
                Set(value, selectableMinimum, cap, cap > selectableMinimum);
                LinkedSlider.SetRange(Value, minimum, maximum, selectableMinimum, cap, complete);
            }

            /// <summary>
            /// The ratio layout depends on measured text widths, so it is redone after a font
            /// change when a stock label exists.
            /// </summary>
            public void SetFont(Font font)
            {
                SetInputFieldFont(Field, font);
                SetTextFont(Stock, font);
                SetTextFont(Slash, font);
                NativeSignedInputDisplay display = Field.GetComponent<NativeSignedInputDisplay>();
                if (display != null) SetTextFont(display.Display, font);
                if (Stock != null) CenterRatio();
            }
            /// <summary>
            /// Value and range changes force the field text, even while the field is focused.
            /// </summary>
            public void Set(int value) => Set(value, _minimum, _maximum, _requestedEnabled, true);

            public void SetRange(int minimum, int maximum) => Set(_value, minimum, maximum, _requestedEnabled, true);

            /// <summary>
            /// Toggling enabled alone does not force the text, so an in-progress entry can survive
            /// unless disabling rewrites it.
            /// </summary>
            public void SetEnabled(bool enabled) => Set(_value, _minimum, _maximum, enabled);

            /// <summary>
            /// The maximum is raised to the minimum if needed, and the value is clamped. The field
            /// text is rewritten when forced, when the field is unfocused, when disabled, or when
            /// its current text parses to a number that more digits cannot bring into the range.
            /// An entry still being typed is left alone. For example, in 0..50, typing "70" is
            /// replaced by "50", while in 5..50 a typed "3" stays so that "35" can follow.
            /// </summary>
            public void Set(int value, int minimum, int maximum, bool enabled, bool forceText = false)
            {
                bool rangeChanged = !_ratioInitialized || _minimum != minimum ||
                    _maximum != Mathf.Max(minimum, maximum);
                _minimum = minimum;
                _maximum = Mathf.Max(minimum, maximum);
                _value = Mathf.Clamp(value, _minimum, _maximum);
                _requestedEnabled = enabled;
                _enabled = enabled && _maximum > _minimum;
                bool entryOutOfReach = int.TryParse(Field.text, out int entered) &&
                    (entered < Math.Min(_minimum, 0) || entered > Math.Max(_maximum, 0));
                if (forceText || !Field.isFocused || entryOutOfReach || !_enabled)
                    Field.SetTextWithoutNotify(_value.ToString());
                Field.interactable = _enabled;
                if (Stock != null)
                {
                    Stock.text = _maximum.ToString("N0");
                    if (rangeChanged) CenterRatio();
                }
                SetButtonEnabled(Minus, _enabled && _value > _minimum);
                SetButtonEnabled(Plus, _enabled && _value < _maximum);
            }

            /// <summary>
            /// Lays out "amount / stock" as one centred group: the amount fits the wider of min and
            /// max, the slash is 10 px wide and the stock fits its text. If the group is wider than
            /// the field less 14 px, widths and font size scale down together, never below 8 pt.
            /// For example, 120 px of content in 86 px gives factor 0.717 and 11 pt text.
            /// </summary>
            private void CenterRatio()
            {
                _ratioInitialized = true;
                float width = ((RectTransform)Field.transform).rect.width;
                float height = ((RectTransform)Field.transform).rect.height;
                Text amount = Field.textComponent;
                amount.fontSize = Stock.fontSize = 16;
                amount.resizeTextMinSize = Stock.resizeTextMinSize = 14;
                amount.resizeTextMaxSize = Stock.resizeTextMaxSize = 16;
                float available = Mathf.Max(2f, width - 10f - 4f);
                float amountWidth = Mathf.Max(10f,
                    Mathf.Max(Measure(amount, _minimum.ToString()), Measure(amount, _maximum.ToString())) + 4f);
                float stockWidth = Mathf.Max(10f,
                    Measure(Stock, Stock.text) + 4f);
                if (amountWidth + stockWidth > available)
                {
                    float fit = available / (amountWidth + stockWidth);
                    amountWidth *= fit;
                    stockWidth *= fit;
                    int fitted = Mathf.Max(8, Mathf.FloorToInt(16f * fit));
                    amount.fontSize = Stock.fontSize = fitted;
                    amount.resizeTextMinSize = Stock.resizeTextMinSize = Mathf.Min(12, fitted);
                    amount.resizeTextMaxSize = Stock.resizeTextMaxSize = fitted;
                }
                // For example, a 100 px field with a 30 px amount and a 34 px stock gives left =
                // (100 − 30 − 10 − 34) / 2 = 13.
                float left = (width - amountWidth - 10f - stockWidth) * 0.5f;
                NativeUI.SetRect(amount.gameObject, new Rect(left, 0f, amountWidth, height));
                if (Field.placeholder != null) NativeUI.SetRect(Field.placeholder.gameObject,
                    new Rect(left, 0f, amountWidth, height));
                NativeUI.SetRect(Slash.gameObject, new Rect(left + amountWidth, 0f,
                    10f, height));
                NativeUI.SetRect(Stock.gameObject, new Rect(left + amountWidth + 10f, 0f,
                    stockWidth, height));
                Field.ForceLabelUpdate();
            }

            /// <summary>
            /// Measures the unwrapped width at the current size with best-fit off and converts it
            /// to local units by dividing by pixelsPerUnit. The result is rounded up so text is
            /// never clipped by a fraction of a pixel.
            /// </summary>
            private static float Measure(Text text, string value)
            {
                TextGenerationSettings settings = text.GetGenerationSettings(Vector2.zero);
                settings.resizeTextForBestFit = false;
                settings.horizontalOverflow = HorizontalWrapMode.Overflow;
                return Mathf.Ceil(text.cachedTextGeneratorForLayout
                    .GetPreferredWidth(value, settings) / text.pixelsPerUnit);
            }

            /// <summary>
            /// Ignored while disabled. Changed always receives the clamped value, even when it
            /// equals the current one.
            /// </summary>
            public void Select(int value, bool forceText)
            {
                if (!_enabled) return;
                Set(value, _minimum, _maximum, true, forceText);
                Changed?.Invoke(_value);
            }

            /// <summary>
            /// Text that does not parse, such as an empty field or a lone "-", becomes 0 and is
            /// then clamped. finished forces the field to show the clamped value when editing ends.
            /// </summary>
            public void Edit(string raw, bool finished)
                => Select(int.TryParse(raw, out int entered) ? entered : 0, finished);

            /// <summary>
            /// With Shift held a step jumps straight to the minimum or maximum in that direction.
            /// </summary>
            public void Step(int direction)
            {
                int limit = direction < 0 ? _minimum : _maximum;
                Select(UI.ShiftHeld ? limit : _value + direction, true);
            }
        }

        /// <summary>
        /// Slider moves call quantity.Select, and the selector's change pushes the value back into
        /// the slider only when they differ. The outer callback fires once per change. quantity is
        /// still null while the slider is being built, hence the null-conditional call. The stepper
        /// ranges over minimum..selectableMaximum, while the slider shows the full range. The last
        /// Set aligns the slider with the stepper's clamped value.
        /// </summary>
        public static QuantitySelector CreateSliderQuantitySelector(Transform parent, Rect sliderRect,
            Rect quantityRect, int amount, int minimum, int maximum, int selectableMaximum, bool complete,
            Func<int, string> formatCaption, Transform tooltipParent, Image artwork, Action<int> changed,
            bool preview = false)
        {
            QuantitySelector quantity = null;
            SliderControl slider = CreateSignedSlider(parent, value => quantity?.Select(value, true), amount,
                minimum, maximum, sliderRect, selectableMaximum, complete, formatCaption, tooltipParent,
                artwork, preview);
            quantity = CreateQuantitySelector(parent, value =>
            {
                if (slider.Value != value) slider.Set(value);
                changed?.Invoke(value);
            }, amount, minimum, selectableMaximum, quantityRect, false, selectableMaximum > minimum, preview);
            quantity.LinkedSlider = slider;
            slider.Set(quantity.Value);
            return quantity;
        }

        /// <summary>
        /// With showMaximum, 24 px buttons and 6 px gaps leave a field of width − 62; for example,
        /// 200 gives 138. Otherwise 28 px buttons and 8 px gaps leave width − 72, for example 128.
        /// The field allows 5 or 9 digits.
        /// </summary>
        public static QuantitySelector CreateQuantitySelector(Transform parent, Action<int> onChanged,
            int amount, int minimum, int maximum, Rect rect, bool showMaximum = false, bool enabled = true,
            bool preview = false, Font font = null)
        {
            float buttonSize = showMaximum ? NativeIndicatorSize : NativeItemIconSize;
            float gap = showMaximum ? 6f : 8f;
            float fieldWidth = rect.width - 2f * (buttonSize + gap) - (showMaximum ? 2f : 0f);
            GameObject root = NativeUI.CreatePanel(parent, rect);
            InputField field = CreateInputField(root.transform, null, amount.ToString(),
                new Rect(buttonSize + gap, 0f, fieldWidth, NativeItemIconSize),
                showMaximum ? new Rect(2f, 0f, 27f, NativeItemIconSize) :
                    new Rect(2f, 0f, fieldWidth - 4f, NativeItemIconSize),
                showMaximum ? 16 : 17, showMaximum ? TextAnchor.MiddleRight : TextAnchor.MiddleCenter,
                InputField.ContentType.IntegerNumber, font);
            GameObject fieldRoot = field.gameObject;
            field.characterLimit = showMaximum ? 5 : 9;
            var stepper = new QuantitySelector { Root = root, Field = field, Changed = onChanged };
            // The slash and stock labels live inside the field. Their starting rects are replaced
            // by CenterRatio during the first Set, because the range is new then.
            if (showMaximum)
            {
                stepper.Slash = NativeUI.CreateText(fieldRoot.transform, "/",
                    new Rect(29f, 0f, 8f, NativeItemIconSize),
                    14, font, Color.white, TextAnchor.MiddleCenter);
                stepper.Stock = NativeUI.CreateText(fieldRoot.transform, maximum.ToString("N0"),
                    new Rect(38f, 0f, fieldWidth - 40f, NativeItemIconSize), 16, font);
            }
            else
            {
                // Without a maximum, NativeSignedInputDisplay receives the field and a rich-text
                // overlay label for showing the value.
                Text signedAmount = NativeUI.CreateText(fieldRoot.transform, "",
                    new Rect(2f, 0f, fieldWidth - 4f, NativeItemIconSize), 17, font, Color.white,
                    TextAnchor.MiddleCenter);
                signedAmount.supportRichText = true;
                NativeSignedInputDisplay display = field.gameObject.AddComponent<NativeSignedInputDisplay>();
                display.Field = field;
                display.Display = signedAmount;
            }
            stepper.Minus = CreateDecrementButton(root.transform, preview ? null : () => stepper.Step(-1),
                new Rect(0f, 0f, buttonSize, NativeItemIconSize));
            stepper.Plus = CreateIncrementButton(root.transform, preview ? null : () => stepper.Step(1),
                new Rect(rect.width - buttonSize, 0f, buttonSize, NativeItemIconSize));
            // In preview mode the buttons have no action and the field gets no listeners, so the
            // control only displays its value.
            if (!preview)
            {
                field.onValueChanged.AddListener(raw => stepper.Edit(raw, false));
                field.onEndEdit.AddListener(raw => stepper.Edit(raw, true));
            }
            stepper.Set(amount, minimum, maximum, enabled, true);
            return stepper;
        }

        public static NativeRoundedSurface CreateRoundedSurface(Transform parent, Color color, Rect rect)
        {
            NativeRoundedSurface image = NativeUI.CreatePanel(parent, rect).AddComponent<NativeRoundedSurface>();
            image.color = color;
            image.raycastTarget = false;
            return image;
        }

        /// <summary>
        /// For each entry in order, finds its row by key, rebuilds it when reuse rejects it,
        /// creates it when missing, and always runs update with the entry's index. Rows whose keys
        /// no longer appear are destroyed. The result is true when any row was created or removed;
        /// updates alone return false. A key repeated in entries reuses the same row, so its last
        /// occurrence decides content and index.
        /// </summary>
        public static bool ReconcileRows<TKey, TRow, T>(Dictionary<TKey, TRow> rows, IReadOnlyList<T> entries,
            Func<T, TKey> key, Func<T, int, TRow> create, Action<TRow, T, int> update,
            Func<TRow, GameObject> root, Func<TRow, T, bool> reuse = null)
        {
            bool changed = false;
            // Uses the dictionary's own comparer, so live keys match stored keys by the same
            // equality rules.
            var live = new HashSet<TKey>(rows.Comparer);
            for (int index = 0; index < entries.Count; index++)
            {
                T entry = entries[index];
                TKey id = key(entry);
                live.Add(id);
                if (rows.TryGetValue(id, out TRow row) && reuse != null && !reuse(row, entry))
                {
                    RemoveRow(root(row));
                    rows.Remove(id);
                }
                if (!rows.TryGetValue(id, out row))
                {
                    rows.Add(id, row = create(entry, index));
                    changed = true;
                }
                update(row, entry, index);
            }
            // Keys are copied with ToArray first because the dictionary cannot be changed while
            // its keys are being enumerated.
            foreach (TKey id in rows.Keys.Where(id => !live.Contains(id)).ToArray())
            {
                RemoveRow(root(rows[id]));
                rows.Remove(id);
                changed = true;
            }
            return changed;
        }

        /// <summary>
        /// Destroy only takes effect at the end of the frame, so the row is deactivated at once to
        /// stop it drawing or taking input meanwhile.
        /// </summary>
        public static void RemoveRow(GameObject row)
        {
            row.SetActive(false);
            UnityEngine.Object.Destroy(row);
        }

        /// <summary>
        /// Handle for an icon, name and optional quantity row. Completion draws a strike line over
        /// the name and quantity and recolours them.
        /// </summary>
        public sealed class ItemRow
        {
            public GameObject Root;
            public Image Icon;
            public Image Surface;
            public Text Name;
            public Text Quantity;
            private NativeStrikethrough _nameStrike;
            private NativeStrikethrough _quantityStrike;

            /// <summary>
            /// Does nothing for a row created without a quantity. A changed text rebuilds the
            /// strike mesh, whose line spans the drawn glyphs.
            /// </summary>
            public void SetQuantity(string value)
            {
                if (Quantity == null) return;
                value = value ?? "";
                if (Quantity.text == value) return;
                Quantity.text = value;
                if (_quantityStrike != null) _quantityStrike.SetVerticesDirty();
            }

            public void Set(string quantity, bool completed, Color tint)
            {
                SetQuantity(quantity);
                SetCompletion(completed, tint);
            }

            public void SetCompletion(bool completed, Color tint)
            {
                SetStrike(Name, completed, tint, ref _nameStrike);
                if (Quantity != null)
                    SetStrike(Quantity, completed, tint, ref _quantityStrike);
            }

            /// <summary>
            /// A strike object is created only the first time a row is completed. Afterwards it is
            /// enabled or disabled and recoloured with the text.
            /// </summary>
            private static void SetStrike(Text text, bool completed, Color tint, ref NativeStrikethrough strike)
            {
                if (text.color != tint) text.color = tint;
                if (completed && strike == null) strike = UI.StrikeText(text);
                if (strike == null) return;
                if (strike.enabled != completed) strike.enabled = completed;
                if (strike.color != tint) strike.color = tint;
            }

            public Transform Content => Root.transform;

            /// <summary>
            /// Surface is the root's Image, so a row built without one would fail here.
            /// </summary>
            public void SetDimmed(bool dimmed)
            {
                Surface.color = dimmed ? NativeDimRowColor : NativeRowColor;
                Name.color = dimmed ? NativeDisabledText : Color.white;
                if (Icon != null) Icon.color = dimmed ? NativeDimIcon : Color.white;
            }
        }

        /// <summary>
        /// The name is truncated with FitText to the name rect. Any tooltip for the full name goes
        /// under tooltipParent. Surface is read back from the root panel's Image.
        /// </summary>
        public static ItemRow CreateItemRowContent(Transform parent, string prefab, string name, Rect rect, Rect iconRect,
            Rect nameRect, int fontSize, Transform tooltipParent, Color? color = null, Font font = null, bool italic = false)
        {
            GameObject root = NativeUI.CreatePanel(parent, rect, true, NativeRowColor);
            Image icon = CreateItemIcon(root.transform, prefab, iconRect);
            Text label = NativeUI.CreateText(root.transform, name, nameRect, fontSize, font, color ?? Color.white,
                TextAnchor.MiddleLeft);
            if (italic) label.fontStyle = FontStyle.Italic;
            FitText(label, tooltipParent, nameRect.width);
            return new ItemRow { Root = root, Surface = root.GetComponent<Image>(), Icon = icon, Name = label };
        }

        public static Transform CreateItemRow(Transform parent, string prefab, string name,
            string quantity, Rect rect, bool strikethrough = false, Color? color = null, float leftPadding = 7f,
            float rightPadding = 9f, Font font = null)
            => CreateItemRowHandle(parent, prefab, name, quantity, rect, strikethrough, color, leftPadding, rightPadding, font).Content;

        /// <summary>
        /// The icon is up to 31 px and centred vertically. Rows narrower than 330 px use a 110 px
        /// quantity column and 16 pt text, otherwise 136 px and 17 pt. For example, a 332 px
        /// confirmation row with paddings 12 and 20: quantity starts at 176, the name at 52, 121 px
        /// wide. The quantity text is created only when non-empty, so later SetQuantity calls on
        /// such a row do nothing.
        /// </summary>
        public static ItemRow CreateItemRowHandle(Transform parent, string prefab, string name,
            string quantity, Rect rect, bool strikethrough = false, Color? color = null, float leftPadding = 7f,
            float rightPadding = 9f, Font font = null)
        {
            float iconSize = Mathf.Min(31f, rect.height - 4f);
            bool compact = rect.width < 330f;
            float quantityWidth = compact ? 110f : 136f;
            float quantityLeft = rect.width - quantityWidth - rightPadding;
            float textLeft = leftPadding + 40f;
            float textWidth = Mathf.Max(1f, quantityLeft - textLeft - (compact ? 5f : 3f));
            // Inside a scroll list, tooltips are parented to the list's parent so the list mask
            // does not clip them.
            ScrollRect tableScroll = parent.GetComponentInParent<ScrollRect>();
            ItemRow row = CreateItemRowContent(parent, prefab, name, rect, new Rect(leftPadding,
                (rect.height - iconSize) / 2f, iconSize, iconSize),
                new Rect(textLeft, 0f, textWidth, rect.height), compact ? 16 : 17,
                tableScroll != null ? tableScroll.transform.parent : parent, color, font);
            if (!string.IsNullOrEmpty(quantity))
                row.Quantity = NativeUI.CreateText(row.Content, quantity, new Rect(quantityLeft, 0f,
                    quantityWidth, rect.height), compact ? 16 : 17, font, color ?? Color.white, TextAnchor.MiddleRight);
            row.SetCompletion(strikethrough, color ?? Color.white);
            return row;
        }

        /// <summary>
        /// An explicit sprite is drawn at (12, 2) in addition to any prefab icon. The quantity
        /// allows rich text for a coloured sign and overflows instead of wrapping or shrinking.
        /// </summary>
        public static ItemRow CreateConfirmationRow(Transform rows, int index, string prefab, string label,
            string value, Sprite icon = null, float width = ConfirmationRowWidth)
        {
            ItemRow row = UI.CreateItemRowHandle(rows, prefab, label, value, UI.ConfirmationRowRect(index, width),
                leftPadding: ConfirmationLeftPadding, rightPadding: ConfirmationRightPadding);
            if (icon != null)
                NativeUI.CreateImage(row.Content, icon, new Rect(ConfirmationLeftPadding, 2f,
                    NativeItemIconSize, NativeItemIconSize));
            Text quantity = row.Quantity;
            if (quantity == null) return row;
            quantity.supportRichText = true;
            quantity.resizeTextForBestFit = false;
            quantity.horizontalOverflow = HorizontalWrapMode.Overflow;
            quantity.alignment = TextAnchor.MiddleRight;
            return row;
        }

        /// <summary>
        /// Rows sit 36 px apart starting at y 2; for example, index 2 gives y 74.
        /// </summary>
        public static Rect ConfirmationRowRect(int index, float width = ConfirmationRowWidth)
            => new Rect(
                4f,
                2f + index * ConfirmationRowPitch,
                width,
                ConfirmationRowHeight);

        /// <summary>
        /// Centres the dialog horizontally in the root's sizeDelta. y is left at 0 because
        /// WindowDialogBounds sets it.
        /// </summary>
        private static Rect ConfirmationBounds(Transform root, float width, float height)
        {
            RectTransform rootRect = (RectTransform)root;
            return new Rect((rootRect.sizeDelta.x - width) / 2f, 0f, width, height);
        }

        /// <summary>
        /// A pair splits width − 60 into two buttons with 20 px margins and gap. For example, width
        /// 390 gives 165 px each, cancel at x 20 and confirm at 40 + 165 = 205. A single button is
        /// 240 px centred, at x 75 for width 390. Both sit 27 px above the bottom.
        /// </summary>
        private static Rect DialogActionBounds(float width, float height, bool confirm, bool single = false)
        {
            float actionWidth = single ? 240f : (width - 3f * NativeModalPadding) / 2f;
            float left = single ? (width - actionWidth) / 2f
                : confirm ? 2f * NativeModalPadding + actionWidth : NativeModalPadding;
            return new Rect(left, height - NativeDialogBottomPadding - NativeDialogButtonHeight,
                actionWidth, NativeDialogButtonHeight);
        }

        /// <summary>
        /// Centres the dialog vertically in the root's parent and offsets it by the root's own
        /// anchored y. For example, a parent 800 high and a 261.5 px dialog give y 269.25 when the
        /// root is not offset.
        /// </summary>
        private static Rect WindowDialogBounds(Transform root, Rect rect)
        {
            rect.y = (((RectTransform)root.parent).sizeDelta.y - rect.height) / 2f + ((RectTransform)root).anchoredPosition.y;
            return rect;
        }

        /// <summary>
        /// Sizes the shade to the root's parent and shifts it by the root's position, so it covers
        /// the whole parent from inside the root.
        /// </summary>
        private static Rect WindowDialogShade(Transform root)
        {
            RectTransform parent = (RectTransform)root.parent;
            Vector2 parentSize = parent.sizeDelta;
            Vector2 rootSize = ((RectTransform)root).sizeDelta;
            return new Rect((rootSize.x - parentSize.x) / 2f, ((RectTransform)root).anchoredPosition.y,
                parentSize.x, parentSize.y);
        }

        /// <summary>
        /// Content whose parent is not root was built with a shade. The shade is resized, and the
        /// dialog rect is converted into shade-local coordinates, as CreateDialog did.
        /// </summary>
        public static void ResizeWindowDialog(Transform root, Transform content, Rect rect)
        {
            rect = WindowDialogBounds(root, rect);
            if (content.parent != root)
            {
                Rect shade = WindowDialogShade(root);
                NativeUI.SetRect(content.parent.gameObject, shade);
                rect.position -= shade.position;
            }
            NativeUI.SetRect(content.gameObject, rect);
        }

        /// <summary>
        /// The row must already have an Image, which becomes the click target. Two markers share
        /// the indicator rect: an unoutlined inactive one always visible, and an active one that
        /// the Toggle shows only while on. Setting the state without notify avoids firing listeners
        /// added later.
        /// </summary>
        public static Toggle AddRowSelection(Transform row, Rect indicator, bool selected, bool enabled)
        {
            Image backdrop = row.GetComponent<Image>();
            backdrop.raycastTarget = true;
            CreateMarker(row, NativeInactiveMarkerColor, indicator, false);
            Toggle toggle = row.gameObject.AddComponent<Toggle>();
            toggle.targetGraphic = backdrop;
            toggle.transition = Selectable.Transition.None;
            toggle.toggleTransition = Toggle.ToggleTransition.None;
            toggle.graphic = CreateMarker(row, NativeActiveMarkerColor, indicator);
            toggle.SetIsOnWithoutNotify(selected);
            toggle.interactable = enabled;
            Navigation navigation = toggle.navigation;
            navigation.mode = Navigation.Mode.None;
            toggle.navigation = navigation;
            return toggle;
        }

        public static Transform CreateValueRow(Transform parent, string label, string value,
            Rect rect, int size = 16, string tooltip = null, float leftPadding = 12f, float rightPadding = 20f, Font font = null)
            => CreateValueRowHandle(parent, label, value, rect, size, tooltip, leftPadding, rightPadding, font).Content;

        /// <summary>
        /// All four texts start with full-row bounds, and the closing Set positions them. The arrow
        /// uses the default font whatever font is passed.
        /// </summary>
        public static ValueRow CreateValueRowHandle(Transform parent, string label, string value,
            Rect rect, int size = 16, string tooltip = null, float leftPadding = 12f, float rightPadding = 20f, Font font = null)

        {
            Transform row = NativeUI.CreatePanel(parent, rect, true, NativeRowColor).transform;
            Rect bounds = new Rect(0f, 0f, rect.width, rect.height);
            var control = new ValueRow { Content = row, LeftPadding = leftPadding, RightPadding = rightPadding };
            control.Label = NativeUI.CreateText(row, label, bounds, size, font);
            control.Current = NativeUI.CreateText(row, "", bounds, size, font, NativeOldValueColor,
                TextAnchor.MiddleRight);
            control.Arrow = NativeUI.CreateText(row, "→", bounds, size, null, Color.white, TextAnchor.MiddleCenter);
            control.Next = NativeUI.CreateText(row, "", bounds, size, font, Color.white, TextAnchor.MiddleRight);
            control.Set(value, rect, size, tooltip);
            return control;
        }

        /// <summary>
        /// Label on the left, with an optional "old → new" value and info button on the right. It
        /// caches its inputs so identical Set calls skip layout.
        /// </summary>
        public sealed class ValueRow
        {
            public Transform Content;
            public Text Label;
            public Text Current;
            public Text Arrow;
            public Text Next;
            public Button Info;
            public HoverHint Hint;
            public float LeftPadding;
            public float RightPadding;
            private string _value;
            private string _tooltip;
            private Vector2 _size;
            private int _fontSize;

            public GameObject Root => Content.gameObject;

            /// <summary>
            /// The rect is always applied; everything else is skipped when value, tooltip, size and
            /// font size all match the last call. Null value or tooltip counts as empty.
            /// </summary>
            public void Set(string value, Rect rect, int size = 16, string tooltip = null)
            {
                NativeUI.SetRect(Content.gameObject, rect);
                value = value ?? "";
                tooltip = tooltip ?? "";
                if (_value == value && _tooltip == tooltip && _size == rect.size && _fontSize == size) return;
                _value = value;
                _tooltip = tooltip;
                _size = rect.size;
                _fontSize = size;
                foreach (Text text in new Text[] { Label, Current, Arrow, Next })
                {
                    NativeUI.ConfigureTextLayout(text, size, text.alignment);
                    text.fontSize = size;
                }
                float right = rect.width - RightPadding;
                float height = rect.height;
                bool hasRightInfo = tooltip.Length > 0;
                // The info button and its hint are created once, on the first non-empty tooltip.
                // Later calls only update the hint text, and an empty tooltip hides the button.
                if (hasRightInfo && Info == null)
                {
                    Info = UI.CreateInfoButton(Content, null, new Rect(0f, 0f, 18f, 18f));
                    if (Info != null)
                    {
                        ScrollRect scrollRect = Content.GetComponentInParent<ScrollRect>();
                        Transform hintParent = scrollRect != null ? scrollRect.transform.parent : Content.parent;
                        Hint = UI.CreateRoundedTooltip(Info.gameObject, hintParent, tooltip,
                            new Rect(0f, 0f, 320f, 42f), Info.transform as RectTransform);
                    }
                }
                if (Info != null)
                {
                    Info.gameObject.SetActive(hasRightInfo);
                    if (hasRightInfo)
                    {
                        NativeUI.SetRect(Info.gameObject, new Rect(right - 18f, (height - 18f) / 2f, 18f, 18f));
                        Hint?.SetText(tooltip);
                    }
                }
                // The 18 px info button plus an 8 px gap reserve 26 px at the right.
                if (hasRightInfo) right -= 26f;
                float rightBoundary = right;
                // A "→" in the value splits it into an old part drawn grey in Current and a new
                // part in Next. Without one, only Next is shown.
                int arrowIndex = value.IndexOf("→", StringComparison.Ordinal);
                Next.gameObject.SetActive(value.Length > 0);
                Current.gameObject.SetActive(arrowIndex >= 0);
                Arrow.gameObject.SetActive(arrowIndex >= 0);
                if (value.Length > 0)
                {
                    // Layout runs from the right. For example, with a right edge at 286 and value
                    // "10 → 12": Next ends at 286, and a 20 px "12" starts at 266. Current ends at
                    // 214, the arrowRight point 72 px left of the edge, so a 20 px "10" starts at
                    // 194. An 18 px arrow is centred between 214 and 266, at x 231. The label then
                    // ends 10 px before Current.
                    Next.text = arrowIndex < 0 ? value : value.Substring(arrowIndex + 1).Trim();
                    float nextWidth = ValueTextWidth(Next);
                    float nextRight = right - nextWidth;
                    NativeUI.SetRect(Next.gameObject, new Rect(nextRight - 4f, 0f, nextWidth + 4f, height));
                    rightBoundary = nextRight - 10f;
                    if (arrowIndex >= 0)
                    {
                        float arrowRight = right - 72f;
                        Current.text = value.Substring(0, arrowIndex).Trim();
                        float currentWidth = ValueTextWidth(Current);
                        float currentRight = arrowRight - currentWidth;
                        NativeUI.SetRect(Current.gameObject, new Rect(currentRight - 4f, 0f, currentWidth + 4f, height));
                        float arrowWidth = ValueTextWidth(Arrow) + 4f;
                        NativeUI.SetRect(Arrow.gameObject, new Rect((arrowRight + nextRight - arrowWidth) * 0.5f,
                            0f, arrowWidth, height));
                        rightBoundary = currentRight - 10f;
                    }
                }
                // The label gets everything left of the values, at least 1 px.
                NativeUI.SetRect(Label.gameObject, new Rect(LeftPadding, 0f,
                    Mathf.Max(1f, rightBoundary - LeftPadding), height));
                Label.horizontalOverflow = HorizontalWrapMode.Overflow;
                Label.resizeTextForBestFit = false;
                // The label shrinks one point at a time, re-measuring each step, until it fits or
                // reaches resizeTextMinSize.
                while (Label.fontSize > Label.resizeTextMinSize &&
                    Label.preferredWidth > Label.rectTransform.rect.width) Label.fontSize--;
            }
        }

        /// <summary>
        /// Measures at resizeTextMaxSize with wrapping and best-fit off. It leaves those settings
        /// on the text, which is how ValueRow keeps its values at full size.
        /// </summary>
        private static float ValueTextWidth(Text text)
        {
            text.resizeTextForBestFit = false;
            text.fontSize = text.resizeTextMaxSize;
            text.horizontalOverflow = HorizontalWrapMode.Overflow;
            return Mathf.Ceil(text.preferredWidth);
        }

        /// <summary>
        /// The handle area is stretched to fill the track so the scrollbar sizes it. After Jotunn's
        /// scrollbar style is applied, the track sprite is replaced by a flat dark colour. The
        /// initial value is set without notify and the listener is attached afterwards.
        /// </summary>
        public static Scrollbar CreateScrollbar(Transform parent, Action<float> onChanged, Rect rect,
            float value = 0f, float size = 0.25f, Scrollbar.Direction direction = Scrollbar.Direction.BottomToTop)
        {
            GameObject track = NativeUI.CreatePanel(parent, rect);
            Image trackImage = track.AddComponent<Image>();
            GameObject handle = NativeUI.CreatePanel(track.transform, new Rect(0f, 0f, rect.width, rect.height));
            RectTransform handleRect = handle.GetComponent<RectTransform>();
            handleRect.anchorMin = Vector2.zero;
            handleRect.anchorMax = Vector2.one;
            handleRect.offsetMin = handleRect.offsetMax = Vector2.zero;
            Image handleImage = handle.AddComponent<Image>();
            Scrollbar scrollbar = track.AddComponent<Scrollbar>();
            scrollbar.handleRect = handleRect;
            scrollbar.targetGraphic = handleImage;
            scrollbar.direction = direction;
            GUIManager.Instance.ApplyScrollbarStyle(scrollbar);
            NativeUI.SetRect(track, rect);
            trackImage.sprite = null;
            trackImage.type = Image.Type.Simple;
            trackImage.color = NativeScrollbarTrack;
            handleImage.type = Image.Type.Sliced;
            scrollbar.size = Mathf.Clamp01(size);
            scrollbar.SetValueWithoutNotify(Mathf.Clamp01(value));
            if (onChanged != null) scrollbar.onValueChanged.AddListener(v => onChanged(v));
            return scrollbar;
        }

        /// <summary>
        /// Restores a saved normalized position for id and writes the position back on every scroll
        /// change. Saving happens only when both positions and id are given.
        /// </summary>
        public static ScrollView CreateScrollView(Transform parent, Rect rect, float contentHeight,
            bool backgroundVisible = true, float wheelStep = 36f, float maximumSpeed = 6f,
            bool snapToChildRows = false, IDictionary<string, float> positions = null, string id = null)
        {
            ScrollView scroll = CreateScrollViewCore(parent, rect, contentHeight, false,
                                           backgroundVisible, wheelStep, maximumSpeed, snapToChildRows);
            if (positions == null || id == null) return scroll;
            if (positions.TryGetValue(id, out float normalized)) scroll.verticalNormalizedPosition = normalized;
            scroll.onValueChanged.AddListener(_ => positions[id] = scroll.verticalNormalizedPosition);
            return scroll;
        }

        public static ScrollView CreateHorizontalScrollView(Transform parent, Rect rect, float contentWidth,
            bool backgroundVisible = true, float wheelStep = 36f, float maximumSpeed = 6f,
            bool snapToChildColumns = false)
            => CreateScrollViewCore(parent, rect, contentWidth, true, backgroundVisible,
                wheelStep, maximumSpeed, snapToChildColumns);

        /// <summary>
        /// The content height never drops below the viewport height. The vertical scrollbar is
        /// re-placed along the new right edge.
        /// </summary>
        public static void ResizeScroll(ScrollView scroll, Rect bounds, float extent)
        {
            NativeUI.SetRect(scroll.gameObject, bounds);
            if (scroll.verticalScrollbar != null) NativeUI.SetRect(scroll.verticalScrollbar.gameObject,
                new Rect(bounds.width - 9f, 0f, 9f, bounds.height));
            scroll.SetContentHeight(Mathf.Max(bounds.height, extent));
        }

        /// <summary>
        /// The view is clipped by RectMask2D and scrolls along one axis, clamped and without
        /// inertia. Content is 8 px narrower or shorter than the view to leave room for the 9 px
        /// permanent scrollbar. A vertical bar starts at value 1, the top for a bottom-to-top bar.
        /// </summary>
        private static ScrollView CreateScrollViewCore(Transform parent, Rect rect, float extent,
            bool horizontal, bool backgroundVisible, float wheelStep, float maximumSpeed, bool snapToChildren)
        {
            GameObject view = NativeUI.CreatePanel(parent, rect);
            Graphic graphic = view.AddComponent<Image>();
            graphic.color = backgroundVisible ? NativeScrollBackground : Color.clear;
            graphic.raycastTarget = true;
            view.AddComponent<RectMask2D>();
            ScrollView scroll = view.AddComponent<ScrollView>();
            scroll.WheelStep = wheelStep;
            scroll.SnapToChildRows = snapToChildren;
            scroll.MaximumSpeed = maximumSpeed;
            scroll.horizontal = horizontal;
            scroll.vertical = !horizontal;
            scroll.movementType = ScrollRect.MovementType.Clamped;
            scroll.scrollSensitivity = 85f;
            scroll.inertia = false;
            GameObject content = NativeUI.CreatePanel(view.transform,
                horizontal ? new Rect(0f, 0f, Mathf.Max(rect.width, extent), Mathf.Max(1f, rect.height - 8f))
                : new Rect(0f, 0f, rect.width - 8f, Mathf.Max(rect.height, extent)));
            scroll.content = content.GetComponent<RectTransform>();
            scroll.viewport = view.GetComponent<RectTransform>();
            if (horizontal)
            {
                scroll.horizontalScrollbar = CreateScrollbar(view.transform, null,
                    new Rect(0f, rect.height - 9f, rect.width, 9f), 0f, direction: Scrollbar.Direction.LeftToRight);
                scroll.horizontalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;
            }
            else
            {
                scroll.verticalScrollbar = CreateScrollbar(view.transform, null,
                    new Rect(rect.width - 9f, 0f, 9f, rect.height), 1f);
                scroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;
            }
            return scroll;
        }

        /// <summary>
        /// One coloured band of a slider, shown through a clip rect that moves along the track.
        /// Textured artwork stays fixed relative to the track while the clip moves, so bands look
        /// cut from one continuous bar.
        /// </summary>
        public sealed class NativeSliderSegment
        {
            public RectTransform Clip;
            public Image Artwork;
            public float Height;
            public bool Textured;

            /// <summary>
            /// The segment hides itself when its width is zero or its tint fully transparent.
            /// Textured artwork is shifted by −6 − start to cancel the clip's move. Plain artwork
            /// is simply resized to the band width.
            /// </summary>
            public void Set(float start, float width, Color tint)
            {
                NativeUI.SetRect(Clip.gameObject, new Rect(start, 0f, width, Height));
                Clip.gameObject.SetActive(width > 0f && tint.a > 0f);
                if (Textured)
                {
                    Vector2 position = Artwork.rectTransform.anchoredPosition;
                    position.x = -6f - start;
                    Artwork.rectTransform.anchoredPosition = position;
                }
                else NativeUI.SetRect(Artwork.gameObject, new Rect(0f, 0f, width, Height));
                Artwork.color = tint;
            }
        }

        /// <summary>
        /// Textured when both a source image and a recoloured sprite exist. The artwork extends 6
        /// px past each end and is 43 px high before scaling. It is scaled vertically by
        /// trackHeight / 31, so the frame's margins fall outside the clip. For example, a 10 px
        /// track gives scale 0.323, y −1.94 and about 13.9 px of drawn height.
        /// </summary>
        private static NativeSliderSegment NativeShadedSliderSegment(Transform parent, float trackWidth, float trackHeight,
            Image source, Sprite shade)
        {
            Transform clip = NativeUI.CreatePanel(parent, new Rect(0f, 0f, trackWidth, trackHeight)).transform;
            bool textured = source != null && shade != null;
            Image artwork;
            if (textured)
            {
                clip.gameObject.AddComponent<RectMask2D>();
                float scale = trackHeight / 31f;
                artwork = NativeUI.CreatePanel(clip,
                    new Rect(-6f, -6f * scale, trackWidth + 12f, NativeActionHeight)).AddComponent<Image>();
                artwork.sprite = shade;
                artwork.type = source.type;
                artwork.fillCenter = source.fillCenter;
                artwork.pixelsPerUnitMultiplier = source.pixelsPerUnitMultiplier;
                artwork.preserveAspect = false;
                artwork.rectTransform.localScale = new Vector3(1f, scale, 1f);
            }
            else artwork = NativeUI.CreateImage(clip, Color.white, new Rect(0f, 0f, trackWidth, trackHeight));
            artwork.raycastTarget = false;
            return new NativeSliderSegment
            {
                Clip = clip.GetComponent<RectTransform>(),
                Artwork = artwork,
                Height = trackHeight,
                Textured = textured
            };
        }

        /// <summary>
        /// Integer slider built from layered segments. Base shows the amount from the minimum,
        /// Change the signed difference from zero, and Available the span the player may pick.
        /// LimitMarker marks the cap.
        /// </summary>
        public sealed class SliderControl
        {
            public Slider Slider;
            public NativeSliderSegment Base;
            public NativeSliderSegment Change;
            public NativeSliderSegment Available;
            public Image LimitMarker;
            internal NativeMarkerGraphic Thumb;
            private bool _changingRange;
            private bool _requestedEnabled = true;
            public int Minimum;
            public int Maximum;
            public int Cap;
            public int SelectableMinimum { get; private set; }
            public GameObject Root => Slider.gameObject;
            public int Value { get; private set; }
            public bool Preview;
            public bool Signed;
            public float TrackWidth;
            public float TravelInset;
            /// <summary>
            /// True only inside SetRange. BindSliderValue ignores slider events during it, so
            /// updating min and max never reports a user change.
            /// </summary>
            public bool ChangingRange => _changingRange;

            /// <summary>
            /// The requested state is remembered so SetRange can re-apply it. The slider stays
            /// non-interactive in preview or when the cap does not exceed the selectable minimum,
            /// and the thumb colour follows.
            /// </summary>
            public void SetEnabled(bool enabled)
            {
                _requestedEnabled = enabled;
                Slider.interactable = enabled && !Preview && Cap > SelectableMinimum;
                Color tint = Slider.interactable ? NativeActiveMarkerColor : NativeInactiveMarkerColor;
                if (Thumb != null && Thumb.color != tint) Thumb.Set(tint);
            }

            /// <summary>
            /// Maps a value onto the track, 1 px inside each end. For example, range −50..50 on a
            /// 196 px track puts 0 at 1 + 194 × 0.5 = 98. SetRange keeps Maximum above Minimum, so
            /// the division never has a zero denominator.
            /// </summary>
            public float Position(int value) => TravelInset +
                (TrackWidth - 2f * TravelInset) * Mathf.Clamp01((value - Minimum) / (float)(Maximum - Minimum));
            /// <summary>
            /// Values at or beyond the ends snap to 0 or the full track width, so fills reach the
            /// rounded ends instead of stopping 1 px short.
            /// </summary>
            private float FillPosition(int value) => value <= Minimum ? 0f
                : value >= Maximum ? TrackWidth : Position(value);

            public void SetRange(int amount, int minimum, int maximum, int? selectableMaximum = null,
                bool complete = false)
                => SetRange(amount, minimum, maximum, minimum, selectableMaximum ?? maximum, complete);

            /// <summary>
            /// The slider runs from minimum to at least minimum + 1. SelectableMinimum and Cap are
            /// clamped against the requested maximum, not the widened one. The available band spans
            /// SelectableMinimum to Cap, reaching the track end when Cap is the maximum. With an
            /// empty span it is drawn only when complete. For example, 0..100 capped at 40 on a 196
            /// px track gives a band 78.6 px wide with the marker at 77.6.
            /// </summary>
            public void SetRange(int amount, int minimum, int maximum, int selectableMinimum,
                int selectableMaximum, bool complete = false)
            {
                Minimum = minimum;
                int requestedMaximum = Math.Max(minimum, maximum);
                Maximum = Math.Max(requestedMaximum, minimum + 1);
                SelectableMinimum = Mathf.Clamp(selectableMinimum, minimum, requestedMaximum);
                Cap = Mathf.Clamp(selectableMaximum, SelectableMinimum, requestedMaximum);
                _changingRange = true;
                try
                {
                    Slider.minValue = Minimum;
                    Slider.maxValue = Maximum;
                    float fillStart = FillPosition(SelectableMinimum);
                    float fillEnd = Cap >= requestedMaximum ? TrackWidth : Position(Cap);
                    Available.Set(fillStart, Cap > SelectableMinimum ?
                        Mathf.Max(0f, fillEnd - fillStart) : complete ? TrackWidth - fillStart : 0f,
                        UI.NativeSliderAvailable);
                    LimitMarker.gameObject.SetActive(Cap < requestedMaximum);
                    NativeUI.SetRect(LimitMarker.gameObject, new Rect(fillEnd - 1f, 0f, 2f, SliderTrackHeight));
                    // Enabled state and the current value are re-applied because a new cap can
                    // change both interactivity and the clamp.
                    SetEnabled(_requestedEnabled);
                    Set(amount);
                }
                finally { _changingRange = false; }
            }

            /// <summary>
            /// Values are clamped to SelectableMinimum..Cap and set without notify. Unsigned
            /// sliders fill from the start up to the value. Signed sliders fill up to zero and draw
            /// the gap between zero and the value in red or green. For example, −30..70 on a 196 px
            /// track puts zero at 59.2 and −10 at 39.8, giving a 19.4 px withdrawal band.
            /// </summary>
            public void Set(int amount)
            {
                int clamped = Mathf.Clamp(amount, SelectableMinimum, Cap);
                Value = clamped;
                Slider.SetValueWithoutNotify(clamped);
                if (!Signed)
                {
                    Base.Set(0f, FillPosition(clamped), UI.NativeProgressColor);
                    Change.Set(0f, 0f, Color.clear);
                    return;
                }
                float zero = FillPosition(0);
                Base.Set(0f, zero, UI.NativeProgressColor);
                float value = FillPosition(clamped);
                float start = Mathf.Min(zero, value);
                float end = Mathf.Max(zero, value);
                Color tint = Math.Sign(clamped) < 0 ? UI.NativeSliderWithdrawal :
                    Math.Sign(clamped) > 0 ? UI.NativeSliderAddition : Color.clear;
                Change.Set(start, end - start, tint);
            }
        }

        public static SliderControl CreateSlider(Transform parent, Action<int> onChanged, int amount,
            int minimum, int maximum, Rect rect, bool preview = false)
            => CreateSliderCore(parent, onChanged, amount, minimum, maximum, rect, false, null, false, null,
                null, null, preview, null);

        public static SliderControl CreateSignedSlider(Transform parent, Action<int> onChanged, int amount,
            int minimum, int maximum, Rect rect, int? selectableMaximum = null, bool complete = false,
            Func<int, string> formatCaption = null, Transform tooltipParent = null, Image artwork = null,
            bool preview = false, Font font = null)
            => CreateSliderCore(parent, onChanged, amount, minimum, maximum, rect, true, selectableMaximum,
                complete, formatCaption, tooltipParent, artwork, preview, font);

        /// <summary>
        /// The cap is clamped into the range, and the slider maximum is widened to at least minimum
        /// + 1. Without usable artwork, a hidden native button temporarily supplies its frame
        /// image. It is destroyed after the track is built, even if building throws. In preview
        /// mode no feedback or value binding is attached.
        /// </summary>
        private static SliderControl CreateSliderCore(Transform parent, Action<int> onChanged, int amount,
            int minimum, int maximum, Rect rect, bool signed, int? selectableMaximum, bool complete,
            Func<int, string> formatCaption, Transform tooltipParent, Image artwork, bool preview, Font font = null)
        {
            int availableMaximum = Mathf.Clamp(selectableMaximum ?? maximum, minimum, Math.Max(minimum, maximum));
            GameObject root = NativeUI.CreatePanel(parent, rect);
            Image target = root.AddComponent<Image>();
            target.color = NativeHitArea;
            Slider slider = root.AddComponent<Slider>();
            slider.transition = Selectable.Transition.None;
            slider.direction = Slider.Direction.LeftToRight;
            slider.wholeNumbers = true;
            slider.minValue = minimum;
            int normalizedMaximum = Math.Max(maximum, minimum + 1);
            slider.maxValue = normalizedMaximum;
            slider.interactable = !preview && availableMaximum > minimum;
            Navigation sliderNavigation = slider.navigation;
            sliderNavigation.mode = Navigation.Mode.None;
            slider.navigation = sliderNavigation;
            var control = new SliderControl
            {
                Slider = slider,
                Minimum = minimum,
                Maximum = normalizedMaximum,
                Cap = availableMaximum,
                Preview = preview,
                Signed = signed,
                TrackWidth = rect.width - 2f * SliderFrameInset,
                TravelInset = SliderTravelInset
            };
            Button template = null;
            if (artwork == null || (artwork.overrideSprite ?? artwork.sprite) == null)
            {
                template = NativeUI.CreateButton(root.transform, null, "",
                    new Rect(0f, 0f, rect.width, NativeActionHeight));
                artwork = template.targetGraphic as Image;
                template.gameObject.SetActive(false);
            }
            try { BuildSliderTrack(root.transform, rect, control, artwork); }
            finally { if (template != null) UnityEngine.Object.Destroy(template.gameObject); }
            NativeMarkerGraphic thumb = BuildSliderHandle(root.transform, rect, slider);
            control.Thumb = thumb;

            slider.targetGraphic = target;
            // The range is applied before the value listener is bound, so the initial value never
            // reaches onChanged.
            control.SetRange(amount, minimum, maximum, availableMaximum, complete);
            if (!preview)
            {
                if (tooltipParent != null)
                    AttachSliderFeedback(root, slider, thumb, tooltipParent, formatCaption, font);
                BindSliderValue(control, onChanged);
            }
            return control;
        }

        /// <summary>
        /// Stacks the outer 14 px rounded track, optionally overlaid with the neutral-shaded
        /// artwork. Inside it sits an inner 10 px masked track, and its children are added in
        /// drawing order: unavailable background, available band, base fill, change band, limit
        /// marker. Later siblings draw on top, so the change band shows over the base fill.
        /// </summary>
        private static void BuildSliderTrack(Transform root, Rect rect, SliderControl control, Image artwork)
        {
            float trackTop = (rect.height - SliderOuterHeight) / 2f;
            Sprite shade = artwork == null ? null : UI.NativeProgressSprite(artwork.overrideSprite ?? artwork.sprite, true);
            NativeRoundedSurface track = UI.CreateRoundedSurface(root, NativeProgressTrack,
                new Rect(0f, trackTop, rect.width, SliderOuterHeight));
            if (shade != null)
            {
                track.gameObject.AddComponent<Mask>().showMaskGraphic = false;
                NativeShadedSliderSegment(track.transform, rect.width,
                    SliderOuterHeight, artwork, shade).Set(0f, rect.width, NativeProgressTrack);
            }
            Transform fillTrack = NativeUI.CreatePanel(root,
                new Rect(SliderFrameInset, trackTop + SliderFrameInset,
                    rect.width - 2f * SliderFrameInset, SliderTrackHeight)).transform;
            NativeRoundedSurface fillTrackSurface = fillTrack.gameObject.AddComponent<NativeRoundedSurface>();
            fillTrackSurface.SetRadius(2f);
            fillTrackSurface.color = NativeSliderUnavailable;
            fillTrackSurface.raycastTarget = false;
            // The inner track keeps its own dark fill visible while still clipping the bands to
            // its rounded shape.
            fillTrack.gameObject.AddComponent<Mask>().showMaskGraphic = true;
            if (shade != null)
                NativeShadedSliderSegment(fillTrack, control.TrackWidth, SliderTrackHeight, artwork, shade)
                    .Set(0f, control.TrackWidth, NativeSliderUnavailable);
            control.Available = NativeShadedSliderSegment(fillTrack, control.TrackWidth,
                SliderTrackHeight, artwork, shade);
            control.Base = NativeShadedSliderSegment(fillTrack, control.TrackWidth,
                SliderTrackHeight, artwork, shade);
            control.Change = NativeShadedSliderSegment(fillTrack, control.TrackWidth,
                SliderTrackHeight, artwork, shade);
            control.LimitMarker = NativeUI.CreateImage(fillTrack, UI.NativeOldValueColor,
                new Rect(0f, 0f, 2f, SliderTrackHeight));
        }

        /// <summary>
        /// The handle travels in an area inset 3 px on each side. It is anchored to that area's
        /// left edge and stretched vertically, so the Slider can move it by changing its anchors.
        /// </summary>
        private static NativeMarkerGraphic BuildSliderHandle(Transform root, Rect rect, Slider slider)
        {
            Transform travel = NativeUI.CreatePanel(root, new Rect(3f, (rect.height - NativeMarkerSize) / 2f,
                rect.width - 6f, NativeMarkerSize)).transform;
            RectTransform handle = NativeUI.CreatePanel(travel,
                new Rect(0f, 0f, NativeMarkerSize, NativeMarkerSize)).GetComponent<RectTransform>();
            handle.anchorMin = Vector2.zero;
            handle.anchorMax = new Vector2(0f, 1f);
            handle.pivot = new Vector2(0.5f, 0.5f);
            handle.sizeDelta = new Vector2(NativeMarkerSize, 0f);
            handle.anchoredPosition = Vector2.zero;
            NativeMarkerGraphic thumb = CreateMarker(handle, NativeActiveMarkerColor,
                new Rect(0f, 0f, NativeMarkerSize, NativeMarkerSize), false);
            slider.handleRect = handle;
            return thumb;
        }

        /// <summary>
        /// Builds a hidden 128 × 21 rounded caption under tooltipParent and hands it to
        /// NativeSliderFeedback together with the slider, the thumb, a caption formatter and idle
        /// and pressed colours.
        /// </summary>
        private static void AttachSliderFeedback(GameObject root, Slider slider, NativeMarkerGraphic face,
            Transform tooltipParent, Func<int, string> formatCaption, Font font)
        {
            GameObject tip = NativeUI.CreatePanel(tooltipParent, new Rect(0f, 0f, 128f, NativeMarkerSize));
            var tipSurface = tip.AddComponent<NativeRoundedSurface>();
            tipSurface.SetRadius(5f);
            tipSurface.SetFeather(0.75f);
            tipSurface.color = NativeTooltipColor;
            tipSurface.raycastTarget = false;
            Text caption = NativeUI.CreateText(tip.transform, "", new Rect(
                3f, 0f, 122f,
                NativeMarkerSize), 16, font, Color.white, TextAnchor.MiddleCenter);
            caption.resizeTextForBestFit = false;
            caption.horizontalOverflow = HorizontalWrapMode.Overflow;
            tip.SetActive(false);
            NativeSliderFeedback feedback = root.AddComponent<NativeSliderFeedback>();
            feedback.Slider = slider;
            feedback.Face = face;
            feedback.Tip = tip.GetComponent<RectTransform>();
            feedback.Caption = caption;
            feedback.FormatCaption = formatCaption;
            feedback.Idle = NativeProgressTrack;
            feedback.Pressed = NativeGoldBorder;
        }

        /// <summary>
        /// Rounds the raw value and clamps it through Set, which also moves the handle back if it
        /// was dragged past the cap. onChanged fires only when the clamped value actually changed.
        /// For example, dragging to 55 with cap 40 while already at 40 snaps back without a
        /// callback.
        /// </summary>
        private static void BindSliderValue(SliderControl control, Action<int> onChanged)
        {
            control.Slider.onValueChanged.AddListener(raw =>
            {
                if (control.ChangingRange) return;
                int previous = control.Value;
                control.Set(Mathf.RoundToInt(raw));
                if (control.Value != previous) onChanged?.Invoke(control.Value);
            });
        }

        public static TabGroup CreateTabGroup(Transform parent, Rect rect, bool underline = false)
            => new TabGroup(NativeUI.CreatePanel(parent, rect), underline);

        /// <summary>
        /// Tab sprites are resolved once per process into static fields. Sprite swapping works only
        /// when the normal and selected sprites were found.
        /// </summary>
        private static Tab CreateTab(Transform parent, Action onSelect, string label, Rect rect,
            bool selected = false, bool enabled = true, bool underline = false, Font font = null)
        {
            Button button = NativeUI.CreateButton(parent, onSelect, label, rect, true, font);
            Tab tab = new Tab
            {
                Button = button,
                Normal = ResolveTabSprite("button_tab", ref _tabNormal),
                Active = ResolveTabSprite("button_tab_selected", ref _tabActive),
                Hover = ResolveTabSprite("button_tab_hover", ref _tabHover),
                Disabled = ResolveTabSprite("button_tab_disabled", ref _tabDisabled)
            };
            if (underline) tab.Underline = CreateTabUnderline(button, rect);
            tab.SetSelected(selected);
            tab.SetEnabled(enabled);
            return tab;
        }

        /// <summary>
        /// Copies an underline from the game's build-category tabs first, then from any loaded
        /// TabHandler. The first usable copy wins. If none is found it returns null and logs a
        /// warning once, and the tab then relies on its selected sprite alone.
        /// </summary>
        private static GameObject CreateTabUnderline(Button button, Rect rect)
        {
            if (Hud.instance != null && Hud.instance.m_pieceCategoryTabs != null)
            {
                foreach (GameObject category in Hud.instance.m_pieceCategoryTabs)
                {
                    if (category == null) continue;
                    GameObject copy = CopyTabUnderline(category.transform as RectTransform, button.transform, rect);
                    if (copy != null) return copy;
                }
            }
            foreach (TabHandler handler in Resources.FindObjectsOfTypeAll<TabHandler>())
            {
                if (handler == null || handler.m_tabs == null) continue;
                foreach (TabHandler.Tab nativeTab in handler.m_tabs)
                {
                    if (nativeTab == null || nativeTab.m_button == null) continue;
                    GameObject copy = CopyTabUnderline(nativeTab.m_button.transform as RectTransform,
                        button.transform, rect);
                    if (copy != null) return copy;
                }
            }
            if (!_missingTabUnderlineLogged)
            {
                _missingTabUnderlineLogged = true;
                UiLog.LogWarning("No separate native tab underline found; using the native selected tab sprite.");
            }
            return null;
        }

        /// <summary>
        /// Looks at the source's "Selected" child and picks the first enabled, visible Image that
        /// looks like an underline. It must be at least half the tab's width and at most 35% of its
        /// height. Its centre must lie in the lower half and no more than half a height below the
        /// bottom.
        /// </summary>
        private static GameObject CopyTabUnderline(RectTransform source, Transform parent, Rect rect)
        {
            Transform selected = source == null ? null : source.Find("Selected");
            if (selected == null || source.rect.width <= 0f || source.rect.height <= 0f) return null;
            Vector3[] corners = new Vector3[4];
            foreach (Image image in selected.GetComponentsInChildren<Image>(true))
            {
                if (image == null || !image.enabled || image.color.a <= 0f) continue;
                image.rectTransform.GetWorldCorners(corners);
                Bounds extent = new Bounds(source.InverseTransformPoint(corners[0]), Vector3.zero);
                for (int corner = 1; corner < corners.Length; corner++)
                    extent.Encapsulate(source.InverseTransformPoint(corners[corner]));
                Rect area = source.rect;
                if (extent.size.x < area.width * 0.5f || extent.size.y <= 0f) continue;
                if (extent.size.y > area.height * 0.35f) continue;
                if (extent.center.y > area.center.y) continue;
                if (extent.center.y < area.yMin - area.height * 0.5f) continue;
                // Maps the underline proportionally into the new tab, flipping y because the
                // source's local y grows upward while rects here grow downward. For example, in a
                // 100 × 40 source spanning −50..50 by −20..20, a line at x −45..45 and y −20..−16
                // maps into a 120 × 36 tab at (6, 32.4), size 108 × 3.6.
                Rect placed = new Rect(
                    (extent.min.x - area.xMin) / area.width * rect.width,
                    (area.yMax - extent.max.y) / area.height * rect.height,
                    extent.size.x / area.width * rect.width,
                    extent.size.y / area.height * rect.height);
                Sprite sprite = image.overrideSprite ?? image.sprite;
                Image copy = sprite != null ? NativeUI.CreateImage(parent, sprite, placed)
                    : NativeUI.CreateImage(parent, image.color, placed);
                copy.type = image.type;
                copy.preserveAspect = image.preserveAspect;
                copy.fillCenter = image.fillCenter;
                copy.color = image.color;
                copy.pixelsPerUnitMultiplier = image.pixelsPerUnitMultiplier;
                copy.raycastTarget = false;
                return copy.gameObject;
            }
            return null;
        }

        /// <summary>
        /// Tries Jotunn's sprite lookup first and falls back to scanning all loaded sprites.
        /// </summary>
        private static Sprite ResolveTabSprite(string name, ref Sprite cached)
        {
            if (cached == null)
            {
                cached = GUIManager.Instance.GetSprite(name);
                if (cached == null) NativeSprite(name, ref cached);
            }
            return cached;
        }

        /// <summary>
        /// One tab button. It shows its selected state through native sprites, an optional copied
        /// underline and its caption colour.
        /// </summary>
        private sealed class Tab
        {
            public Button Button;
            public Sprite Normal;
            public Sprite Active;
            public Sprite Hover;
            public Sprite Disabled;
            public GameObject Underline;
            private bool _selected;
            public GameObject Root => Button.gameObject;
            public bool Selected => _selected;

            public void SetText(string text) { UI.SetButtonText(Button, text); }

            public void SetFont(Font font) { UI.SetButtonFont(Button, font); }

            /// <summary>
            /// The selected tab keeps its active sprite even on hover, while others show the hover
            /// sprite. A missing disabled sprite falls back to the normal one.
            /// </summary>
            public void SetSelected(bool selected)
            {
                _selected = selected;
                if (Underline != null) Underline.SetActive(selected);
                if (Button == null) return;
                if (Button.targetGraphic is Image image && Normal != null && Active != null)
                {
                    image.sprite = selected ? Active : Normal;
                    image.type = Image.Type.Sliced;
                    image.color = Color.white;
                    Button.transition = Selectable.Transition.SpriteSwap;
                    SpriteState states = Button.spriteState;
                    states.highlightedSprite = selected ? Active : (Hover ?? Normal);
                    states.pressedSprite = Active;
                    states.disabledSprite = Disabled ?? Normal;
                    Button.spriteState = states;
                }
                UpdateCaption();
            }

            public void SetEnabled(bool enabled)
            {
                if (Button == null) return;
                Button.interactable = enabled;
                UpdateCaption();
            }

            /// <summary>
            /// Disabled takes priority over selected, so a disabled selected tab still reads grey.
            /// </summary>
            private void UpdateCaption()
            {
                Color caption = !Button.interactable ? UI.NativeDisabledText :
                    _selected ? UI.NativeHeadingColor : UI.NativeButtonText;
                foreach (Graphic graphic in NativeUI.ButtonCaptions(Button))
                {
                    graphic.color = caption;
                }
            }
        }

        /// <summary>
        /// Row of tabs with at most one selected. SelectedIndex is −1 when no enabled tab exists.
        /// </summary>
        public sealed class TabGroup
        {
            public GameObject Root { get; }
            private readonly bool _underline;
            private readonly List<Tab> _tabs = new List<Tab>();
            public int SelectedIndex { get; private set; } = -1;

            public TabGroup(GameObject root, bool underline)
            {
                Root = root;
                _underline = underline;
            }

            /// <summary>
            /// The index is captured at creation so each click handler refers to its own tab.
            /// Clicks on a disabled tab are ignored. The first enabled tab added becomes selected
            /// automatically, without calling its onSelect.
            /// </summary>
            public int Add(string label, Rect rect, Action onSelect = null, bool enabled = true, Font font = null)
            {
                int index = _tabs.Count;
                Tab tab = CreateTab(Root.transform, () =>
                {
                    if (!_tabs[index].Button.interactable) return;
                    SetSelected(index);
                    onSelect?.Invoke();
                }, label, rect, false, enabled, _underline, font);
                _tabs.Add(tab);
                if (SelectedIndex < 0 && enabled) SetSelected(index);
                return index;
            }

            /// <summary>
            /// Ignores an out-of-range index or a disabled tab. Selecting from code does not run
            /// the tab's onSelect callback; only clicks do.
            /// </summary>
            public void SetSelected(int index)
            {
                if (index < 0 || index >= _tabs.Count || !_tabs[index].Button.interactable) return;
                SelectedIndex = index;
                for (int i = 0; i < _tabs.Count; i++) _tabs[i].SetSelected(i == index);
            }

            /// <summary>
            /// Disabling the selected tab clears the selection, then the first enabled tab is
            /// selected. If none is enabled, SelectedIndex stays −1.
            /// </summary>
            public void SetEnabled(int index, bool enabled)
            {
                if (index < 0 || index >= _tabs.Count) return;
                _tabs[index].SetEnabled(enabled);
                if (!enabled && SelectedIndex == index)
                {
                    _tabs[index].SetSelected(false);
                    SelectedIndex = -1;
                }
                if (SelectedIndex < 0)
                    for (int i = 0; i < _tabs.Count; i++)
                        if (_tabs[i].Button.interactable) { SetSelected(i); break; }
            }

            /// <summary>
            /// These index straight into the list, so an out-of-range index throws
            /// ArgumentOutOfRangeException.
            /// </summary>
            public void SetText(int index, string label) { _tabs[index].SetText(label); }
            public void SetFont(int index, Font font) { _tabs[index].SetFont(font); }
        }

        /// <summary>
        /// Keyed table with a fixed header strip and a scrolling body of rank and column cells,
        /// plus grid lines. Call SetRows to create or refresh rows, then SetOrder to position and
        /// rank them.
        /// </summary>
        public sealed class Table<TKey>
        {
            private const float RowHeight = 33f;
            /// <summary>
            /// Rows are 33 px high on a 35 px pitch, leaving a 2 px band for the horizontal grid
            /// lines.
            /// </summary>
            private const float RowPitch = 35f;
            private const float BodyX = 4f;
            private readonly Transform _root;
            private readonly Transform _content;
            private readonly ScrollView _scroll;
            private readonly float _width;
            private readonly float _minimumHeight;
            private readonly Column[] _columns;
            private readonly List<Action> _headers = new List<Action>();
            private readonly Dictionary<TKey, TableRow> _rows = new Dictionary<TKey, TableRow>();
            private readonly List<Image> _verticalLines = new List<Image>();
            private readonly List<Image> _horizontalLines = new List<Image>();
            private readonly Text _empty;
            public Transform Root => _root;

            public sealed class Column
            {
                public readonly Rect Bounds;
                public readonly int FontSize;
                public readonly TextAnchor Alignment;
                public readonly bool Fit;
                public readonly bool Icon;

                public Column(Rect bounds, int fontSize = 16, TextAnchor alignment = TextAnchor.MiddleLeft,
                    bool fit = false, bool icon = false)
                {
                    Bounds = bounds;
                    FontSize = fontSize;
                    Alignment = alignment;
                    Fit = fit;
                    Icon = icon;
                }
            }

            /// <summary>
            /// The header occupies the top 39 px, with a grid line at y 39. The body scroll starts
            /// at y 41 and is 47 px shorter than the table. createScroll must return a content
            /// transform whose parent holds the ScrollView. Each column boundary gets a header line
            /// and a body line shifted by BodyX into content space.
            /// </summary>
            public Table(Transform parent, Rect rect, IEnumerable<float> boundaries, Column[] columns,
                Func<Transform, Rect, float, Transform> createScroll, string emptyMessage)
            {
                _columns = columns;
                _root = NativeUI.CreatePanel(parent, rect).transform;
                _width = rect.width - 2f * BodyX - 9f;
                _minimumHeight = rect.height - 47f;
                NativeUI.CreateImage(_root, NativeGridLine, new Rect(3f, 39f, _width - 6f, 1f));
                _content = createScroll(_root, new Rect(BodyX, 41f,
                    rect.width - 2f * BodyX, _minimumHeight), _minimumHeight);
                _scroll = _content.parent.GetComponent<ScrollView>();
                foreach (float boundary in boundaries)
                {
                    NativeUI.CreateImage(_root, NativeGridLine, new Rect(boundary, BodyX, 1f, 37f));
                    _verticalLines.Add(NativeUI.CreateImage(_content, NativeGridLine,
                        new Rect(boundary - BodyX, 0f, 1f, _minimumHeight)));
                }
                _empty = NativeUI.CreateText(_content, emptyMessage, new Rect(BodyX, BodyX, _width - 12f, RowHeight), 16,
                    alignment: TextAnchor.MiddleCenter, tint: NativeSecondaryText);
            }

            /// <summary>
            /// The header is created unselected. Its selected and ascending state is re-read from
            /// the callbacks on every SetOrder.
            /// </summary>
            public void AddHeader(Rect bounds, string label, Action sort, Func<bool> selected,
                Func<bool> ascending, bool enabled)
            {
                Header header = UI.CreateHeader(_root, sort, label, bounds, enabled);
                _headers.Add(() => header.Set(selected(), ascending()));
            }

            private Rect RowBounds(int index) => new Rect(1f, 2f + index * RowPitch,
                _width - 4f, RowHeight);

            /// <summary>
            /// A new row is first placed at the slot after the existing rows; SetOrder moves it to
            /// its real index. Cells start empty and get their text and icon on the first update.
            /// </summary>
            private TableRow AddRow()
            {
                Transform row = NativeUI.CreatePanel(_content, RowBounds(_rows.Count)).transform;
                NativeUI.CreateImage(row, NativeWithAlpha(NativeRowColor, 0.26f),
                    new Rect(0f, 0f, _width - 4f, RowHeight));
                return new TableRow
                {
                    Root = row,
                    Rank = NativeUI.CreateText(row, "",
                        new Rect(7f, 0f, 51f, RowHeight),
                        16, null, Color.white, TextAnchor.MiddleCenter),
                    Cells = _columns.Select(_ => new Cell()).ToArray()
                };
            }

            /// <summary>
            /// Creates, updates or removes rows by key, with a null cell value shown as empty text.
            /// New rows are not ranked or placed until SetOrder runs.
            /// </summary>
            public void SetRows<T>(IReadOnlyList<T> entries, Func<T, TKey> key,
                Func<T, int, string> value, Func<T, int, string> icon = null)
            {
                ReconcileRows(_rows, entries, key, (_, __) => AddRow(),
                    (row, entry, index) =>
                    {
                        for (int column = 0; column < _columns.Length; column++)
                            SetCell(row, column, value(entry, column) ?? "", icon?.Invoke(entry, column));
                    },
                    row => row.Root.gameObject);
            }

            /// <summary>
            /// An icon column rebuilds its icon only when the prefab changes, and a present icon
            /// pushes the text 25 px right. A fit column recreates its label when the value
            /// changes, because FitText may have truncated the text and attached a tooltip. Plain
            /// columns just update the text.
            /// </summary>
            private void SetCell(TableRow row, int index, string value, string prefab)
            {
                Column column = _columns[index];
                Cell cell = row.Cells[index];
                Rect cellBounds = column.Bounds;
                if (column.Icon && cell.Prefab != prefab)
                {
                    if (cell.Icon != null) RemoveRow(cell.Icon.gameObject);
                    cell.Icon = UI.CreateItemIcon(row.Root, prefab,
                        new Rect(cellBounds.x, 6f,
                            NativeMarkerSize, NativeMarkerSize));
                    cell.Prefab = prefab;
                }
                if (cell.Icon != null)
                {
                    cellBounds.x += 25f;
                    cellBounds.width -= 25f;
                }
                if (column.Fit && cell.Label != null && cell.Value != value)
                {
                    RemoveRow(cell.Label.gameObject);
                    cell.Label = null;
                }
                if (cell.Label == null)
                {
                    cell.Label = NativeUI.CreateText(row.Root, value, cellBounds, column.FontSize,
                        null, Color.white, column.Alignment);
                    if (column.Fit) UI.FitText(cell.Label, _root, cellBounds.width);
                }
                else if (!column.Fit && cell.Value != value) cell.Label.text = value;
                NativeUI.SetRect(cell.Label.gameObject, cellBounds);
                cell.Value = value;
            }

            /// <summary>
            /// Every key in entries must already have a row, or the lookup throws
            /// KeyNotFoundException. rank receives the index and the total count and supplies the
            /// rank text. Headers and scroll extent are refreshed afterwards.
            /// </summary>
            public void SetOrder(IReadOnlyList<TKey> entries, Func<int, int, string> rank)
            {
                for (int index = 0; index < entries.Count; index++)
                {
                    TableRow row = _rows[entries[index]];
                    NativeUI.SetRect(row.Root.gameObject, RowBounds(index));
                    string text = rank(index, entries.Count);
                    if (row.Rank.text != text) row.Rank.text = text;
                }
                foreach (Action header in _headers) header();
                UpdateExtent(entries.Count);
            }

            /// <summary>
            /// The content height is the larger of the minimum height and count × 35 + 4. The empty
            /// message shows only for zero rows, and vertical lines stretch to the height.
            /// Horizontal lines fall at 36, 71, 106, and so on, in each gap between rows. The line
            /// pool grows as needed and unused lines are hidden rather than destroyed.
            /// </summary>
            private void UpdateExtent(int count)
            {
                float height = Mathf.Max(_minimumHeight, count * RowPitch + 4f);
                _scroll.SetContentHeight(height);
                _empty.gameObject.SetActive(count == 0);
                foreach (Image line in _verticalLines)
                {
                    Vector2 size = line.rectTransform.sizeDelta;
                    if (size.y != height)
                        line.rectTransform.sizeDelta = new Vector2(size.x, height);
                }
                int row = 0;
                for (float y = 36f; y < height; y += RowPitch)
                {
                    if (row == _horizontalLines.Count)
                    {
                        Image line = NativeUI.CreateImage(_content, NativeGridLine,
                            new Rect(0f, y, _width - 7f, 1f));
                        // New lines are inserted just after the vertical lines, ahead of the rows
                        // in sibling order, so they draw beneath row content.
                        line.transform.SetSiblingIndex(_verticalLines.Count + row);
                        _horizontalLines.Add(line);
                    }
                    _horizontalLines[row].gameObject.SetActive(true);
                    row++;
                }
                for (; row < _horizontalLines.Count; row++) _horizontalLines[row].gameObject.SetActive(false);
            }

            private sealed class TableRow
            {
                public Transform Root;
                public Text Rank;
                public Cell[] Cells;
            }

            private sealed class Cell
            {
                public Text Label;
                public Image Icon;
                public string Value;
                public string Prefab;
            }
        }

        /// <summary>
        /// Draws one 1.5 px bar per text line across its visible glyphs, at 53% of their height.
        /// Glyph extents come from regenerating the label's text with its own settings.
        /// </summary>
        public sealed class NativeStrikethrough : MaskableGraphic
        {
            public Text Label;

            protected override void OnPopulateMesh(VertexHelper mesh)
            {
                mesh.Clear();
                if (Label == null || Label.font == null || string.IsNullOrEmpty(Label.text)) return;
                TextGenerator generator = Label.cachedTextGenerator;
                generator.Populate(Label.text, Label.GetGenerationSettings(Label.rectTransform.rect.size));
                IList<UIVertex> vertices = generator.verts;
                IList<UILineInfo> lines = generator.lines;
                // The generator emits four vertices per character, so characters and vertices
                // convert by a factor of 4.
                int characters = vertices.Count / 4;
                if (characters == 0 || lines.Count == 0 || Label.pixelsPerUnit <= 0f) return;
                // Generator positions are in pixels; dividing by pixelsPerUnit gives local units.
                // The shift applies the same pixel snapping to every vertex as to the first one.
                float inverseScale = 1f / Label.pixelsPerUnit;
                Vector2 firstOrigin = (Vector2)vertices[0].position * inverseScale;
                Vector2 shift = Label.PixelAdjustPoint(firstOrigin) - firstOrigin;
                for (int i = 0; i < lines.Count; i++)
                {
                    int first = Mathf.Clamp(lines[i].startCharIdx, 0, characters);
                    int end = i + 1 < lines.Count ? Mathf.Clamp(lines[i + 1].startCharIdx, first, characters) : characters;
                    float left = float.PositiveInfinity, bottom = float.PositiveInfinity;
                    float right = float.NegativeInfinity, top = float.NegativeInfinity;
                    for (int character = first; character < end; character++)
                    {
                        float characterLeft = float.PositiveInfinity, characterBottom = float.PositiveInfinity;
                        float characterRight = float.NegativeInfinity, characterTop = float.NegativeInfinity;
                        for (int corner = 0; corner < 4; corner++)
                        {
                            Vector2 point = (Vector2)vertices[character * 4 + corner].position * inverseScale + shift;
                            characterLeft = Mathf.Min(characterLeft, point.x);
                            characterRight = Mathf.Max(characterRight, point.x);
                            characterBottom = Mathf.Min(characterBottom, point.y);
                            characterTop = Mathf.Max(characterTop, point.y);
                        }
                        // Zero-size quads, such as spaces, are skipped so the bar stops at the
                        // last visible glyph instead of running over trailing spaces.
                        if (characterRight - characterLeft < 0.01f || characterTop - characterBottom < 0.01f) continue;
                        left = Mathf.Min(left, characterLeft);
                        right = Mathf.Max(right, characterRight);
                        bottom = Mathf.Min(bottom, characterBottom);
                        top = Mathf.Max(top, characterTop);
                    }
                    if (right <= left || top <= bottom) continue;
                    float strikethrough = Mathf.Lerp(bottom, top, 0.53f);
                    int vertex = mesh.currentVertCount;
                    mesh.AddVert(new Vector2(left, strikethrough - 0.75f), color, Vector2.zero);
                    mesh.AddVert(new Vector2(left, strikethrough + 0.75f), color, Vector2.zero);
                    mesh.AddVert(new Vector2(right, strikethrough + 0.75f), color, Vector2.zero);
                    mesh.AddVert(new Vector2(right, strikethrough - 0.75f), color, Vector2.zero);
                    mesh.AddTriangle(vertex, vertex + 1, vertex + 2);
                    mesh.AddTriangle(vertex, vertex + 2, vertex + 3);
                }
            }
        }

        /// <summary>
        /// Checklist row: a checked item greys and strikes its label and lights its marker in
        /// heading colour.
        /// </summary>
        public sealed class Checkmark
        {
            public GameObject Root;
            public Text Label;
            public NativeStrikethrough Strike;
            public NativeMarkerGraphic Marker;
            public void SetFont(Font font) { SetTextFont(Label, font); Strike.SetVerticesDirty(); }
            public void Set(bool value)
            {
                Label.color = value ? NativeDisabledText : Color.white;
                Strike.enabled = value;
                Strike.color = Label.color;
                Strike.SetVerticesDirty();
                Marker.Set(value ? NativeHeadingColor : NativeInactiveMarkerColor);
            }
        }

        /// <summary>
        /// The label runs from x 47 to 58 px short of the right edge. The marker sits in that
        /// right-hand space, its left edge 37.5 px from the right and centred vertically.
        /// </summary>
        public static Checkmark CreateCheckmark(Transform parent, bool value, string label, Rect rect,
            string iconPrefab = null, Font font = null)
        {
            Transform root = NativeUI.CreatePanel(parent, rect, true, NativeRowColor).transform;
            if (!string.IsNullOrEmpty(iconPrefab))
                CreateItemIcon(root, iconPrefab, new Rect(7f, 2f, NativeItemIconSize, NativeItemIconSize));
            Text text = NativeUI.CreateText(root, label,
                new Rect(47f, 0f, rect.width - 105f, rect.height),
                17, font, value ? NativeDisabledText : Color.white, TextAnchor.MiddleLeft);
            NativeMarkerGraphic marker = CreateMarker(root, value ? NativeHeadingColor : NativeInactiveMarkerColor,
                new Rect(rect.width - 37.5f,
                    (rect.height - NativeMarkerSize) / 2f, NativeMarkerSize, NativeMarkerSize));
            var control = new Checkmark { Root = root.gameObject, Label = text, Marker = marker, Strike = StrikeText(text) };
            control.Set(value);
            return control;
        }

        /// <summary>
        /// Updates the native UITooltip and any HoverHint on the target, so text stays current
        /// whichever tooltip kind was attached.
        /// </summary>
        public static void SetTooltipText(GameObject target, string caption)
        {
            if (target == null) return;
            NativeUI.SetNativeTooltipText(target.GetComponent<UITooltip>(), caption);
            target.GetComponent<HoverHint>()?.SetText(caption);
        }

        public static void SetTextFont(Text label, Font font)
        {
            if (label != null) label.font = NativeUI.ResolveTextFont(font);
        }

        /// <summary>
        /// The strike object is stretched over the label and shares its pivot, so vertex positions
        /// taken from the label's text generator line up without conversion.
        /// </summary>
        public static NativeStrikethrough StrikeText(Text label)
        {
            GameObject line = NativeUI.CreatePanel(label.transform, new Rect(0f, 0f, 0f, 0f));
            RectTransform rect = line.GetComponent<RectTransform>();
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.pivot = label.rectTransform.pivot;
            rect.offsetMin = rect.offsetMax = Vector2.zero;
            var strike = line.AddComponent<NativeStrikethrough>();
            strike.Label = label;
            strike.color = label.color;
            strike.raycastTarget = false;
            strike.SetVerticesDirty();
            return strike;
        }

        /// <summary>
        /// Text that fits within width − 3 is left as is. Otherwise characters are removed from the
        /// end, trimming trailing spaces before the ellipsis, until it fits; the result can be just
        /// "…". Rich text is off so markup counts as plain characters while cutting. Only truncated
        /// labels get a tooltip with the full text, native if available, else a rounded tip between
        /// 120 and 440 px wide.
        /// </summary>
        public static void FitText(Text label, Transform panel, float width)
        {
            string full = label.text ?? "";
            if (full.Length == 0) return;
            label.resizeTextForBestFit = false;
            label.horizontalOverflow = HorizontalWrapMode.Overflow;
            label.supportRichText = false;
            float originalWidth = label.preferredWidth;
            if (originalWidth <= width - 3f) return;
            int shown = full.Length;
            do
            {
                shown--;
                label.text = full.Substring(0, shown).TrimEnd() + "…";
            } while (shown > 0 && label.preferredWidth > width - 3f);
            label.raycastTarget = true;
            if (NativeUI.CreateTooltip(label.gameObject, full) != null) return;
            float tipWidth = Mathf.Clamp(originalWidth + 18f, 120f, 440f);
            CreateRoundedTooltip(label.gameObject, panel, full,
                new Rect(8f, 40f, tipWidth, 36f),
                label.rectTransform);
        }

        /// <summary>
        /// The tip is built hidden under panel with a 14 pt centred caption. HoverHint on the
        /// target receives the tip, its label and the anchor to position against.
        /// </summary>
        public static HoverHint CreateRoundedTooltip(GameObject target, Transform panel, string caption,
            Rect rect, RectTransform anchor = null, Font font = null)
        {
            GameObject tip = CreateRoundedSurface(panel, NativeTooltipColor, rect).gameObject;
            Text label = NativeUI.CreateText(tip.transform, caption, new Rect(3f, 0f,
                rect.width - 6f, rect.height), 14, font, Color.white, TextAnchor.MiddleCenter);
            label.supportRichText = false;
            tip.SetActive(false);
            HoverHint hint = target.AddComponent<HoverHint>();
            hint.Tip = tip;
            hint.Anchor = anchor;
            hint.Label = label;
            return hint;
        }
    }
}

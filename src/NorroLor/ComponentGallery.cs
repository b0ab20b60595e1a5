/*
 * Renders each interface control sample on an isolated world-space canvas and saves the frames as
 * PNG files. A console command starts one coroutine per host, which waits for the console to
 * close. It then builds each sample, waits for layout and focus to settle, and captures it through
 * a private camera that sees only layer 31. The `_stage` field holds the single live capture rig
 * and is disposed after every sample. File checks decide the final report and a marker file, and a
 * hand-written APNG encoder joins the pulse frames into one animated image.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BepInEx;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace NorroLor
{
    /// <summary>
    /// Lives on the host GameObject and owns at most one export at a time. `_running` blocks a
    /// second start until the coroutine's final `finally` clears it.
    /// </summary>
    internal sealed class ComponentGallery : MonoBehaviour
    {
        /// <summary>
        /// Used in two ways: as the border in UI units around each sample inside the canvas, and as
        /// both the colour-difference threshold and the pixel margin in `CropBackground`.
        /// </summary>
        private const int Padding = 12;
        /// <summary>
        /// The render texture is four times the canvas size. `CapturePng` then downsamples it to
        /// `OutputScale`, so a 224-unit-wide canvas renders at 896 pixels and is saved at 448.
        /// </summary>
        private const int CaptureScale = 4;
        private const int OutputScale = 2;
        /// <summary>
        /// Every built object is moved to this layer. The capture camera's culling mask has only
        /// this bit set, so it draws nothing else.
        /// </summary>
        private const int CaptureLayer = 31;
        /// <summary>
        /// The item prefab looked up for icons. `Export` refuses to start unless its icon is
        /// already loaded.
        /// </summary>
        private const string ExampleItem = "Coins";
        private const System.Reflection.BindingFlags InstanceFlags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
        private const System.Reflection.BindingFlags StaticFlags = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
        /// <summary>
        /// Camera clear colour. `CropBackground` treats the bottom-left pixel, normally this
        /// colour, as the background to trim.
        /// </summary>
        private static readonly Color Background = new Color(0.105f, 0.105f, 0.105f, 1f);
        /// <summary>
        /// No-op callbacks passed to controls that require a handler; the gallery only needs their
        /// visuals.
        /// </summary>
        private static readonly Action Click = () => { };
        private static readonly Action<int> ChangeNumber = _ => { };

        private bool _running;
        private CaptureStage _stage;
        /// <summary>
        /// The game tooltip that the gallery hovered, kept so `HideNativeTooltip` closes only that
        /// one.
        /// </summary>
        private UITooltip _nativeTooltip;

        /// <summary>
        /// Registers two console commands with identical bodies. Each checks that a world and UI
        /// assets are present, adds or reuses the component on `host`, and starts an export. `log`
        /// receives every progress message, which is also echoed to the console.
        /// </summary>
        internal static void RegisterCommands(GameObject host, Action<string> log)
        {
            new Terminal.ConsoleCommand("norrolor_gallery", "Export all NorroLor components and variants to PNG. Close F5 console to start.", args =>
            {
                // Export needs a non-headless client, the custom GUI canvas, `ObjectDB` and the
                // inventory GUI. Without them no coroutine starts.
                if (GUIManager.IsHeadless() || GUIManager.Instance == null || GUIManager.CustomGUIFront == null || ObjectDB.instance == null || InventoryGui.instance == null)
                {
                    args.Context.AddString("Load a world and wait for UI assets before exporting the component gallery.");
                    return;
                }
                ComponentGallery gallery = host.GetComponent<ComponentGallery>() ?? host.AddComponent<ComponentGallery>();
                // The timestamp goes down to milliseconds, so every run writes to its own folder
                // under the config path.
                string folder = Path.Combine(Paths.ConfigPath, "NorroLor", "Gallery", DateTime.Now.ToString("yyyyMMdd_HHmmss_fff"));
                // `BeginExport` returns false while a run is active, so a second command reports
                // instead of starting a parallel export.
                if (!gallery.BeginExport(folder, message => { log(message); Console.instance?.AddString(message); }))
                {
                    args.Context.AddString("A component gallery export is already running.");
                    return;
                }
                args.Context.AddString("Close the console with F5 to export NorroLor component PNGs. Keep the world loaded until the completion message.");
            });
            new Terminal.ConsoleCommand("yamm_ui_gallery", "Alias for norrolor_gallery.", args =>
            {
                if (GUIManager.IsHeadless() || GUIManager.Instance == null || GUIManager.CustomGUIFront == null || ObjectDB.instance == null || InventoryGui.instance == null)
                {
                    args.Context.AddString("Load a world and wait for UI assets before exporting the component gallery.");
                    return;
                }
                ComponentGallery gallery = host.GetComponent<ComponentGallery>() ?? host.AddComponent<ComponentGallery>();
                string folder = Path.Combine(Paths.ConfigPath, "NorroLor", "Gallery", DateTime.Now.ToString("yyyyMMdd_HHmmss_fff"));
                if (!gallery.BeginExport(folder, message => { log(message); Console.instance?.AddString(message); }))
                {
                    args.Context.AddString("A component gallery export is already running.");
                    return;
                }
                args.Context.AddString("Close the console with F5 to export NorroLor component PNGs. Keep the world loaded until the completion message.");
            });
        }

        /// <summary>
        /// Only sets the flag and starts the coroutine. `Export` clears `_running` in its final
        /// `finally`, including on cancel or early failure.
        /// </summary>
        internal bool BeginExport(string folder, Action<string> report)
        {
            if (_running)
                return false;
            _running = true;
            StartCoroutine(Export(folder, report));
            return true;
        }

        /// <summary>
        /// Builds the list of samples fresh each run. Each one names its output path, its content
        /// size in UI units, and a builder called with the stage content and a rect at 0,0 of that
        /// size. Optional flags select the native tooltip capture and a `Prepare` step.
        /// </summary>
        private static List<Sample> Samples()
        {
            List<Sample> samples = new List<Sample>();
            // `Prepare` runs at different times by sample. For the focused input it runs during
            // build so focus can settle over later frames. For every other sample it runs in
            // `SaveSample` just before capture.
            void Add(string path, int width, int height, Action<Transform, Rect> build, bool nativeTooltip = false, Action<Transform> prepare = null)
                => samples.Add(new Sample { Path = path, Width = width, Height = height, Build = build, NativeTooltip = nativeTooltip, Prepare = prepare });
            Add("Controls/Button/Primary", 200, 40, (p, r) => UI.CreatePrimaryButton(p, Click, "Confirm", r));
            // The extra arguments produce the pulsing variant. Its path makes `Sample.Animated`
            // true, so it is saved as a multi-frame APNG.
            Add("Controls/Button/Primary_Pulse", 200, 40, (p, r) => UI.CreatePrimaryButton(p, Click, "Confirm", r, true, true));

            Add("Controls/Button/Increment", 32, 28, (p, r) => UI.CreateIncrementButton(p, Click, r));
            Add("Controls/Button/Increment_Disabled", 32, 28, (p, r) => UI.CreateIncrementButton(p, Click, r, false));
            Add("Controls/Button/Decrement", 32, 28, (p, r) => UI.CreateDecrementButton(p, Click, r));
            Add("Controls/Button/Decrement_Disabled", 32, 28, (p, r) => UI.CreateDecrementButton(p, Click, r, false));
            Add("Controls/Button/Reset", 48, 32, (p, r) => UI.CreateResetButton(p, Click, r));
            Add("Controls/InfoButton/Default", 22, 22, (p, r) => UI.CreateInfoButton(p, "More information", r));
            // The hover state is forced by calling the visual's pointer-enter handler with null
            // event data right before capture.
            Add("Controls/InfoButton/Hover", 22, 22, (p, r) => UI.CreateInfoButton(p, null, r), false,
                p => p.GetComponentInChildren<NativeInfoButtonVisual>().OnPointerEnter(null));
            Add("Controls/InfoButton/Disabled", 22, 22, (p, r) => UI.SetButtonEnabled(UI.CreateInfoButton(p, null, r), false));
            Add("Feedback/ProgressBar/Default", 260, 40, (p, r) => UI.CreateProgressBar(p, 0.75f, r, ""));
            Add("Feedback/ProgressBar/WithCaption", 260, 40, (p, r) => UI.CreateProgressBar(p, 0.75f, r, "75%"));
            Add("Feedback/ProgressBar/EmptyWithCaption", 260, 40, (p, r) => UI.CreateProgressBar(p, 0f, r, "0%"));
            Add("Controls/SignedSlider/Positive", 240, 30, (p, r) => UI.CreateSignedSlider(p, ChangeNumber, 30, -100, 100, r));
            Add("Controls/SignedSlider/Negative", 240, 30, (p, r) => UI.CreateSignedSlider(p, ChangeNumber, -30, -100, 100, r));
            Add("Controls/Slider/Default", 240, 30, (p, r) => UI.CreateSlider(p, ChangeNumber, 40, 0, 100, r));
            Add("Controls/Slider/Disabled", 240, 30, (p, r) => UI.CreateSlider(p, ChangeNumber, 40, 0, 100, r).SetEnabled(false));
            Add("Controls/SignedSlider/Locked", 240, 30, (p, r) => UI.CreateSignedSlider(p, ChangeNumber, 0, -100, 0, r).SetRange(0, -100, 0, 0));
            Add("Controls/SignedSlider/Limited", 240, 30, (p, r) => UI.CreateSignedSlider(p, ChangeNumber, 30, -100, 100, r, 55));
            // The sample is taller than the slider: the slider sits at y 40, 30 high, and the
            // value tooltip is parented to the content so it falls inside the captured area.
            Add("Controls/SignedSlider/ValueTooltip", 240, 72, (p, r) => UI.CreateSignedSlider(p, ChangeNumber, 40, -100, 100, new Rect(0f, 40f, r.width, 30f), formatCaption: value => value + " / 100", tooltipParent: p), prepare: delegate (Transform p)
            {
                // Simulates a left-button press and drag start on the slider feedback so its value
                // tooltip appears. The event data uses the current EventSystem.
                NativeSliderFeedback feedback = p.GetComponentInChildren<NativeSliderFeedback>();
                PointerEventData data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
                feedback.OnPointerDown(data);
                feedback.OnBeginDrag(data);
            });
            // This path is the only one for which `Sample.FocusInput` is true. `Export` saves and
            // restores the prior UI selection around it.
            Add("Controls/InputField/Focused", 220, 36, (p, r) => UI.CreateInputField(p, null, "Example text", r), false, p =>
            {
                InputField input = p.GetComponentInChildren<InputField>();
                // A blink rate of zero keeps the caret from blinking, so the capture does not
                // depend on the blink phase.
                input.caretBlinkRate = 0f;
                input.Select();
                input.ActivateInputField();
            });
            Add("Controls/InputField/CustomTextBounds", 220, 40, (p, r) => UI.CreateInputField(p, null, "Centered", r, new Rect(4f, 0f, 212f, 40f), fontSize: 18, alignment: TextAnchor.MiddleCenter));
            Add("Controls/InputField/Placeholder", 220, 36, (p, r) => UI.CreateInputField(p, null, "", r, placeholderText: "Search items…"));
            Add("Controls/InputField/Disabled", 220, 36, (p, r) => UI.SetInputFieldEnabled(UI.CreateInputField(p, null, "Example text", r), false));
            Add("Controls/QuantitySelector/Default", 180, 28, (p, r) => UI.CreateQuantitySelector(p, ChangeNumber, 25, 0, 100, r));
            Add("Controls/QuantitySelector/WithMaximum", 180, 28, (p, r) => UI.CreateQuantitySelector(p, ChangeNumber, 25, 0, 100, r, showMaximum: true));
            Add("Controls/QuantitySelector/Signed", 180, 28, (p, r) => UI.CreateQuantitySelector(p, ChangeNumber, -25, -100, 100, r));
            Add("Controls/QuantitySelector/Disabled", 180, 28, (p, r) => UI.CreateQuantitySelector(p, ChangeNumber, 25, 0, 100, r, false, false));
            Add("Controls/Checkmark/Inactive", 200, 30, (p, r) => UI.CreateCheckmark(p, false, "Requirement", r));
            Add("Controls/Checkmark/Active", 200, 30, (p, r) => UI.CreateCheckmark(p, true, "Requirement", r));
            Add("Controls/Checkmark/ActiveIcon", 200, 30, (p, r) => UI.CreateCheckmark(p, true, "Requirement", r, iconPrefab: ExampleItem));
            Add("Controls/Checkmark/InactiveIcon", 200, 30, (p, r) => UI.CreateCheckmark(p, false, "Requirement", r, iconPrefab: ExampleItem));
            Add("Navigation/TabGroup/Default", 368, 40, (p, r) => BuildTabGroup(p, r, false));
            Add("Navigation/TabGroup/Underline", 368, 56, (p, r) => BuildTabGroup(p, r, true));
            Add("Layout/Header/Unselected", 180, 30, (p, r) => UI.CreateHeader(p, Click, "Name", r, true, false, false));
            Add("Layout/Header/Ascending", 180, 30, (p, r) => UI.CreateHeader(p, Click, "Name", r, true, true, true));
            Add("Layout/Header/Descending", 180, 30, (p, r) => UI.CreateHeader(p, Click, "Name", r, true, true, false));
            Add("Layout/Header/Disabled", 180, 30, (p, r) => UI.CreateHeader(p, Click, "Name", r, false, false, false));
            Add("Layout/Panel/Outlined", 240, 100, (p, r) => UI.CreateOutlinedPanel(p, r));
            Add("Layout/Row/Item", 360, 36, (p, r) => UI.CreateItemRow(p, ExampleItem, ExampleItem, "25 / 100", r));
            Add("Layout/Row/StruckItem", 360, 36, (p, r) => UI.CreateItemRow(p, ExampleItem, ExampleItem, "100 / 100", r, true));
            Add("Layout/Row/Value", 360, 36, (p, r) => UI.CreateValueRow(p, "Value", "25", r));
            Add("Layout/Row/Comparison", 360, 36, (p, r) => UI.CreateValueRow(p, "Value", "10 → 20", r));
            Add("Layout/ScrollView/Default", 280, 140, (p, r) => BuildScroll(p, r, true));
            Add("Layout/ScrollView/Horizontal", 280, 140, BuildHorizontalScroll);
            Add("Typography/Text/Strikethrough", 240, 32, (p, r) => UI.StrikeText(NativeUI.CreateText(p, "Completed requirement", r)));
            Add("Typography/Amount/Compact", 180, 36, (p, r) => UI.CreateAmount(p, 250L, r));
            Add("Typography/Amount/CompactIcon", 180, 36, (p, r) => UI.CreateAmount(p, 250L, r, ExampleItem));
            Add("Typography/Amount/CenteredIcon", 220, 40, (p, r) => UI.CreateIconAmount(p, 1250L, ExampleItem, r));
            Add("Typography/Amount/CenteredPrefix", 220, 40, (p, r) => UI.CreatePrefixedAmount(p, 1250L, "Total:", r));
            Add("Typography/Amount/CompactSigned", 180, 36, (p, r) => UI.CreateAmount(p, -250L, r));
            Add("Typography/Amount/CompactIconSigned", 180, 36, (p, r) => UI.CreateAmount(p, -250L, r, ExampleItem));
            Add("Typography/Amount/CenteredIconDimmed", 220, 40, (p, r) => UI.CreateIconAmount(p, 1250L, ExampleItem, r).SetDimmed(true));
            Add("Typography/Amount/CenteredPrefixDimmed", 220, 40, (p, r) => UI.CreatePrefixedAmount(p, 1250L, "Total:", r).SetDimmed(true));
            // Throwing turns a missing icon into a recorded skip for this file instead of an empty
            // image.
            Add("Graphics/Image/ItemIcon", 48, 48, (p, r) => { if (UI.CreateItemIcon(p, ExampleItem, r) == null) throw new InvalidOperationException("Item icon is not available."); });
            Add("Graphics/Marker/Plain", 28, 28, (p, r) => UI.CreateMarker(p, UI.NativeActiveMarkerColor, r, false));
            Add("Graphics/Marker/Outlined", 28, 28, (p, r) => UI.CreateMarker(p, UI.NativeActiveMarkerColor, r, true));
            Add("Graphics/Marker/Muted", 28, 28, (p, r) => UI.CreateMarker(p, UI.NativeInactiveMarkerColor, r, false));
            Add("Graphics/Marker/MutedOutlined", 28, 28, (p, r) => UI.CreateMarker(p, UI.NativeInactiveMarkerColor, r, true));
            Add("Overlays/Dialog/Default", 400, 106, (p, r) => UI.CreateDialog(p, "Dialog", r));
            Add("Overlays/Dialog/LeftAligned", 400, 106, (p, r) => UI.CreateDialog(p, "Dialog", r, leftAlignedTitle: true));
            Add("Overlays/Dialog/SingleAction", 400, 146, (p, r) => UI.CreateDialogAction(UI.CreateDialog(p, "Dialog", r).Content, Click, "Confirm", r.width, r.height));
            Add("Overlays/Dialog/DualAction", 400, 146, (p, r) => UI.CreateDialogActions(UI.CreateDialog(p, "Dialog", r).Content, Click, Click, "Confirm", r.width, r.height));
            // The notification is created without a rect, so its root is placed into the sample
            // rect afterward.
            Add("Overlays/Notification/Default", 560, 90, (p, r) => NativeUI.SetRect(UI.CreateNotification(p, "Notification", "Example notification text").Root, r));
            // The only sample under `Overlays/Tooltip/`, so `Sample.Crop` trims it to its visible
            // bounds.
            Add("Overlays/Tooltip/Rounded_Fixed", 210, 32, (p, r) => BuildRoundedTooltip(p, r));
            return samples;
        }

        /// <summary>
        /// Three 116-wide tabs at x 0, 126 and 252 with 10-unit gaps end exactly at 368, the sample
        /// width. The last tab is added with `false`.
        /// </summary>
        private static void BuildTabGroup(Transform parent, Rect rect, bool underline)
        {
            UI.TabGroup tabs = UI.CreateTabGroup(parent, rect, underline);
            tabs.Add("Overview", new Rect(0, 0, 116, 40), Click);
            tabs.Add("Trading", new Rect(126, 0, 116, 40), Click);
            tabs.Add("Locked", new Rect(252, 0, 116, 40), Click, false);
            tabs.SetSelected(1);
        }

        /// <summary>
        /// Six 36-unit rows fill the 216-unit content height passed to the scroll view, which is
        /// taller than the 140-unit sample, so the content overflows. Rows are 262 wide, that is
        /// 280 minus 18.
        /// </summary>
        private static void BuildScroll(Transform parent, Rect rect, bool snap, bool background = true)
        {
            ScrollView scroll = UI.CreateScrollView(parent, rect, 216f, background, 36f, 6f, snap);
            for (int i = 0; i < 6; ++i)
                UI.CreateValueRow(scroll.content, "Row " + (i + 1), ((i + 1) * 10).ToString(), new Rect(3f, i * 36f, rect.width - 18f, 32f));
            scroll.verticalNormalizedPosition = 1f;
        }

        /// <summary>
        /// Six 152-unit slots starting at x 4 match the 912-unit content width. Each item is 148
        /// wide and the sample height minus 20 tall.
        /// </summary>
        private static void BuildHorizontalScroll(Transform parent, Rect rect)
        {
            ScrollView scroll = UI.CreateHorizontalScrollView(parent, rect, 912f, true, 152f, 6f, true);
            for (int i = 0; i < 6; ++i)
                UI.CreateValueRow(scroll.content, "Item", ((i + 1) * 10).ToString(), new Rect(4f + i * 152f, 4f, 148f, rect.height - 20f));
            scroll.horizontalNormalizedPosition = 0f;
        }

        /// <summary>
        /// A hidden button carries the hover hint. Its `CanvasGroup` alpha of 0 hides the button so
        /// only the tooltip shows, and pointer-enter with null data opens the tooltip without a
        /// real pointer.
        /// </summary>
        private static void BuildRoundedTooltip(Transform parent, Rect rect)
        {
            var button = NativeUI.CreateButton(parent, Click, "Hover", new Rect(0f, 0f, 140f, 36f));
            HoverHint hint = UI.CreateRoundedTooltip(button.gameObject, parent, "Example tooltip", rect);
            button.gameObject.AddComponent<CanvasGroup>().alpha = 0f;
            hint.OnPointerEnter(null);
        }

        /// <summary>
        /// Waits for the console to close, then checks the folder and example icon, and captures
        /// every sample in order. Each sample is yielded across frames so layout, focus and
        /// tooltips can update. The stage is always disposed before moving on, and `ReportExport`
        /// runs once at the end.
        /// </summary>
        private IEnumerator Export(string folder, Action<string> report)
        {
            int saved = 0;
            List<string> failures = new List<string>();
            // Starts with every expected file name; names are removed as files save. Ordinal
            // comparison keeps file names matched exactly as `FileName` produces them.
            HashSet<string> remaining = new HashSet<string>(StringComparer.Ordinal);
            List<Sample> samples = null;
            bool cancelled = false;
            GameObject priorSelection = null;
            bool restoreSelection = false;
            try
            {
                // Captures only start after the console is hidden, so the console is not open
                // during any capture.
                while (Console.IsVisible())
                    yield return null;
                // Folder creation or a missing icon ends the run here. `samples` is still null
                // then, so `finally` skips the summary and only this message is reported.
                if (!Try(() => Directory.CreateDirectory(folder), out string error)) { report("Component export failed: " + error); yield break; }
                if (!Try(() =>
                {
                    GameObject prefab = ObjectDB.instance == null ? null : ObjectDB.instance.GetItemPrefab(ExampleItem);
                    if (prefab == null || prefab.GetComponent<ItemDrop>()?.m_itemData?.GetIcon() == null)
                        throw new InvalidOperationException("The example item icon is not loaded. Enter a world and try again.");
                }, out error)) { report("Component export failed: " + error); yield break; }
                samples = Samples();
                foreach (Sample sample in samples)
                    remaining.Add(FileName(sample));
                report($"Exporting {samples.Count} component PNGs to {folder}. Keep the world loaded until the completion message.");
                foreach (Sample sample in samples)
                {
                    // A world unload or loss of the UI mid-run stops the loop. `cancelled` adds a
                    // note to the error list.
                    if (GUIManager.IsHeadless() || ObjectDB.instance == null)
                    {
                        cancelled = true;
                        break;
                    }
                    error = null;
                    // The current selection is remembered only for the focused-input sample, so
                    // the game's UI selection can be restored after focus was forced.
                    restoreSelection = sample.FocusInput;
                    if (restoreSelection)
                        priorSelection = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;
                    Try(() => BuildSample(sample), out error);
                    if (error == null)
                    {
                        // The real-time wait ignores time scale. The end-of-frame wait lets layout
                        // and rendering of the new stage complete before any further step.
                        yield return new WaitForSecondsRealtime(0.18f);
                        yield return new WaitForEndOfFrame();
                        if (restoreSelection)
                        {
                            // Checks the field actually gained focus and moves the caret to the
                            // end. The extra frame lets the label and caret redraw before saving.
                            Try(PrepareFocusedInput, out error);
                            yield return null;
                            yield return new WaitForEndOfFrame();
                        }
                        // For samples flagged for the native tooltip, this shows the game's own
                        // tooltip, copies its popup into the stage and closes the original, then
                        // waits a frame for the copy to render.
                        if (error == null && sample.NativeTooltip)
                        {
                            Try(() => CaptureNativeTooltip(sample), out error);
                            yield return null;
                            yield return new WaitForEndOfFrame();
                        }
                    }
                    string fileName = FileName(sample);
                    // Saving is attempted only if every earlier step succeeded. On failure,
                    // `error` carries the message from whichever step failed, so the next branch
                    // records it.
                    if (error == null && Try(() => SaveSample(sample, Path.Combine(folder, fileName)), out error))
                    {
                        saved++;
                        remaining.Remove(fileName);
                    }
                    else if (error != null)
                    {
                        failures.Add(fileName + ": " + error);
                        report("Component export skipped " + failures[failures.Count - 1]);
                    }
                    // Restores selection before the stage is destroyed so `RestoreInputSelection`
                    // can still find and deactivate the input field.
                    if (restoreSelection)
                    {
                        RestoreInputSelection(priorSelection);
                        restoreSelection = false;
                    }
                    DisposeStage();
                    // One frame between samples lets the previous rig's deferred destroy complete
                    // before the next stage is built.
                    yield return null;
                }
            }
            finally
            {
                // Cleanup runs whenever the iterator leaves the try block, including after a break
                // or an exception. `restoreSelection` is still true only if the focused sample was
                // left midway.
                try
                {
                    if (restoreSelection)
                        RestoreInputSelection(priorSelection);
                    HideNativeTooltip();
                    DisposeStage();
                }
                finally
                {
                    // Cleared in an inner `finally`, so a failing cleanup step cannot leave the
                    // component locked against new exports.
                    _running = false;
                    if (samples != null)
                        ReportExport(folder, report, samples, remaining, failures, saved, cancelled);
                }
            }
        }

        /// <summary>
        /// Creates a fresh stage, runs the sample's builder into its content panel, and moves
        /// everything to the capture layer. The focused-input `Prepare` runs here so focus can
        /// settle over the following frames.
        /// </summary>
        private void BuildSample(Sample sample)
        {
            _stage = new CaptureStage(transform, sample.Width, sample.Height);
            sample.Build(_stage.Content, new Rect(0f, 0f, sample.Width, sample.Height));
            SetLayer(_stage.Content);
            if (sample.FocusInput)
                sample.Prepare?.Invoke(_stage.Content);
        }

        /// <summary>
        /// Throws if the first input field under the stage is not focused. This turns a failed
        /// focus into a skipped file rather than an unfocused image.
        /// </summary>
        private InputField GetFocusedInput()
        {
            InputField input = _stage.Content.GetComponentInChildren<InputField>();
            if (!input.isFocused)
                throw new InvalidOperationException("Input field could not receive focus.");
            return input;
        }

        private void PrepareFocusedInput()
        {
            InputField input = GetFocusedInput();
            // Moves the caret to the end without extending a selection. The forced label and
            // canvas updates make the text and caret current before capture.
            input.MoveTextEnd(false);
            input.ForceLabelUpdate();
            Canvas.ForceUpdateCanvases();
        }

        /// <summary>
        /// The game tooltip is hidden in `finally` even if copying fails, so it never stays open
        /// over the game UI.
        /// </summary>
        private void CaptureNativeTooltip(Sample sample)
        {
            try
            {
                if (BeginNativeTooltip(_stage.Content))
                    CopyNativeTooltip(_stage.Content, sample.Width, sample.Height);
            }
            finally
            {
                HideNativeTooltip();
            }
        }

        /// <summary>
        /// The focused input only has its focus re-checked here, since its `Prepare` already ran.
        /// Other samples apply their `Prepare` now so the state is fresh for the capture.
        /// </summary>
        private void SaveSample(Sample sample, string path)
        {
            if (sample.FocusInput)
                GetFocusedInput();
            else
                sample.Prepare?.Invoke(_stage.Content);
            if (sample.Animated)
                _stage.SavePulse(path);
            else
                _stage.Save(path, sample.Crop);
        }

        /// <summary>
        /// Re-adds any expected file not found on disk, so the summary reflects what was really
        /// written. Success requires no missing files and no recorded failures. It then writes
        /// `ExportComplete.txt` listing all names; otherwise it writes `ExportErrors.txt`, starting
        /// with a count line, then the failures, the cancel note and each missing file in sample
        /// order.
        /// </summary>
        private static void ReportExport(string folder, Action<string> report, List<Sample> samples, HashSet<string> remaining, List<string> failures, int saved, bool cancelled)
        {
            foreach (Sample sample in samples)
            {
                string file = FileName(sample);
                if (!File.Exists(Path.Combine(folder, file)))
                    remaining.Add(file);
            }
            if (remaining.Count == 0 && failures.Count == 0)
            {
                if (Try(() => File.WriteAllLines(Path.Combine(folder, "ExportComplete.txt"), samples.ConvertAll(FileName)), out string writeError))
                    report($"NorroLor gallery complete: {saved}/{samples.Count} PNGs in {folder}");
                else
                    report("Gallery PNGs saved, but the completion marker could not be written: " + writeError);
            }
            else
            {
                failures.Insert(0, $"Incomplete export: {saved}/{samples.Count} PNGs saved.");
                if (cancelled)
                    failures.Add("Export interrupted because the world or UI is no longer available.");
                foreach (Sample sample in samples)
                    if (remaining.Contains(FileName(sample)))
                        failures.Add("Missing: " + FileName(sample));
                if (!Try(() => File.WriteAllLines(Path.Combine(folder, "ExportErrors.txt"), failures), out string writeError))
                    report("Could not write ExportErrors.txt: " + writeError);
                report($"NorroLor gallery incomplete: {saved}/{samples.Count} PNGs in {folder}. See ExportErrors.txt.");
            }
        }

        /// <summary>
        /// Flattens the sample path into one lowercase file name, e.g. "Controls/Button/Primary"
        /// becomes "controls_button_primary.png".
        /// </summary>
        private static string FileName(Sample sample) => sample.Path.Replace('/', '_').ToLowerInvariant() + ".png";

        /// <summary>
        /// Deactivates the stage's input field and reselects the remembered object. Errors are
        /// swallowed because this runs during cleanup.
        /// </summary>
        private void RestoreInputSelection(GameObject previous)
        {
            Try(() =>
            {
                InputField input = _stage?.Content?.GetComponentInChildren<InputField>();
                if (input != null)
                    input.DeactivateInputField();
                if (EventSystem.current != null)
                    EventSystem.current.SetSelectedGameObject(previous);
            }, out _);
        }

        /// <summary>
        /// Runs an action and turns any exception into a message. `GetBaseException` unwraps nested
        /// exceptions such as the wrapper that reflection `Invoke` throws, so the reported text is
        /// the innermost cause.
        /// </summary>
        private static bool Try(Action action, out string error)
        {
            try
            {
                action();
                error = null;
                return true;
            }
            catch (Exception exception)
            {
                error = exception.GetBaseException().Message;
                return false;
            }
        }

        /// <summary>
        /// Returns true when a game `UITooltip` exists and its non-public `OnHoverStart` was
        /// invoked through reflection. If there is only a `HoverHint`, it triggers that hint and
        /// returns false so no popup copy is made. With neither it throws.
        /// </summary>
        private bool BeginNativeTooltip(Transform parent)
        {
            _nativeTooltip = parent.GetComponentInChildren<UITooltip>();
            if (_nativeTooltip == null)
            {
                HoverHint hint = parent.GetComponentInChildren<HoverHint>();
                if (hint != null)
                {
                    hint.OnPointerEnter(null);
                    return false;
                }
            }
            if (_nativeTooltip == null)
                throw new InvalidOperationException("Native tooltip assets are not available.");
            var method = typeof(UITooltip).GetMethod("OnHoverStart", InstanceFlags, null, new[] { typeof(GameObject) }, null);
            if (method == null)
                throw new MissingMethodException("UITooltip.OnHoverStart(GameObject)");
            method.Invoke(_nativeTooltip, new object[] { _nativeTooltip.gameObject });
            return true;
        }

        /// <summary>
        /// Reads the game tooltip's static current-tooltip and popup fields to confirm the popup
        /// belongs to the gallery's tooltip. It forces layout to get a real size and places a
        /// scaled copy of the popup inside the stage, because the original lives outside the
        /// captured canvas.
        /// </summary>
        private void CopyNativeTooltip(Transform parent, int width, int height)
        {
            Type type = typeof(UITooltip);
            var current = type.GetField("m_current", StaticFlags);
            var tooltip = type.GetField("m_tooltip", StaticFlags);
            if (current == null || tooltip == null)
                throw new MissingFieldException("UITooltip native popup fields");
            if (current.GetValue(null) as UITooltip != _nativeTooltip)
                throw new InvalidOperationException("OnHoverStart did not select the gallery tooltip.");
            GameObject popup = tooltip.GetValue(null) as GameObject;
            if (popup == null)
                throw new InvalidOperationException("OnHoverStart did not create a native tooltip popup.");
            popup.SetActive(true);
            RectTransform popupRect = popup.transform as RectTransform;
            if (popupRect == null)
                throw new InvalidOperationException("Native tooltip has no RectTransform.");
            Canvas.ForceUpdateCanvases();
            LayoutRebuilder.ForceRebuildLayoutImmediate(popupRect);
            Canvas.ForceUpdateCanvases();
            Vector2 popupSize = popupRect.rect.size;
            if (popupSize.x <= 0f || popupSize.y <= 0f)
                throw new InvalidOperationException("Native tooltip has empty layout bounds.");

            GameObject copy = UnityEngine.Object.Instantiate(popup, parent, false);
            copy.SetActive(true);
            NativeUI.SetRect(copy, new Rect(4f, 40f, popupSize.x, popupSize.y));
            // The scale never grows the copy and shrinks it to fit the 4-unit sides and the area
            // below y 40. Example: a 240×30 popup in a 200×100 sample gives min(1, 192/240, 56/30)
            // = 0.8.
            float fit = Mathf.Min(1f, (width - 8f) / popupSize.x, (height - 40f - 4f) / popupSize.y);
            copy.transform.localScale = Vector3.one * fit;
            // The copy is a new hierarchy, so it must be moved to the capture layer or the
            // camera's culling mask would skip it.
            SetLayer(copy.transform);
            LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)copy.transform);
            Canvas.ForceUpdateCanvases();
        }

        /// <summary>
        /// Hides the game tooltip only if it is still the one the gallery opened, so a tooltip
        /// shown by other code stays visible. The field is cleared regardless.
        /// </summary>
        private void HideNativeTooltip()
        {
            if (_nativeTooltip == null)
                return;
            Try(() =>
            {
                Type type = typeof(UITooltip);
                var current = type.GetField("m_current", StaticFlags);
                if (current?.GetValue(null) as UITooltip == _nativeTooltip)
                {
                    type.GetMethod("HideTooltip", StaticFlags, null, Type.EmptyTypes, null)?.Invoke(null, null);
                }
            }, out _);
            _nativeTooltip = null;
        }

        private static void SetLayer(Transform root)
        {
            // Includes inactive children, so objects that activate later are already on the
            // capture layer.
            foreach (Transform transform in root.GetComponentsInChildren<Transform>(true))
                transform.gameObject.layer = CaptureLayer;
        }

        private void DisposeStage()
        {
            _stage?.Dispose();
            _stage = null;
        }

        private void OnDestroy()
        {
            HideNativeTooltip();
            DisposeStage();
        }

        /// <summary>
        /// Finds the box of pixels whose summed RGB difference from the bottom-left pixel is at
        /// least 12, grows it by 12 pixels on each side within the image, and copies those rows
        /// into a new texture. If no pixel differs, the whole image is kept. Example: content
        /// spanning x 30–90 in a 200-wide image gives columns 18–102, a width of 85.
        /// </summary>
        private static Texture2D CropBackground(Texture2D source)
        {
            Color32[] pixels = source.GetPixels32();
            int width = source.width;
            int height = source.height;
            Color32 corner = pixels[0];
            int left = width, right = -1, bottom = height, top = -1;
            for (int y = 0; y < height; ++y)
                for (int x = 0; x < width; ++x)
                {
                    Color32 pixel = pixels[y * width + x];
                    if (Math.Abs(pixel.r - corner.r) + Math.Abs(pixel.g - corner.g) + Math.Abs(pixel.b - corner.b) >= Padding)
                    {
                        left = Math.Min(left, x); right = Math.Max(right, x); bottom = Math.Min(bottom, y); top = Math.Max(top, y);
                    }
                }
            if (right < left)
            {
                left = bottom = 0;
                right = width - 1;
                top = height - 1;
            }
            left = Math.Max(0, left - Padding);
            right = Math.Min(width - 1, right + Padding);
            bottom = Math.Max(0, bottom - Padding);
            top = Math.Min(height - 1, top + Padding);
            int cropWidth = right - left + 1;
            int cropHeight = top - bottom + 1;
            Texture2D result = new Texture2D(cropWidth, cropHeight, TextureFormat.RGBA32, false);
            Color32[] output = new Color32[cropWidth * cropHeight];
            for (int y = 0; y < cropHeight; ++y)
                Array.Copy(pixels, (bottom + y) * width + left, output, y * cropWidth, cropWidth);
            result.SetPixels32(output);
            result.Apply(false, false);
            return result;
        }

        /// <summary>
        /// The behaviour flags are derived from exact path strings, so renaming a sample path also
        /// changes how it is focused, animated or cropped.
        /// </summary>
        private sealed class Sample
        {
            internal string Path;
            internal int Width;
            internal int Height;
            internal Action<Transform, Rect> Build;
            internal bool NativeTooltip;
            internal Action<Transform> Prepare;
            internal bool FocusInput => Path == "Controls/InputField/Focused";
            internal bool Animated => Path == "Controls/Button/Primary_Pulse";
            internal bool Crop => Path.StartsWith("Overlays/Tooltip/", StringComparison.Ordinal);
        }

        /// <summary>
        /// Builds an APNG from single-frame PNGs of equal size. It reuses the first PNG's signature
        /// and IHDR, adds an acTL with the frame count and zero plays, meaning loop forever, and
        /// copies that PNG's chunks before its first IDAT. Each frame then gets an fcTL; the first
        /// frame keeps plain IDAT so ordinary viewers show it, and later frames become fdAT.
        /// </summary>
        private static byte[] EncodeAnimatedPng(List<byte[]> frames, int delayMs)
        {
            if (frames.Count == 0)
                throw new ArgumentException("No animation frames.");
            using (MemoryStream output = new MemoryStream())
            {
                byte[] source = frames[0];
                output.Write(source, 0, 8);
                // In a PNG, the IHDR data begins at byte 16 after the 8-byte signature and the
                // chunk's length and type, with width then height. The first chunk after IHDR
                // starts at byte 33, that is 8 + 8 + 13 + 4.
                int width = ReadInt(source, 16);
                int height = ReadInt(source, 20);
                int sequence = 0;
                WriteChunk(output, "IHDR", Slice(source, 16, 13));
                WriteChunk(output, "acTL", BigEndianBytes(frames.Count, 0));
                for (int offset = 33; offset < source.Length;)
                {
                    int length = ReadInt(source, offset);
                    string kind = Encoding.ASCII.GetString(source, offset + 4, 4);
                    if (kind == "IDAT" || kind == "IEND") break;
                    WriteChunk(output, kind, Slice(source, offset + 8, length));
                    offset += length + 12;
                }
                for (int frame = 0; frame < frames.Count; ++frame)
                {
                    byte[] png = frames[frame];
                    if (ReadInt(png, 16) != width || ReadInt(png, 20) != height) throw new InvalidOperationException("Animation dimensions changed.");
                    // An fcTL body holds the sequence number, width, height and x/y offsets of 0.
                    // The two-byte delay numerator is `delayMs` and the denominator bytes 3 and
                    // 232 give 1000, so each frame lasts `delayMs` milliseconds. Dispose and blend
                    // ops stay 0.
                    byte[] control = new byte[26];
                    Array.Copy(BigEndianBytes(sequence++, width, height, 0, 0), control, 20);
                    control[20] = (byte)(delayMs >> 8); control[21] = (byte)delayMs;
                    control[22] = 3; control[23] = 232;
                    WriteChunk(output, "fcTL", control);
                    for (int offset = 33; offset < png.Length;)
                    {
                        int length = ReadInt(png, offset);
                        string kind = Encoding.ASCII.GetString(png, offset + 4, 4);
                        if (kind == "IEND") break;
                        byte[] data = Slice(png, offset + 8, length);
                        if (kind == "IDAT")
                        {
                            if (frame == 0) WriteChunk(output, "IDAT", data);
                            else
                            {
                                byte[] frameData = new byte[length + 4];
                                // fdAT data is the IDAT payload prefixed with its own sequence
                                // number. fcTL and fdAT share one increasing counter, and every
                                // IDAT chunk of a frame takes the next number.
                                Array.Copy(BigEndianBytes(sequence++), frameData, 4);
                                Array.Copy(data, 0, frameData, 4, length);
                                WriteChunk(output, "fdAT", frameData);
                            }
                        }
                        offset += length + 12;
                    }
                }
                WriteChunk(output, "IEND", new byte[0]);
                return output.ToArray();
            }
        }

        /// <summary>
        /// Reads a big-endian 32-bit integer, the byte order PNG uses for lengths and sizes.
        /// </summary>
        private static int ReadInt(byte[] data, int offset)
            => data[offset] << 24 | data[offset + 1] << 16 | data[offset + 2] << 8 | data[offset + 3];

        private static byte[] Slice(byte[] data, int start, int length)
        {
            byte[] result = new byte[length];
            Array.Copy(data, start, result, 0, length);
            return result;
        }

        /// <summary>
        /// Packs each value as four big-endian bytes, e.g. 1000 becomes 00 00 03 E8.
        /// </summary>
        private static byte[] BigEndianBytes(params int[] values)
        {
            byte[] result = new byte[values.Length * 4];
            for (int i = 0; i < values.Length; ++i)
                for (int b = 0; b < 4; ++b)
                    result[i * 4 + b] = (byte)(values[i] >> (24 - b * 8));
            return result;
        }

        /// <summary>
        /// Writes a chunk as length, four-letter type, data, then a CRC-32 over type and data only.
        /// The CRC starts at all ones and is inverted at the end.
        /// </summary>
        private static void WriteChunk(Stream output, string kind, byte[] data)
        {
            byte[] name = Encoding.ASCII.GetBytes(kind);
            output.Write(BigEndianBytes(data.Length), 0, 4);
            output.Write(name, 0, 4);
            output.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFFu;
            foreach (byte value in name) crc = CrcByte(crc, value);
            foreach (byte value in data) crc = CrcByte(crc, value);
            output.Write(BigEndianBytes((int)~crc), 0, 4);
        }

        /// <summary>
        /// Adds one byte to the CRC bit by bit with the reflected CRC-32 polynomial used by PNG.
        /// </summary>
        private static uint CrcByte(uint crc, byte value)
        {
            crc ^= value;
            for (int bit = 0; bit < 8; ++bit)
                crc = (crc >> 1) ^ ((crc & 1u) != 0 ? 0xEDB88320u : 0u);
            return crc;
        }

        /// <summary>
        /// One disposable capture rig per sample: a disabled camera, a render texture, and a
        /// world-space canvas whose content panel receives the sample. `Dispose` tears it all down,
        /// and the constructor calls it itself if setup fails partway.
        /// </summary>
        private sealed class CaptureStage : IDisposable
        {
            private GameObject _rig;
            private Camera _camera;
            private RenderTexture _texture;
            internal Transform Content { get; private set; }

            internal CaptureStage(Transform owner, int width, int height)
            {
                try
                {
                    // The canvas adds `Padding` on every side, e.g. a 200×40 sample gets a 224×64
                    // canvas.
                    int canvasWidth = width + 2 * Padding;
                    int canvasHeight = height + 2 * Padding;
                    _rig = new GameObject("NorroLor_Capture");
                    _rig.transform.SetParent(owner, false);
                    // The rig sits far below the world origin so the capture setup is placed well
                    // away from it.
                    _rig.transform.position = new Vector3(0f, -10000f, 0f);
                    _rig.transform.rotation = Quaternion.identity;
                    GameObject cameraObject = new GameObject("Camera", typeof(Camera));
                    cameraObject.transform.SetParent(_rig.transform, false);
                    cameraObject.transform.localPosition = new Vector3(0f, 0f, -2f);
                    _camera = cameraObject.GetComponent<Camera>();
                    // Disabled so the camera renders only when `CapturePng` calls `Render`.
                    _camera.enabled = false;
                    _camera.orthographic = true;
                    // The canvas is scaled by 0.01, so a 64-unit-high canvas is 0.64 world units
                    // tall. Half of that, 0.32, is the orthographic size, which frames the canvas
                    // height exactly.
                    _camera.orthographicSize = canvasHeight * 0.005f;
                    _camera.aspect = (float)canvasWidth / canvasHeight;
                    _camera.nearClipPlane = 0.01f;
                    // The camera sits at z -2 and the canvas at z 0, well inside the 0.01–4 clip
                    // range.
                    _camera.farClipPlane = 4f;
                    _camera.clearFlags = CameraClearFlags.SolidColor;
                    _camera.backgroundColor = Background;
                    _camera.cullingMask = 1 << CaptureLayer;
                    _camera.allowHDR = false;
                    _camera.allowMSAA = false;
                    _texture = new RenderTexture(canvasWidth * CaptureScale, canvasHeight * CaptureScale, 24, RenderTextureFormat.ARGB32);
                    _texture.filterMode = FilterMode.Bilinear;
                    if (!_texture.Create())
                        throw new InvalidOperationException("Could not create capture render texture.");
                    _camera.targetTexture = _texture;

                    GameObject canvasObject = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)) { layer = CaptureLayer };
                    canvasObject.transform.SetParent(_rig.transform, false);
                    RectTransform canvasRect = canvasObject.GetComponent<RectTransform>();
                    canvasRect.anchorMin = canvasRect.anchorMax = canvasRect.pivot = new Vector2(0.5f, 0.5f);
                    canvasRect.sizeDelta = new Vector2(canvasWidth, canvasHeight);
                    canvasRect.localPosition = Vector3.zero;
                    canvasRect.localScale = Vector3.one * 0.01f;
                    Canvas canvas = canvasObject.GetComponent<Canvas>();
                    canvas.renderMode = RenderMode.WorldSpace;
                    canvas.worldCamera = _camera;
                    Canvas sharedCanvas = GUIManager.CustomGUIFront == null ? null : GUIManager.CustomGUIFront.GetComponent<Canvas>();
                    // Matching the shared GUI canvas keeps sprite sizing and the extra shader
                    // channels the same as the live UI. The listed channels are used when that
                    // canvas is missing.
                    canvas.referencePixelsPerUnit = sharedCanvas != null ? sharedCanvas.referencePixelsPerUnit : 50f;
                    canvas.additionalShaderChannels = sharedCanvas != null ? sharedCanvas.additionalShaderChannels : AdditionalCanvasShaderChannels.TexCoord1 | AdditionalCanvasShaderChannels.Normal | AdditionalCanvasShaderChannels.Tangent;
                    canvas.scaleFactor = CaptureScale;
                    // The content panel is inset by `Padding`, so every sample has a border of
                    // background around it.
                    Content = NativeUI.CreatePanel(canvasRect, new Rect(Padding, Padding, width, height)).transform;
                }
                catch
                {
                    Dispose();
                    throw;
                }
            }

            internal void Save(string path, bool crop = false) => File.WriteAllBytes(path, CapturePng(crop));

            /// <summary>
            /// Disables the pulse components so their own updates cannot move the animation. It
            /// then drives them to 14 fixed times from 0 to 1.3 seconds in 0.1-second steps, and
            /// encodes the frames at 100 ms each, which matches that step.
            /// </summary>
            internal void SavePulse(string path)
            {
                NativePulseGraphic[] pulses = Content.GetComponentsInChildren<NativePulseGraphic>();
                if (pulses.Length == 0)
                    throw new InvalidOperationException("Pulse animation is missing.");
                List<byte[]> frames = new List<byte[]>(14);
                foreach (NativePulseGraphic pulse in pulses)
                    pulse.enabled = false;
                for (int step = 0; step < 14; ++step)
                {
                    foreach (NativePulseGraphic pulse in pulses)
                        pulse.ApplyAt(step * 0.1f);
                    frames.Add(CapturePng(false));
                }
                File.WriteAllBytes(path, ComponentGallery.EncodeAnimatedPng(frames, 100));
            }

            /// <summary>
            /// Renders the camera into the large texture and blits it down to twice the canvas size
            /// with bilinear filtering. It reads the pixels back as RGB without alpha and returns
            /// the PNG, cropped if asked. `finally` restores the previous active render texture and
            /// frees the temporaries on every path.
            /// </summary>
            private byte[] CapturePng(bool crop)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)Content);
                Canvas.ForceUpdateCanvases();
                // Re-applies the capture layer in case the sample created children after it was
                // built.
                ComponentGallery.SetLayer(Content);
                RenderTexture priorTarget = RenderTexture.active;
                Texture2D texture = null;
                RenderTexture downsampled = null;
                try
                {
                    _camera.Render();
                    // Integer arithmetic: 896 / 4 * 2 = 448, so the output is always twice the
                    // canvas size.
                    int outputWidth = _texture.width / CaptureScale * OutputScale;
                    int outputHeight = _texture.height / CaptureScale * OutputScale;
                    downsampled = RenderTexture.GetTemporary(outputWidth, outputHeight, 0, RenderTextureFormat.ARGB32);
                    Graphics.Blit(_texture, downsampled);
                    RenderTexture.active = downsampled;
                    texture = new Texture2D(outputWidth, outputHeight, TextureFormat.RGB24, false);
                    texture.ReadPixels(new Rect(0, 0, outputWidth, outputHeight), 0, 0);
                    texture.Apply(false, false);
                    if (!crop) return texture.EncodeToPNG();
                    Texture2D cropped = ComponentGallery.CropBackground(texture);
                    try { return cropped.EncodeToPNG(); }
                    finally { UnityEngine.Object.Destroy(cropped); }
                }
                finally
                {
                    RenderTexture.active = priorTarget;
                    if (texture != null) UnityEngine.Object.Destroy(texture);
                    if (downsampled != null) RenderTexture.ReleaseTemporary(downsampled);
                }
            }

            /// <summary>
            /// Safe to call on a partly built stage, since every member is null-checked.
            /// </summary>
            public void Dispose()
            {
                if (_camera != null) _camera.targetTexture = null;
                if (_rig != null)
                {
                    // Deactivated first because `Destroy` takes effect only later in the frame.
                    // Until then the rig, on the same layer and position as the next stage, would
                    // still be drawable.
                    _rig.SetActive(false);
                    UnityEngine.Object.Destroy(_rig);
                }
                if (_texture != null)
                {
                    _texture.Release();
                    UnityEngine.Object.Destroy(_texture);
                }
                _rig = null;
                _camera = null;
                _texture = null;
            }
        }
    }
}

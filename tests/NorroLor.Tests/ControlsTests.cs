/*
 * Jobs 5–10: buttons, input fields, quantity selectors, sliders, progress bars and tabs, built and
 * driven through UI/NativeUI as another plug-in does, with pointer events and engine frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace NorroLor.Tests
{
    /// <summary>
    /// Each test opens a fresh TestGame world in a using block, builds controls on a panel, then
    /// drives them with pointer events, Input state and Engine frames, and checks values, colours,
    /// callbacks and RectTransform boxes.
    /// </summary>
    public class ControlsTests
    {
        /// <summary>
        /// The event is run straight on the target's GameObject, with no raycast. It carries the
        /// left button because Button's click handler ignores other buttons.
        /// </summary>
        private static void Send<T>(Component target, ExecuteEvents.EventFunction<T> handler) where T : IEventSystemHandler =>
            ExecuteEvents.Execute(target.gameObject, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, handler);

        /// <summary>
        /// This is a click with no press or release around it, so it tests only the click path.
        /// Hold-to-repeat tests send pointer-down and pointer-up on their own.
        /// </summary>
        private static void Click(Component target) => Send(target, ExecuteEvents.pointerClickHandler);

        /// <summary>
        /// Takes the first Text among what NativeUI.ButtonCaptions returns for the button.
        /// </summary>
        private static Text Caption(Button button) => NativeUI.ButtonCaptions(button).OfType<Text>().First();

        /// <summary>
        /// The field first needs a frame to become focused. The typed string is only read on the
        /// next frame, and each character arrives as its own change: "Elm" reports "E", "El", then
        /// "Elm".
        /// </summary>
        private static void Type(InputField field, string typed)
        {
            field.Select();
            field.ActivateInputField();
            Engine.Step();
            Input.inputString = typed;
            Engine.Step();
        }

        /// <summary>
        /// Color's == compares through Vector4 equality, which allows a tiny difference per
        /// channel. That is why this counts as near rather than exact.
        /// </summary>
        private static void Near(Color expected, Color actual) => Assert.True(expected == actual, $"expected {expected}, got {actual}");

        /// <summary>
        /// The Rect is built from anchoredPosition and sizeDelta, not from world corners. A child
        /// placed 4 units down therefore shows y = -4, as in the input field's text box.
        /// </summary>
        private static Rect Box(Component element) => new Rect(((RectTransform)element.transform).anchoredPosition, ((RectTransform)element.transform).sizeDelta);
        private static float X(Component element) => ((RectTransform)element.transform).anchoredPosition.x;
        private static float Width(Component element) => ((RectTransform)element.transform).sizeDelta.x;

        [Fact]
        public void Buttons_ClickRepeatAndRecolourCaptions()
        {
            using var game = TestGame.World();
            Transform panel = TestGame.Panel();
            int clicks = 0, primaryClicks = 0;
            // NativeUI.CreateButton is the plain button: one click fires the callback once, and
            // its caption uses the native button text colour.
            Button normal = NativeUI.CreateButton(panel, () => clicks++, "Close", new Rect(0f, 0f, 100f, 30f));
            Click(normal);
            Assert.Equal(1, clicks);
            Near(UI.NativeButtonText, Caption(normal).color);

            Button primary = UI.CreatePrimaryButton(panel, () => primaryClicks++, "Craft", new Rect(0f, 40f, 100f, 30f));
            Near(UI.NativeHeadingColor, Caption(primary).color);
            // A disabled primary button greys its caption and ignores the click below. Re-enabling
            // brings back the heading colour, not the plain button colour.
            UI.SetButtonEnabled(primary, false);
            Near(UI.NativeDisabledText, Caption(primary).color);
            Click(primary);
            Assert.Equal(0, primaryClicks);
            UI.SetButtonEnabled(primary, true);
            Near(UI.NativeHeadingColor, Caption(primary).color);
            UI.SetButtonText(primary, "Build");
            UI.SetButtonFont(primary, GUIManager.Instance.NorseBold);
            Assert.Equal("Build", Caption(primary).text);
            Assert.Same(GUIManager.Instance.NorseBold, Caption(primary).font);

            // Held for 0.5 s: fires at 0.35, 0.425 and 0.5 (each on the first frame at or after its
            // time), and the click on release adds nothing.
            var times = new List<float>();
            // The callback records Time.unscaledTime, so each entry in times is the moment one
            // repeat fired.
            Button timed = UI.CreateRepeatButton(panel, () => times.Add(Time.unscaledTime), "More", new Rect(0f, 80f, 100f, 30f));
            float pressed = Time.unscaledTime;
            Input.SetMouseButton(0, true);
            Send(timed, ExecuteEvents.pointerDownHandler);
            // Thirty steps make the 0.5 s hold described above, which puts one step at about 1/60
            // s.
            Engine.Step(30);
            Input.SetMouseButton(0, false);
            Send(timed, ExecuteEvents.pointerUpHandler);
            // The release click comes after repeats have fired, so the test expects it to add
            // nothing to the three entries.
            Click(timed);
            Assert.Equal(3, times.Count);
            // Repeat i is due at 0.35 + 0.075·i s after the press. The range allows a hair early
            // and up to one Engine.FrameStep late; for i = 2 that is 0.5 − 0.0001 to 0.5 +
            // FrameStep.
            for (int index = 0; index < times.Count; index++)
                Assert.InRange(times[index] - pressed, 0.35f + 0.075f * index - 0.0001f, 0.35f + 0.075f * index + Engine.FrameStep);
        }

        [Fact]
        public void RepeatButton_ShortPressClicksOnce_AndHoldingStopsOnReleaseExitOrDisable()
        {
            using var game = TestGame.World();
            int fired = 0;
            Button repeat = UI.CreateIncrementButton(TestGame.Panel(), () => fired++, new Rect(0f, 0f, 28f, 28f));
            Input.SetMouseButton(0, true);
            Send(repeat, ExecuteEvents.pointerDownHandler);
            // Ten frames is about 0.17 s, short of the 0.35 s first repeat. The single count must
            // therefore come from the click on release.
            Engine.Step(10);
            Input.SetMouseButton(0, false);
            Send(repeat, ExecuteEvents.pointerUpHandler);
            Click(repeat);
            Assert.Equal(1, fired);

            // The button goes up without a pointer-up reaching it, the pointer leaves, or the button is disabled.
            foreach (Action stop in new Action[] { () => Input.SetMouseButton(0, false), () => Send(repeat, ExecuteEvents.pointerExitHandler), () => UI.SetButtonEnabled(repeat, false) })
            {
                fired = 0;
                // Each pass re-enables the button first, because the third stop action leaves it
                // disabled.
                UI.SetButtonEnabled(repeat, true);
                Input.SetMouseButton(0, true);
                Send(repeat, ExecuteEvents.pointerDownHandler);
                // Twenty-two frames is about 0.37 s. That passes the first repeat at 0.35 s but
                // not the second at 0.425 s, so exactly one call is expected.
                Engine.Step(22);
                Assert.Equal(1, fired);
                stop();
                // After a stop, neither this click nor 30 more frames may fire again.
                Click(repeat);
                Engine.Step(30);
                Assert.Equal(1, fired);
                // The mouse is released and a frame stepped, so the next pass starts from an
                // unpressed button.
                Input.SetMouseButton(0, false);
                Engine.Step();
            }
        }

        [Fact]
        public void Buttons_PulseRunsOnlyWhileEnabled_AndResetRefreshShowIconAndHoverWord()
        {
            using var game = TestGame.World();
            Transform panel = TestGame.Panel();
            // A null callback is accepted here; the test only watches the pulsing caption colour.
            Button primary = UI.CreatePrimaryButton(panel, null, "Craft", new Rect(0f, 0f, 100f, 30f), pulseCaption: true);
            for (int frame = 0; frame < 6; frame++)
            {
                Engine.Step(7);
                // The caption moves between the heading colour and white by (sin(t·5/7·2π) + 1)/2,
                // a 1.4 s period. Where sin is 1 it is white, and where sin is −1 it is the
                // heading colour. Sampling every 7 frames catches different points of the wave.
                Near(Color.Lerp(UI.NativeHeadingColor, Color.white, (Mathf.Sin(Time.unscaledTime * (5f / 7f) * Mathf.PI * 2) + 1) * .5f), Caption(primary).color);
            }
            UI.SetButtonEnabled(primary, false);
            // Twenty frames after disabling, the caption must still be the disabled grey, so the
            // pulse no longer writes to it.
            Engine.Step(20);
            Near(UI.NativeDisabledText, Caption(primary).color);

            foreach (bool refresh in new[] { false, true })
            {
                Rect rect = new Rect(100f, 100f, 24f, 24f);
                // Both kinds are built in the same 24×24 rect. They differ only in tooltip text:
                // same sprite, same icon box and an empty caption.
                Button button = refresh ? UI.CreateRefreshButton(panel, null, rect) : UI.CreateResetButton(panel, null, rect);
                Assert.Equal("", Caption(button).text);
                // Single() requires exactly one Image besides the button's own background, and
                // that Image is the icon.
                Image icon = button.GetComponentsInChildren<Image>().Single(image => image != button.image);
                Assert.Equal("refresh_icon", icon.sprite.name);
                // The icon sits at anchored (10, −10) with size 4×4 inside the 24×24 button.
                Assert.Equal(new Rect(10f, -10f, 4f, 4f), Box(icon));
                Assert.Equal(refresh ? "Refresh" : "Reset", button.GetComponent<UITooltip>().m_text);
            }
        }

        [Fact]
        public void Buttons_InfoButtonHoverLookIsMaskedWhileDisabledAndComesBack()
        {
            using var game = TestGame.World();
            Button info = UI.CreateInfoButton(TestGame.Panel(), "About this", new Rect(0f, 0f, 18f, 18f));
            // One frame is stepped before the colours are read, and the assertions below expect
            // idle colours after it.
            Engine.Step();
            var face = (NativeMarkerGraphic)info.targetGraphic;
            Text caption = info.GetComponentsInChildren<Text>().Single(text => text.text == "i");
            Color idle = new Color(.31f, .25f, .17f, 1f), hover = new Color(.96f, .71f, .30f, 1f);
            Assert.Equal("About this", info.GetComponent<UITooltip>().m_text);
            Near(idle, face.color);
            Near(UI.NativeButtonText, caption.color);

            Send(info, ExecuteEvents.pointerEnterHandler);
            Near(hover, face.color);
            Near(Color.white, caption.color);
            // Disabling while the pointer is still inside shows the idle face and grey caption.
            // Re-enabling brings back the hover face without a new pointer-enter.
            UI.SetButtonEnabled(info, false);
            Near(idle, face.color);
            Near(UI.NativeDisabledText, caption.color);
            UI.SetButtonEnabled(info, true);
            Near(hover, face.color);
            Send(info, ExecuteEvents.pointerExitHandler);
            Near(idle, face.color);
        }

        [Fact]
        public void InputFields_PlaceholderTextRectEnablingFontAndSignedDisplay()
        {
            using var game = TestGame.World();
            Transform panel = TestGame.Panel();
            var changes = new List<string>();
            // The second Rect is the text area: (6, 4, 150, 22) shows up below as the box (6, −4,
            // 150, 22).
            InputField field = UI.CreateInputField(panel, changes.Add, "Oak", new Rect(10f, 10f, 200f, 30f),
                new Rect(6f, 4f, 150f, 22f), placeholderText: "Name…");
            var placeholder = (Text)field.placeholder;
            Assert.Equal(("Oak", "Name…", FontStyle.Italic), (field.text, placeholder.text, placeholder.fontStyle));
            Assert.Equal(new Rect(6f, -4f, 150f, 22f), Box(field.textComponent));
            Assert.True(field.textComponent.resizeTextForBestFit);
            // A field made without a text-area Rect keeps best fit off, unlike the one above.
            Assert.False(UI.CreateInputField(panel, null, "", new Rect(0f, 50f, 200f, 30f)).textComponent.resizeTextForBestFit);
            Type(field, "Elm");
            Assert.Equal(new[] { "E", "El", "Elm" }, changes);

            UI.SetInputFieldEnabled(field, false);
            Assert.False(field.interactable);
            Near(UI.NativeDisabledText, field.textComponent.color);
            // Placeholder alpha is 0.65 over the disabled colour when off, and 0.68 over the
            // secondary text colour when on.
            Near(UI.NativeWithAlpha(UI.NativeDisabledText, 0.65f), placeholder.color);
            UI.SetInputFieldEnabled(field, true);
            Near(Color.white, field.textComponent.color);
            Near(UI.NativeWithAlpha(UI.NativeSecondaryText, 0.68f), placeholder.color);
            UI.SetInputFieldFont(field, GUIManager.Instance.NorseBold);
            // Setting the font changes both the typed text and the placeholder.
            Assert.Equal((GUIManager.Instance.NorseBold, GUIManager.Instance.NorseBold), (field.textComponent.font, placeholder.font));

            // A quantity field without a maximum shows its value through the signed display.
            UI.QuantitySelector quantity = UI.CreateQuantitySelector(panel, null, -7, -50, 50, new Rect(0f, 100f, 200f, 28f));
            // Unfocused, the field's own text is clear and a separate display Text shows the
            // formatted signed value. For −7 that display sits at x = −2.
            var display = quantity.Field.GetComponent<NativeSignedInputDisplay>().Display;
            Engine.Step();
            Assert.Equal((UI.NativeSignedQuantity(-7, true, "0"), true, -2f), (display.text, display.enabled, X(display)));
            Assert.Equal(Color.clear, quantity.Field.textComponent.color);
            quantity.Field.Select();
            quantity.Field.ActivateInputField();
            // Two frames after activation the display is hidden and the raw "-7" shows in white
            // for editing.
            Engine.Step(2);
            Assert.False(display.enabled);
            Assert.Equal(("-7", Color.white), (quantity.Field.textComponent.text, quantity.Field.textComponent.color));
            // The newline ends the edit. The display then shows "12" again and moves to x = 2 for
            // the positive value.
            Input.inputString = "12\n";
            Engine.Step(2);
            Assert.Equal(("12", true, 2f), (display.text, display.enabled, X(display)));
        }

        [Fact]
        public void QuantitySelector_TypingClampsStepsAndLinksToItsSlider()
        {
            using var game = TestGame.World();
            Transform panel = TestGame.Panel();
            var reported = new List<int>();
            // With showMaximum set, Stock shows the maximum, "50".
            UI.QuantitySelector quantity = UI.CreateQuantitySelector(panel, reported.Add, 10, 0, 50, new Rect(0f, 0f, 200f, 28f), showMaximum: true);
            Assert.Equal(("10", "50"), (quantity.Field.text, quantity.Stock.text));
            // Typing 70 above the 50 maximum is clamped: value, text and the last report all
            // become 50, and Plus is disabled at the top.
            Type(quantity.Field, "70");
            Assert.Equal((50, "50", 50), (quantity.Value, quantity.Field.text, reported.Last()));
            Assert.False(quantity.Plus.interactable);
            // With Shift held, one Minus click takes 50 straight to the minimum 0. The plain Plus
            // click after it moves by one, to 1.
            Input.SetKey(KeyCode.LeftShift, true);
            Click(quantity.Minus);
            Input.SetKey(KeyCode.LeftShift, false);
            Assert.Equal((0, "0", 0), (quantity.Value, quantity.Field.text, reported.Last()));
            Click(quantity.Plus);
            Assert.Equal(1, quantity.Value);
            // A range of one value pins the value to 5 and locks the field and both step buttons.
            quantity.SetRange(5, 5);
            Assert.Equal((5, false, false, false), (quantity.Value, quantity.Field.interactable, quantity.Minus.interactable, quantity.Plus.interactable));

            var changed = new List<int>();
            // Built with a starting value of 10, a 0–100 range and a limit of 60.
            UI.QuantitySelector linked = UI.CreateSliderQuantitySelector(panel, new Rect(0f, 40f, 200f, 30f), new Rect(0f, 80f, 200f, 28f),
                10, 0, 100, 60, false, null, panel, null, changed.Add);
            Assert.Null(linked.Stock);
            Slider slider = linked.LinkedSlider.Slider;
            slider.value = 30;
            Assert.Equal((30, "30", 30), (linked.Value, linked.Field.text, changed.Last()));
            // Moving the slider to 90 past the 60 limit is clamped, and the slider itself is
            // pushed back to 60.
            slider.value = 90;
            Assert.Equal((60, 60f), (linked.Value, slider.value));
            Click(linked.Minus);
            Assert.Equal((59, 59, 59f), (linked.Value, linked.LinkedSlider.Value, slider.value));
            // Each change is reported once, even though the field and slider update each other.
            Assert.Equal(new[] { 30, 60, 59 }, changed);
        }

        [Fact]
        public void Sliders_ReportClampedChangesMoveTheLimitAndShowTheTipWhileHeld()
        {
            using var game = TestGame.World();
            Transform panel = TestGame.Panel();
            var plain = new List<int>();
            UI.SliderControl slider = UI.CreateSlider(panel, plain.Add, 30, 0, 100, new Rect(0f, 0f, 200f, 30f));
            slider.Slider.value = 60;
            Assert.Equal((60, 60), (slider.Value, plain.Single()));
            // The fill clip width is 1 + 194 × fraction. At 60 on 0–100 that is 1 + 116.4 = 117.4.
            Assert.Equal(1f + 194f * 0.6f, Width(slider.Base.Clip), 3);

            var signed = new List<int>();
            UI.SliderControl capped = UI.CreateSignedSlider(panel, signed.Add, 40, 0, 100, new Rect(0f, 40f, 200f, 30f), 40,
                formatCaption: value => value + " coins", tooltipParent: panel);
            // With limit 40 on 0–100, the marker sits at 194 × 0.4 = 77.6, and the available clip
            // is one wider, 78.6.
            Assert.Equal(77.6f, X(capped.LimitMarker), 2);
            Assert.Equal(78.6f, Width(capped.Available.Clip), 2);
            capped.Slider.value = 55;
            // Dragging to 55 past the limit snaps back to 40. The value did not change, so nothing
            // is reported.
            Assert.Equal((40, 40f), (capped.Value, capped.Slider.value));
            Assert.Empty(signed);
            // Raising the limit to 60 moves the marker to 194 × 0.6 = 116.4 and the available clip
            // to 117.4.
            capped.SetRange(20, 0, 100, 60);
            Assert.Equal(116.4f, X(capped.LimitMarker), 2);
            Assert.Equal(117.4f, Width(capped.Available.Clip), 2);

            // Pressing the track at 30 % picks 30 and shows the tip until the button goes up.
            RectTransform area = (RectTransform)capped.Slider.handleRect.parent;
            // The point is 30 % across the handle's parent area, at its vertical centre, turned
            // into world space for the pointer event.
            Vector3 point = area.TransformPoint(new Vector3(area.rect.xMin + area.rect.width * 0.3f, area.rect.center.y, 0f));
            RectTransform tip = capped.Root.GetComponent<NativeSliderFeedback>().Tip;
            // The mouse button is held through Input as well as the event, and the tip stays up
            // only while it is down.
            Input.SetMouseButton(0, true);
            ExecuteEvents.Execute(capped.Root, new PointerEventData(EventSystem.current) { position = point }, ExecuteEvents.pointerDownHandler);
            Engine.Step(3);
            Assert.Equal(new[] { 30 }, signed);
            Assert.True(tip.gameObject.activeSelf);
            Assert.Equal("30 coins", tip.GetComponentInChildren<Text>().text);
            Input.SetMouseButton(0, false);
            // One frame after release, the tip is hidden.
            Engine.Step();
            Assert.False(tip.gameObject.activeSelf);
        }

        [Fact]
        public void ProgressBar_ShowsFlooredPercentThenTheActionWhenComplete()
        {
            using var game = TestGame.World();
            Transform panel = TestGame.Panel();
            UI.ProgressBar bar = UI.CreateProgressBar(panel, 0.25f, new Rect(0f, 0f, 200f, 30f), "Smelting");
            Button action = UI.CreatePrimaryButton(panel, null, "Collect", new Rect(0f, 0f, 200f, 30f));
            // The fill width is 188 × completion: 188 × 0.25 = 47.
            Assert.Equal(("Smelting", 47f), (bar.Caption.text, Width(bar.Fill)));
            // 0.996 is floored to "99% Complete", not rounded up. With the second flag false, the
            // bar stays and the action button stays hidden and off.
            bar.SetCompletion(0.996f, false, action, true);
            Assert.Equal(("99% Complete", true, false), (bar.Caption.text, bar.Root.activeSelf, action.gameObject.activeSelf));
            Assert.False(action.interactable);
            // With the second flag true, the bar hides, and the action button is shown and
            // clickable.
            bar.SetCompletion(1f, true, action, true);
            Assert.Equal((false, true, true), (bar.Root.activeSelf, action.gameObject.activeSelf, action.interactable));
        }

        [Fact]
        public void Tabs_ClickSelectsAndCallsBack_DisabledTabsStayOut()
        {
            using var game = TestGame.World();
            var picked = new List<string>();
            UI.TabGroup tabs = UI.CreateTabGroup(TestGame.Panel(), new Rect(0f, 0f, 400f, 30f), underline: true);
            var buttons = new List<Button>();
            foreach (string name in new[] { "Craft", "Upgrade", "Trade" })
            {
                // "Upgrade" is added disabled. The other two tabs start enabled.
                tabs.Add(name, new Rect(buttons.Count * 110f, 0f, 100f, 30f), () => picked.Add(name), enabled: name != "Upgrade");
                // The last Button under the root after each Add is the tab just added, so
                // buttons[i] matches tab i.
                buttons.Add(tabs.Root.GetComponentsInChildren<Button>().Last());
            }
            // The inactive Images are included, so a hidden underline can still be found and
            // checked.
            Image Underline(int index) => buttons[index].GetComponentsInChildren<Image>(true).Single(image => image != buttons[index].image);
            // Tab 0 starts selected without calling its callback.
            Assert.Equal(0, tabs.SelectedIndex);
            Assert.Empty(picked);
            // The underline is inset 5 on each side of the 100-wide tab, giving a width of 90. It
            // sits at 32/36 of the 30 height down (about −26.67) and is 2.5 tall.
            Assert.Equal(new Rect(5f, -32f / 36f * 30f, 90f, 2.5f), Box(Underline(0)));
            Near(new Color(1f, 0.63f, 0.24f, 1f), Underline(0).color);

            Click(buttons[2]);
            // Clicking the disabled "Upgrade" tab changes nothing, so only "Trade" is recorded.
            Click(buttons[1]);
            Assert.Equal(2, tabs.SelectedIndex);
            Assert.Equal(new[] { "Trade" }, picked);
            Assert.Equal((false, true), (Underline(0).gameObject.activeSelf, Underline(2).gameObject.activeSelf));
            Near(UI.NativeHeadingColor, Caption(buttons[2]).color);
            Near(UI.NativeButtonText, Caption(buttons[0]).color);
            Near(UI.NativeDisabledText, Caption(buttons[1]).color);

            // Disabling the selected tab moves the selection to tab 0, the first enabled tab left.
            tabs.SetEnabled(2, false);
            Assert.Equal(0, tabs.SelectedIndex);
            Near(UI.NativeDisabledText, Caption(buttons[2]).color);
            tabs.SetText(0, "Forge");
            Assert.Equal("Forge", Caption(buttons[0]).text);
        }

        [Fact]
        public void QuantitySelector_KeepsAPartEntryUntilTheEditEnds_AndLocksWhenDisabledOrOfOneValue()
        {
            using var game = TestGame.World();
            var reported = new List<int>();
            UI.QuantitySelector quantity = UI.CreateQuantitySelector(TestGame.Panel(), reported.Add, 8, 5, 50, new Rect(0f, 0f, 200f, 28f), showMaximum: true);
            // A lone "-" is kept in the text while editing, but the value and the report already
            // fall to the minimum, 5.
            Type(quantity.Field, "-");
            Assert.Equal(("-", 5, 5), (quantity.Field.text, quantity.Value, reported.Last()));
            // Ending the edit with a newline replaces the part entry with the value, "5".
            Input.inputString = "\n";
            Engine.Step();
            Assert.Equal("5", quantity.Field.text);
            // A first digit under the minimum can still begin a number in range.
            Type(quantity.Field, "35\n");
            Assert.Equal(("35", 35, 35), (quantity.Field.text, quantity.Value, reported.Last()));
            // A new part entry is left open, then the selector is disabled. Disabling puts "5"
            // back and locks the field and Plus.
            Type(quantity.Field, "-");
            quantity.SetEnabled(false);
            Assert.Equal(("5", false, false), (quantity.Field.text, quantity.Field.interactable, quantity.Plus.interactable));
            reported.Clear();
            // Stepping while disabled reports nothing.
            quantity.Step(1);
            Assert.Empty(reported);
            // After this call the value and Stock read 30, and the field stays locked.
            quantity.Set(20, 30, 10, true);
            Assert.Equal((30, "30", false), (quantity.Value, quantity.Stock.text, quantity.Field.interactable));
            // Widening the range to 0–100 keeps 30 and makes both step buttons clickable again.
            quantity.SetRange(0, 100);
            Assert.Equal((30, true, true), (quantity.Value, quantity.Minus.interactable, quantity.Plus.interactable));
        }

        [Fact]
        public void SignedSlider_ChangeBandFollowsTheSign_AndRangeEdgesNeverReport()
        {
            using var game = TestGame.World();
            var reported = new List<int>();
            // Zero on −30..70 sits at 0.3 × 194 = 58.2, and −10 at 0.2 × 194 = 38.8. The change
            // band runs between them: x = 1 + 38.8 = 39.8, width 19.4.
            UI.SliderControl slider = UI.CreateSignedSlider(TestGame.Panel(), reported.Add, -10, -30, 70, new Rect(0f, 0f, 200f, 30f));
            Assert.Equal(39.8f, X(slider.Change.Clip), 2);
            Assert.Equal(19.4f, Width(slider.Change.Clip), 2);
            Color withdrawal = slider.Change.Artwork.color;
            // At 20 the band runs from zero to 0.5 × 194 = 97, so x = 1 + 58.2 = 59.2 and width =
            // 38.8. Its colour differs from the negative band.
            slider.Set(20);
            Assert.Equal(59.2f, X(slider.Change.Clip), 2);
            Assert.Equal(38.8f, Width(slider.Change.Clip), 2);
            Assert.NotEqual(withdrawal, slider.Change.Artwork.color);
            // At zero there is no change, so the band is hidden.
            slider.Set(0);
            Assert.False(slider.Change.Clip.gameObject.activeSelf);

            // 90 is clamped to 70. With no limit given, the marker hides and the available clip
            // spans 196.
            slider.SetRange(90, -30, 70);
            Assert.Equal((70, false, 196f), (slider.Value, slider.LimitMarker.gameObject.activeSelf, Width(slider.Available.Clip)));
            // A limit of 0 hides the available clip and keeps the slider locked even after
            // SetEnabled(true). The extra true argument on the next call shows the clip again at
            // full width.
            slider.SetRange(0, 0, 100, 0);
            slider.SetEnabled(true);
            Assert.Equal((false, false), (slider.Available.Clip.gameObject.activeSelf, slider.Slider.interactable));
            slider.SetRange(0, 0, 100, 0, true);
            Assert.Equal((true, 196f), (slider.Available.Clip.gameObject.activeSelf, Width(slider.Available.Clip)));
            // With a range of one value, maxValue becomes 6, one above it. The value stays 5 and
            // the slider stays locked.
            slider.SetRange(5, 5, 5);
            Assert.Equal((6f, 5, false), (slider.Slider.maxValue, slider.Value, slider.Slider.interactable));
            // None of the calls from code (Set, SetRange, SetEnabled) reported anything.
            Assert.Empty(reported);
            // On −100..100, the value 0 puts the handle's anchorMin.x at the middle, 0.5.
            Assert.Equal(0.5f, UI.CreateSignedSlider(TestGame.Panel(), null, 0, -100, 100, new Rect(0f, 0f, 200f, 30f)).Slider.handleRect.anchorMin.x);
        }

        [Fact]
        public void ProgressBar_BlockedCompletionKeepsTheBar_AndAnEmptyFillHides()
        {
            using var game = TestGame.World();
            Transform panel = TestGame.Panel();
            // At zero completion the fill object is hidden.
            UI.ProgressBar bar = UI.CreateProgressBar(panel, 0f, new Rect(0f, 0f, 200f, 30f));
            Button action = NativeUI.CreateButton(panel, null, "Collect", new Rect(0f, 0f, 200f, 30f));
            Assert.False(bar.Fill.gameObject.activeSelf);
            // Even at 1.0, a false second flag shows "99% Complete".
            bar.SetCompletion(1f, false, action, true);
            Assert.Equal("99% Complete", bar.Caption.text);
            // With the fifth argument true, the bar stays at "100% Complete" with a full 188-wide
            // fill, and the action button stays hidden.
            bar.SetCompletion(1f, true, action, false, true);
            Assert.Equal(("100% Complete", true, false, false), (bar.Caption.text, bar.Root.activeSelf, action.gameObject.activeSelf, action.interactable));
            Assert.Equal((true, 188f), (bar.Fill.gameObject.activeSelf, Width(bar.Fill)));
            // Without that argument the bar hides and the button shows. The fourth argument,
            // false, keeps the button unclickable.
            bar.SetCompletion(1f, true, action, false);
            Assert.Equal((false, true, false), (bar.Root.activeSelf, action.gameObject.activeSelf, action.interactable));
        }

        [Fact]
        public void Tabs_SelectingFromCodeSkipsCallbacksAndDisabledTabs()
        {
            using var game = TestGame.World();
            int calls = 0;
            UI.TabGroup tabs = UI.CreateTabGroup(TestGame.Panel(), new Rect(0f, 0f, 400f, 30f));
            // Only tab 0 is added disabled, so selection starts on tab 1.
            for (int index = 0; index < 3; index++) tabs.Add("Tab " + index, new Rect(index * 110f, 0f, 100f, 30f), () => calls++, index > 0);
            Assert.Equal(1, tabs.SelectedIndex);
            tabs.SetSelected(0);
            // Selecting the disabled tab 0 or the missing index 7 leaves the selection on 1.
            // Selecting from code never calls back, so calls stays 0.
            tabs.SetSelected(7);
            Assert.Equal(1, tabs.SelectedIndex);
            tabs.SetSelected(2);
            Assert.Equal((2, 0), (tabs.SelectedIndex, calls));
            tabs.SetEnabled(2, false);
            tabs.SetEnabled(1, false);
            // With every tab disabled, SelectedIndex is −1. Enabling tab 0 selects it.
            Assert.Equal(-1, tabs.SelectedIndex);
            tabs.SetEnabled(0, true);
            Assert.Equal(0, tabs.SelectedIndex);
            // Only indices 0–2 exist, so index 3 throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => tabs.SetText(3, "Trade"));
        }
    }
}

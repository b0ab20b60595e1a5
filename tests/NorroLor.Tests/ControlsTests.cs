/*
 * Jobs 5–10: the library's controls (buttons, input fields, quantity selectors, sliders, progress
 * bars, tabs) built and driven through UI/NativeUI as another plug-in does, with pointer events
 * sent to the controls and frames run by the engine stand-in.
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
    public class ControlsTests
    {
        private static void Send<T>(Component target, ExecuteEvents.EventFunction<T> handler) where T : IEventSystemHandler =>
            ExecuteEvents.Execute(target.gameObject, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, handler);

        private static void Click(Component target) => Send(target, ExecuteEvents.pointerClickHandler);

        private static Text Caption(Button button) => NativeUI.ButtonCaptions(button).OfType<Text>().First();

        private static void Type(InputField field, string typed)
        {
            field.Select();
            field.ActivateInputField();
            Engine.Step();
            Input.inputString = typed;
            Engine.Step();
        }

        private static void Near(Color expected, Color actual, float tolerance = 0.002f) =>
            Assert.True(Mathf.Abs(expected.r - actual.r) <= tolerance && Mathf.Abs(expected.g - actual.g) <= tolerance &&
                Mathf.Abs(expected.b - actual.b) <= tolerance && Mathf.Abs(expected.a - actual.a) <= tolerance,
                $"expected {expected}, got {actual}");

        private static float X(Component element) => ((RectTransform)element.transform).anchoredPosition.x;
        private static float Width(Component element) => ((RectTransform)element.transform).sizeDelta.x;

        [Fact]
        public void Buttons_ClickRepeatAndRecolourCaptions()
        {
            using var game = TestGame.World();
            Transform panel = TestGame.Panel();
            int clicks = 0, primaryClicks = 0;
            Button normal = NativeUI.CreateButton(panel, () => clicks++, "Close", new Rect(0f, 0f, 100f, 30f));
            Click(normal);
            Assert.Equal(1, clicks);
            Near(UI.NativeButtonText, Caption(normal).color);

            Button primary = UI.CreatePrimaryButton(panel, () => primaryClicks++, "Craft", new Rect(0f, 40f, 100f, 30f));
            Near(UI.NativeHeadingColor, Caption(primary).color);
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

            // Held for 0.5 s: fires at 0.35, 0.425 and 0.5, and the click on release adds nothing.
            var fired = new List<float>();
            Button repeat = UI.CreateRepeatButton(panel, () => fired.Add(Time.unscaledTime), "More", new Rect(0f, 80f, 100f, 30f));
            Engine.Step();
            float pressed = Time.unscaledTime;
            Input.SetMouseButton(0, true);
            Send(repeat, ExecuteEvents.pointerDownHandler);
            Engine.Step(30);
            Input.SetMouseButton(0, false);
            Send(repeat, ExecuteEvents.pointerUpHandler);
            Click(repeat);
            Assert.Equal(new[] { 0.35f, 0.425f, 0.5f }, fired.Select(time => (float)Math.Round(time - pressed, 3)));
        }

        [Fact]
        public void Buttons_RepeatStopsOnReleaseExitOrDisable_AndAShortPressClicksOnce()
        {
            using var game = TestGame.World();
            int fired = 0;
            Button repeat = UI.CreateIncrementButton(TestGame.Panel(), () => fired++, new Rect(0f, 0f, 28f, 28f));
            Input.SetMouseButton(0, true);
            Send(repeat, ExecuteEvents.pointerDownHandler);
            Engine.Step(10);
            Input.SetMouseButton(0, false);
            Send(repeat, ExecuteEvents.pointerUpHandler);
            Click(repeat);
            Assert.Equal(1, fired);

            // The button goes up without a pointer-up reaching it, the pointer leaves, or the button is disabled.
            foreach (Action stop in new Action[] { () => Input.SetMouseButton(0, false), () => Send(repeat, ExecuteEvents.pointerExitHandler), () => UI.SetButtonEnabled(repeat, false) })
            {
                fired = 0;
                UI.SetButtonEnabled(repeat, true);
                Input.SetMouseButton(0, true);
                Send(repeat, ExecuteEvents.pointerDownHandler);
                Engine.Step(22);
                Assert.Equal(1, fired);
                stop();
                Engine.Step(30);
                Assert.Equal(1, fired);
                Input.SetMouseButton(0, false);
                Engine.Step();
            }
        }

        [Fact]
        public void Buttons_PulseFollowsTimeOnlyWhileEnabled_AndSmallResetRefreshLooks()
        {
            using var game = TestGame.World();
            Transform panel = TestGame.Panel();
            Button primary = UI.CreatePrimaryButton(panel, null, "Craft", new Rect(0f, 0f, 100f, 30f), pulseCaption: true);
            for (int frame = 0; frame < 12; frame++)
            {
                Engine.Step(7);
                float wave = (Mathf.Sin(Time.unscaledTime * 5f / 7f * Mathf.PI * 2f) + 1f) * 0.5f;
                Near(Color.Lerp(UI.NativeHeadingColor, Color.white, wave), Caption(primary).color);
            }
            UI.SetButtonEnabled(primary, false);
            Engine.Step(20);
            Near(UI.NativeDisabledText, Caption(primary).color);

            Button plus = UI.CreateIncrementButton(panel, null, new Rect(0f, 40f, 28f, 28f));
            Button minus = UI.CreateDecrementButton(panel, null, new Rect(40f, 40f, 28f, 28f), enabled: false);
            Assert.Equal(("+", Color.white), (Caption(plus).text, Caption(plus).color));
            Assert.Equal("−", Caption(minus).text);
            Near(UI.NativeDisabledText, Caption(minus).color);
            Assert.Equal("button_small", plus.image.sprite.name);

            foreach (bool refresh in new[] { false, true })
            {
                Rect rect = new Rect(100f, 100f, 32f, 32f);
                Button button = refresh ? UI.CreateRefreshButton(panel, null, rect) : UI.CreateResetButton(panel, null, rect);
                Assert.Equal("", Caption(button).text);
                Image icon = button.GetComponentsInChildren<Image>().Single(image => image != button.image);
                Assert.Equal("refresh_icon", icon.sprite.name);
                Assert.Equal(new Rect(12f, -12f, 8f, 8f), new Rect(icon.rectTransform.anchoredPosition, icon.rectTransform.sizeDelta));
                Assert.Equal(refresh ? "Refresh" : "Reset", button.GetComponent<UITooltip>().m_text);
            }
        }

        [Fact]
        public void Buttons_InfoButtonHoverLookIsMaskedWhileDisabledAndComesBack()
        {
            using var game = TestGame.World();
            Button info = UI.CreateInfoButton(TestGame.Panel(), "About this", new Rect(0f, 0f, 18f, 18f));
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
            UI.SetButtonEnabled(info, false);
            Near(idle, face.color);
            Near(UI.NativeDisabledText, caption.color);
            UI.SetButtonEnabled(info, true);
            Near(hover, face.color);
            Send(info, ExecuteEvents.pointerExitHandler);
            Near(idle, face.color);
            Near(UI.NativeButtonText, caption.color);
        }
    }
}

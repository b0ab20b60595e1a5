/*
 * An example plug-in written the way another mod uses the component library: the console command
 * example_window opens a window with one page of controls, registered with the library so the
 * game's input stays away from it while it is open; Escape or its Close button hide it again.
 */
using System;
using BepInEx;
using Jotunn.Managers;
using NorroLor;
using UnityEngine;

namespace ExamplePlugin
{
    [BepInPlugin("example.window", "Example Window", "1.0.0")]
    [BepInDependency(UIComponentsPlugin.Guid)]
    public sealed class ExampleWindowPlugin : BaseUnityPlugin
    {
        private static readonly Vector2 Size = new Vector2(380f, 260f);
        private readonly NativeUI.Window _window = new NativeUI.Window(340f, 200f, 40f);
        private IDisposable _input;
        private int _amount = 5;

        private void Awake()
        {
            if (GUIManager.IsHeadless())
            {
                return;
            }

            _window.RegisterPage(0, BuildPage, null, null, () => Size);
            _input = UI.RegisterWindowInput(() => _window.Visible, null, () => Show(false));
            new Terminal.ConsoleCommand("example_window", "Open or close the example window.", args =>
            {
                Show(!_window.Visible);
                args.Context.AddString(_window.Visible ? "Example window opened. Close the console to use it." : "Example window closed.");
            });
        }

        private void Show(bool visible)
        {
            _window.Show(visible, "ExampleWindow", Size);
            if (visible)
            {
                _window.SetSize(Size, true);
                _window.RefreshPage(0, "example", 0, true);
            }

            Logger.LogInfo(visible ? "Example window shown." : "Example window hidden.");
        }

        private void BuildPage(Transform page)
        {
            NativeUI.CreateText(page, "Example window", new Rect(0f, 0f, 340f, 30f), 20, NativeUI.NativeHeadingFont(), UI.NativeHeadingColor);
            UI.CreateQuantitySelector(page, value => _amount = value, _amount, 0, 10, new Rect(0f, 50f, 180f, 28f));
            UI.CreateSlider(page, value => _amount = value, _amount, 0, 10, new Rect(0f, 100f, 340f, 30f));
            UI.CreatePrimaryButton(page, () => Show(false), "Close", new Rect(90f, 150f, 160f, 40f));
        }

        private void OnDestroy()
        {
            _input?.Dispose();
            _window.Reset();
        }
    }
}

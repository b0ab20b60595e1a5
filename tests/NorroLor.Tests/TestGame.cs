/*
 * Starts the game stand-in for one test, as the host does: a fresh engine at the main menu, in a
 * world or as a dedicated server, with the loader having added the modding library's plug-in (and,
 * when asked, the project's and the example's plug-ins). Dispose quits, so patches come off again.
 */
using System;
using System.IO;
using System.Reflection;
using BepInEx.Bootstrap;
using Host;
using Jotunn.Managers;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace NorroLor.Tests
{
    public sealed class TestGame : IDisposable
    {
        public readonly StringWriter Output = new StringWriter();
        public readonly GameHost Host;
        public readonly string ConfigPath = Path.Combine(Path.GetTempPath(), "norrolor-tests", Guid.NewGuid().ToString("N"));

        private TestGame(string mode, bool plugins)
        {
            BepInEx.Paths.ConfigPath = ConfigPath;
            Host = new GameHost(Output);
            Host.Start(mode, plugins ? new[] { typeof(UIComponentsPlugin).Assembly, typeof(ExamplePlugin.ExampleWindowPlugin).Assembly } : Array.Empty<Assembly>());
        }

        /// <summary>
        /// A game in a world, with only the modding library loaded, for calling the component
        /// library as another plug-in does.
        /// </summary>
        public static TestGame World() => new TestGame("world", false);

        public static TestGame WithPlugins(string mode) => new TestGame(mode, true);

        /// <summary>
        /// A fresh parent under the screen canvas.
        /// </summary>
        public static Transform Panel(float width = 600f, float height = 400f) =>
            NativeUI.CreatePanel(GUIManager.CustomGUIFront.transform, new Rect(0f, 0f, width, height), false).transform;

        public void Dispose()
        {
            Host.Quit();
            if (Directory.Exists(ConfigPath)) Directory.Delete(ConfigPath, true);
        }
    }
}

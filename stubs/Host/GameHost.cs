/*
 * The host program: a small console program standing in for the game started with the mod
 * loader. It boots the engine stand-in at the main menu, in a loaded world or as a dedicated
 * server, loads the plug-ins through the loader, runs frames, types each input line into the
 * game's console (or presses the key it names) and prints what the console and the log show and
 * what a player would see change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using UnityEngine;

namespace Host
{
    public sealed class GameHost : ILogListener
    {
        private readonly TextWriter _output;
        private readonly Dictionary<string, string> _shown = new Dictionary<string, string>();

        public GameHost(TextWriter output)
        {
            _output = output;
        }

        public bool Busy => Engine.RunningCoroutines > 0;

        /// <summary>
        /// mode is "menu", "world" or "server".
        /// </summary>
        public void Start(string mode, IEnumerable<Assembly> plugins)
        {
            GameWorld.Boot(mode == "server");
            BepInEx.Logging.Logger.Listeners.Add(this);
            Terminal.LineAdded += ShowLine;
            Application.logMessageReceived += ShowEngineLog;
            Chainloader.Start(plugins.Prepend(typeof(Jotunn.Main).Assembly));
            if (mode != "menu") GameWorld.LoadWorld();
            _output.WriteLine(mode == "server" ? "[host] dedicated server running" : mode == "world" ? "[host] world loaded" : "[host] at the main menu");
            Step();
        }

        /// <summary>
        /// F5 and Escape are key presses; any other line is typed into the console, which opens
        /// for it if it is closed.
        /// </summary>
        public void Type(string line)
        {
            string key = line.Trim();
            if (key.Equals("F5", StringComparison.OrdinalIgnoreCase)) { Press(KeyCode.F5); return; }
            if (key.Equals("Escape", StringComparison.OrdinalIgnoreCase) || key.Equals("Esc", StringComparison.OrdinalIgnoreCase)) { Press(KeyCode.Escape); return; }
            if (key.Length == 0 || Console.instance == null) return;
            if (!Console.IsVisible()) Press(KeyCode.F5);
            Console.instance.TryRunCommand(key);
            Step();
        }

        public void Press(KeyCode key)
        {
            Input.SetKey(key, true);
            Step();
            Input.SetKey(key, false);
            Step();
        }

        public void Step(int frames = 1)
        {
            for (int frame = 0; frame < frames; frame++)
            {
                int cameraUpdates = GameCamera.instance == null ? 0 : GameCamera.instance.m_updates;
                Engine.Step();
                Observe(cameraUpdates);
            }
        }

        /// <summary>
        /// Destroys the plug-ins, so their OnDestroy runs, and stops listening.
        /// </summary>
        public void Quit()
        {
            if (Chainloader.ManagerObject != null) UnityEngine.Object.DestroyImmediate(Chainloader.ManagerObject);
            _output.WriteLine("[host] quit");
            Dispose();
        }

        public void Dispose()
        {
            BepInEx.Logging.Logger.Listeners.Remove(this);
            Terminal.LineAdded -= ShowLine;
            Application.logMessageReceived -= ShowEngineLog;
        }

        public void LogEvent(object sender, LogEventArgs eventArgs) => _output.WriteLine(eventArgs.ToString());

        private void ShowLine(string line) => _output.WriteLine("[console] " + line);

        private void ShowEngineLog(string condition, string stackTrace, LogType type) => _output.WriteLine($"[Unity {type}] {condition}");

        private void Observe(int cameraUpdates)
        {
            Show("console", Console.IsVisible() ? "console open" : "console closed");
            if (!GameWorld.WorldLoaded) return;
            Show("menu", Menu.IsVisible() ? "game menu shown" : "game menu hidden");
            Show("cursor", Cursor.lockState == CursorLockMode.Locked && !Cursor.visible ? "cursor locked and hidden" : "cursor free and visible");
            if (Player.m_localPlayer != null) Show("player", Player.m_localPlayer.m_takingInput ? "player takes input" : "player ignores input");
            if (Player.m_localPlayer?.GetComponent<PlayerController>() is PlayerController controller) Show("look", controller.m_lookInput ? "camera follows the mouse" : "camera ignores the mouse");
            if (GameCamera.instance != null) Show("camera", GameCamera.instance.m_updates > cameraUpdates ? "camera updating" : "camera update skipped");
        }

        private void Show(string what, string state)
        {
            if (_shown.TryGetValue(what, out string previous) && previous == state) return;
            _shown[what] = state;
            _output.WriteLine("[game] " + state);
        }
    }
}

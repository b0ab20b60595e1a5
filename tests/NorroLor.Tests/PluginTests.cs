/*
 * The plug-in's jobs in the host: start and quit through the loader, the gallery export typed
 * into the console, and the window input guard that the example plug-in's window raises.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace NorroLor.Tests
{
    /// <summary>
    /// Checks the plug-in as the test host loads it: how many of five game methods carry its
    /// Harmony patches after start and after quit, the gallery export typed into the console, and
    /// the window input guard. Each test builds a TestGame, drives keys and frames through its
    /// Host, and reads the captured console text. Samples reads the gallery's own sample list by
    /// reflection, so the expected file names and sizes follow that list. Png then parses each
    /// exported file chunk by chunk to check its size, checksums, animation chunks and that its
    /// pixels are not all alike.
    /// </summary>
    public class PluginTests
    {
        /// <summary>
        /// Every method that can carry the plug-in's patches; AccessTools.Method with a parameter
        /// type array picks the matching overload.
        /// </summary>
        private static readonly MethodBase[] PatchedMethods =
        {
            AccessTools.Method(typeof(Player), "TakeInput"),
            AccessTools.Method(typeof(PlayerController), "TakeInput", new[] { typeof(bool) }),
            AccessTools.Method(typeof(GameCamera), "UpdateCamera", new[] { typeof(float) }),
            AccessTools.Method(typeof(GameCamera), "UpdateMouseCapture"),
            AccessTools.Method(typeof(Menu), "Update")
        };

        /// <summary>
        /// A method that has never been patched has no patch info, so the null from ?. fails the ==
        /// true test and is not counted; 5 means every listed method is patched by this plug-in, 0
        /// means none is.
        /// </summary>
        private static int OwnPatches() => PatchedMethods.Count(method => Harmony.GetPatchInfo(method)?.Owners.Contains(UIComponentsPlugin.Guid) == true);

        [Fact]
        public void ClientStartPatchesAndRegistersCommandsServerDoesNeither()
        {
            // A client at the main menu, with the project's and the example's plug-ins loaded.
            using (var game = TestGame.WithPlugins("menu"))
            {
                // Client start patches all five methods.
                Assert.Equal(5, OwnPatches());
                // The alias is registered even without a world; it answers with the refusal text
                // rather than the console's unknown-command reply.
                game.Host.Type("yamm_ui_gallery");
                Assert.Contains("Load a world and wait for UI assets", game.Output.ToString());
                Assert.DoesNotContain("Unknown command", game.Output.ToString());
            }
            // Leaving the using block quits the host, and quitting must remove every one of the
            // plug-in's patches.
            Assert.Equal(0, OwnPatches());
            using (var server = TestGame.WithPlugins("server"))
            {
                // In dedicated server mode nothing is patched and neither console name is
                // registered.
                Assert.Equal(0, OwnPatches());
                Assert.False(Terminal.commands.ContainsKey("norrolor_gallery"));
                Assert.False(Terminal.commands.ContainsKey("yamm_ui_gallery"));
            }
        }

        [Fact]
        public void GalleryExportWritesEverySampleOnceTheConsoleCloses()
        {
            // The export needs a loaded world, so world mode is used.
            using var game = TestGame.WithPlugins("world");
            game.Host.Type("norrolor_gallery");
            // A second request while the first is still pending is turned away with a message
            // instead of starting a second run.
            game.Host.Type("norrolor_gallery");
            Assert.Contains("A component gallery export is already running.", game.Output.ToString());
            // Thirty frames with the console still open must not create even the config folder;
            // the export waits for the console to close.
            game.Host.Step(30);
            Assert.False(Directory.Exists(Path.Combine(game.ConfigPath, "NorroLor")));
            // F5 closes the console, which lets the export start; Busy is polled one frame at a
            // time until the host has finished.
            game.Host.Press(KeyCode.F5);
            while (game.Host.Busy) game.Host.Step();

            // Single asserts that the run wrote exactly one folder under Gallery.
            string folder = Directory.GetDirectories(Path.Combine(game.ConfigPath, "NorroLor", "Gallery")).Single();
            var samples = Samples();
            Assert.Contains($"NorroLor gallery complete: {samples.Count}/{samples.Count} PNGs in {folder}", game.Output.ToString());
            Assert.False(File.Exists(Path.Combine(folder, "ExportErrors.txt")));
            // ExportComplete.txt lists one file name per line, in the same order as the sample
            // list.
            Assert.Equal(samples.Select(s => s.File), File.ReadAllLines(Path.Combine(folder, "ExportComplete.txt")));
            Assert.Equal(samples.Count, Directory.GetFiles(folder, "*.png").Length);
            byte[] Image(string file) => File.ReadAllBytes(Path.Combine(folder, file));
            // Marker variants that differ only by outline or muting must produce different bytes.
            Assert.NotEqual(Image("graphics_marker_plain.png"), Image("graphics_marker_outlined.png"));
            Assert.NotEqual(Image("graphics_marker_muted.png"), Image("graphics_marker_mutedoutlined.png"));
            // Each sample's file must be a valid PNG with some variation in its pixels.
            foreach (var (file, width, height) in samples)
            {
                var png = Png.Read(File.ReadAllBytes(Path.Combine(folder, file)));
                Assert.False(png.Uniform, file + " is uniform");
                // The rounded tooltip has 24 pixels added after doubling, and every other sample
                // has them added before it; for a 160 by 36 sample that gives 344 by 96 against
                // 368 by 120.
                if (file == "overlays_tooltip_rounded_fixed.png")
                    Assert.Equal((width * 2 + 24, height * 2 + 24), (png.Width, png.Height));
                else
                    Assert.Equal(((width + 24) * 2, (height + 24) * 2), (png.Width, png.Height));
                // Only the pulsing button is animated: 14 frames give 14 fcTL chunks and 13 fdAT
                // chunks, because APNG keeps the first frame's data in IDAT, so the sequence
                // numbers run from 0 to 26.
                if (file == "controls_button_primary_pulse.png")
                {
                    Assert.Equal(14, png.Frames);
                    Assert.Equal(Enumerable.Range(0, 27), png.Sequence);
                }
                else Assert.Equal(0, png.Frames);
            }
        }

        [Fact]
        public void AliasExportsTheSameGallery()
        {
            using var game = TestGame.WithPlugins("world");
            // The alias runs the same export as norrolor_gallery.
            game.Host.Type("yamm_ui_gallery");
            game.Host.Press(KeyCode.F5);
            while (game.Host.Busy) game.Host.Step();
            // Both counts must equal the full sample count.
            Assert.Contains($"NorroLor gallery complete: {Samples().Count}/{Samples().Count} PNGs", game.Output.ToString());
        }

        [Fact]
        public void GalleryRefusesWithoutAWorldAndReportsAnInterruptedExport()
        {
            using (var menu = TestGame.WithPlugins("menu"))
            {
                // Without a world the command refuses and writes nothing, not even the config
                // folder.
                menu.Host.Type("norrolor_gallery");
                Assert.Contains("Load a world and wait for UI assets before exporting the component gallery.", menu.Output.ToString());
                Assert.False(Directory.Exists(Path.Combine(menu.ConfigPath, "NorroLor")));
            }
            using var game = TestGame.WithPlugins("world");
            game.Host.Type("norrolor_gallery");
            game.Host.Press(KeyCode.F5);
            // Sixty frames into the export the world is unloaded, which cuts the run short.
            game.Host.Step(60);
            GameWorld.UnloadWorld();
            while (game.Host.Busy) game.Host.Step();

            string folder = Directory.GetDirectories(Path.Combine(game.ConfigPath, "NorroLor", "Gallery")).Single();
            string[] errors = File.ReadAllLines(Path.Combine(folder, "ExportErrors.txt"));
            int saved = Directory.GetFiles(folder, "*.png").Length;
            // How far the run gets depends on timing, so the only requirement is that some PNGs
            // were saved but not all of them.
            Assert.InRange(saved, 1, Samples().Count - 1);
            // The first line of the error file gives the saved count out of the total.
            Assert.Equal($"Incomplete export: {saved}/{Samples().Count} PNGs saved.", errors[0]);
            Assert.Contains("Export interrupted because the world or UI is no longer available.", errors);
            // There is one Missing line for each sample that was not saved.
            Assert.Equal(Samples().Count - saved, errors.Count(line => line.StartsWith("Missing: ")));
            Assert.Contains($"NorroLor gallery incomplete: {saved}/{Samples().Count} PNGs in {folder}. See ExportErrors.txt.", game.Output.ToString());
        }

        [Fact]
        public void OpenWindowKeepsInputFromTheGameUntilEscapeClosesIt()
        {
            // The camera is declared outside the first game so it can be checked after that game
            // has quit.
            GameCamera camera;
            using (var game = TestGame.WithPlugins("world"))
            {
                // Opens the example window; pressing F5 then closes the console so that the window
                // takes over input.
                game.Host.Type("example_window");
                game.Host.Press(KeyCode.F5);
                camera = GameCamera.instance;
                // The shake intensity is private, so it is set and read through reflection.
                var shake = AccessTools.Field(typeof(GameCamera), "m_shakeIntensity");
                shake.SetValue(camera, 1f);
                int updates = camera.m_updates;
                // For six frames with the window open the player takes no input, look input is off
                // and the camera update count stays the same.
                game.Host.Step(6);
                Assert.False(Player.m_localPlayer.m_takingInput);
                Assert.False(Player.m_localPlayer.GetComponent<PlayerController>().m_lookInput);
                Assert.Equal(updates, camera.m_updates);
                // Shake still falls from 1 to 0.9 while the camera update itself is held back.
                Assert.Equal(0.9f, (float)shake.GetValue(camera), 3);
                // While a window is open the cursor is free and visible.
                Assert.Equal((CursorLockMode.None, true), (Cursor.lockState, Cursor.visible));

                // The first Escape hides the window instead of opening the game menu, and gives
                // input and the locked cursor back to the game.
                game.Host.Press(KeyCode.Escape);
                Assert.Contains("Example window hidden.", game.Output.ToString());
                Assert.False(Menu.IsVisible());
                Assert.True(Player.m_localPlayer.m_takingInput);
                Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
                // With no window open, Escape reaches the game menu again; the third press closes
                // that menu before quit.
                game.Host.Press(KeyCode.Escape);
                Assert.True(Menu.IsVisible());
                game.Host.Press(KeyCode.Escape);
            }
            // After quit the patches are gone, so a registration that reports an open window no
            // longer blocks anything and each engine step updates the camera once.
            using var open = UI.RegisterWindowInput(() => true, null, () => { });
            int before = camera.m_updates;
            Engine.Step();
            Assert.True(Player.m_localPlayer.m_takingInput);
            Assert.Equal(before + 1, camera.m_updates);
        }

        [Fact]
        public void EscapeClosesTheLatestOpenWindowAndACameraGuardStandsAlone()
        {
            using var game = TestGame.WithPlugins("world");
            var closed = new List<string>();
            bool firstOpen = true, secondOpen = true, thirdOpen = false;
            // Three registrations; the close callbacks of the first two also mark their window as
            // shut, and the third window is never open.
            using var first = UI.RegisterWindowInput(() => firstOpen, null, () => { closed.Add("first"); firstOpen = false; });
            using var second = UI.RegisterWindowInput(() => secondOpen, null, () => { closed.Add("second"); secondOpen = false; });
            using var third = UI.RegisterWindowInput(() => thirdOpen, null, () => closed.Add("third"));
            // Escape closes only the most recently registered window that is open, skipping the
            // third because it is closed, and so goes second then first.
            game.Host.Press(KeyCode.Escape);
            Assert.Equal(new[] { "second" }, closed);
            game.Host.Press(KeyCode.Escape);
            Assert.Equal(new[] { "second", "first" }, closed);
            // Both presses were used up by windows, so the game menu never opens.
            Assert.False(Menu.IsVisible());

            // A camera-only guard, with the window reported closed and the second callback
            // reporting true, leaves movement input on but stops look input and camera updates,
            // and keeps the cursor locked.
            var guard = UI.RegisterWindowInput(() => false, () => true, () => { });
            int updates = GameCamera.instance.m_updates;
            game.Host.Step();
            Assert.True(Player.m_localPlayer.m_takingInput);
            Assert.False(Player.m_localPlayer.GetComponent<PlayerController>().m_lookInput);
            Assert.Equal(updates, GameCamera.instance.m_updates);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            // A second Dispose is allowed and does nothing more.
            guard.Dispose();
            guard.Dispose();
            game.Host.Step();
            // Once the guard is disposed, look input and camera updates come back in the next
            // frame.
            Assert.True(Player.m_localPlayer.GetComponent<PlayerController>().m_lookInput);
            Assert.Equal(updates + 1, GameCamera.instance.m_updates);
        }

        /// <summary>
        /// The file name and content size of every sample the gallery builds.
        /// </summary>
        private static List<(string File, int Width, int Height)> Samples()
        {
            // The gallery type and its Samples method are not public, so both are found by
            // reflection in the plug-in's assembly.
            Type gallery = typeof(UIComponentsPlugin).Assembly.GetType("NorroLor.ComponentGallery");
            var list = (System.Collections.IList)gallery.GetMethod("Samples", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            return list.Cast<object>().Select(sample =>
            {
                object Field(string name) => sample.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sample);
                // The file name is the sample's Path with slashes turned into underscores,
                // lower-cased, with .png added.
                return (((string)Field("Path")).Replace('/', '_').ToLowerInvariant() + ".png", (int)Field("Width"), (int)Field("Height"));
            }).ToList();
        }

        /// <summary>
        /// Reads a PNG as a decoder would: checks each chunk's CRC and inflates the first frame.
        /// </summary>
        private sealed class Png
        {
            /// <summary>
            /// Frames stays 0 when the file has no acTL chunk, which makes it a still image.
            /// </summary>
            public int Width, Height, Frames;
            public bool Uniform;
            public List<int> Sequence = new List<int>();

            public static Png Read(byte[] data)
            {
                // A PNG file must begin with the eight-byte PNG signature.
                Assert.Equal(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, data.Take(8));
                var png = new Png();
                var image = new MemoryStream();
                int channels = 0;
                // Each chunk is a 4-byte length, a 4-byte type, the data and a 4-byte CRC, so the
                // next chunk starts length plus 12 bytes later.
                for (int offset = 8; offset < data.Length;)
                {
                    int length = Int(data, offset);
                    string kind = Encoding.ASCII.GetString(data, offset + 4, 4);
                    // The CRC covers the type and the data, which is length plus 4 bytes starting
                    // at the type.
                    Assert.Equal(Crc(data, offset + 4, length + 4), (uint)Int(data, offset + 8 + length));
                    // In IHDR the width and height come first, followed by bit depth and colour
                    // type; the colour type sits at offset + 17, and type 6 is RGBA with 4
                    // channels, while anything else is read as 3.
                    if (kind == "IHDR") { png.Width = Int(data, offset + 8); png.Height = Int(data, offset + 12); channels = data[offset + 17] == 6 ? 4 : 3; }
                    if (kind == "acTL") png.Frames = Int(data, offset + 8);
                    // The first field of both fcTL and fdAT is the shared sequence number.
                    if (kind == "fcTL" || kind == "fdAT") png.Sequence.Add(Int(data, offset + 8));
                    // Only IDAT data is collected, so the decoded pixels are those of the first
                    // frame; fdAT frame data is skipped.
                    if (kind == "IDAT") image.Write(data, offset + 8, length);
                    offset += length + 12;
                }
                image.Position = 0;
                var pixels = new MemoryStream();
                using (var zlib = new ZLibStream(image, CompressionMode.Decompress)) zlib.CopyTo(pixels);
                // At 8 bits per channel, each row is one filter byte followed by width times
                // channels bytes.
                Assert.Equal((png.Width * channels + 1) * png.Height, pixels.Length);
                byte[] raw = pixels.ToArray();
                // An image counts as uniform when every byte other than a row's leading filter
                // byte equals the matching channel byte of the first pixel; with width 2 and 4
                // channels a row is 9 bytes, so i = 14 gives column 5 and channel (5 - 1) % 4 = 0,
                // and is compared with raw[1].
                png.Uniform = Enumerable.Range(0, raw.Length).All(i => i % (png.Width * channels + 1) == 0 || raw[i] == raw[1 + (i % (png.Width * channels + 1) - 1) % channels]);
                return png;
            }

            /// <summary>
            /// Reads a big-endian 32-bit value as PNG stores it.
            /// </summary>
            private static int Int(byte[] data, int offset) => data[offset] << 24 | data[offset + 1] << 16 | data[offset + 2] << 8 | data[offset + 3];

            /// <summary>
            /// Bitwise CRC-32 as PNG uses it: start at all ones, process each byte bit by bit with
            /// the reflected polynomial, and invert the result.
            /// </summary>
            private static uint Crc(byte[] data, int start, int length)
            {
                uint crc = 0xFFFFFFFFu;
                for (int i = start; i < start + length; i++)
                {
                    crc ^= data[i];
                    for (int bit = 0; bit < 8; bit++) crc = (crc >> 1) ^ ((crc & 1u) != 0 ? 0xEDB88320u : 0u);
                }
                return ~crc;
            }
        }
    }
}

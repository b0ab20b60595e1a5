/*
 * Starts the host: `Host [--world | --server]`. Lines come from standard input; piped input is
 * taken one line at a time between frames, typed input while frames run in real time. When input
 * ends and nothing is running any more, the host quits.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using BepInEx.Bootstrap;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string mode = Array.Exists(args, a => a == "--server") ? "server" : Array.Exists(args, a => a == "--world") ? "world" : "menu";
            var output = System.Console.Out;
            var host = new GameHost(output);
            host.Start(mode, Chainloader.LoadFolder(Path.Combine(AppContext.BaseDirectory, "BepInEx", "plugins")));
            if (System.Console.IsInputRedirected)
            {
                string line;
                while ((line = System.Console.In.ReadLine()) != null)
                {
                    host.Type(line);
                    host.Step(10);
                }
            }
            else
            {
                var lines = new BlockingCollection<string>();
                new Thread(() =>
                {
                    string typed;
                    while ((typed = System.Console.In.ReadLine()) != null) lines.Add(typed);
                    lines.CompleteAdding();
                }) { IsBackground = true }.Start();
                while (!lines.IsCompleted)
                {
                    while (lines.TryTake(out string typed)) host.Type(typed);
                    host.Step();
                    Thread.Sleep(16);
                }
            }
            while (host.Busy) host.Step();
            host.Quit();
            return 0;
        }
    }
}

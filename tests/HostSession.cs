/*
 * Test helper: one run of the host in a fresh config folder, with everything printed captured, so
 * a test can drive commands and read the screen, the log and the files.
 */
using System;
using System.IO;
using System.Linq;
using RepoManagerHost;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RepoManagerMod.Tests
{
    public sealed class HostSession : IDisposable
    {
        readonly StringWriter _log = new StringWriter();
        readonly TextWriter _stdout = Console.Out;
        public Host Host { get; private set; }
        public string Root { get; }

        public HostSession(string root = null)
        {
            Root = root ?? Path.Combine(Path.GetTempPath(), "rmm-" + Guid.NewGuid().ToString("N"));
            Console.SetOut(_log);
            Host = new Host(Root);
        }

        public string Log => _log.ToString();
        public string ConfigFile(string name) => File.ReadAllText(Path.Combine(Root, "BepInEx", "config", name));

        /// <summary>Runs command lines; an error line from the host fails the test.</summary>
        public string Run(params string[] lines)
        {
            string last = "";
            foreach (var line in lines)
            {
                last = Host.Run(line);
                Assert.False(last.StartsWith("error"), line + " -> " + last);
            }
            return last;
        }

        public string[] Texts => GUIRecorder.LastFrame.Select(t => t.Text).ToArray();
        public bool Shows(string text) => Texts.Any(t => t.Contains(text));

        /// <summary>Quits this run and starts the host again on the same folder.</summary>
        public void Restart() { Host.Quit(); Host = new Host(Root); }

        public void Dispose()
        {
            Host.Quit();
            Console.SetOut(_stdout);
            Directory.Delete(Root, true);
        }
    }
}

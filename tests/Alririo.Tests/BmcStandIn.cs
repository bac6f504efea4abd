using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Alririo.Tests
{
    /// <summary>The BMC stand-in, started on a loopback address; its printed lines are kept.</summary>
    sealed class BmcStandIn : IDisposable
    {
        readonly Process process;
        public readonly List<string> Lines = new List<string>();

        public BmcStandIn(string ip, string maker, string product)
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Bmc.exe") + "\" " + ip + " admin admin " + maker + " " + product)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            process = Process.Start(start);
            process.OutputDataReceived += (sender, line) => { lock (Lines) Lines.Add(line.Data); };
            process.BeginOutputReadLine();
            for (int i = 0; i < 100 && Printed("listening") == null; i++)
                Thread.Sleep(100);
        }

        public string Printed(string text)
        {
            lock (Lines)
                return Lines.Find(l => l != null && l.Contains(text));
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Alririo.Tests
{
    /// <summary>A stand-in program of stubs/, run under mono until it says it listens; its printed lines are kept.</summary>
    sealed class StandIn : IDisposable
    {
        readonly Process process;
        public readonly List<string> Lines = new List<string>();

        /// <summary>A BMC stand-in on a loopback address, with the user admin/admin.</summary>
        public static StandIn Bmc(string ip, string maker, string product)
        {
            return new StandIn("Bmc.exe", ip + " admin admin " + maker + " " + product);
        }

        public StandIn(string exe, string arguments)
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\" " + arguments)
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

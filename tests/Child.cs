using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace AsistenciaXF.Tests
{
    /// <summary>One of the stand-in programs (the phone host or the REST server) run as the README runs it.</summary>
    sealed class Child : IDisposable
    {
#if DEBUG
        const string Configuration = "Debug";
#else
        const string Configuration = "Release";
#endif
        internal static readonly string Root = FindRoot(AppContext.BaseDirectory);
        readonly Process process;
        readonly StringBuilder output = new StringBuilder();
        int mark;

        public Child(string program, params string[] args)
        {
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false
            };
            start.ArgumentList.Add(Path.Combine(Root, "stubs", program, "bin", Configuration, "net10.0", program + ".dll"));
            foreach (var arg in args) start.ArgumentList.Add(arg);
            process = new Process { StartInfo = start };
            process.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        public bool Exited => process.WaitForExit(10000);

        public void Send(string command)
        {
            lock (output) mark = output.Length;
            process.StandardInput.WriteLine(command);
        }

        /// <summary>Waits until the text is printed after what was already seen; returns the output that came with it.</summary>
        public string WaitFor(string text, int seconds = 40)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            for (bool ended = false; DateTime.UtcNow < deadline && !ended; )
            {
                ended = process.HasExited;
                if (ended) process.WaitForExit();
                lock (output)
                {
                    var all = output.ToString();
                    int at = all.IndexOf(text, mark, StringComparison.Ordinal);
                    if (at >= 0)
                    {
                        var seen = all.Substring(mark, at + text.Length - mark);
                        mark = at + text.Length;
                        return seen;
                    }
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException("\"" + text + "\" was not printed; the output was:\n" + Output);
        }

        public string Output { get { lock (output) return output.ToString(); } }

        public void Dispose()
        {
            if (!process.HasExited) process.Kill(true);
            process.WaitForExit();
        }

        static string FindRoot(string folder) =>
            File.Exists(Path.Combine(folder, "AsistenciaXF.slnx")) ? folder : FindRoot(Path.GetDirectoryName(folder));
    }
}

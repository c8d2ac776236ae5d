using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace GartaDor.Tests
{
    /// <summary>
    /// Runs a copy of GartaDor.exe from the test output under mono-service in a folder of its own,
    /// as the agent is started in use.
    /// </summary>
    public sealed class AgentProcess : IDisposable
    {
        /// <summary>
        /// Every instance gets a new folder, so the copies below never meet an existing file.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "gartador-" + Guid.NewGuid().ToString("N"));
        public string ConfPath => Path.Combine(Folder, "networkagent.conf");
        private string LockFile => Path.Combine(Folder, "agent.lock");
        public Process Service;

        public AgentProcess()
        {
            Directory.CreateDirectory(Folder);
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            // The test assembly and the xunit files stay behind; the folder gets GartaDor.exe with
            // its dependencies and its config.
            foreach (string file in Directory.GetFiles(bin))
                if (!Path.GetFileName(file).StartsWith("GartaDor.Tests") && !Path.GetFileName(file).StartsWith("xunit"))
                    File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
        }

        public void Start()
        {
            var info = new ProcessStartInfo("mono-service", "--no-daemon -l:" + LockFile + " -d:" + Folder + " GartaDor.exe")
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // Mono then matches paths regardless of case and of backslash or slash.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Event log entries are kept as files in Folder/eventlog/<log name>.
            info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(Folder, "eventlog");
            Service = Process.Start(info);
            // Both streams are drained and thrown away so a full pipe can never block the service.
            Service.OutputDataReceived += (s, e) => { };
            Service.ErrorDataReceived += (s, e) => { };
            Service.BeginOutputReadLine();
            Service.BeginErrorReadLine();
        }

        /// <summary>Stops the service as mono-service is stopped: SIGTERM to the pid in its lock file.</summary>
        public bool Stop()
        {
            if (Service == null || Service.HasExited)
                return true;
            // mono-service writes its pid into the lock file after it starts; until then there is
            // nothing to signal.
            WaitFor(() => File.Exists(LockFile) && File.ReadAllText(LockFile).Trim().Length > 0, 10000);
            Process.Start("kill", "-TERM " + File.ReadAllText(LockFile).Trim()).WaitForExit();
            // The service gets 15 s to shut down on its own; false means it had to be killed.
            bool stopped = Service.WaitForExit(15000);
            if (!stopped)
                Service.Kill();
            return stopped;
        }

        /// <summary>
        /// Polls every 200 ms. The condition is checked before any timeout, so one that already
        /// holds returns true even with 0.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                    return false;
                Thread.Sleep(200);
            }
            return true;
        }

        public void Dispose()
        {
            Stop();
            // Failures are ignored so Dispose never throws, for example while a file is still
            // held.
            try { Directory.Delete(Folder, true); } catch (Exception) { }
        }
    }
}

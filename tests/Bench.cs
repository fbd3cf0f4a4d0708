using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Helpers shared by the tests: the repository root, a fresh directory, waiting, and the
    /// target board stand-in.
    /// </summary>
    static class Bench
    {
        public static string Root
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "BatteryBench.sln")))
                    dir = Path.GetDirectoryName(dir);
                return dir;
            }
        }

        public static string NewDirectory()
        {
            string dir = Path.Combine(Path.GetTempPath(), "bench-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static bool WaitFor(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>
        /// Starts stubs/target/target.sh on a new port name and waits until the port exists.
        /// </summary>
        public static Process StartTarget(string port, string options)
        {
            Process target = Process.Start(new ProcessStartInfo("bash", Path.Combine(Root, "stubs/target/target.sh") + " --port " + port + " " + options)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            Assert.True(WaitFor(() => File.Exists(port), 10), "target stand-in did not start");
            return target;
        }

        public static void Stop(Process target)
        {
            Process.Start("pkill", "-P " + target.Id).WaitForExit();
            // kill, not Process.Kill: the stand-in ends by itself once its socat has ended
            Process.Start("kill", target.Id.ToString()).WaitForExit();
            target.WaitForExit();
        }
    }
}

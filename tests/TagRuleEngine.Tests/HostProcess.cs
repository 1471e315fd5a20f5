/*
 * Starts the stubs/ServiceHost build with dotnet as a child process of a test environment and
 * blocks until it is ready or has failed. The constructor finds the host in the same build
 * configuration as the tests. It gives the child the environment's variables and watches its
 * standard output for the web gateway's listening line. If the process exits before that line
 * appears, the same wait ends with false. Dispose kills the whole process tree if it is still
 * running, so a using block bounds the host's lifetime.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace NationalInstruments.Skyline.TagRuleEngine.Tests
{
    /// <summary>The host program (stubs/ServiceHost) run as a child process in a test environment.</summary>
    public sealed class HostProcess : IDisposable
    {
        private readonly Process _process;
        /// <summary>
        /// Set to true by the listening line and to false by an exit. TrySetResult lets whichever
        /// comes first decide, and the later call is ignored.
        /// </summary>
        private readonly TaskCompletionSource<bool> _ready = new TaskCompletionSource<bool>();

        public HostProcess(TestEnvironment environment)
        {
            // Trimming the trailing separator makes GetDirectoryName return the framework folder,
            // whose parent name is the configuration. For example, .../bin/Debug/net10.0/ gives
            // Debug.
            var configuration = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)));
            var host = Path.Combine(TestEnvironment.RepositoryRoot, "stubs", "ServiceHost", "bin", configuration, "net10.0", "ServiceHost.dll");
            var start = new ProcessStartInfo("dotnet", $"\"{host}\" -tr")
            {
                WorkingDirectory = environment.Root,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            foreach (var variable in environment.Variables)
            {
                // Each variable is added on top of the environment the child inherits, replacing
                // any inherited value with the same name.
                start.Environment[variable.Key] = variable.Value;
            }

            _process = new Process { StartInfo = start };
            _process.OutputDataReceived += (sender, e) =>
            {
                if (e.Data?.StartsWith("Web gateway listening", StringComparison.Ordinal) == true)
                {
                    _ready.TrySetResult(true);
                }
            };
            _process.Exited += (sender, e) => _ready.TrySetResult(false);
            // Exited fires only with EnableRaisingEvents set. Without it, a host that dies during
            // startup would hold the wait for the full 90 seconds.
            _process.EnableRaisingEvents = true;
            _process.Start();
            _process.BeginOutputReadLine();
            // The error stream is drained even though no handler reads it, because a redirected
            // pipe that nobody reads can fill up and block the child.
            _process.BeginErrorReadLine();
            // Fails on a timeout as well as on an early exit. Dispose runs before the throw so
            // that a half-started host is not left running.
            if (!_ready.Task.Wait(TimeSpan.FromSeconds(90)) || !_ready.Task.Result)
            {
                Dispose();
                throw new InvalidOperationException("The host program did not start.");
            }
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                // Kill(true) ends the child's descendants too. WaitForExit lets them finish
                // exiting before the handle is released.
                _process.Kill(true);
                _process.WaitForExit();
            }

            _process.Dispose();
        }
    }
}

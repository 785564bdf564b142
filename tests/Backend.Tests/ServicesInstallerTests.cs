/*
 * Runs the built ServicesInstaller as a separate Mono process in a throwaway folder holding a
 * ServiceData.txt, then checks the outcome through ServiceTools. One test writes four lines (name,
 * display name, description and command) and runs the installer twice. Each time it expects the
 * service installed, running and backed by exactly one matching process. The other test writes
 * three lines and expects the exception text while the process waits for Enter. Process counting
 * reads command lines from /proc, so these tests need Linux.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ServiceTools;
using Xunit;

namespace Backend.Tests
{
    public class ServicesInstallerTests
    {
        // Copies the built ServicesInstaller into a folder of its own beside the given ServiceData.txt lines.
        private static string MakeFolder(params string[] serviceData)
        {
            var folder = Path.Combine(Path.GetTempPath(), "ServicesInstallerTest" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (var file in new[] { "ServicesInstaller.exe", "ServiceTools.dll" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(folder, file));
            File.WriteAllLines(Path.Combine(folder, "ServiceData.txt"), serviceData);
            return folder;
        }

        private static Process Start(string folder)
        {
            // Input and output are redirected so a test can press Enter on stdin and read all
            // printed text.
            var start = new ProcessStartInfo("mono", "ServicesInstaller.exe")
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            // MONO_IOMAP=all makes Mono ignore case and backslash differences in file paths.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(start);
        }

        private static string RunToEnter(string folder)
        {
            using (var process = Start(folder))
            {
                // Enter is sent first so a run that ends by waiting for a key can finish;
                // ReadToEnd then blocks until the process closes its output.
                process.StandardInput.WriteLine();
                var output = process.StandardOutput.ReadToEnd();
                // The process gets at most 30 seconds to exit.
                Assert.True(process.WaitForExit(30000));
                return output;
            }
        }

        private static int CountProcesses(string commandLine)
        {
            return Directory.GetDirectories("/proc").Count(dir =>
            {
                // cmdline separates arguments with NUL bytes, so swapping them for spaces gives a
                // line comparable to the command; folders without a readable cmdline throw and
                // count as no match.
                try { return File.ReadAllText(Path.Combine(dir, "cmdline")).Replace('\0', ' ').Trim() == commandLine; }
                catch (IOException) { return false; }
                catch (UnauthorizedAccessException) { return false; }
            });
        }

        [Fact]
        public void InstallsAndStartsTheServiceAndReinstallsItWithOneProcess()
        {
            var name = "BackendTest" + Guid.NewGuid().ToString("N");
            // A random sleep length makes the command line unlikely to match any process but the
            // one this service starts.
            var command = "/bin/sleep " + new Random().Next(100000, 900000);
            var folder = MakeFolder(name, "Backend Test", "A test service", command);
            try
            {
                RunToEnter(folder);
                Assert.True(ServiceInstaller.ServiceIsInstalled(name));
                Assert.Equal(ServiceState.Running, ServiceInstaller.GetServiceStatus(name));
                Assert.Equal(1, CountProcesses(command));

                // Running again on the same folder must leave the service running without a second
                // sleep process.
                RunToEnter(folder);
                Assert.True(ServiceInstaller.ServiceIsInstalled(name));
                Assert.Equal(ServiceState.Running, ServiceInstaller.GetServiceStatus(name));
                Assert.Equal(1, CountProcesses(command));
            }
            finally
            {
                // Cleanup runs even when an assertion fails, and removes the service only if it
                // got installed.
                if (ServiceInstaller.ServiceIsInstalled(name))
                {
                    ServiceInstaller.StopService(name);
                    ServiceInstaller.Uninstall(name);
                }
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void AShortServiceDataPrintsTheErrorAndWaitsForEnter()
        {
            var folder = MakeFolder("name", "display name", "description");
            try
            {
                using (var process = Start(folder))
                {
                    // Still running after 2 seconds shows the installer waits for Enter after
                    // failing.
                    Assert.False(process.WaitForExit(2000));
                    process.StandardInput.WriteLine();
                    // With three lines the fourth, the command, is missing, and the printed error
                    // is an IndexOutOfRangeException.
                    Assert.Contains("IndexOutOfRangeException", process.StandardOutput.ReadToEnd());
                    Assert.True(process.WaitForExit(30000));
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}

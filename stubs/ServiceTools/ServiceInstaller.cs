// Stand-in for the Windows service manager (the ServiceTools helper that ServicesInstaller calls),
// which machines without Windows lack. It keeps each installed service as a record in a folder of
// its own under the temp directory, so that it lasts from one run to the next, and runs the
// service's executable as a plain process.
using System;
using System.Diagnostics;
using System.IO;

namespace ServiceTools
{
    public enum ServiceState
    {
        NotFound,
        Stopped,
        Running
    }

    public static class ServiceInstaller
    {
        // Record lines: display name, executable path, process id.
        private static string RecordPath(string serviceName)
        {
            return Path.Combine(Path.GetTempPath(), "ServiceTools", serviceName, "service.txt");
        }

        public static bool ServiceIsInstalled(string serviceName)
        {
            return File.Exists(RecordPath(serviceName));
        }

        public static ServiceState GetServiceStatus(string serviceName)
        {
            if (!ServiceIsInstalled(serviceName))
                return ServiceState.NotFound;
            return IsRunning(ProcessId(serviceName)) ? ServiceState.Running : ServiceState.Stopped;
        }

        public static void InstallAndStart(string serviceName, string fileName, string displayName)
        {
            // A service's binary path may carry arguments after the executable, which may be quoted.
            string path = fileName.Trim(), arguments = "";
            int end = path.StartsWith("\"") ? path.IndexOf('"', 1) : path.IndexOf(' ');
            if (end > 0)
            {
                arguments = path.Substring(end + 1).Trim();
                path = path.Substring(0, end).Trim('"');
            }
            // A service has no console: its standard streams are not the installer's.
            var process = Process.Start(new ProcessStartInfo(path, arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            Directory.CreateDirectory(Path.GetDirectoryName(RecordPath(serviceName)));
            File.WriteAllLines(RecordPath(serviceName), new[] { displayName, fileName, process.Id.ToString() });
        }

        public static void StopService(string serviceName)
        {
            int processId = ProcessId(serviceName);
            if (!IsRunning(processId))
                return;
            Process.GetProcessById(processId).Kill();
            for (int wait = 0; wait < 100 && IsRunning(processId); wait++)
                System.Threading.Thread.Sleep(100);
        }

        public static void Uninstall(string serviceName)
        {
            Directory.Delete(Path.GetDirectoryName(RecordPath(serviceName)), true);
        }

        private static int ProcessId(string serviceName)
        {
            return int.Parse(File.ReadAllLines(RecordPath(serviceName))[2]);
        }

        // An ended process that its parent has not reaped yet still has a /proc entry, in state Z.
        private static bool IsRunning(int processId)
        {
            string stat = "/proc/" + processId + "/stat";
            if (!File.Exists(stat))
                return false;
            string text = File.ReadAllText(stat);
            return text.Substring(text.LastIndexOf(')') + 2, 1) != "Z";
        }
    }
}

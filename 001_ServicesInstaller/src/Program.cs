/*
 * Reinstalls a Windows service from settings in ServiceData.txt beside the executable: an existing
 * service with that name is stopped if running and uninstalled, then the service is installed and
 * started afresh.
 */
using System;
using ServiceTools;
using System.IO;

namespace ServicesInstaller
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                // The file needs at least four lines, in the order read below; fewer lines make
                // the indexing throw, and the catch prints that error.
                var config = File.ReadAllLines(AppDomain.CurrentDomain.BaseDirectory + @"\ServiceData.txt");

                var name = config[0];
                var displayName = config[1];
                var description = config[2];
                var fullPath = config[3];

                if (ServiceInstaller.ServiceIsInstalled(name))
                {
                    // A running service is stopped before it is uninstalled.
                    if (ServiceInstaller.GetServiceStatus(name) == ServiceState.Running)
                        ServiceInstaller.StopService(name);
                    ServiceInstaller.Uninstall(name);
                }

                ServiceInstaller.InstallAndStart(name, fullPath, displayName);
            }
            catch (Exception e)
            {
                Console.Write(e);
            }
            // Waits for Enter so the console output stays visible.
            Console.ReadLine();
        }
    }
}

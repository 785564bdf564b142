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
                // ServiceData.txt needs at least four lines: name, display name, description,
                // path. Fewer makes the indexing throw.
                var config = File.ReadAllLines(AppDomain.CurrentDomain.BaseDirectory + @"\ServiceData.txt");

                var name = config[0];
                var displayName = config[1];
                var description = config[2];
                var fullPath = config[3];

                if (ServiceInstaller.ServiceIsInstalled(name))
                {
                    // The service is stopped only while its state is StartPending; any other state
                    // goes straight to Uninstall.
                    if (ServiceInstaller.GetServiceStatus(name) == ServiceState.StartPending)
                        ServiceInstaller.StopService(name);
                    ServiceInstaller.Uninstall(name);
                }

                ServiceInstaller.InstallAndStart(name, fullPath, displayName);
            }
            catch (Exception e)
            {
                Console.Write(e);
            }
            // Waits for Enter so the printed error stays readable.
            Console.ReadLine();
        }
    }
}

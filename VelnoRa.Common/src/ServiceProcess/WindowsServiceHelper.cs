using System;
using System.Configuration.Install;
using System.Diagnostics;
using System.ServiceProcess;

namespace VelnoRa.Common.ServiceProcess
{
    /// <summary>
    /// Installs, removes, starts and stops a Windows service through the service control manager.
    /// </summary>
    public static class WindowsServiceHelper
    {
        private static readonly TimeSpan StatusTimeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Runs the installers of the assembly at the path (its RunInstaller classes).
        /// </summary>
        public static void InstallService(string assemblyPath)
        {
            ManagedInstallerClass.InstallHelper(new[] { assemblyPath });
        }

        public static void UninstallService(string assemblyPath)
        {
            ManagedInstallerClass.InstallHelper(new[] { "/u", assemblyPath });
        }

        public static void StartService(string serviceName)
        {
            using (var controller = new ServiceController(serviceName))
            {
                controller.Start();
                controller.WaitForStatus(ServiceControllerStatus.Running, StatusTimeout);
            }
        }

        public static void StopService(string serviceName)
        {
            using (var controller = new ServiceController(serviceName))
            {
                controller.Stop();
                controller.WaitForStatus(ServiceControllerStatus.Stopped, StatusTimeout);
            }
        }

        /// <summary>
        /// Sets the service to restart a minute after each failure, through sc.exe; exitCode is
        /// that of sc.exe, or -1 when it could not run.
        /// </summary>
        public static bool TrySetRecoveryOptions(string serviceName, out int exitCode)
        {
            try
            {
                var startInfo = new ProcessStartInfo("sc.exe", $"failure \"{serviceName}\" reset= 86400 actions= restart/60000/restart/60000/restart/60000")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                using (var process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                    exitCode = process.ExitCode;
                }
            }
            catch (Exception)
            {
                exitCode = -1;
            }
            return exitCode == 0;
        }
    }
}

/*
 * Entry point of the update service executable. It first registers process-wide exception loggers.
 * When started by the service control manager, it runs the update service. When started from a
 * console, it handles one install, uninstall, start or stop command for that service, writing
 * messages to both the log and the console.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.ServiceProcess;
using System.Threading;
using VelnoRa.Common;
using VelnoRa.Common.ServiceProcess;
using NLog;

namespace VelnoRa.Updater
{
    internal static class Program
    {
        private static readonly ILogger Log = LogManager.GetLogger(nameof(Program));

        [STAThread]
        private static void Main(string[] args)
        {
            // The handlers are attached before any other work, so failures during startup are
            // logged too.
            System.Windows.Forms.Application.ThreadException += OnApplicationThreadException;
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += OnTaskSchedulerUnobservedTaskException;

            Log.Info("Application starting. Version {0} ({1}).", ApplicationInfo.Version, ApplicationInfo.ReleaseType);

            // This is false when the service control manager starts the process; ServiceBase.Run
            // then blocks until the service stops.
            if (Environment.UserInteractive)
            {
                RunInteractive(args);
            }
            else
            {
                ServiceBase.Run(new Service());
            }
        }

        /// <summary>
        /// Only the first argument is read and any others are ignored. Exceptions from the helper
        /// are logged but not printed to the console.
        /// </summary>
        private static void RunInteractive(IReadOnlyList<string> args)
        {
            Info("Running in user interactive mode.");

            if (args.Count == 0)
            {
                Warn("No arguments provided, closing.");
                return;
            }

            try
            {
                switch (args[0])
                {
                    case "-install":
                        WindowsServiceHelper.InstallService(ApplicationInfo.Location);
                        break;
                    case "-uninstall":
                        WindowsServiceHelper.UninstallService(ApplicationInfo.Location);
                        break;
                    case "-start":
                        // Start and stop find the service by this name, while install and
                        // uninstall use the executable's path.
                        WindowsServiceHelper.StartService("VelnoRaUpdateService");
                        break;
                    case "-stop":
                        WindowsServiceHelper.StopService("VelnoRaUpdateService");
                        break;
                    default:
                        Warn($"Unknown argument \"{args[0]}\". Please use \"-install\", \"-uninstall\", \"-start\" or \"-stop\".");
                        break;
                }
            }
            catch (Exception exc)
            {
                Log.Error(exc, "Unexpected error.");
            }
        }

        private static void Info(string message)
        {
            Log.Info(message);
            Console.WriteLine(message);
        }

        private static void Warn(string message)
        {
            Log.Warn(message);
            Console.WriteLine(message);
        }

        [HandleProcessCorruptedStateExceptions]
        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject has type object and may not be an Exception, so it is written into
            // the message text instead of being passed as the exception argument.
            Log.Error($"Unhandled Exception - {e.ExceptionObject}");
        }

        private static void OnApplicationThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Log.Error(e.Exception, "Application Thread Exception");
        }

        private static void OnTaskSchedulerUnobservedTaskException(object sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs e)
        {
            Log.Error(e.Exception, "Unobserved Task Exception");
        }
    }
}

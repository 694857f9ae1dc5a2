/*
 * Hosts the launcher service and keeps the process running until a client calls Close or thirty
 * minutes pass, then disposes the host and exits.
 */
using System;
using System.Windows.Forms;
using VelnoRa.Common;
using AlsaVia.Server.Launcher.API;
using VelnoRa.Common.AppService;
using NLog;

namespace AlsaVia.Server.Launcher
{
	internal sealed class App
	{
		private readonly ILogger log;

		private static readonly TimeSpan Timeout = TimeSpan.FromMinutes(30);

		public App()
		{
			this.log = LogManager.GetLogger("App");
		}

		public void Run()
		{
			log.Info("Application starting. Version {0} ({1})", Application.ProductVersion, ApplicationInfo.ReleaseType);
			try
			{
				var service = new DrariNexAppService(LogManager.GetLogger("DrariNexAppService"));
				using (var serviceHost = VelnoRaAppServiceHost.Create<IDrariNexAppService>(service, false))
				{
					serviceHost.Start();
					// Returns false only on timeout; either way, the using block disposes the host
					// afterwards.
					if (!service.WaitForClose(Timeout))
					{
						log.Warn("No Close call within {0}, closing by timeout", Timeout);
					}
				}
			}
			catch (Exception ex)
			{
				// Exceptions from hosting are logged here instead of propagating out of Run.
				log.Fatal(ex, "Unhandled error");
			}
			finally
			{
				log.Info("Application closed");
			}
		}
	}
}

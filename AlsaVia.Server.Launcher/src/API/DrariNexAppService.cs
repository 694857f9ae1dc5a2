/*
 * Implements the launcher's service operations. LaunchApp starts an executable only if its public
 * key equals this assembly's and its strong-name signature verifies. Close sets an event that
 * WaitForClose blocks on until it is set or the timeout passes.
 */
using System;
using VelnoRa.Common.Diagnostics;
using VelnoRa.Common.Security;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using NLog;

namespace AlsaVia.Server.Launcher.API
{
	/// <inheritdoc cref="IDrariNexAppService" />
	/// <remarks>This service CAN NOT use DAL as it may fail when using incompatible library version.</remarks>
	internal sealed class DrariNexAppService : IDrariNexAppService
	{
		private readonly ILogger log;
		/// <summary>
		/// Created unsignaled; once Close sets it, it stays set, so every later WaitForClose
		/// returns true at once.
		/// </summary>
		private readonly ManualResetEvent closeEvent;

		public DrariNexAppService(ILogger log)
		{
			this.log = log ?? throw new ArgumentNullException(nameof(log));
			this.closeEvent = new ManualResetEvent(false);
		}

		public void LaunchApp(string appPath)
		{
			LogMethodCall();

			try
			{
				if (!Validate(appPath))
					return;

				// TryStart may return null, which is logged as a failure rather than thrown; the
				// started process is not waited on.
				using (var process = ProcessEx.TryStart(new ProcessStartInfo(appPath), log))
				{
					log.Info((process != null ? "Launched" : "Failed to launch") + " \"{0}\"", appPath);
				}
			}
			catch (Exception ex)
			{
				log.Error(ex, "{0} unhandled exception", nameof(LaunchApp));
				// Rethrown after logging so the caller sees the failure, for example when appPath
				// is not a loadable assembly.
				throw;
			}
		}

		public void Close()
		{
			LogMethodCall();
			closeEvent.Set();
		}

		public void Ping()
		{
			LogMethodCall();
			// Dummy
		}

		public bool WaitForClose(TimeSpan timeout)
		{
			return closeEvent.WaitOne(timeout);
		}

		/// <summary>
		/// Check whether launch application is signed.
		/// </summary>
		/// <remarks>This service CAN NOT use DAL as it may fail when using incompatible library version.</remarks>
		private bool Validate(string appPath)
		{
			log.Info("Validating \"{0}\"", appPath);

			var ownPublicKey = Assembly.GetExecutingAssembly().GetName().GetPublicKey();
			var otherPublicKey = Assembly.ReflectionOnlyLoadFrom(appPath).GetName().GetPublicKey();
			// Matching keys alone is not enough, so the file's strong-name signature is also
			// verified against this assembly's key.
			if (otherPublicKey.SequenceEqual(ownPublicKey) && StrongNameSignature.Verify(appPath, ownPublicKey))
				return true;

			log.Error("App has invalid public key or signature");
			return false;
		}

		/// <summary>
		/// CallerMemberName fills in the calling member's name, so callers pass no argument.
		/// </summary>
		private void LogMethodCall([System.Runtime.CompilerServices.CallerMemberName]string methodName = null)
		{
			log.Debug("{0} method called", methodName);
		}
	}
}

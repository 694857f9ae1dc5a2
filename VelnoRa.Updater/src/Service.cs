/*
 * Runs the product updater as a Windows service. OnStart creates the updater and a cancellation
 * source and awaits the update loop, and OnStop cancels that source to end the loop. The
 * cancellation field doubles as the running flag, so a second start or stop in the wrong state
 * only logs a warning. When the loop fails, or is cancelled without a stop request, the service
 * stops itself.
 */
using System;
using System.ComponentModel;
using System.ServiceProcess;
using System.Threading;
using VelnoRa.Common;
using VelnoRa.Common.IO;
using NLog;

namespace VelnoRa.Updater
{
    public sealed class Service : ServiceBase
    {
        private static readonly ILogger Log = LogManager.GetLogger(nameof(Service));

        private CancellationTokenSource cancellation;

        private IContainer components = null;

        public Service()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// async void, so OnStart returns to the service controller at its first await while
        /// updates go on; the catches below keep exceptions from escaping.
        /// </summary>
        protected override async void OnStart(string[] args)
        {
            if (cancellation != null)
            {
                Log.Warn("Already started");
                return;
            }

            Log.Info("Starting service");
            using (var updater = new ProductUpdater(ApplicationInfo.ReleaseType, new FileSystem(), LogManager.GetLogger(nameof(ProductUpdater))))
            {
                // Set here and cleared in finally before this using disposes it, so OnStop
                // normally finds either a live source or null.
                using (cancellation = new CancellationTokenSource())
                {
                    var cancellationToken = cancellation.Token;
                    try
                    {
                        await updater.RunUpdatesAsync(cancellationToken).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException cancelExc)
                    {
                        // Only a cancellation requested through OnStop is normal; any other counts
                        // as a failure and stops the service.
                        if (!cancellationToken.IsCancellationRequested)
                        {
                            Log.Error(cancelExc, "Unexpected cancellation");
                            Stop();
                        }
                    }
                    catch (Exception exc)
                    {
                        Log.Error(exc, "Unexpected error");
                        Stop();
                    }
                    finally
                    {
                        cancellation = null;
                        Log.Info("Service stopped");
                    }
                }
            }
        }

        protected override void OnStop()
        {
            // Read once: the update loop clears and disposes the field when it ends.
            var cancellation = this.cancellation;
            if (cancellation == null)
            {
                Log.Warn("Already stopped");
                return;
            }

            Log.Info("Stopping service");
            try
            {
                cancellation.Cancel();
            }
            catch (ObjectDisposedException)
            {
                Log.Warn("Already stopped");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ServiceName = "VelnoRaUpdateService";
        }
    }
}

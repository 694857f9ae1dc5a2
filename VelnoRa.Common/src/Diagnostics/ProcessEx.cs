using System;
using System.Diagnostics;
using NLog;

namespace VelnoRa.Common.Diagnostics
{
    public static class ProcessEx
    {
        /// <summary>
        /// The started process, or null after the failure is logged.
        /// </summary>
        public static Process TryStart(ProcessStartInfo startInfo, ILogger log)
        {
            try
            {
                return Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                log.Error(ex, "Failed to start \"{0}\".", startInfo.FileName);
                return null;
            }
        }
    }
}

/*
 * Exposes process-wide facts about the running executable: its path, folder, version metadata,
 * per-user and machine-wide data folders, and the current user and host. Path and version values
 * are computed once, on first access, through Lazy fields that build on each other. The version
 * metadata is read from the file that Location resolves, and the data folders are built from that
 * metadata's company and product names. The user, host and release values are computed or returned
 * on every access.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Principal;

namespace VelnoRa.Common
{
    public static class ApplicationInfo
    {
        private static readonly Lazy<FileVersionInfo> LazyVersionInfo = new Lazy<FileVersionInfo>(() => FileVersionInfo.GetVersionInfo(Location));
        /// <summary>
        /// The entry assembly can be null, for example when managed code is hosted by an unmanaged
        /// process, so the main module's file name is used instead.
        /// </summary>
        private static readonly Lazy<string> LazyLocation = new Lazy<string>(() => System.Reflection.Assembly.GetEntryAssembly()?.Location ?? Process.GetCurrentProcess().MainModule?.FileName);
        private static readonly Lazy<string> LazyDirectory = new Lazy<string>(() => Path.GetDirectoryName(Location));
        /// <summary>
        /// Example: company C and product P give &lt;roaming AppData&gt;\C\P. The common variant
        /// below builds the same path under the machine-wide data folder instead.
        /// </summary>
        private static readonly Lazy<string> LazyUserDataDirectory = new Lazy<string>(() => Path.Combine(ApplicationDataDirectory, CompanyName, ProductName));
        private static readonly Lazy<string> LazyCommonDataDirectory = new Lazy<string>(() => Path.Combine(CommonApplicationDataDirectory, CompanyName, ProductName));
        /// <summary>
        /// Unlike the two folders above, the last segment is a fixed folder name rather than the
        /// product name.
        /// </summary>
        private static readonly Lazy<string> LazyPrinterDataDirectory = new Lazy<string>(() => Path.Combine(ApplicationDataDirectory, CompanyName, "Alnevex Print to iPad"));

        public static string CurrentUserName
        {
            get { return WindowsIdentity.GetCurrent().Name; }
        }

        public static string ProductName
        {
            get { return VersionInfo.ProductName; }
        }

        public static string CompanyName
        {
            get { return VersionInfo.CompanyName; }
        }

        public static string Version
        {
            get { return VersionInfo.ProductVersion; }
        }

        public static string Location
        {
            get { return LazyLocation.Value; }
        }

        public static string Directory
        {
            get { return LazyDirectory.Value; }
        }

        public static string UserDataDirectory
        {
            get { return LazyUserDataDirectory.Value; }
        }

        public static string CommonDataDirectory
        {
            get { return LazyCommonDataDirectory.Value; }
        }

        public static string PrinterDataDirectory
        {
            get { return LazyPrinterDataDirectory.Value; }
        }

        public static string InstanceName
        {
            get { return Dns.GetHostName() + " [" + CurrentUserName + "]"; }
        }

        public static ReleaseType ReleaseType
        {
            get { return ReleaseType.RTMPy3; }
        }

        private static FileVersionInfo VersionInfo
        {
            get { return LazyVersionInfo.Value; }
        }

        private static string ApplicationDataDirectory
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData); }
        }

        private static string CommonApplicationDataDirectory
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData); }
        }
    }
}

// Stand-in for a product setup (the "<prefix>.x64.<version>.exe" the updater downloads). Run as
// "-l <log file> -silent" it installs "VelnoRa Suite" (or the product that SETUP_PRODUCT names) at
// the version in its own file name: it records DisplayName and DisplayVersion under the
// registry's Uninstall key, where the updater looks, and writes its log.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace ProductSetup
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var logIndex = Array.IndexOf(args, "-l");
            var logPath = logIndex >= 0 && logIndex + 1 < args.Length ? args[logIndex + 1] : null;
            var product = Environment.GetEnvironmentVariable("SETUP_PRODUCT") ?? "VelnoRa Suite";
            var match = Regex.Match(Path.GetFileName(typeof(Program).Assembly.Location), @"\.x(64|86)\.(\d+(\.\d+){1,3})\.exe$");
            var message = match.Success
                ? Install(product, match.Groups[2].Value)
                : "Setup failed: no version in the file name.";
            if (logPath != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(logPath));
                File.AppendAllText(logPath, $"{DateTime.Now:u} {string.Join(" ", args)}: {message}{Environment.NewLine}");
            }
            if (!args.Contains("-silent"))
                Console.WriteLine(message);
            return match.Success ? 0 : 1;
        }

        private static string Install(string product, string version)
        {
            var uninstallKey = Environment.Is64BitOperatingSystem
                ? @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
                : @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            using (var key = Registry.LocalMachine.CreateSubKey(uninstallKey + "\\" + product))
            {
                key.SetValue("DisplayName", product);
                key.SetValue("DisplayVersion", version);
            }
            return $"Installed \"{product}\" {version}.";
        }
    }
}

using System;
using System.IO;
using System.Reflection;
using VelnoRa.Common;

// The tests share the process's environment (AFF_DATA, ApplicationInfo's folders) and the UI
// thread's message loop, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace AlsaVia.Tests
{
    /// <summary>
    /// The tests run inside the test host, so ApplicationInfo is pointed at the AlsaVia.exe built
    /// beside them, as if the program were running from this folder, and the user's data and the
    /// machine's common data go to a folder of the test run. The program makes the common data
    /// folder when it first saves its global settings there; the tests keep those settings
    /// elsewhere, so the folder is made here, as after a first start.
    /// </summary>
    internal static class TestEnvironment
    {
        public static readonly string UserConfigFolder = Path.Combine(Path.GetTempPath(), "alsavia-tests-" + Guid.NewGuid());
        private static readonly string CommonDataFolder = Path.Combine(UserConfigFolder, "common", "Alnevex", "AlsaVia");

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Initialize()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", UserConfigFolder);
            var programPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AlsaVia.exe");
            typeof(ApplicationInfo).GetField("LazyLocation", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, new Lazy<string>(() => programPath));
            typeof(ApplicationInfo).GetField("LazyCommonDataDirectory", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, new Lazy<string>(() => CommonDataFolder));
            Directory.CreateDirectory(CommonDataFolder);
        }
    }
}

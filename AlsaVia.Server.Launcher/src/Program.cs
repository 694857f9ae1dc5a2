using System;
using System.Collections.Generic;
using System.Reflection;

namespace AlsaVia.Server.Launcher
{
	internal static class Program
	{
		private static readonly Dictionary<string, Assembly> ResolvedAssemblies = new Dictionary<string, Assembly>();

		private static void Main()
		{
			AppDomain.CurrentDomain.AssemblyResolve += OnResolveAssembly;

			RunApp();
		}

		// Kept out of Main: Mono loads the types App's fields name when it compiles the method
		// that creates App, which must come after the resolver above is in place.
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void RunApp()
		{
			var app = new App();
			app.Run();
		}

		private static Assembly OnResolveAssembly(object sender, ResolveEventArgs args)
		{
			var name = new AssemblyName(args.Name);
			var resource = name.Name + ".dll";
			if (name.CultureInfo != null && !name.CultureInfo.Equals(System.Globalization.CultureInfo.InvariantCulture))
				resource = string.Format("{0}\\{1}", name.CultureInfo, resource);

			// Service calls run on several threads, which may resolve the same assembly at once.
			lock (ResolvedAssemblies)
			{
				if (!ResolvedAssemblies.TryGetValue(resource, out var assembly))
				{
					assembly = LoadAssembly(resource);
					ResolvedAssemblies.Add(resource, assembly);
				}
				return assembly;
			}
		}

		private static Assembly LoadAssembly(string path)
		{
			using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(path))
			{
				if (stream == null)
					return null;

				var rawData = new byte[stream.Length];
				stream.Read(rawData, 0, rawData.Length);
				return Assembly.Load(rawData);
			}
		}
	}
}

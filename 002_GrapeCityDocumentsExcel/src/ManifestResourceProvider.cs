/*
 * Stream provider that serves resources embedded in this assembly by name, returning null when no
 * resource has that name. The static constructor installs the single instance as Current, and
 * calling the empty, non-inlined EnsureInitialized runs that constructor before first use.
 */
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using GrapeCity.Documents.Imaging;

namespace GrapeCity.Documents.Excel
{
	internal class ManifestResourceProvider : StreamProvider
	{
		private ManifestResourceProvider()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void EnsureInitialized()
		{
		}

		public override Stream OpenStream(string name)
		{
			return typeof(ManifestResourceProvider).Assembly.GetManifestResourceStream(name);
		}

		static ManifestResourceProvider()
		{
			Current = new ManifestResourceProvider();
		}
	}
}

/*
 * Builds per-user folder paths once, in the static constructor. The root is the local application
 * data folder plus the entry assembly's company and product names, each passed through
 * PathHelper.MakeSafeFilename; the log directory sits below that root.
 */
namespace Solrarel.Runtime
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using Solrarel.IO;

	public static class AppPaths
	{
		public static string ProductAppLocalDir { get; private set; }
		public static string LogDirectory { get; private set; }

		static AppPaths()
		{
			var versionInfo = FileVersionInfo.GetVersionInfo(new Uri(System.Reflection.Assembly.GetEntryAssembly().CodeBase).LocalPath);
			ProductAppLocalDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), PathHelper.MakeSafeFilename(versionInfo.CompanyName), PathHelper.MakeSafeFilename(versionInfo.ProductName));
			LogDirectory = Path.Combine(ProductAppLocalDir, "logs");
		}
	}
}

using System.IO;
using System.Reflection;
using System.Windows;
using System.ComponentModel;

namespace Solrarel
{
	/// <summary>
	/// This class makes it easier to determine if the app is running inside of Visual Studio. It's useful for reducing application artifacts inside the editor.
	/// </summary>
	public static class DesignerHelper
	{
		#region Static constructor

		private static bool isInDesigner;

		/// <summary>
		/// The designer loads this assembly from a folder other than the entry executable's, so
		/// differing directories mark design mode. The result is computed once per process.
		/// </summary>
		static DesignerHelper()
		{
			// CodeBase is a URI, so it goes through Uri.LocalPath to get a file system path before
			// taking the directory.
			var entryAssemblyPath = Path.GetDirectoryName(new System.Uri(Assembly.GetEntryAssembly().CodeBase).LocalPath);
			var executingAssemblyPath = Path.GetDirectoryName(new System.Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);

			isInDesigner = !string.Equals(entryAssemblyPath, executingAssemblyPath);
		}

		#endregion

		#region Public methods

		public static bool GetIsInDesignMode(this DependencyObject depObject)
		{
			if (DesignerProperties.GetIsInDesignMode(depObject))
				return true;
			else
				// If DesignerProperties.IsInDesignMode returned false, fall back on our implementation
				return isInDesigner;
		}

		#endregion
	}
}

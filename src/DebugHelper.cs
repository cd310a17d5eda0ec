using System.Diagnostics;
using System.Windows;

namespace MKB2.src
{
	public static class DebugHelper
	{
		/// <summary>
		/// Shows the text in a debug build only.
		/// </summary>
		[Conditional("DEBUG")]
		public static void ShowDebugMessageBox(string text)
		{
			MessageBox.Show(text, "Debug");
		}
	}
}

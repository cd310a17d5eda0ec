using System.IO;

namespace MKB2.src
{
	public static class TmpDirHelper
	{
		/// <summary>
		/// The program's own folder under the user's temp folder, created when missing.
		/// </summary>
		public static string GetTmpDir()
		{
			string tmpDir = Path.Combine(Path.GetTempPath(), "MKB2");
			Directory.CreateDirectory(tmpDir);
			return tmpDir;
		}
	}
}

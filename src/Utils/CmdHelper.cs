using System.Diagnostics;

namespace MKB2.src.Utils
{
	public static class CmdHelper
	{
		/// <summary>
		/// Runs the command through cmd.exe with no window and waits for it.
		/// </summary>
		public static void RunCmdCommand(string command)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo("cmd.exe", "/c " + command);
			startInfo.CreateNoWindow = true;
			startInfo.UseShellExecute = false;
			startInfo.WindowStyle = ProcessWindowStyle.Hidden;
			using (Process process = Process.Start(startInfo))
			{
				process.WaitForExit();
			}
		}
	}
}

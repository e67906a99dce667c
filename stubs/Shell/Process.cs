// Stand-in for the Windows shell's "open with its program" behind System.Diagnostics.Process.Start(file).
// On Windows the shell opens a document (a report of the Visualiser menu, the manual) with the
// program associated with its type. Debian's Mono tries to run the document itself and never falls
// back to xdg-open, so the call fails. This file, compiled into pivoine.exe when not building on
// Windows, hides the framework's Process there: a program (.exe) is started as before, through the
// framework's own Process; any other file is handed to xdg-open, without waiting. When xdg-open
// cannot be started, the framework's exception goes on to the caller, as on Windows when no
// program is associated with the file.
namespace System.Diagnostics
{
	internal static class Process
	{
		// the framework's Process.Start(ProcessStartInfo), reached through its own assembly
		private static readonly Func<ProcessStartInfo, object> FrameworkStart = (Func<ProcessStartInfo, object>)Delegate.CreateDelegate(
			typeof(Func<ProcessStartInfo, object>),
			typeof(ProcessStartInfo).Assembly.GetType("System.Diagnostics.Process").GetMethod("Start", new Type[] { typeof(ProcessStartInfo) }));

		public static void Start(string fileName)
		{
			if (fileName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
				FrameworkStart(new ProcessStartInfo(fileName));
			else
				FrameworkStart(new ProcessStartInfo("xdg-open", "\"" + fileName.Replace('\\', '/') + "\"") { UseShellExecute = false });
		}
	}
}

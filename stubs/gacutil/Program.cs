// Stand-in for the Windows SDK's gacutil.exe, which ProjectInstaller runs as tools\gacutil.exe.
// It takes only what ProjectInstaller passes, "-if PATH", hands on to Mono's gacutil as
// "gacutil -i PATH -f", and exits with its exit code.
using System;
using System.Diagnostics;

namespace Gacutil
{
	class Program
	{
		static int Main(string[] args)
		{
			if (args.Length != 2 || args[0] != "-if")
			{
				Console.Error.WriteLine("Uso: gacutil.exe -if CAMINHO");
				return 1;
			}

			ProcessStartInfo info = new ProcessStartInfo("gacutil", "-i \"" + args[1] + "\" -f");
			info.UseShellExecute = false;

			using (Process processo = Process.Start(info))
			{
				processo.WaitForExit();
				return processo.ExitCode;
			}
		}
	}
}

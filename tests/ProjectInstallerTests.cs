/*
 * Checks that ProjectInstaller, given an assemblypath as installutil sets it, puts CALRINEX and
 * zxing in the global assembly cache, and that it throws InstallException and leaves CALRINEX out
 * of the cache when zxing.dll is absent. Each test builds a fresh folder with MontarPasta, runs
 * Instalar on the returned path, then queries or empties the cache through Mono's gacutil via
 * Gacutil.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;

using CALRINEX;
using Xunit;

namespace CALRINEX.Tests
{
	// Drives ProjectInstaller as installutil does, on a folder holding tools/gacutil.exe (the
	// stand-in in stubs/), zxing.dll and CALRINEX.dll, with the installed CALRINEX.dll below it.
	public class ProjectInstallerTests
	{
		static string MontarPasta(bool pComZxing)
		{
			// A random name gives each test its own folder, so runs never share files.
			string pasta = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(Path.Combine(pasta, "tools"));
			Directory.CreateDirectory(Path.Combine(pasta, "instalado"));
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gacutil.exe"), Path.Combine(pasta, "tools", "gacutil.exe"));
			if (pComZxing)
			{
				File.Copy(typeof(ZXing.BarcodeWriter).Assembly.Location, Path.Combine(pasta, "zxing.dll"));
			}
			File.Copy(typeof(QRCode).Assembly.Location, Path.Combine(pasta, "CALRINEX.dll"));
			File.Copy(typeof(QRCode).Assembly.Location, Path.Combine(pasta, "instalado", "CALRINEX.dll"));
			// The returned path is the copy under instalado, so the installer is handed a file one
			// level below the folder that holds tools and zxing.dll.
			return Path.Combine(pasta, "instalado", "CALRINEX.dll");
		}

		static void Instalar(string pAssembly)
		{
			ProjectInstaller instalador = new ProjectInstaller();
			instalador.Context = new InstallContext();
			instalador.Context.Parameters["assemblypath"] = pAssembly;
			instalador.Install(new Hashtable());
		}

		static string Gacutil(string pArgumentos)
		{
			ProcessStartInfo info = new ProcessStartInfo("gacutil", pArgumentos);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			using (Process processo = Process.Start(info))
			{
				// Output is read to the end before WaitForExit, so a full pipe cannot block
				// gacutil.
				string saida = processo.StandardOutput.ReadToEnd();
				processo.WaitForExit();
				return saida;
			}
		}

		[Fact]
		public void Install_PoeAsDuasAssembliesNoCache()
		{
			string assembly = MontarPasta(true);
			try
			{
				Instalar(assembly);

				Assert.Contains("CALRINEX, Version=", Gacutil("-l CALRINEX"));
				Assert.Contains("zxing, Version=", Gacutil("-l zxing"));
			}
			finally
			{
				Gacutil("-u CALRINEX");
				Gacutil("-u zxing");
			}
		}

		[Fact]
		public void Install_SemZxingLancaInstallException()
		{
			string assembly = MontarPasta(false);

			Assert.Throws<InstallException>(() => Instalar(assembly));
			Assert.DoesNotContain("CALRINEX, Version=", Gacutil("-l CALRINEX"));
		}
	}
}

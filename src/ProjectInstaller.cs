using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;

namespace CALRINEX
{
	[System.ComponentModel.RunInstaller(true)]
	public	class ProjectInstaller : Installer
{
	private IContainer components;

	public ProjectInstaller()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Puts zxing.dll and CALRINEX.dll into the global assembly cache with force, so a COM host can
	/// load them from any folder.
	/// </summary>
	public override void Install(IDictionary stateSaver)
	{
		base.Install(stateSaver);

		// The installed assembly sits one folder below the one holding tools\gacutil.exe,
		// zxing.dll and CALRINEX.dll, so paths are built from its parent.
		string directory = Path.Combine(Path.GetDirectoryName(Context.Parameters["assemblypath"]), "..");

		string gacutil = Path.Combine(directory, "tools\\gacutil.exe");

		string arguments = "-if \"" + Path.Combine(directory, "zxing.dll") + "\"";
		// Each gacutil run is waited for, and one that fails throws, so installutil rolls back.
		Executar(gacutil, arguments);

		arguments = "-if \"" + Path.Combine(directory, "CALRINEX.dll") + "\"";
		Executar(gacutil, arguments);
	}

	private void Executar(string pArquivo, string pArgumentos)
	{
		using (Process processo = Process.Start(pArquivo, pArgumentos))
		{
			processo.WaitForExit();

			if (processo.ExitCode != 0)
			{
				throw new InstallException(pArquivo + " " + pArgumentos + " exited with code " + processo.ExitCode);
			}
		}
	}

	private void GravarLog(string pCaminhoLog, int pIdentyLevel, string pTextToWrite)
	{
		try
		{
			System.Console.WriteLine(pTextToWrite);

			using (StreamWriter outputFile = new StreamWriter(pCaminhoLog, true))
			{
				if (string.IsNullOrEmpty(pTextToWrite))
				{
					outputFile.WriteLine(pTextToWrite);
				}
				else
				{
					string strIdentLevel = string.Empty;

					for (int i = 0; i < pIdentyLevel; i++)
					{
						strIdentLevel += "\t";
					}

					outputFile.WriteLine(strIdentLevel + string.Format("{0} : ", DateTime.Now) + pTextToWrite);
				}

				outputFile.Close();
			}
		}
		catch
		{
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null))
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		components = new System.ComponentModel.Container();
	}
	}
}

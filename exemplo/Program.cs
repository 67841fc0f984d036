// Does the part of the programs that use CALRINEX on Windows, which are not on this machine:
// the COM client that calls GerarQRCode, and installutil, which runs ProjectInstaller.
using System;
using System.Collections;
using System.Configuration.Install;

using CALRINEX;

namespace Exemplo
{
	class Program
	{
		static int Main(string[] args)
		{
			if (args.Length == 2 && args[0] == "--instalar")
			{
				ProjectInstaller instalador = new ProjectInstaller();
				instalador.Context = new InstallContext();
				instalador.Context.Parameters["assemblypath"] = args[1];
				instalador.Install(new Hashtable());
				Console.WriteLine("Instalado.");
				return 0;
			}

			if (args.Length != 1 && args.Length != 4)
			{
				Console.Error.WriteLine("Uso: Exemplo.exe CONTEUDO [ALTURA LARGURA MARGIN]");
				Console.Error.WriteLine("     Exemplo.exe --instalar CAMINHO/CALRINEX.dll");
				return 2;
			}

			IQRCode qrCode = new QRCode();
			string caminho = args.Length == 4
				? qrCode.GerarQRCode(args[0], int.Parse(args[1]), int.Parse(args[2]), int.Parse(args[3]))
				: qrCode.GerarQRCode(args[0]);

			Console.WriteLine(caminho ?? "null");
			return 0;
		}
	}
}

/*
 * Checks QRCode.GerarQRCode through IQRCode: the returned path, the JPEG it writes, reuse of an
 * existing file, null for null or empty content, and error logging. CaminhoEsperado rebuilds the
 * expected path as the MD5 of the key content_height_width_margin, in hex, plus .jpg, inside
 * CALRINEXCODE under the temp folder. A call with only content uses 95, 95 and 6, so "Olá,
 * CALRINEX" maps to "Olá, CALRINEX_95_95_6".
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using CALRINEX;
using Xunit;

namespace CALRINEX.Tests
{
	public class QRCodeTests
	{
		static readonly string Pasta = Path.Combine(Path.GetTempPath(), "CALRINEXCODE");

		static string CaminhoEsperado(string pChave)
		{
			using (MD5 md5 = MD5.Create())
			{
				byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(pChave));
				// BitConverter.ToString gives pairs such as "0A-1B", so removing the hyphens
				// leaves 32 uppercase hex characters.
				return Path.Combine(Pasta, BitConverter.ToString(hash).Replace("-", "") + ".jpg");
			}
		}

		[Fact]
		public void GerarQRCode_GravaJpegQueLeOConteudo()
		{
			string esperado = CaminhoEsperado("Olá, CALRINEX_95_95_6");
			// Deleting first makes the call draw the image instead of returning a file left by an
			// earlier run.
			File.Delete(esperado);

			IQRCode qrCode = new QRCode();
			string caminho = qrCode.GerarQRCode("Olá, CALRINEX");

			Assert.Equal(esperado, caminho);
			using (Bitmap imagem = new Bitmap(caminho))
			{
				Assert.Equal(ImageFormat.Jpeg, imagem.RawFormat);
				Assert.Equal(95, imagem.Width);
				Assert.Equal(95, imagem.Height);
				Assert.Equal("Olá, CALRINEX", new ZXing.BarcodeReader().Decode(imagem).Text);
			}
		}

		[Fact]
		public void GerarQRCode_DevolveOArquivoDoCacheSemDesenharDeNovo()
		{
			IQRCode qrCode = new QRCode();
			string caminho = qrCode.GerarQRCode("cache");
			// An old write time that the second call leaves unchanged shows the file was returned
			// without being rewritten.
			DateTime antiga = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			File.SetLastWriteTimeUtc(caminho, antiga);

			Assert.Equal(caminho, qrCode.GerarQRCode("cache"));
			Assert.Equal(antiga, File.GetLastWriteTimeUtc(caminho));

			// The key cache_120_100_2 gives height 120 and width 100, so the arguments run height,
			// width, margin.
			string outro = qrCode.GerarQRCode("cache", 120, 100, 2);
			Assert.Equal(CaminhoEsperado("cache_120_100_2"), outro);
			using (Bitmap imagem = new Bitmap(outro))
			{
				Assert.Equal(100, imagem.Width);
				Assert.Equal(120, imagem.Height);
			}
		}

		[Fact]
		public void GerarQRCode_SemConteudoDevolveNull()
		{
			IQRCode qrCode = new QRCode();

			Assert.Null(qrCode.GerarQRCode(null));
			Assert.Null(qrCode.GerarQRCode(""));
		}

		[Fact]
		public void GerarQRCode_FalhaDevolveNullEGravaOErro()
		{
			string eventos = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			// Mono's EventLog then writes to a fresh folder, so Single sees only this test's
			// entry.
			Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + eventos);
			string log = Path.Combine(Pasta, "Log_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");

			IQRCode qrCode = new QRCode();

			// A height of -1 makes drawing fail; the message shows width 95 by height -1.
			Assert.Null(qrCode.GerarQRCode("falha", -1));
			Assert.Contains("ERROR: Message: Requested dimensions are too small: 95x-1;", File.ReadAllText(log));
			EventLogEntry evento = new EventLog("CALRINEX").Entries.Cast<EventLogEntry>().Single();
			Assert.Equal("CALRINEXGerarQRCode", evento.Source);
			Assert.Equal(EventLogEntryType.Error, evento.EntryType);
			Assert.StartsWith("Message: Requested dimensions are too small", evento.Message);
		}
	}
}

/*
 * Turns text plus size and margin into a JPEG QR code image under a CALRINEXCODE folder in the
 * user's temp path, and returns that file's path. The file name is the MD5 hex of the text and the
 * three sizes, so a repeat request with the same inputs reuses the file already on disk. When no
 * file exists yet, ZXing renders a bitmap, and SaveImage writes it as a JPEG using the encoder
 * FindImageCodec finds. Any exception goes both to the Windows event log through GravarEvento and
 * to a daily text log through GravarLog. The caller then gets null, as it also does for empty
 * text.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

using ZXing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Diagnostics;

using System.Drawing;
using System.Drawing.Imaging;
using System.Security.Cryptography;

namespace CALRINEX
{
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("AFF67628-D23C-4315-A98F-72D80ECADA1B")]
	public class QRCode : IQRCode
	{
		/// <summary>
		/// JPEG quality given to the encoder in SaveImage; 100 is the top of the encoder's 0–100
		/// scale.
		/// </summary>
		const long Quality = 100L;

		public string GerarQRCode(string pConteudoQRCode, int pAltura = 95, int pLargura = 95, int pMargin = 6)
		{
			string caminho = "";
			try
			{
				// Null or empty content returns null without creating folders, files or log
				// entries.
				if (string.IsNullOrEmpty(pConteudoQRCode))
				{
					return null;
				}
				else
				{
					string filePath = Path.GetTempPath();
					string pasta = "CALRINEXCODE";
					// Cache key: for example, text "ABC" with the defaults gives "ABC_95_95_6".
					// Hashing it keeps the content's characters out of the path, and a change to
					// any of the four inputs gives a different file.
					string nomeArquivo = pConteudoQRCode + "_" + pAltura.ToString() + "_" + pLargura.ToString() + "_" + pMargin.ToString();
					nomeArquivo = CreateMD5(nomeArquivo) + ".jpg";
					if (!Directory.Exists(System.IO.Path.Combine(filePath, pasta)))
					{
						Directory.CreateDirectory(System.IO.Path.Combine(filePath, pasta));
					}

					caminho = System.IO.Path.Combine(System.IO.Path.Combine(filePath, pasta), nomeArquivo);

					// A file left by an earlier call with the same four inputs is returned without
					// rendering again.
					if (System.IO.File.Exists(caminho))
					{
						return caminho;
					}
					else
					{
						BarcodeWriter barcodeWriter = new BarcodeWriter();

						// Height comes from pAltura and width from pLargura, so callers must keep
						// that argument order.
						var options = new ZXing.Common.EncodingOptions
						{
							Width = pLargura,
							Height = pAltura,							
							Margin = pMargin
						};

						barcodeWriter.Options = options;/// definições de imagem
						barcodeWriter.Format = BarcodeFormat.QR_CODE;

						// Writer output is copied into a new Bitmap; the using blocks dispose both
						// once the JPEG is saved.
						using (System.Drawing.Bitmap imagem = barcodeWriter.Write(pConteudoQRCode))
						using (System.Drawing.Bitmap bm = new System.Drawing.Bitmap(imagem))
						{
							SaveImage(bm, caminho);
							return caminho;
						}
					}
				}				
			}
			catch (Exception ex)
			{
				// Writes to source CALRINEXGerarQRCode in log CALRINEX; the description is built
				// from the exception, so null is passed for it.
				GravarEvento("CALRINEX", "CALRINEXGerarQRCode", null, EventLogEntryType.Error, ex);

				// Text is null because GravarLog builds the line from the exception; level 1
				// indents the line with one tab.
				GravarLog(1, null, ex);

				return null;
			}

		}

		/// <summary>
		/// Walks the installed GDI+ encoders and returns the first whose FormatID matches, or null
		/// if none does.
		/// </summary>
		private ImageCodecInfo FindImageCodec(Guid formatId)
		{ var encoders = ImageCodecInfo.GetImageEncoders();
			foreach (var encoder in encoders)
			{
				if (encoder.FormatID == formatId)
					return encoder;
			}
			return null;
		}

		void SaveImage(Bitmap image, string path)
		{
			var codec = FindImageCodec(System.Drawing.Imaging.ImageFormat.Jpeg.Guid);
			var parameters = new System.Drawing.Imaging.EncoderParameters(1);
			parameters.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, Quality);
			image.Save(path, codec, parameters);
		}

		/// <summary>
		/// Returns true once the entry is written and false on any failure, so logging never throws
		/// out of GerarQRCode's catch block.
		/// </summary>
		bool GravarEvento(string plog, string pFonte, string pDescricaoMensagem, EventLogEntryType pLogType = EventLogEntryType.Error, Exception pEx = null)
		{
			try
			{
				if (pEx != null)
				{
					// An exception replaces any description the caller passed.
					var Message = pEx.Message == null ? "" : pEx.Message;
					var InnerException = pEx.InnerException == null ? "" : pEx.InnerException.ToString();
					var StackTrace = pEx.StackTrace == null ? "" : pEx.StackTrace;

					pDescricaoMensagem = string.Format("Message: {0};\r\n InnerException: {1};\r\n StackTrace: {2};", Message, InnerException, StackTrace);
				}

				// Create the source, if it does not already exist.
				if (!System.Diagnostics.EventLog.SourceExists(pFonte))
				{
					System.Diagnostics.EventLog.CreateEventSource(pFonte, plog);
				}

				System.Diagnostics.EventLog.WriteEntry(pFonte, pDescricaoMensagem, pLogType);

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// The 16-byte digest becomes 32 uppercase hex characters through "X2"; for example, byte
		/// 0x0A becomes "0A".
		/// </summary>
		string CreateMD5(string input)
		{
			// Use input string to calculate MD5 hash
			using (MD5 md5 = System.Security.Cryptography.MD5.Create())
			{
				byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(input);
				byte[] hashBytes = md5.ComputeHash(inputBytes);

				// Convert the byte array to hexadecimal string
				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < hashBytes.Length; i++)
				{
					sb.Append(hashBytes[i].ToString("X2"));
				}
				return sb.ToString();
			}
		}

		/// <summary>
		/// Appends to Log_yyyyMMdd.txt in the same temp folder, so a new log file starts each local
		/// day.
		/// </summary>
		void GravarLog(int pIdentyLevel, string pTextToWrite, Exception pEx = null)
		{
			// Any folder or file failure is swallowed, so a logging error never reaches the
			// caller.
			try
			{
				string filePath = Path.GetTempPath();
				string pasta = "CALRINEXCODE";
				string nomeArquivo = "Log_" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
				if (!Directory.Exists(System.IO.Path.Combine(filePath, pasta)))
				{
					Directory.CreateDirectory(System.IO.Path.Combine(filePath, pasta));
				}

				string caminhoLog = System.IO.Path.Combine(System.IO.Path.Combine(filePath, pasta), nomeArquivo);

				// Exception text, prefixed with ERROR:, replaces pTextToWrite.
				if (pEx != null)
				{
					var Message = pEx.Message == null ? "" : pEx.Message;
					var InnerException = pEx.InnerException == null ? "" : pEx.InnerException.ToString();
					var StackTrace = pEx.StackTrace == null ? "" : pEx.StackTrace;

					pTextToWrite = string.Format("ERROR: Message: {0};\r\n InnerException: {1};\r\n StackTrace: {2};", Message, InnerException, StackTrace);
				}

				System.Console.WriteLine(pTextToWrite);

				using (StreamWriter outputFile = new StreamWriter(caminhoLog, true))
				{
					// Null or empty text writes a blank line with no timestamp and no indent.
					if (string.IsNullOrEmpty(pTextToWrite))
					{
						outputFile.WriteLine(pTextToWrite);
					}
					else
					{
						string strIdentLevel = string.Empty;

						// Adds one tab per level; zero or a negative level adds none.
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
	}
}

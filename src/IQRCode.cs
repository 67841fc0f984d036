/*
 * Exposes to COM clients, through a dual interface, one call that returns a QR code image path.
 */
using System;
using System.Runtime.InteropServices;

namespace CALRINEX
{
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("7A0E0FBB-6F60-4609-9A2E-4CE5DB7B45FA")]
	public interface IQRCode
	{
		string GerarQRCode(string pConteudoQRCode, int pAltura = 95, int pLargura = 95, int pMargin = 6);
	}
}

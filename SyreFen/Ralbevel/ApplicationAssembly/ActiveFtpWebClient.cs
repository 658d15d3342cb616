/*
 * Turns off passive mode on each FTP request this WebClient makes; other addresses fall back to an
 * HTTP request.
 */
using System;
using System.Net;
using System.Runtime.CompilerServices;

namespace Ralbevel.ApplicationAssembly
{
	internal class ActiveFtpWebClient : WebClient
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override WebRequest GetWebRequest(Uri address)
		{
			try
			{
				FtpWebRequest ftpWebRequest = (FtpWebRequest)base.GetWebRequest(address);
				ftpWebRequest.UsePassive = false;
				return ftpWebRequest;
			}
			catch
			{
				// Reached when the FTP cast fails, so a fresh request is built.
				return (HttpWebRequest)base.GetWebRequest(address);
			}
		}
	}
}

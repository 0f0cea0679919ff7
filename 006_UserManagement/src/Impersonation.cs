/*
 * Reads a picture file under the Windows identity stored with a picture library.
 * GetSafeAccessTokenHandle calls LogonUser when a user name is given and otherwise takes the
 * current identity's token. A failed logon throws a Win32Exception carrying the last Win32 error.
 * Both picture readers get that token and do the file read inside WindowsIdentity.RunImpersonated.
 * They dispose the token when their using block ends. By default they log on with the Interactive
 * type and the WinNT50 provider.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace UserManagement
{
	public static class Impersonation
	{
		/// <summary>
		/// SetLastError = true is what lets Marshal.GetLastWin32Error below return the code of a
		/// failed logon.
		/// </summary>
		[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		static extern bool LogonUser(String lpszUsername, String lpszDomain, String lpszPassword, UMS.Common.Impersonation.LogonType dwLogonType, UMS.Common.Impersonation.LogonProvider dwLogonProvider, out SafeAccessTokenHandle phToken);

		public static SafeAccessTokenHandle GetSafeAccessTokenHandle(string UserName, string Password, string Domain, UMS.Common.Impersonation.LogonType dwLogonType = UMS.Common.Impersonation.LogonType.Interactive, UMS.Common.Impersonation.LogonProvider dwLogonProvider = UMS.Common.Impersonation.LogonProvider.WinNT50)
		{
			SafeAccessTokenHandle safeAccessTokenHandle;

			// A null, empty or whitespace user name skips logon, and the password and domain are
			// then ignored.
			if (!String.IsNullOrWhiteSpace(UserName))
			{
				bool bResult = LogonUser(UserName, Domain, Password, dwLogonType, dwLogonProvider, out safeAccessTokenHandle);

				if (!bResult)
				{
					var error = Marshal.GetLastWin32Error();
					throw new Win32Exception(error);
				}
			}
			else
			{
				// In this branch the handle comes from the process's own identity, yet the
				// callers' using blocks dispose it all the same.
				safeAccessTokenHandle = WindowsIdentity.GetCurrent().AccessToken;
			}

			return safeAccessTokenHandle;
		}

		public static Image GetPictureAsImage(PictureLibrary PictureLibrary, PictureLibrary.FileInf Picture, UMS.Common.Impersonation.LogonType dwLogonType = UMS.Common.Impersonation.LogonType.Interactive, UMS.Common.Impersonation.LogonProvider dwLogonProvider = UMS.Common.Impersonation.LogonProvider.WinNT50)
		{
			using (var safeAccessTokenHandle = GetSafeAccessTokenHandle(PictureLibrary.Username, PictureLibrary.Password, PictureLibrary.Domain, dwLogonType, dwLogonProvider))
			{
				// The lambda runs while the thread impersonates the token, and RunImpersonated
				// hands back the lambda's return value.
				var Picture2Return = WindowsIdentity.RunImpersonated(safeAccessTokenHandle, () =>
				{
					// Image.FromFile keeps the file open until the returned Image is disposed,
					// which happens after impersonation has ended.
					return Image.FromFile(Picture.FullName);
				});

				return Picture2Return;
			}
		}

		public static byte[] GetPictureAsBytes(PictureLibrary PictureLibrary, PictureLibrary.FileInf Picture, UMS.Common.Impersonation.LogonType dwLogonType = UMS.Common.Impersonation.LogonType.Interactive, UMS.Common.Impersonation.LogonProvider dwLogonProvider = UMS.Common.Impersonation.LogonProvider.WinNT50)
		{
			using (var safeAccessTokenHandle = GetSafeAccessTokenHandle(PictureLibrary.Username, PictureLibrary.Password, PictureLibrary.Domain, dwLogonType, dwLogonProvider))
			{
				var Picture2Return = WindowsIdentity.RunImpersonated(safeAccessTokenHandle, () =>
				{
					// The whole file is read into memory while impersonating, so the returned
					// bytes need no further access to the share.
					return System.IO.File.ReadAllBytes(Picture.FullName);
				});

				return Picture2Return;
			}
		}
	}
}

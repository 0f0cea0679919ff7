/*
 * Maps and unmaps network drives and printer connections by calling Windows networking (mpr.dll)
 * and print spooler (winspool.drv) functions through P/Invoke. Each public static method builds
 * its arguments and makes one or two native calls. On failure it reads the thread's last Win32
 * error and rethrows that error's message as a plain Exception. The drive methods treat a nonzero
 * return as failure, while the printer methods treat zero or false as failure.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.ComponentModel;

namespace WindowsResources
{
	public class NetworkDriveMapper
	{
		/// <summary>
		/// Sequential Unicode layout lets this marshal as the native NETRESOURCE with wide-string
		/// pointers, so the field order must match the native structure.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct NETRESOURCE
		{
			public int dwScope;
			public int dwType;
			public int dwDisplayType;
			public int dwUsage;
			public string lpLocalName;
			public string lpRemoteName;
			public string lpComment;
			public string lpProvider;
		}

		private const long RESOURCETYPE_DISK = 0x00000001L;
		private const int ForceDisconnect = 0x00000001;

		[DllImport("mpr.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int WNetAddConnection2(
			ref NETRESOURCE lpNetResource,
			string lpPassword,
			string lpUserName,
			int dwFlags);

		[DllImport("mpr.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int WNetCancelConnection2(
			string lpName,
			int dwFlags,
			int fForce);

		public static void MapDrive(string DriveLetter, string UNCPath, string Username = null, string Password = null)
		{
            // Unset fields stay zero or null, and a colon is appended to the letter, so "Z"
            // becomes "Z:".
            NETRESOURCE netResource = new NETRESOURCE()
			{
				lpRemoteName = UNCPath,
				lpLocalName = DriveLetter + ":",
				dwType = (int)RESOURCETYPE_DISK
			};

			int num = WNetAddConnection2(ref netResource, Password, Username, 0);
			if(num != 0)
			{
				int lastWin32Error = Marshal.GetLastWin32Error();
				// Win32Exception only turns the error code into text, and the thrown Exception
				// keeps that message but not the numeric code.
				Exception e = new Win32Exception(lastWin32Error);
				throw new Exception(e.Message);
			}
		}

		public static void DeleteDriveMapping(string DriveLetter)
		{
			// fForce of 1 asks Windows to disconnect even if files on the drive are still open.
			int num = WNetCancelConnection2(DriveLetter + ":", 0, ForceDisconnect);
			if(num != 0)
			{
				int lastWin32Error = Marshal.GetLastWin32Error();
				Exception e = new Win32Exception(lastWin32Error);
				throw new Exception(e.Message);
			}
		}
	} //NetworkDriveMapper


	public class winspool
	{
		[DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int AddPrinterConnection(string pName);

		[DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern bool SetDefaultPrinter(string pszPrinter);

		[DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int DeletePrinterConnection(string pName);

		public static void MapPrinter(string UNCPath, bool SetAsDefault)
		{
			// AddPrinterConnection reports failure as zero, the reverse of the drive calls.
			int num = AddPrinterConnection(UNCPath);
			if(num == 0)
			{
				int lastWin32Error = Marshal.GetLastWin32Error();
				Exception e = new Win32Exception(lastWin32Error);
				throw new Exception(e.Message);
			}
			// The default is changed only after the connection succeeds, so a failed add leaves
			// the default printer untouched.
			if(SetAsDefault)
			{
				bool blnResult = SetDefaultPrinter(UNCPath);
				if(!blnResult)
				{
					int lastWin32Error = Marshal.GetLastWin32Error();
					Exception e = new Win32Exception(lastWin32Error);
					throw new Exception(e.Message);
				}
			}
		}

		public static void DeletePrinter(string UNCPath)
		{
			int num = DeletePrinterConnection(UNCPath);
			if(num == 0)
			{
				int lastWin32Error = Marshal.GetLastWin32Error();
				Exception e = new Win32Exception(lastWin32Error);
				throw new Exception(e.Message);
			}
		}

	} //winspool
}

/*
 * Declares a plain, mutable data holder of public fields: three strings defaulting to empty rather
 * than null, an Append flag, and a date.
 */
using System;
using System.Security.Principal;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Net.Mail;

namespace UserManagement
{
	public class AD_Attribute
	{
		public string Name = "";
		public string Value = "";
		public string DBField = "";
		public bool Append = false;
		public DateTime DateTimeValue = DateTime.MinValue;
	}
}

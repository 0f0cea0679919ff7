/*
 * Reads resources embedded in the assembly that calls these methods, as text or as bytes.
 * LoadResourceAsString accepts a suffix of the full resource name, while LoadResourceAsByteArray
 * needs the exact name. Both throw InvalidOperationException when no stream is found, and the text
 * version also throws when the result is blank.
 */
using System;
using System.IO;
using System.Reflection;

namespace UserManagement
{
	public static class ResourceFunctions
	{
		public static string LoadResourceAsString(string resourceName)
		{
			var resourceValue = string.Empty;

			// GetCallingAssembly is the assembly of the calling method, so the resources looked up
			// belong to the caller.
			Assembly assembly = Assembly.GetCallingAssembly();
			foreach (var Resourcename in Assembly.GetCallingAssembly().GetManifestResourceNames())
			{
				// The first name ending with the argument wins, ignoring case. For example,
				// Query.sql matches Root.Sql.Query.sql.
				if (Resourcename.EndsWith(resourceName, StringComparison.OrdinalIgnoreCase))
				{
					using (var stream = assembly.GetManifestResourceStream(Resourcename))
					{
						if (stream == null)
						{
							throw new InvalidOperationException("Resource not found: " + resourceName);
						}

						resourceValue = new StreamReader(stream).ReadToEnd();
					}
					break;
				}
			}

			// This also covers a name that matched nothing, which is reported as empty rather than
			// not found.
			if (string.IsNullOrWhiteSpace(resourceValue))
			{
				throw new InvalidOperationException("Resource was empty: " + resourceName);
			}

			return resourceValue;
		}

		public static byte[] LoadResourceAsByteArray(string resourceName)
		{
			Assembly assembly = Assembly.GetCallingAssembly();
			using (var stream = assembly.GetManifestResourceStream(resourceName))
			{
				if (stream == null)
				{
					throw new InvalidOperationException("Resource not found: " + resourceName);
				}

				using (MemoryStream ms = new MemoryStream())
				{
					byte[] buffer = new byte[512];
					int bytesRead = 0;
					// Copies the stream 512 bytes at a time until Read returns 0.
					while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
					{
						ms.Write(buffer, 0, bytesRead);
					}
					return ms.ToArray();
				}
			}
		}
	}
}

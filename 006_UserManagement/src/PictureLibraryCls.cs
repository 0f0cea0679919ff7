/*
 * Loads picture-library definitions from SQL Server, lists the .jpg and .jpeg files in each
 * library folder under that library's credentials, and matches users to those files. FillLibrary
 * skips a library ID already cached for the user type and otherwise calls FillPicturesLists. That
 * method adds one PictureLibrary per path row and scans each folder through GetPictures. For a
 * custom Field2Use it also preloads user-name/value pairs from Students. GetUpdatedPictures and
 * GetPicture then work only on these cached lists, so FillLibrary must have run for a type before
 * anything can be found.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;
using System.IO;
using System.Data;
using System.Linq;

using System.ComponentModel;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Collections.Concurrent;

namespace UserManagement
{
	/// <summary>
	/// One match between a user and a picture file. ExistingRowID is the ID of the matching
	/// uploaded-picture row, or 0 when GetUpdatedPictures found none. GetPicture leaves Row null
	/// and ExistingRowID 0.
	/// </summary>
	public class FoundPictures
	{
		public DataRow Row;
		public PictureLibrary.FileInf FileInf;
		public PictureLibrary PictureLibrary;
		public int ExistingRowID = 0;
	}

	public class PictureLibrary
	{
		public enum CompareColumn
		{
			ID,
			UserName
		}

		public class DBItem
		{
			public string Username = "";
			public string Value = "";
		}

		/// <summary>
		/// Stays null unless FillPicturesLists meets a Field2Use other than username, studienr or
		/// ssn. Only that default case reads it later.
		/// </summary>
		public List<DBItem> DBRowsDic = null;

		public string Path = "";
		public string Username = "";
		public string Password = "";
		public string Domain = "";

		/// <summary>
		/// Decides, case-insensitively, how a user becomes a file name. "username" and "studienr"
		/// use the user name, "ssn" uses the SSN, and any other value names a Students column whose
		/// value is looked up through DBRowsDic.
		/// </summary>
		public string Field2Use = "CPR";
		public int ID = 0;
		public int PictureLibraryPaths_ID = 0;

		public List<FileInf> Pictures = new List<FileInf>();

		/// <summary>
		/// A snapshot of FileInfo values taken during the scan, so matching needs no further file
		/// access or impersonation.
		/// </summary>
		public class FileInf
		{
			public DateTime LastWriteTime { get; set; }
			public DateTime LastAccessTimeUtc { get; set; }
			public DateTime LastAccessTime { get; set; }
			public string FullName { get; set; }
			public string Extension { get; set; }
			public DateTime CreationTime { get; set; }
			public DateTime LastWriteTimeUtc { get; set; }
			public DateTime CreationTimeUtc { get; set; }
			public string Name { get; set; }
			public string DirectoryName { get; set; }
			public long Length { get; set; }
		}
	}

	public class PictureLibraryCls
	{
		public List<PictureLibrary> StudentPictures;
		public List<PictureLibrary> EmployeePictures;
		public UserManagement UserManagement;

		public PictureLibraryCls(UserManagement UserManagement)
		{
			StudentPictures = new List<PictureLibrary>();
			EmployeePictures = new List<PictureLibrary>();
			this.UserManagement = UserManagement;
		}

		[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		static extern bool LogonUser(String lpszUsername, String lpszDomain, String lpszPassword, UMS.Common.Impersonation.LogonType dwLogonType, UMS.Common.Impersonation.LogonProvider dwLogonProvider, out SafeAccessTokenHandle phToken);

		public async Task FillLibrary(UMS.Common.UserTypes UserType, int LibraryID)
		{
			// ID 0 means no library. A library already in the cached list for this type is not
			// loaded again.
			if (LibraryID == 0) { return; }

			switch (UserType)
			{
				case UMS.Common.UserTypes.Employee:
					if (EmployeePictures.Find(x => x.ID == LibraryID) != null) { return; }
					break;
				case UMS.Common.UserTypes.Student:
					if (StudentPictures.Find(x => x.ID == LibraryID) != null) { return; }
					break;
			}

			// User types other than Student and Employee reach here too, but FillPicturesLists
			// then adds nothing to either list.
			await FillPicturesLists(LibraryID, UserType);
		}

		async private Task FillPicturesLists(int ID, UMS.Common.UserTypes LibraryType)
		{
			// Yields one row per path of the library. Each row becomes its own PictureLibrary, and
			// all of them share the same ID.
			var SQL = $@"
Select Distinct PictureLibraries.ID, PictureLibraries.StudentsTableField2Use, PictureLibraryPaths.ID As PictureLibraryPaths_ID, PictureLibraryPaths.PictureLibraryPath 
, PictureLibraries.UserName, PictureLibraries.Password, PictureLibraries.Domain 
From PictureLibraries
Join PictureLibraryPaths On (PictureLibraries.ID = PictureLibraryPaths.PictureLibraries_ID) 
Where 
(PictureLibraries.ID = {ID}) 
Order By PictureLibraryPath, StudentsTableField2Use
";
			var Command = new SqlCommand(SQL, UserManagement.SQLDBConnection) { CommandTimeout = UserManagement.CommandTimeOut };

			// Runs on the shared connection in UserManagement, which has to be open already.
			var Reader = await Command.ExecuteReaderAsync();

			if (Reader.HasRows)
			{
				while (Reader.Read())
				{
					var Library = new PictureLibrary();
					Library.ID = (int)Reader["ID"];
					Library.PictureLibraryPaths_ID = (int)Reader["PictureLibraryPaths_ID"];
					Library.Path = Reader["PictureLibraryPath"].ToString();
					Library.Field2Use = Reader["StudentsTableField2Use"].ToString();
					Library.Username = Reader["UserName"].ToString();
					// The password is stored encrypted and is decrypted here, before the logon in
					// GetPictures needs it.
					Library.Password = UserManagement.GetDecryptedValue(Reader["Password"].ToString());
					Library.Domain = Reader["Domain"].ToString();

					switch (LibraryType)
					{
						case UMS.Common.UserTypes.Student:
							StudentPictures.Add(Library);
							break;
						case UMS.Common.UserTypes.Employee:
							EmployeePictures.Add(Library);
							break;
					}
				}
				// The reader is closed before the Students query runs on the same connection,
				// because a connection without multiple active result sets allows one open reader.
				Reader.Close();

				List<PictureLibrary> PictureLibrary = new List<PictureLibrary>();
				switch (LibraryType)
				{
					case UMS.Common.UserTypes.Student:
						PictureLibrary = StudentPictures;
						break;
					case UMS.Common.UserTypes.Employee:
						PictureLibrary = EmployeePictures;
						break;
				}

				// Only entries for this ID that have a non-blank path are scanned, so libraries
				// cached earlier are not rescanned.
				foreach (var Item in PictureLibrary.FindAll(x => x.ID == ID && !String.IsNullOrWhiteSpace(x.Path)))
				{
					GetPictures(Item);

					switch (Item.Field2Use.ToLower())
					{
						case "username":
						case "studienr":
						case "ssn":
							break;
						default:
							// Brackets, with any ']' doubled, turn Field2Use into a quoted
							// identifier. For example, Emp]No becomes [Emp]]No].
							var Column = "[" + Item.Field2Use.Replace("]", "]]") + "]";
							// StudieNr is aliased as UserName so that DBItem.Username can later be
							// compared with Row["UserName"]. Rows whose column is null or empty
							// are dropped.
							SQL = $@"
Select Distinct StudieNr As UserName, {Column}
From Students
Where
(IsNull({Column}, '') <> '')
And (UserTypes_ID = {(int)LibraryType})
Order By UserName
";
							var ds = new DataSet();
							var sqlCommandSelect = new SqlDataAdapter(SQL, UserManagement.SQLDBConnection) { SelectCommand = { CommandTimeout = UserManagement.CommandTimeOut } };
							sqlCommandSelect.Fill(ds);

							// The value is read by the unbracketed Field2Use, since the result
							// column keeps that name.
							Item.DBRowsDic = ds.Tables[0].Rows.Cast<DataRow>().Select(dr => new PictureLibrary.DBItem { Username = dr["UserName"].ToString(), Value = dr[Item.Field2Use].ToString() }).ToList();

							break;
					}
				}
			}
			else
			{
				Reader.Close();
				return;
			}
		}

		/// <summary>
		/// Logs on with the NewCredentials type rather than the Interactive default used by
		/// Impersonation. Logon errors are thrown as Win32Exception.
		/// </summary>
		void GetPictures(PictureLibrary PictureLibrary)
		{
			SafeAccessTokenHandle safeAccessTokenHandle;

			if (!String.IsNullOrWhiteSpace(PictureLibrary.Username))
			{
				bool bResult = LogonUser(PictureLibrary.Username, PictureLibrary.Domain, PictureLibrary.Password, UMS.Common.Impersonation.LogonType.NewCredentials, UMS.Common.Impersonation.LogonProvider.WinNT50, out safeAccessTokenHandle);

				if (!bResult)
				{
					var error = Marshal.GetLastWin32Error();
					throw new Win32Exception(error);
				}
			}
			else
			{
				safeAccessTokenHandle = WindowsIdentity.GetCurrent().AccessToken;
			}

			// The using statement disposes the token once RunImpersonated returns, on success or
			// on exception.
			using (safeAccessTokenHandle)
			WindowsIdentity.RunImpersonated(safeAccessTokenHandle, () =>
			{
				List<string> FilesNames = new List<string>();

				// A missing folder is logged and leaves Pictures empty for this library, with no
				// exception.
				if (Directory.Exists(PictureLibrary.Path))
				{
					FilesNames.AddRange(Directory.GetFiles(PictureLibrary.Path, @"*.jpg").ToList());
					FilesNames.AddRange(Directory.GetFiles(PictureLibrary.Path, @"*.jpeg").ToList());
				}
				else
				{
					UserManagement.Write2LogFile("Error. Directory does not exist.", PictureLibrary.Path, false);
				}

				// A file that fails is logged and skipped, and the scan goes on with the next one.
				foreach (var Filename in FilesNames)
				{
					try
					{
						var info = new FileInfo(Filename);
						var Picture2Add = new PictureLibrary.FileInf()
						{
							FullName = info.FullName,
							Name = info.Name,
							DirectoryName = info.DirectoryName,
							Length = info.Length,
							Extension = info.Extension,
							LastWriteTimeUtc = info.LastWriteTimeUtc,
							LastWriteTime = info.LastWriteTime,
							CreationTime = info.CreationTime,
							LastAccessTimeUtc = info.LastAccessTimeUtc,
							LastAccessTime = info.LastAccessTime,
							CreationTimeUtc = info.CreationTimeUtc
						};

						PictureLibrary.Pictures.Add(Picture2Add);
					}
					catch (Exception error1)
					{
						UserManagement.Write2LogFile("Error - " + Filename, error1.Message, false);
					}
				}
			});

			return;
		}

		/// <summary>
		/// Checks every row of Rows in parallel against the cached libraries of the type. It
		/// enqueues a match when the user has no uploaded picture, or when the file's UTC write
		/// time differs from PictureTimeStamp at whole-second precision. A ConcurrentQueue is used
		/// because several threads enqueue at once, so the order of the queue is not fixed. Rows
		/// need UserName, SSN and the CompareColumn column.
		/// </summary>
		public ConcurrentQueue<FoundPictures> GetUpdatedPictures(EnumerableRowCollection<DataRow> UploadedPictures, DataTable Rows, UMS.Common.UserTypes LibraryType, PictureLibrary.CompareColumn CompareColumn = PictureLibrary.CompareColumn.ID)
		{
			var FoundPictures = new ConcurrentQueue<FoundPictures>();
			List<PictureLibrary> PictureLibrary = null;

			switch (LibraryType)
			{
				case UMS.Common.UserTypes.Student:
					PictureLibrary = StudentPictures;
					break;
				case UMS.Common.UserTypes.Employee:
					PictureLibrary = EmployeePictures;
					break;
			}

			Parallel.ForEach(Rows.AsEnumerable(), Row =>
			{
				foreach (var PictureLibItem in PictureLibrary)
				{
					var Record2FindJPG = "";
					switch (PictureLibItem.Field2Use.ToLower())
					{
						case "username":
						case "studienr":
							Record2FindJPG = Row["UserName"].ToString();
							break;
						case "ssn":
							Record2FindJPG = Row["SSN"].ToString();
							break;
						default:
							// A case-insensitive linear search for the row's user name among the
							// preloaded pairs. With no match, Record2FindJPG stays empty and this
							// library is skipped.
							var DBRow = PictureLibItem.DBRowsDic.Find(x => x.Username.Equals(Row["UserName"].ToString(), StringComparison.OrdinalIgnoreCase));

							if (DBRow != null)
							{
								Record2FindJPG = DBRow.Value;
							}
							break;
					}

					if (!String.IsNullOrWhiteSpace(Record2FindJPG))
					{
						var Record2FindJPEG = Record2FindJPG + ".jpeg";

						Record2FindJPG = Record2FindJPG + ".jpg";

						// Either extension matches, ignoring case. For example, a value of 1234
						// finds 1234.JPG or 1234.jpeg.
						var item = PictureLibItem.Pictures.Find(x => x.Name.Equals(Record2FindJPG, StringComparison.OrdinalIgnoreCase) || x.Name.Equals(Record2FindJPEG, StringComparison.OrdinalIgnoreCase));

						if (item != null)
						{
							// The column name is the enum name, ID or UserName, and the first
							// uploaded row whose value matches ignoring case is used.
							var UploadedPictures2Search = UploadedPictures.FirstOrDefault(x => x[CompareColumn.ToString()].ToString().Equals(Row[CompareColumn.ToString()].ToString(), StringComparison.OrdinalIgnoreCase));

							if (UploadedPictures2Search != null)
							{
								try
								{
									var PictureDateFromDB = DateTime.MinValue;
									// A null timestamp stays MinValue, which no file time equals,
									// so the picture is enqueued.
									if (UploadedPictures2Search["PictureTimeStamp"] != DBNull.Value)
									{
										PictureDateFromDB = (DateTime)UploadedPictures2Search["PictureTimeStamp"];
										// The stored time is truncated to whole seconds.
										PictureDateFromDB = new DateTime(PictureDateFromDB.Year, PictureDateFromDB.Month, PictureDateFromDB.Day, PictureDateFromDB.Hour, PictureDateFromDB.Minute, PictureDateFromDB.Second, DateTimeKind.Utc);
									}

									// The kinds differ, but DateTime equality compares ticks only.
									// For example, a DB value of 10:15:30.000 and a file time of
									// 10:15:30.740 both become 10:15:30, are equal, and nothing is
									// enqueued.
									var PictureDateTime = new DateTime(item.LastWriteTimeUtc.Year, item.LastWriteTimeUtc.Month, item.LastWriteTimeUtc.Day, item.LastWriteTimeUtc.Hour, item.LastWriteTimeUtc.Minute, item.LastWriteTimeUtc.Second);

									if (PictureDateTime != PictureDateFromDB)
									{
										FoundPictures.Enqueue(new FoundPictures
										{
											Row = Row,
											FileInf = item,
											PictureLibrary = PictureLibItem,
											ExistingRowID = (int)UploadedPictures2Search["ID"]
										});
									}
								}
								catch (Exception Error)
								{
									// A bad timestamp or ID cast is logged, and this row yields
									// nothing.
									UserManagement.Write2LogFile("Error - " + Record2FindJPG + " - " + item.FullName, Error.Message, false);
								}
							}
							else
							{
								FoundPictures.Enqueue(new FoundPictures
								{
									Row = Row,
									FileInf = item,
									PictureLibrary = PictureLibItem,
									ExistingRowID = 0
								});
							}
							// The first library holding a matching file settles the row, even when
							// nothing was enqueued, so later libraries are not checked.
							break;
						}
					}
				}
			});

			return FoundPictures;
		}

		/// <summary>
		/// Applies the same name mapping to a single user. It returns the first library that has
		/// the file, or null.
		/// </summary>
		public FoundPictures GetPicture(UMS.Common.UserTypes UserType, string Username, string SSN)
		{
			List<PictureLibrary> PictureLibrary = null;

			switch (UserType)
			{
				case UMS.Common.UserTypes.Student:
					PictureLibrary = StudentPictures;
					break;
				case UMS.Common.UserTypes.Employee:
					PictureLibrary = EmployeePictures;
					break;
				default:
					// Types other than Student and Employee have no list.
					return null;
			}

			foreach (var PictureLibItem in PictureLibrary)
			{
				var Record2FindJPG = "";
				switch (PictureLibItem.Field2Use.ToLower())
				{
					case "username":
					case "studienr":
						Record2FindJPG = Username;
						break;
					case "ssn":
						Record2FindJPG = SSN;
						break;
					default:
						var DBRow = PictureLibItem.DBRowsDic.Find(x => x.Username.Equals(Username, StringComparison.OrdinalIgnoreCase));

						if (DBRow != null)
						{
							Record2FindJPG = DBRow.Value;
						}
						break;
				}

				if (!String.IsNullOrWhiteSpace(Record2FindJPG))
				{
					var Record2FindJPEG = Record2FindJPG + ".jpeg";

					Record2FindJPG = Record2FindJPG + ".jpg";

					var Picture = PictureLibItem.Pictures.Find(x => x.Name.Equals(Record2FindJPG, StringComparison.OrdinalIgnoreCase) || x.Name.Equals(Record2FindJPEG, StringComparison.OrdinalIgnoreCase));
					if (Picture != null)
					{
						return new FoundPictures
						{
							PictureLibrary = PictureLibItem,
							FileInf = Picture
						};
					}
				}
			}

			return null;
		}
	}
}

/*
 * Reads and writes PAP users, their links to students in PAP_Users_Xref_SLI, and their rows in
 * PAP_Users_LoginOptions. Reads either open a connection with SQLFunctions.Connect and pass a
 * row-mapping method (ReaderToPAPUser or ReaderToConnectedStudent) to SqlHandler.ReadToModelList,
 * or pass a reader callback to SqlUtil.ReadSql. Writes go through SqlUtil.ExecuteSqlAsync with an
 * anonymous object whose property names match the SQL parameters. The class holds no state of its
 * own, and methods that open a connection dispose it when they return.
 */
using GuardianWebCore.Models;
using GuardianWebCore.Utils;
using UMS.Data.Controllers;
using Microsoft.Data.SqlClient;
using System.Data;

namespace GuardianWebCore.Providers;

public static class PAPUserProvider
{
	/// <summary>
	/// Text columns go through ToString, so a DBNull text value becomes an empty string, while ID
	/// must convert to an integer.
	/// </summary>
	public static User ReaderToPAPUser(DataRow myReader)
	{
		User papUser = new User();
		papUser.Email = myReader["Email"].ToString();
		papUser.MobilePhone = myReader["MobilePhone"].ToString();
		papUser.Username = myReader["Username"].ToString();
		papUser.ID = Convert.ToInt32(myReader["ID"]);
		papUser.GivenName = myReader["GivenName"].ToString();
		papUser.SurName = myReader["SurName"].ToString();
		return papUser;
	}

	/// <summary>
	/// Column names differ from the model: UserName fills STUDIENR, GivenName and SurName fill
	/// FirstName and LastName, and SSN fills CPR, so the query must return exactly these names.
	/// </summary>
	public static Student ReaderToConnectedStudent(DataRow myReader)
	{
		Student student = new Student();
		student.FullName = myReader["FullName"].ToString();
		student.Adresse = myReader["Adresse"].ToString();
		student.City = myReader["city"].ToString();
		student.PostNummer = myReader["PostNummer"].ToString();
		student.SLI_ID = (int)myReader["SLI_ID"];
		student.STUDIENR = myReader["UserName"].ToString();
		student.FirstName = myReader["GivenName"].ToString();
		student.LastName = myReader["SurName"].ToString();
		student.IDFromAdminSystem = myReader["IDFromAdministrativeSystem"].ToString();
		student.BirthDay = myReader["BirthDay"].ToString();
		student.CPR = myReader["SSN"].ToString();
		Student student2 = student;
		Student output = student2;
		string automaticLastUpdated;
		// A NULL timestamp becomes an empty string; otherwise the value is moved to the server's
		// local time before formatting as two-digit day, two-digit month and four-digit year, so
		// the shown day can differ from the stored offset's day near midnight.
		if (myReader["AutomaticLastUpdated"] == DBNull.Value)
		{
			automaticLastUpdated = "";
		}
		else
		{
			DateTimeOffset d = (DateTimeOffset)myReader["AutomaticLastUpdated"];
			d = d.ToLocalTime();
			automaticLastUpdated = d.ToString("dd-MM-yyyy");
		}

		// output and student2 refer to the same Student, so this assignment shows up in the
		// returned object.
		output.AutomaticLastUpdated = automaticLastUpdated;
		return student2;
	}

	public static async Task<IEnumerable<User>> GetAllPAPUsers()
	{
		string sqlq = "Select * From PAP_Users";
		using SqlConnection sql = await SQLFunctions.Connect();
		// ToList materialises every row before the connection is disposed at method exit.
		List<User> result = SqlHandler.ReadToModelList(sql, sqlq, null, ReaderToPAPUser).ToList();
		return result;
	}

	public static async Task<User> GetPAPUserByID(int PAPUserID)
	{
		string sqlq = "Select * From PAP_Users Where ID = @Id";
		List<SqlParameter> parameters = new List<SqlParameter>
		{
			new SqlParameter("Id", PAPUserID)
		};
		using SqlConnection sql = await SQLFunctions.Connect();
		// FirstOrDefault yields null when no row has this ID.
		User result = SqlHandler.ReadToModelList(sql, sqlq, parameters, ReaderToPAPUser).FirstOrDefault();
		return result;
	}

	public static async Task<int> UpdatePAPUser(int id, string userName, string email, string mobilePhone, string givenName, string surName)
	{
		string sqlq = "Update PAP_Users Set Username = @UserName, Email = @Email, MobilePhone = @MobilePhone, GivenName = @GivenName, SurName = @SurName Where ID = @Id";
		// Returns the affected row count, which is 0 when no row has this ID.
		int antalAffaecteRæk = await SqlUtil.ExecuteSqlAsync(sqlq, new
		{
			Id = id,
			UserName = userName,
			Email = email,
			MobilePhone = mobilePhone,
			GivenName = givenName,
			SurName = surName
		});
		return antalAffaecteRæk;
	}

	public static async Task DeletePAPUser(int id)
	{
		// Removes only the PAP_Users row; links and login options are left to other methods.
		string sqlq = "Delete PAP_Users Where ID = @Id";
		await SqlUtil.ExecuteSqlAsync(sqlq, new
		{
			Id = id
		});
	}

	public static async Task UpdatePap_connections(int id)
	{
		// Populating the link table for this id is handled by a stored procedure, and nothing is
		// returned to the caller.
		string sqlq = $"EXEC SP_Populate_PAP_Users_Xref_SLI {id}";
		await SqlUtil.ExecuteSqlAsync(sqlq);
	}

	public static async Task<int> ConnectStudentToPAPUser(string SLI_ID, int PAP_UserID)
	{
		// The SQL text is a project resource, so its parameter names must match SLI_ID and
		// PAP_UserID here.
		int antalAffaecteRæk = await SqlUtil.ExecuteSqlAsync(Properties.Resources.ConnectStudentToPAPUser, new
		{
			SLI_ID = SLI_ID,
			PAP_UserID = PAP_UserID
		});
		return antalAffaecteRæk;
	}

	public static async Task<IEnumerable<Student>> GetConnectedStudents(int PAP_UserID)
	{
		// The resource query must bind @Id and return every column ReaderToConnectedStudent reads.
		string sqlq = Properties.Resources.GetConnectedStudents;
		List<SqlParameter> parameters = new List<SqlParameter>
		{
			new SqlParameter("Id", PAP_UserID)
		};
		using SqlConnection sql = await SQLFunctions.Connect();
		List<Student> result = SqlHandler.ReadToModelList(sql, sqlq, parameters, ReaderToConnectedStudent).ToList();
		return result;
	}

	public static async Task<int> DeleteConnectedStudent(int PAP_UserID, int SLI_ID)
	{
		// Deletes only the link row; the PAP user and the student remain.
		string sqlq = "Delete From PAP_Users_Xref_SLI Where PAP_Users_ID = @PAP_UserID and SLI_ID = @SLI_ID";
		int antalAffaecteRæk = await SqlUtil.ExecuteSqlAsync(sqlq, new
		{
			PAP_UserID = PAP_UserID,
			SLI_ID = SLI_ID
		});
		return antalAffaecteRæk;
	}

	public static async Task<List<UserLoginOptions>> GetLoginOptionsAsync(int PAP_Users_ID)
	{
		// Zero and negative IDs are rejected before any database call; for example 0 throws
		// ArgumentException.
		if (PAP_Users_ID <= 0)
		{
			throw new ArgumentException("PAP_Users_ID must be greater than zero.", "PAP_Users_ID");
		}
		List<UserLoginOptions> options = new List<UserLoginOptions>();
		string sql = "\r\nSelect *\r\nFrom PAP_Users_LoginOptions\r\nWhere\r\nPAP_Users_ID = @PAP_Users_ID\r\n";
		await SqlUtil.ReadSql(sql, new
		{
			PAP_Users_ID = PAP_Users_ID
		}, delegate(SqlDataReader Reader)
		{
			while (Reader.Read())
			{
				UserLoginOptions option = new UserLoginOptions();
				// The cast unboxes the column value straight into the enum, so the column must
				// come back as the enum's underlying integer type.
				option.LoginType = (LoginType)Reader["LoginOption"];
				// A NULL or non-GUID ExternalId becomes Guid.Empty, mirroring
				// UpdateLoginOptionAsync, which stores Guid.Empty as NULL.
				option.ExternalId = ((Reader["ExternalId"] != DBNull.Value && Guid.TryParse(Reader["ExternalId"].ToString(), out var guidValue)) ? guidValue : Guid.Empty);
				options.Add(option);
			}
		});
		return options;
	}

	public static async Task<UserLoginOptions> GetLoginOptionsAsync(int PAP_Users_ID, LoginType loginType)
	{
		if (PAP_Users_ID <= 0)
		{
			throw new ArgumentException("PAP_Users_ID must be greater than zero.", "PAP_Users_ID");
		}
		// Stays null when no row matches; if several rows match, each pass overwrites option and
		// the last row wins.
		UserLoginOptions option = null;
		string sql = "\r\nSelect *\r\nFrom PAP_Users_LoginOptions\r\nWhere\r\nPAP_Users_ID = @PAP_Users_ID\r\nAnd LoginOption = @loginType\r\n";
		await SqlUtil.ReadSql(sql, new
		{
			PAP_Users_ID = PAP_Users_ID,
			loginType = loginType
		}, delegate(SqlDataReader Reader)
		{
			while (Reader.Read())
			{
				option = new UserLoginOptions();
				option.LoginType = (LoginType)Reader["LoginOption"];
				option.ExternalId = ((Reader["ExternalId"] != DBNull.Value && Guid.TryParse(Reader["ExternalId"].ToString(), out var guidValue)) ? guidValue : Guid.Empty);
			}
		});
		return option;
	}

	public static async Task UpdateLoginOptionAsync(int PAP_Users_ID, LoginType loginType, Guid externalId)
	{

        // Updates the row for this user and login type, and inserts one when the update touched no
        // rows, so one call either creates or replaces the option.
        string sql = "\r\nUpdate PAP_Users_LoginOptions\r\nSet ExternalId = @externalId\r\nWhere\r\n    PAP_Users_ID = @PAP_Users_ID\r\n    and LoginOption = @loginType\r\nIF @@ROWCOUNT = 0\r\n    Insert Into PAP_Users_LoginOptions (PAP_Users_ID, LoginOption, ExternalId) Values (@PAP_Users_ID, @loginType, @externalId)\r\n";
        // Guid.Empty is stored as NULL, and GetLoginOptionsAsync turns NULL back into Guid.Empty.
        object extenalIdValue = ((externalId == Guid.Empty) ? ((object)DBNull.Value) : externalId);

        await SqlUtil.ExecuteSqlAsync(sql, new
		{
			PAP_Users_ID = PAP_Users_ID,
			loginType = loginType,
			externalId = extenalIdValue
		});
	}

	public static async Task RemoveLoginOption(int PAP_Users_ID, LoginType loginType)
	{
		// Deleting an option that does not exist changes nothing, and no row count is returned.
		string sql = "\r\nDelete From PAP_Users_LoginOptions\r\nWhere\r\nPAP_Users_ID = @PAP_Users_ID\r\nand LoginOption = @loginType\r\n";
		await SqlUtil.ExecuteSqlAsync(sql, new
		{
			PAP_Users_ID = PAP_Users_ID,
			loginType = loginType
		});
	}
}

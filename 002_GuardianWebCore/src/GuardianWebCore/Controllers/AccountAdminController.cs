/*
 * Serves the admin pages and AJAX endpoints for managing portal user accounts: listing, creating,
 * editing and deleting users, linking grouping codes, choosing login methods and connecting
 * students. Every action first loads the current user through SqlUtil.GetUser and passes it to
 * CheckForAccess, which throws unless that user is an admin. Page actions copy TempData messages
 * left by an earlier redirect into ViewBag, query the user tables through SqlUtil and fold the
 * rows (one per user and grouping code) into User objects. Write actions store a success or error
 * message in TempData and redirect. The endpoints that connect or disconnect students return JSON,
 * reset the shared student caches and record the change in a connections log.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using GuardianWebCore.Models;
using GuardianWebCore.Utils;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using System.ComponentModel.DataAnnotations;
using GuardianWebCore.Providers;
using Microsoft.Data.SqlClient;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Authorization;

namespace GuardianWebCore.Controllers
{
    /// <summary>
    /// Holds no per-request state beyond the logger. The state shared across requests is
    /// Settings.WebSettings and the two StudentsProvider caches that the student endpoints replace.
    /// </summary>
    public class AccountAdminController : Controller
    {
        /// <summary>
        /// Receives error messages from SetErrorMessage and from the catch blocks in Create, Delete
        /// and Update.
        /// </summary>
        private readonly ILogger<AccountAdminController> _logger;

        public AccountAdminController(ILogger<AccountAdminController> logger)
        {
            _logger = logger;
        }

        // GET: Account
        public async Task<ActionResult> Index()
        {
            // Runs first so that a message left in TempData by a redirecting POST, such as a
            // failed Create or Edit, reaches this page.
            CheckForErrors();
            User thisUser = await SqlUtil.GetUser(this);
            ViewBag.User = thisUser;
            // CheckForAccess throws for non-admins and nothing in this action catches it, so the
            // exception leaves the action and the view is not rendered.
            CheckForAccess(thisUser);
            ViewBag.IsAdmin = thisUser.IsAdmin;
            // Settings.WebSettings must hold at least one entry, because every page here reads the
            // logo of the first one.
            ViewBag.Logo = Settings.WebSettings[0].LogoFileName;

            // The left joins return one row per user and linked grouping code. A user with no code
            // still appears, on a single row whose Code is null.
            string sql = @"
Select PAP_Users.ID, UserName, MobilePhone, Email, OldEmail, LanguageID, GivenName, SurName, Code, PAP_GroupingCodes.ID As Pap_Grouping_ID, IsAdmin, Comment
, PAP_Users_Xref_PAP_GroupingCodes.Automatic
From PAP_Users
Left Join PAP_Users_Xref_PAP_GroupingCodes on PAP_Users.ID = PAP_Users_Xref_PAP_GroupingCodes.PAP_Users_ID
Left Join PAP_GroupingCodes on PAP_GroupingCodes.ID = PAP_Users_Xref_PAP_GroupingCodes.PAP_GroupingCodes_ID
Order by GivenName, SurName, UserName
";

            // This list is filled by the reader callback below and then passed to the view in the
            // order given by the query.
            List<User> users = new List<User>();
            await SqlUtil.ReadSql(sql,
                new { },
                (SqlDataReader Reader) =>
                {
                    // When the query returns no rows the list stays empty and the view gets an
                    // empty list, not null.
                    if (Reader.HasRows)
                    {
                        while (Reader.Read())
                        {
                            User user;
                            // A user with several codes spans several rows, so each row is matched
                            // against the users built so far. For example, user ID 7 with two
                            // codes gives two rows: the first row creates the User, and the second
                            // row finds it and only adds its code. The list is scanned once per
                            // row, so the work grows with the square of the row count.
                            var existingUser = users.FirstOrDefault(x => x.ID == (int)Reader["ID"]);
                            if (existingUser == null)
                            {
                                user = new User
                                {
                                    Email = Reader["Email"].ToString(),
                                    MobilePhone = Reader["MobilePhone"].ToString(),
                                    Username = Reader["Username"].ToString(),
                                    ID = (int)Reader["ID"],
                                    GivenName = Reader["GivenName"].ToString(),
                                    SurName = Reader["SurName"].ToString(),
                                    Comment = Reader["Comment"].ToString(),
                                    IsAdmin = (bool)Reader["IsAdmin"],
                                    MunicipalCode = new List<GroupingCode>()
                                };
                                users.Add(user);
                            }
                            else
                            {
                                user = existingUser;
                            }

                            // A null Code means the join found no grouping code. The user is kept
                            // with an empty list, so no code with a blank name is added.
                            if (Reader["Code"] != DBNull.Value)
                            {
                                GroupingCode groupingCode = new GroupingCode
                                {
                                    Name = Reader["Code"].ToString(),
                                    ID = (int)Reader["Pap_Grouping_ID"],
                                    Automatic = (bool)Reader["Automatic"]
                                };
                                user.MunicipalCode.Add(groupingCode);
                            }
                        }
                    }
                });

            return View(users);
        }

        /// <summary>
        /// Copies the Error, Success and WarningMessage entries that a redirecting POST put in
        /// TempData into ViewBag. Reading TempData marks those entries for removal at the end of
        /// the request, so each message is shown only once.
        /// </summary>
        private void CheckForErrors()
        {
            var error = TempData["Error"];
            var success = TempData["Success"];
            var warning = TempData["WarningMessage"];

            if (error != null)
                ViewBag.ErrorMessage = error;

            if (success != null)
                ViewBag.SuccessMessage = success;

            if (warning != null)
                ViewBag.WarningMessage = warning;
        }

        // GET: Account/Create
        public async Task<ActionResult> Create()
        {
            CheckForErrors();
            User thisUser = await SqlUtil.GetUser(this);

            CheckForAccess(thisUser);
            ViewBag.User = thisUser;
            ViewBag.Logo = Settings.WebSettings[0].LogoFileName;

            // The form starts from an empty User. The POST overload reads the submitted values
            // from the raw form collection, not from this model.
            return View(new User());
        }

        // GET: Account/5/creategroup
        public async Task<ActionResult> CreateGroup(int id)
        {
            // Unlike the other page actions, this one neither copies TempData messages nor sets
            // ViewBag.User.
            CheckForAccess(await SqlUtil.GetUser(this));
            ViewBag.Logo = Settings.WebSettings[0].LogoFileName;
            string sql = @"
Select PAP_Users.ID, UserName, MobilePhone, Email, OldEmail, LanguageID, GivenName, SurName, Code, PAP_GroupingCodes.ID As Pap_Grouping_ID
, PAP_Users_Xref_PAP_GroupingCodes.Automatic
From PAP_Users
Left Join PAP_Users_Xref_PAP_GroupingCodes on PAP_Users.ID = PAP_Users_Xref_PAP_GroupingCodes.PAP_Users_ID
Left Join PAP_GroupingCodes on PAP_GroupingCodes.ID = PAP_Users_Xref_PAP_GroupingCodes.PAP_GroupingCodes_ID
Where
PAP_Users.ID = @Id
";

            // If the ID matches no row, this blank User (ID 0, null MunicipalCode) is what the
            // view receives.
            User principal = new User();
            await SqlUtil.ReadSql(
                sql,
                new { Id = id },
                (SqlDataReader Reader) =>
                {
                    if (Reader.HasRows)
                    {
                        while (Reader.Read())
                        {
                            // A null MunicipalCode marks that no row has been read yet. The first
                            // row fills the user's own fields and creates the list, and later rows
                            // only add their codes.
                            if (principal.MunicipalCode == null)
                            {
                                principal.Email = Reader["Email"].ToString();
                                principal.MobilePhone = Reader["MobilePhone"].ToString();
                                principal.Username = Reader["Username"].ToString();
                                principal.ID = (int)Reader["ID"];
                                principal.GivenName = Reader["GivenName"].ToString();
                                principal.SurName = Reader["SurName"].ToString();
                                principal.MunicipalCode = new List<GroupingCode>();
                            }
                            if (Reader["Code"] != DBNull.Value)
                            {
                                GroupingCode gc = new GroupingCode
                                {
                                    Name = Reader["Code"].ToString(),
                                    ID = (int)Reader["Pap_Grouping_ID"],
                                    Automatic = (bool)Reader["Automatic"]
                                };
                                principal.MunicipalCode.Add(gc);
                            }
                        }
                    }
                });

            // The model carries only the fields needed to identify the user and their current
            // codes. Admin flag and comment are not read here.
            return View(principal);
        }

        // POST: Account/Create
        [HttpPost]
        public async Task<ActionResult> Create(IFormCollection collection)
        {
            // The access check is outside the try, so a non-admin gets the exception and not a
            // redirect with an error message.
            CheckForAccess(await SqlUtil.GetUser(this));
            try
            {
                string sql = @"INSERT INTO PAP_Users (Username, Email, MobilePhone, GivenName, SurName, rfSalt, rfKey, Password) 
                                VALUES (@UserName, @Email, @MobilePhone, @GivenName, @SurName, @Salt, @Key, @Password)";

                // Assign our data
                string UserName = collection["Username"].ToString();
                string MobilePhone = collection["MobilePhone"].ToString();
                string GivenName = collection["GivenName"].ToString().Trim();
                string SurName = collection["SurName"].ToString().Trim();
                string Email = collection["Email"].ToString();

                // Assign the password directly
                string Password = collection["Password"].ToString();

                // Check if Username, Email and MobilePhone are all empty
                if (string.IsNullOrWhiteSpace(UserName) && string.IsNullOrWhiteSpace(Email) && string.IsNullOrWhiteSpace(MobilePhone))
                {
                    // The message says that a username, email or phone number is required. The
                    // outer catch puts it into TempData and sends the admin back to the Create
                    // form.
                    throw new ArgumentException("Brugeren skal oprettes med brugernavn, email eller telefonnummer");
                }

                // Generate key and salt for the password
                OldPasswordUtil.KeyAndSalt keyAndSalt = OldPasswordUtil.GenerateKeyAndSalt(Password);

                // Clear the plain text password as it's no longer needed
                Password = string.Empty;

                // Fallback username: the email when one was given, otherwise the phone number. The
                // check above guarantees the phone number is not blank when both others are.
                if (string.IsNullOrWhiteSpace(UserName))
                {
                    UserName = !string.IsNullOrWhiteSpace(Email) ? Email : MobilePhone;
                }
                // When no email was given but the username, typed or derived, contains '@', it is
                // also stored as the email. A username taken from the phone number normally has no
                // '@', so in that case the email stays empty.
                if (string.IsNullOrWhiteSpace(Email) && UserName.Contains('@'))
                {
                    Email = UserName;
                }
                try
                {
                    // The Password parameter receives the variable that was just emptied, so only
                    // the generated key and salt carry the credential into the row.
                    await SqlUtil.ExecuteSqlAsync(sql, new
                    {
                        UserName = UserName,
                        Email = Email,
                        MobilePhone = MobilePhone,
                        GivenName = GivenName,
                        SurName = SurName,
                        Password = Password,
                        Salt = keyAndSalt.salt,
                        Key = keyAndSalt.key
                    });
                }
                catch (SqlException sqlEx) when (sqlEx.Number == 2601 || sqlEx.Number == 2627)
                {
                    // SQL Server errors 2601 and 2627 are unique index and unique constraint
                    // violations, so a duplicate user leads back to the form with its own message.
                    // Returning here keeps the outer catch from replacing that message.
                    TempData["Error"] = "Kunne ikke oprette brugeren, da den allerede findes.";
                    return RedirectToAction("Create");
                }

                TempData["Success"] = "Brugeren er nu blevet oprettet.";

                return RedirectToAction("Index");
            }
            catch (Exception ex)
            {
                // string.Join with a single string returns it unchanged, so the stored error is
                // exactly the exception message. This catch also handles the missing-identifier
                // ArgumentException thrown above.
                TempData["Error"] = string.Join("<br />", ex.Message);
                _logger.LogError("An error occurred: {ExceptionMessage}", ex.Message);
                return RedirectToAction("Create");
            }
        }

        // GET: Account/Edit/5
        public async Task<ActionResult> Edit(int id)
        {
            CheckForErrors();
            User thisUser = await SqlUtil.GetUser(this);
            ViewBag.User = thisUser;

            // ViewBag.User is set before this check, but a non-admin still gets the exception and
            // no page.
            CheckForAccess(thisUser);
            ViewBag.Logo = Settings.WebSettings[0].LogoFileName;
            string sql = @"
Select PAP_Users.ID, UserName, MobilePhone, Email, OldEmail, LanguageID, GivenName, SurName, Code, PAP_GroupingCodes.ID As Pap_Grouping_ID, IsAdmin, Comment
, PAP_Users_Xref_PAP_GroupingCodes.Automatic
From PAP_Users
Left Join PAP_Users_Xref_PAP_GroupingCodes on PAP_Users.ID = PAP_Users_Xref_PAP_GroupingCodes.PAP_Users_ID
Left Join PAP_GroupingCodes on PAP_GroupingCodes.ID = PAP_Users_Xref_PAP_GroupingCodes.PAP_GroupingCodes_ID
Where
PAP_Users.ID = @Id
";

            User principal = new User();
            await SqlUtil.ReadSql(
                sql,
                new { Id = id },
                (SqlDataReader reader) =>
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            if (principal.MunicipalCode == null)
                            {
                                principal.Email = reader["Email"].ToString();
                                principal.MobilePhone = reader["MobilePhone"].ToString();
                                principal.Username = reader["Username"].ToString();
                                principal.ID = (int)reader["ID"];
                                principal.GivenName = reader["GivenName"].ToString();
                                principal.SurName = reader["SurName"].ToString();
                                principal.Comment = reader["Comment"].ToString();
                                // CheckForAccess has already thrown for any non-admin, so this
                                // condition holds whenever the code runs and the stored admin flag
                                // is always read.
                                if (thisUser.IsAdmin)
                                {
                                    principal.IsAdmin = (bool)reader["IsAdmin"];
                                }
                                principal.MunicipalCode = new List<GroupingCode>();
                            }

                            if (reader["Code"] != DBNull.Value)
                            {
                                GroupingCode gc = new GroupingCode
                                {
                                    Name = reader["Code"].ToString(),
                                    ID = (int)reader["Pap_Grouping_ID"],
                                    Automatic = (bool)reader["Automatic"]
                                };
                                principal.MunicipalCode.Add(gc);
                            }
                        }
                    }
                }
            );

            // Login options come from a separate provider call. The external IDs of the MitID and
            // MitID Erhverv options are copied onto the model for the form, and a login type with
            // no option leaves its field null.
            var loginOptions = await PAPUserProvider.GetLoginOptionsAsync(id);

            principal.MitIDExternalId = loginOptions.FirstOrDefault(lo => lo.LoginType == LoginType.MitID)?.ExternalId.ToString();
            principal.MitIDErhvervExternalId = loginOptions.FirstOrDefault(lo => lo.LoginType == LoginType.MitIDErhverv)?.ExternalId.ToString();
            principal.LoginOptions = loginOptions;

            // The principal carries the user row, codes, login options and both external IDs.
            // Admin pages only reach this line after the access check.
            return View(principal);
        }

        // POST: Account/Edit/5
        [HttpPost]
        public async Task<ActionResult> Edit(int id, bool IsAdmin, IFormCollection collection)
        {
            var thisUser = await SqlUtil.GetUser(this);

            CheckForAccess(thisUser);
            try
            {
                string Password = collection["Password"].ToString();

                bool SetPassword = !string.IsNullOrWhiteSpace(Password);
                // With a blank password the second statement is chosen, and it leaves rfKey and
                // rfSalt as they are.
                string sql = SetPassword ? "Update PAP_Users Set Username = @UserName, Email = @Email, MobilePhone = @MobilePhone, GivenName = @GivenName, SurName = @SurName, rfKey = @key, rfSalt = @salt, IsAdmin = @IsAdmin, Comment = @Comment Where id = @Id" :
                     "Update PAP_Users Set Username = @UserName, Email = @Email, MobilePhone = @MobilePhone, GivenName = @GivenName, SurName = @SurName, IsAdmin = @IsAdmin, Comment = @Comment Where id = @Id";

                // Assign our data
                string UserName = collection["Username"].ToString();
                string MobilePhone = collection["MobilePhone"].ToString();
                string GivenName = collection["GivenName"].ToString().Trim();
                string SurName = collection["SurName"].ToString().Trim();
                string Email = collection["Email"].ToString();
                string Comment = collection["Comment"].ToString().Trim();

                // Because CheckForAccess lets only admins through, this equals the posted IsAdmin
                // value in practice.
                bool SetAdmin = thisUser.IsAdmin && IsAdmin;

                // A key and salt are always generated, from a single space when no password was
                // posted. The statement without password columns does not use @key or @salt.
                OldPasswordUtil.KeyAndSalt keyAndSalt = OldPasswordUtil.GenerateKeyAndSalt(SetPassword ? Password : " ");

                // The existing options are read once, before any change, and each
                // UpdateLoginOption call compares against this snapshot.
                List<UserLoginOptions> loginOptions = await PAPUserProvider.GetLoginOptionsAsync(id);

                // The three login types are handled in turn before the user row is updated. If the
                // update below throws, these login changes remain in place.
                await UpdateLoginOption("normalLoginForms", "", LoginType.Forms);
                await UpdateLoginOption("privateMitID", "MitIDExternalId", LoginType.MitID);
                await UpdateLoginOption("mitIDBusiness", "MitIDErhvervExternalId", LoginType.MitIDErhverv);

                // Reconciles one login type with its form checkbox. A checked box adds Forms login
                // when it is missing, and adds or replaces a MitID type when the posted UUID
                // differs from the stored one. An unchecked box removes an existing option.
                async Task UpdateLoginOption(string checkboxName, string externalIdField, LoginType loginType)
                {
                    // A browser posts "on" only for a checked box. An absent field reads as an
                    // empty string, so the box counts as unchecked.
                    bool checkbox = collection[checkboxName].ToString() == "on";
                    var loginOption = loginOptions.FirstOrDefault(lo => lo.LoginType == loginType);

                    if (checkbox)
                    {
                        if (loginType == LoginType.Forms)
                        {
                            if (loginOption == null)
                            {
                                // Forms login has no external account, so it is stored with
                                // Guid.Empty. It is only added when no Forms option exists yet.
                                await PAPUserProvider.UpdateLoginOptionAsync(id, loginType, Guid.Empty);
                            }
                        }
                        else
                        {
                            string uuidString = collection[externalIdField].ToString();

                            // An empty GUID is handled like an unparsable string: it falls through
                            // to the warning below.
                            if (Guid.TryParse(uuidString, out var uuid) && uuid != Guid.Empty)
                            {
                                // When the stored option already has this UUID, no call is made,
                                // so resubmitting an unchanged form writes nothing for this type.
                                if (loginOption == null || loginOption.ExternalId != uuid)
                                {
                                    await PAPUserProvider.UpdateLoginOptionAsync(id, loginType, uuid);
                                }
                            }
                            else
                            {
                                // TempData returns null for a missing key, and string
                                // concatenation treats null as empty, so the first warning starts
                                // with a line break. If both MitID UUIDs are invalid the message
                                // has two lines, one per login type. Any existing option of that
                                // type is kept unchanged.
                                TempData["WarningMessage"] += $"<br />Ugyldigt UUID for {loginType}. Denne er derfor ikke aktiveret!";
                            }
                        }
                    }
                    else
                    {
                        if (loginOption != null)
                        {
                            // Removal only happens when an option exists, so unchecking a type
                            // that was never set makes no call.
                            await PAPUserProvider.RemoveLoginOption(id, loginType);
                        }
                    }
                }

                await SqlUtil.ExecuteSqlAsync(sql,
                new
                {
                    Id = id,
                    UserName = UserName,
                    Email = Email,
                    MobilePhone = MobilePhone,
                    GivenName = GivenName,
                    SurName = SurName,
                    Salt = keyAndSalt.salt,
                    Key = keyAndSalt.key,
                    IsAdmin = SetAdmin,
                    Comment = Comment
                });

                TempData["Success"] = "Brugeren er nu blevet opdateret.";

                return RedirectToAction("Index");

            }
            catch (Exception ex)
            {
                // SetErrorMessage stores the message in TempData and logs it. The Edit page then
                // shows it through CheckForErrors.
                SetErrorMessage(ex);
                return RedirectToAction("Edit");
            }
        }

        /// <summary>
        /// Adds a manual link between the user and a grouping code and returns true, or returns
        /// false when a manual link already exists. Automatic links are not counted, so a code
        /// linked automatically can also get a manual row.
        /// </summary>
        [HttpPost]
        public async Task<bool> UpdateGroupingCode(int id, int GroupingID)
        {
            CheckForAccess(await SqlUtil.GetUser(this));
            bool IsAdded = false;
            string sql = "Select * From PAP_Users_Xref_PAP_GroupingCodes Where PAP_Users_ID = @PapID and PAP_GroupingCodes_ID = @GroupID And Automatic = 'False'";

            // The callback is async, so ReadSql yields its Task. The first await gets that Task
            // and the second waits for it, so IsAdded is final before it is returned.
            await await SqlUtil.ReadSql<Task>(
                sql,
                new { PapID = id, groupID = GroupingID },
                async (SqlDataReader Reader) =>
                {
                    if (Reader.HasRows)
                    {
                        while (Reader.Read())
                        {
                            // Any matching row means the manual link already exists. The loop
                            // returns on its first row without inserting.
                            IsAdded = false;
                            return;
                        }
                    }
                    else
                    {
                        // No manual row matched, so one is inserted with Automatic set to false,
                        // the same value the lookup filters on.
                        string InsertSql = "INSERT INTO PAP_Users_Xref_PAP_GroupingCodes (PAP_Users_ID, PAP_GroupingCodes_ID, Automatic) VALUES (@PapID, @GroupID, 'False')";
                        await SqlUtil.ExecuteSqlAsync(InsertSql, new { PapID = id, groupID = GroupingID });
                        IsAdded = true;
                    }
                });
            return IsAdded;
        }

        // POST: Account/Delete/5
        [HttpPost]
        public async Task<ActionResult> Delete(int id, IFormCollection a)
        {

            CheckForAccess(await SqlUtil.GetUser(this));
            // All deletion work is done by PAPUserProvider.DeletePAPUser. Any exception it throws
            // propagates, and the success message is only set after it returns.
            await PAPUserProvider.DeletePAPUser(id);
            TempData["Success"] = "Brugeren er nu blevet slettet.";

            return RedirectToAction("Index");
        }

        // POST: Account/Update/5
        [HttpPost]
        public async Task<ActionResult> Update(int id, IFormCollection a)
        {
            User thisUser = await SqlUtil.GetUser(this);

            CheckForAccess(thisUser);
            // PAPUserProvider.UpdatePap_connections does the work. The message that follows
            // reports that the user's course participants were updated.
            await PAPUserProvider.UpdatePap_connections(id);
            TempData["Success"] = "Brugeren er har fået opdateret sine kursister.";

            return RedirectToAction("Index");
        }

        // POST: Account/DeleteGroupingCode/5
        [HttpPost]
        public async Task<bool> DeleteGroupingCode(int id, int GroupingID)
        {
            CheckForAccess(await SqlUtil.GetUser(this));
            string sql = "Delete PAP_Users_Xref_PAP_GroupingCodes Where PAP_Users_ID = @PapID and PAP_GroupingCodes_ID = @GroupID And Automatic = 'False'";
            // Only manual links (Automatic false) are deleted. The result is true when at least
            // one row was removed, so an automatic or missing link gives false.
            return (await SqlUtil.ExecuteSqlAsync(sql, new { PapID = id, groupID = GroupingID })) > 0;
        }

        /// <summary>
        /// Loads every grouping code as ID and name. Automatic is not set here and keeps its
        /// default. Being static, it uses no request or TempData.
        /// </summary>
        public static async Task<List<GroupingCode>> GetGroupingCodes()
        {
            List<GroupingCode> GroupingCodes = new List<GroupingCode>();
            string GetGroupings = "SELECT * FROM PAP_GroupingCodes";
            await SqlUtil.ReadSql(
                GetGroupings,
                new { },
                (SqlDataReader Reader) =>
                {
                    if (Reader.HasRows)
                    {
                        while (Reader.Read())
                        {
                            GroupingCode gc = new GroupingCode
                            {
                                ID = (int)Reader["ID"],
                                Name = Reader["Code"].ToString()
                            };
                            GroupingCodes.Add(gc);
                        }
                    }
                });
            return GroupingCodes;
        }

        // GET: Account/Delete/5
        public async Task<ActionResult> Delete(int id)
        {
            // The try also covers the access check, so a non-admin or a failed query ends up
            // logged and shown the view with no model.
            try
            {
                User thisUser = await SqlUtil.GetUser(this);
                ViewBag.User = thisUser;

                CheckForAccess(thisUser);
                ViewBag.Logo = Settings.WebSettings[0].LogoFileName;

                string sql = @"
Select PAP_Users.ID, UserName, MobilePhone, Email, OldEmail, LanguageID, GivenName, SurName, Code, PAP_GroupingCodes.ID As Pap_Grouping_ID
, PAP_Users_Xref_PAP_GroupingCodes.Automatic
From PAP_Users
Left Join PAP_Users_Xref_PAP_GroupingCodes on PAP_Users.ID = PAP_Users_Xref_PAP_GroupingCodes.PAP_Users_ID
Left Join PAP_GroupingCodes on PAP_GroupingCodes.ID = PAP_Users_Xref_PAP_GroupingCodes.PAP_GroupingCodes_ID
Where
PAP_Users.ID = @Id
";

                User principal = new User();
                await SqlUtil.ReadSql(
                    sql,
                    new { Id = id },
                    (SqlDataReader Reader) =>
                    {
                        if (Reader.HasRows)
                        {
                            while (Reader.Read())
                            {
                                if (principal.MunicipalCode == null)
                                {
                                    // The reader returns DBNull.Value, not null, for empty
                                    // columns, so the ?. never applies. DBNull's ToString gives an
                                    // empty string, as in the other loaders.
                                    principal.Email = Reader["Email"]?.ToString();
                                    principal.MobilePhone = Reader["MobilePhone"]?.ToString();
                                    principal.Username = Reader["Username"]?.ToString();
                                    principal.ID = (int)Reader["ID"];
                                    principal.MunicipalCode = new List<GroupingCode>();
                                }
                                if (Reader["Code"] != DBNull.Value)
                                {
                                    GroupingCode gc = new GroupingCode
                                    {
                                        Name = Reader["Code"].ToString(),
                                        ID = (int)Reader["Pap_Grouping_ID"],
                                        Automatic = (bool)Reader["Automatic"]
                                    };
                                    principal.MunicipalCode.Add(gc);
                                }
                            }
                        }
                    });

                return View(principal);
            }
            catch (Exception ex)
            {
                _logger.LogError("An error occurred: {ExceptionMessage}", ex.Message);
                return View();
            }
        }

        // GET: Account/Update/5
        public async Task<ActionResult> Update(int id)
        {
            // Same handling as the Delete page: the access check and the query share one try, and
            // any failure yields the view with no model.
            try
            {
                User thisUser = await SqlUtil.GetUser(this);
                ViewBag.User = thisUser;

                CheckForAccess(thisUser);
                ViewBag.Logo = Settings.WebSettings[0].LogoFileName;

                string sql = @"
Select PAP_Users.ID, UserName, MobilePhone, Email, OldEmail, LanguageID, GivenName, SurName, Code, PAP_GroupingCodes.ID As Pap_Grouping_ID, Comment
, PAP_Users_Xref_PAP_GroupingCodes.Automatic
From PAP_Users
Left Join PAP_Users_Xref_PAP_GroupingCodes on PAP_Users.ID = PAP_Users_Xref_PAP_GroupingCodes.PAP_Users_ID
Left Join PAP_GroupingCodes on PAP_GroupingCodes.ID = PAP_Users_Xref_PAP_GroupingCodes.PAP_GroupingCodes_ID
Where
PAP_Users.ID = @Id
";

                User principal = new User();
                await SqlUtil.ReadSql(
                    sql,
                    new { Id = id },
                    (SqlDataReader Reader) =>
                    {
                        if (Reader.HasRows)
                        {
                            while (Reader.Read())
                            {
                                if (principal.MunicipalCode == null)
                                {
                                    principal.Email = Reader["Email"]?.ToString();
                                    principal.MobilePhone = Reader["MobilePhone"]?.ToString();
                                    principal.Username = Reader["Username"]?.ToString();
                                    principal.GivenName = Reader["GivenName"]?.ToString();
                                    principal.SurName = Reader["SurName"]?.ToString();
                                    principal.ID = (int)Reader["ID"];
                                    principal.MunicipalCode = new List<GroupingCode>();
                                    // Comment is read once with the other user fields. A null
                                    // column becomes an empty string.
                                    principal.Comment = Reader["Comment"].ToString();
                                }
                                if (Reader["Code"] != DBNull.Value)
                                {
                                    GroupingCode gc = new GroupingCode
                                    {
                                        Name = Reader["Code"].ToString(),
                                        ID = (int)Reader["Pap_Grouping_ID"],
                                        Automatic = (bool)Reader["Automatic"]
                                    };
                                    principal.MunicipalCode.Add(gc);
                                }
                            }
                        }
                    });

                return View(principal);
            }
            catch (Exception ex)
            {
                _logger.LogError("An error occurred: {ExceptionMessage}", ex.Message);
                return View();
            }
        }

        [HttpGet]
        [Authorize]
        public async Task<JsonResult> GetConnectedStudents(int PAP_UserID)
        {
            // Unlike the other actions this one also carries [Authorize], so the request must be
            // authenticated before the admin check here.
            CheckForAccess(await SqlUtil.GetUser(this));
            IEnumerable<Student> students = await PAPUserProvider.GetConnectedStudents(PAP_UserID);

            // The students are wrapped in an object with success set to true, so the caller reads
            // them from the students property.
            return Json(new { success = true, students = students });
        }

        [HttpPost]
        [Authorize]
        public async Task<JsonResult> ConnectStudentToPAP_User(string SLI_ID, int PAP_UserID)
        {
            CheckForAccess(await SqlUtil.GetUser(this));
            // The user is read before the link is made so that the log below can copy their name,
            // email and phone.
            User user = await PAPUserProvider.GetPAPUserByID(PAP_UserID);
            int newID = await PAPUserProvider.ConnectStudentToPAPUser(SLI_ID, PAP_UserID);

            // clear cache after update
            StudentsProvider.StudentsCacheNoAbs = new SimpleMemoryCache<List<Student>>();
            // Both student caches are replaced with new empty instances whether or not the link
            // succeeded, so the next student query reloads from the database.
            StudentsProvider.StudentsCache = new SimpleMemoryCache<List<Student>>();

            // A positive ID from the provider means the link was created. Only then is the open
            // log row written or refreshed. Otherwise the response carries success 0.
            if (newID > 0)
            {
                await CreateUpdateLog(user, SLI_ID);
                return Json(new { success = true });
            }
            else
            {
                return Json(new { success = 0 });
            }
        }

        [HttpPost]
        [Authorize]
        public async Task<JsonResult> DeleteConnectedStudent(int PAP_UserID, int SLI_ID)
        {
            CheckForAccess(await SqlUtil.GetUser(this));
            User user = await PAPUserProvider.GetPAPUserByID(PAP_UserID);
            int deleted = await PAPUserProvider.DeleteConnectedStudent(PAP_UserID, SLI_ID);

            // clear cache after update
            StudentsProvider.StudentsCacheNoAbs = new SimpleMemoryCache<List<Student>>();
            StudentsProvider.StudentsCache = new SimpleMemoryCache<List<Student>>();

            // Only a positive count of removed links closes the log row through SetEnddateLog. A
            // zero count leaves the log untouched and answers with success false.
            if (deleted > 0)
            {
                await SetEnddateLog(user, SLI_ID);
                return Json(new { success = true });
            }
            else
            {
                return Json(new { success = false });
            }
        }

        [Authorize]
        public async Task<JsonResult> SearchStudent(int Pap_UserID)
        {
            CheckForAccess(await SqlUtil.GetUser(this));
            try
            {
                List<Student> students = new List<Student>();

                // Get filter string (As search string from user)
                string searchString = Request.Query["filter[filters][0][value]"].ToString(); // -> value in kendo => all

                // Dont search without a search string
                if (searchString == "") { return Json(new List<Student>()); }

                // The search term is the grid's first filter value from the query string. An empty
                // term returns an empty list before any lookup. The term and the user ID both go
                // to GetStudentsFromSLI.
                List<Student> connectableStudents = await StudentsProvider.GetStudentsFromSLI(searchString, Pap_UserID);

                students = connectableStudents;

                return Json(students);
            }
            catch (Exception ex)
            {
                // The error is stored in TempData and logged, then rethrown, so the JSON request
                // fails and the message appears on the next page that reads TempData.
                SetErrorMessage(ex);
                throw;
            }
        }

        /// <summary>
        /// Throws a plain Exception for any non-admin. Callers rely on it to stop before reading or
        /// changing data. Only the try blocks in the Delete and Update page actions catch it.
        /// </summary>
        private static void CheckForAccess(User user)
        {
            if (!user.IsAdmin)
                throw new Exception("User not allowed!");
        }

        private void SetErrorMessage(Exception ex)
        {
            TempData["Error"] = ex.Message;
            _logger.LogError("An error occurred: {ExceptionMessage}", ex.Message);
        }

        /// <summary>
        /// Upserts the open log row (EndDate null) for this student and user. An existing open row
        /// gets the user's current name, email and phone, the student's category code and a new
        /// LastUpdated. Otherwise a new open row is inserted. The category code is taken from the
        /// first PAP_Connections row for the student and is null when there is none. The
        /// SCOPE_IDENTITY result is not used by this method.
        /// </summary>
        private static async Task CreateUpdateLog(User user, string SLI_ID)
        {

            // The CTE limits the merge target to open rows. A closed row for the same pair
            // therefore never matches, and reconnecting a student after a disconnect starts a new
            // log row.
            string cmdText = @"
Declare @CategoryCode nvarchar(100) = (Select TOP 1 CategoryCode From PAP_Connections Where SLI_ID = @SLI_ID)

;WITH target AS 
(
            SELECT * 
            FROM PAP_Connections_log
            Where
            SLI_ID = @SLI_ID
            And PAP_Users_ID = @PAP_Users_ID
            And EndDate is null
)
MERGE INTO target
USING (
            Select
            @SLI_ID as SLI_ID
            , @PAP_Users_ID As PAP_Users_ID
            , @GivenName As GivenName
            , @SurName As SurName
            , @CategoryCode As CategoryCode
            , @eMail As eMail
            , @PhoneNumber As PhoneNumber
) as source ON (source.SLI_ID = target.SLI_ID) AND (source.PAP_Users_ID = target.PAP_Users_ID)
WHEN MATCHED 
THEN
            Update Set 
            target.GivenName = source.GivenName
            , target.SurName = source.SurName
            , target.CategoryCode = source.CategoryCode
            , target.eMail = source.eMail
            , target.MobilePhone = source.PhoneNumber
            , target.LastUpdated = GetDate()
WHEN NOT MATCHED BY target Then
            Insert (SLI_ID, PAP_Users_ID, GivenName, SurName, CategoryCode, eMail, MobilePhone)
            VALUES (@SLI_ID, @PAP_Users_ID, @GivenName, @SurName, @CategoryCode, @eMail, @PhoneNumber);
--OUTPUT $action, Inserted.*, Deleted.*;

Select SCOPE_IDENTITY() As ID
";

            await SqlUtil.ReadSqlDataset(
                cmdText,
                new
                {
                    PAP_Users_ID = user.ID,
                    SLI_ID = SLI_ID,
                    GivenName = user.GivenName,
                    SurName = user.SurName,
                    eMail = user.Email,
                    PhoneNumber = user.MobilePhone
                }
            );
        }

        private static async Task SetEnddateLog(User user, int SLI_ID)
        {

            string cmdText = @"
Declare @CategoryCode nvarchar(100) = (Select TOP 1 CategoryCode From PAP_Connections Where SLI_ID = @SLI_ID)

;WITH target AS 
(
            SELECT * 
            FROM PAP_Connections_log
            Where
            SLI_ID = @SLI_ID
            And PAP_Users_ID = @PAP_Users_ID
            And EndDate is null
)
MERGE INTO target
USING (
            Select
            @SLI_ID as SLI_ID
            , @PAP_Users_ID As PAP_Users_ID
            , @GivenName As GivenName
            , @SurName As SurName
            , @CategoryCode As CategoryCode
            , @eMail As eMail
            , @PhoneNumber As PhoneNumber
) as source ON (source.SLI_ID = target.SLI_ID) AND (source.PAP_Users_ID = target.PAP_Users_ID)
WHEN MATCHED 
THEN
            Update Set 
            target.GivenName = source.GivenName
            , target.SurName = source.SurName
            , target.CategoryCode = source.CategoryCode
            , target.eMail = source.eMail
            , target.MobilePhone = source.PhoneNumber
            , target.EndDate = GetDate()
            , target.LastUpdated = GetDate()
WHEN NOT MATCHED BY target Then
            Insert (SLI_ID, PAP_Users_ID, GivenName, SurName, CategoryCode, eMail, MobilePhone, EndDate)
            VALUES (@SLI_ID, @PAP_Users_ID, @GivenName, @SurName, @CategoryCode, @eMail, @PhoneNumber, GetDate());
--OUTPUT $action, Inserted.*, Deleted.*;

Select SCOPE_IDENTITY() As ID
";

            // The statement both updates and returns a result set, which is why it goes through
            // ReadSqlDataset. The returned data is not used.
            await SqlUtil.ReadSqlDataset(
                cmdText,
                new
                {
                    PAP_Users_ID = user.ID,
                    SLI_ID = SLI_ID,
                    GivenName = user.GivenName,
                    SurName = user.SurName,
                    eMail = user.Email,
                    PhoneNumber = user.MobilePhone
                }
            );
        }
    }
}

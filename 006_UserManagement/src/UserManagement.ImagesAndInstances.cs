/*
 * Copies rows from MultipleUsers into the user and activity tables, and deletes guest and
 * multiple-user rows once their grace period has passed. It also builds encrypted query URLs for
 * an image handler, converts images to and from bytes and Base64, and resizes image files. Last,
 * it starts one instance of a given class per configured ini file. For that, RunInstances or
 * RunInstanceService reads the settings through GetIniFiles and picks a limit with GetConcurrency.
 * It stores that limit in the shared RunIniFilesAsyncLock semaphore before starting RunIniFiles
 * for each entry, and RunIniFiles invokes the class's Run method while it holds the semaphore.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using UMS.Common;
using UMS.Common.IniFileSettings;
using UMS.Data.Utilities;

namespace UserManagement
{
    public partial class UserManagement
    {
        public Byte[] LoginSaltBytes { get; set; }

        public List<UMS.Common.DomainAccount> DomainAccounts { get; set; }
        public List<UMS.Common.MailAccount> MailAccounts { get; set; }

        /// <summary>
        /// True only when the variable holds exactly the lowercase string "true"; an unset variable
        /// or any other spelling gives false.
        /// </summary>
        private static bool InDocker => Environment.GetEnvironmentVariable("DOTNET_RUNNING_IN_CONTAINER") == "true";

        /// <summary>
        /// Runs three inserts as one batch: new multiple users, then their groups as activities,
        /// then the same groups in the web activity table. Each insert skips rows that already
        /// exist, so running it again adds only what is new.
        /// </summary>
        public async Task CopyMultipleUsersToTables(bool CopyToImportFromDB, SqlConnection LocalSQLDBConnection = null)
        {
            string Students;
            string Table_Aktivitet;
            string Table_Aktivitet_Web;
            // True writes to the ImportFromDB staging tables, false to the live tables. The table
            // names come only from these literals before they are joined into the SQL.
            if (CopyToImportFromDB)
            {
                Students = "ImportFromDB";
                Table_Aktivitet = "ImportFromDB_Aktivitet";
                Table_Aktivitet_Web = "ImportFromDB_Aktivitet_Web";
            }
            else
            {
                Students = "Students";
                Table_Aktivitet = "Table_Aktivitet";
                Table_Aktivitet_Web = "Table_Aktivitet_Web";
            }

            // @GetDate is the current UTC time shifted by the offset parameter. Only rows whose
            // EndDato is today or later, or null, and whose UserName is not empty are taken. The
            // Students insert also skips a UserName already stored as StudieNr for the Multi user
            // type. UserName fills the name, CPR and ID columns, and dates are written as
            // dd-MM-yyyy text.
            string SQLStr = @"
Declare @GetDate As DateTime = SWITCHOFFSET(Convert(DatetimeOffset, GetUTCDate()), @TimeZoneOffset)

-- Insert into " + Students + @"
Insert Into " + Students + @" (Template, PrimaryTemplate, TemplateNumber, PrimaryTemplateNumber, UserTypes_ID, Action, StudieNr, Fornavne, Efternavn, FullName, CPR
, AktivitetsID, Aktivitet, Kort_Betegnelse, StartDato, SlutDato, Aktiviteter_StartDato, Aktiviteter_SlutDato, InitialPassword, AdminSystems_ID, AdminSystem, UserType, RecordType
, IDFromAdministrativeSystem, UMS_IDFromAdministrativeSystem, UserDomain)
Select Template, Template As PrimaryTemplate, ConfigurationTable.Number As TemplateNumber, ConfigurationTable.Number As PrimaryTemplateNumber, " + ((int)UMS.Common.UserTypes.Multi).ToString() + @" As UserTypes_ID
, 'Add' As Action, UserName As StudieNr, UserName As Fornavne, '' As Efternavn, UserName As FullName, UserName As CPR, GroupName As AktivitetsID, GroupName As Aktivitet, Template As Kort_Betegnelse
, Format(StartDato, 'dd-MM-yyyy') As StartDato, Format(EndDato, 'dd-MM-yyyy') As SlutDato, Format(StartDato, 'dd-MM-yyyy') As Aktiviteter_StartDato, Format(EndDato, 'dd-MM-yyyy') As Aktiviteter_SlutDato
, InitialPassword, " + ((int)UMS.Common.AdminSystems.MultiUsers).ToString() + @" As AdminSystems_ID, 'Multiple Users' As AdminSystem, 'Multiple Users' As UserType, 'Multiple Users' As RecordType, UserName As IDFromAdministrativeSystem, UserName As UMS_IDFromAdministrativeSystem, ConfigurationTable.FQDNAddUser
From MultipleUsers
Join ConfigurationTable On (MultipleUsers.ConfigurationTable_ID = ConfigurationTable.Number)
Where
(UserName Not In (Select Distinct StudieNr From " + Students + @" Where (StudieNr = UserName) And (UserTypes_ID = " + ((int)UMS.Common.UserTypes.Multi).ToString() + @")))
And ((MultipleUsers.EndDato >= Convert(Date, @GetDate)) Or (MultipleUsers.EndDato Is Null)) 
And (UserName <> '')

-- Insert into " + Table_Aktivitet + @"
Insert Into " + Table_Aktivitet + @" (ActivityID, AKTIVITET, Template, ActivityDomain, ADRunTemplate)
Select Distinct GroupName As ActivityID, GroupName As Aktivitet, Template, ConfigurationTable.FQDNAddUser As ActivityDomain, Template As ADRunTemplate
From MultipleUsers
Join ConfigurationTable On (MultipleUsers.ConfigurationTable_ID = ConfigurationTable.Number)
Where
(GroupName Not In (Select Distinct AKTIVITET From " + Table_Aktivitet + @" Where (AKTIVITET = GroupName)))
And ((MultipleUsers.EndDato >= Convert(Date, @GetDate)) Or (MultipleUsers.EndDato Is Null))
And (UserName <> '')

-- Insert into " + Table_Aktivitet_Web + @"
Insert Into " + Table_Aktivitet_Web + @" (ActivityID, AKTIVITET, AccessGroup)
Select Distinct GroupName As ActivityID, GroupName As Aktivitet, '' As AccessGroup
From MultipleUsers
Join ConfigurationTable On (MultipleUsers.ConfigurationTable_ID = ConfigurationTable.Number)
Where
(GroupName Not In (Select Distinct AKTIVITET From " + Table_Aktivitet_Web + @" Where (AKTIVITET = GroupName)))
And ((MultipleUsers.EndDato >= Convert(Date, @GetDate)) Or (MultipleUsers.EndDato Is Null))
And (UserName <> '') 
";

            // Uses the caller's connection when one is given, otherwise the class's shared
            // SQLDBConnection.
            SqlCommand SQLCmd = new SqlCommand(SQLStr, LocalSQLDBConnection != null ? LocalSQLDBConnection : SQLDBConnection);
            // Substitutes an empty string for a null offset so the parameter always carries a
            // value.
            SQLCmd.Parameters.AddWithValue("@TimeZoneOffset", TimeZoneOffsetString ?? string.Empty);

            // Uses the same class-wide timeout as the other commands in this file.
            SQLCmd.CommandTimeout = CommandTimeOut;
            await SQLCmd.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Deletes a guest row once EndDato plus the configuration's DisableUsersNumericUpDown days
        /// (null counts as 0) is before today. For example, an EndDato on day 10 with 3 grace days
        /// gives day 13, so the row goes once the current date is day 14 or later.
        /// </summary>
        public async Task DeleteGuestUsersFromDB()
        {
            string SQLStr = @"
Declare @GetDate As DateTime = SWITCHOFFSET(Convert(DatetimeOffset, GetUTCDate()), @TimeZoneOffset)

Delete GuestUsers
Where
(GuestUsers_ID In (
Select GuestUsers.GuestUsers_ID
From GuestUsers
Join ConfigurationTable On (GuestUsers.ConfigurationTable_ID = ConfigurationTable.Number)
Where
(DateAdd(day, IsNull(ConfigurationTable.DisableUsersNumericUpDown, 0), Convert(Date, EndDato)) < Convert(Date, @GetDate)))
)
";

            SqlCommand SQLCmd = new SqlCommand(SQLStr, SQLDBConnection);
            SQLCmd.Parameters.AddWithValue("@TimeZoneOffset", TimeZoneOffsetString ?? string.Empty);
            SQLCmd.CommandTimeout = CommandTimeOut;
            await SQLCmd.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Uses the same grace-day rule as DeleteGuestUsersFromDB, applied to MultipleUsers through
        /// its own ConfigurationTable link.
        /// </summary>
        public async Task DeleteMultipleUsersFromDB()
        {
            string SQLStr = @"
Declare @GetDate As DateTime = SWITCHOFFSET(Convert(DatetimeOffset, GetUTCDate()), @TimeZoneOffset)

Delete MultipleUsers
Where (MultipleUsers_ID In (
Select MultipleUsers.MultipleUsers_ID
From MultipleUsers
Join ConfigurationTable On (MultipleUsers.ConfigurationTable_ID = ConfigurationTable.Number)
Where 
(DateAdd(day, IsNull(ConfigurationTable.DisableUsersNumericUpDown, 0), Convert(Date, EndDato)) < Convert(Date, @GetDate)))
)
";

            SqlCommand SQLCmd = new SqlCommand(SQLStr, SQLDBConnection);
            SQLCmd.Parameters.AddWithValue("@TimeZoneOffset", TimeZoneOffsetString ?? string.Empty);
            SQLCmd.CommandTimeout = CommandTimeOut;
            await SQLCmd.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Each value is encrypted with sPicHash, and each '+' in the result is written as %2b,
        /// because a raw plus in a query string is read back as a space. No other character is
        /// escaped. returndefault is sent as "True" or "False".
        /// </summary>
        public string GetImage(string username, PictureTypes pictureType, string pictureID, bool returnDefault = true)
        {
            string url = "/webservices/getImage.ashx?" +
                "id=" + PasswordCrypto.Encrypt(pictureID, sPicHash).Replace("+", "%2b") +
                "&type=" + PasswordCrypto.Encrypt(pictureType.ToString(), sPicHash).Replace("+", "%2b") +
                "&username=" + PasswordCrypto.Encrypt(username, sPicHash).Replace("+", "%2b") +
                "&returndefault=" + returnDefault.ToString();

            return url;
        }

        /// <summary>
        /// Same as the username overload, but without the username parameter.
        /// </summary>
        public string GetImage(PictureTypes pictureType, string pictureID, bool returnDefault = true)
        {
            string url = "/webservices/getImage.ashx?" +
                "id=" + PasswordCrypto.Encrypt(pictureID, sPicHash).Replace("+", "%2b") +
                "&type=" + PasswordCrypto.Encrypt(pictureType.ToString(), sPicHash).Replace("+", "%2b") +
                "&returndefault=" + returnDefault.ToString();

            return url;
        }

        /// <summary>
        /// Sends the size as its integer enum value, encrypted like the other fields.
        /// </summary>
        public string GetImage(PictureTypes pictureType, string pictureID, PictureSize pictureSize, bool returnDefault = true)
        {
            string url = "/webservices/getImage.ashx?" +
                "id=" + PasswordCrypto.Encrypt(pictureID, sPicHash).Replace("+", "%2b") +
                "&type=" + PasswordCrypto.Encrypt(pictureType.ToString(), sPicHash).Replace("+", "%2b") +
                "&picturesize=" + PasswordCrypto.Encrypt(((int)pictureSize).ToString(), sPicHash).Replace("+", "%2b") +
                "&returndefault=" + returnDefault.ToString();

            return url;
        }

        /// <summary>
        /// Targets the anonymous handler path; otherwise it builds the same fields as the username
        /// overload of GetImage.
        /// </summary>
        public string GetImageAnonymous(string username, PictureTypes pictureType, string pictureID, bool returnDefault = true)
        {
            string url = "/WebServicesAnonymous/getImage.ashx?" +
                "id=" + PasswordCrypto.Encrypt(pictureID, sPicHash).Replace("+", "%2b") +
                "&type=" + PasswordCrypto.Encrypt(pictureType.ToString(), sPicHash).Replace("+", "%2b") +
                "&username=" + PasswordCrypto.Encrypt(username, sPicHash).Replace("+", "%2b") +
                "&returndefault=" + returnDefault.ToString();

            return url;
        }

        /// <summary>
        /// Anonymous variant that also sends the encrypted integer picture size.
        /// </summary>
        public string GetImageAnonymous(string username, PictureTypes pictureType, string pictureID, PictureSize pictureSize, bool returnDefault = true)
        {
            string url = "/WebServicesAnonymous/getImage.ashx?" +
                "id=" + PasswordCrypto.Encrypt(pictureID, sPicHash).Replace("+", "%2b") +
                "&type=" + PasswordCrypto.Encrypt(pictureType.ToString(), sPicHash).Replace("+", "%2b") +
                "&username=" + PasswordCrypto.Encrypt(username, sPicHash).Replace("+", "%2b") +
                "&picturesize=" + PasswordCrypto.Encrypt(((int)pictureSize).ToString(), sPicHash).Replace("+", "%2b") +
                "&returndefault=" + returnDefault.ToString();

            return url;
        }

        /// <summary>
        /// Encodes the image in the requested format rather than its original one, so the Base64
        /// text holds the re-encoded bytes.
        /// </summary>
        public string ImageToBase64(System.Drawing.Image image, System.Drawing.Imaging.ImageFormat format)
        {
            string base64String;

            using (MemoryStream ms = new MemoryStream())
            {
                // Convert Image to byte[]
                image.Save(ms, format);
                byte[] imageBytes = ms.ToArray();

                // Convert byte[] to Base64 String
                base64String = Convert.ToBase64String(imageBytes);

                return base64String;
            }
        }

        /// <summary>
        /// Passes RawFormat so the file keeps its original encoding. The image is disposed once the
        /// string is built.
        /// </summary>
        public string ImageToBase64(string PicturePath)
        {
            using System.Drawing.Image image = System.Drawing.Image.FromFile(PicturePath);
            return ImageToBase64(image, image.RawFormat);
        }

        /// <summary>
        /// The caller owns the returned image. The stream is not disposed, because a GDI+ image
        /// created from a stream needs that stream for its whole lifetime.
        /// </summary>
        public System.Drawing.Image Base64ToImage(string base64String)
        {
            byte[] imageBytes = Convert.FromBase64String(base64String);
            MemoryStream ms = new MemoryStream(imageBytes, 0, imageBytes.Length);
            ms.Write(imageBytes, 0, imageBytes.Length);
            System.Drawing.Image image = System.Drawing.Image.FromStream(ms, true);
            return image;
        }

        /// <summary>
        /// Returns the bytes of the image re-encoded in the given format.
        /// </summary>
        public byte[] ImageToByteArray(System.Drawing.Image imageIn, System.Drawing.Imaging.ImageFormat format)
        {
            MemoryStream ms = new MemoryStream();
            imageIn.Save(ms, format);
            return ms.ToArray();
        }

        /// <summary>
        /// Keeps the file's own format through RawFormat and disposes the loaded image after the
        /// bytes are taken.
        /// </summary>
        public byte[] ImageToByteArray(string PicturePath)
        {
            using System.Drawing.Image image = System.Drawing.Image.FromFile(PicturePath);
            return ImageToByteArray(image, image.RawFormat);
        }

        /// <summary>
        /// Scales the source to exactly width by height without keeping its aspect ratio. For
        /// example, a 400x200 image resized to 100x100 is squeezed horizontally.
        /// </summary>
        public void ResizeImageFromFileToFile(string fileName, string imgFileName, System.Drawing.Imaging.ImageFormat format, int width, int height)
        {
            using (var image = System.Drawing.Image.FromFile(fileName))
            {
                // Prepare a bitmap, clear it and set quality options
                using System.Drawing.Bitmap Thumbnail = new System.Drawing.Bitmap(width, height, (image.PixelFormat & System.Drawing.Imaging.PixelFormat.Indexed) != 0 ? System.Drawing.Imaging.PixelFormat.Format32bppArgb : image.PixelFormat);
                using System.Drawing.Graphics Graphic = System.Drawing.Graphics.FromImage(Thumbnail);
                // These settings trade speed for smoother scaling and edges when the image is
                // shrunk or enlarged.
                Graphic.CompositingQuality = CompositingQuality.HighQuality;
                Graphic.SmoothingMode = SmoothingMode.HighQuality;
                Graphic.InterpolationMode = InterpolationMode.HighQualityBicubic;

                // Draw the image onto the bitmap
                System.Drawing.Rectangle Rect = new System.Drawing.Rectangle(0, 0, width, height);
                // Drawing into a rectangle of the target size is what performs the stretch.
                Graphic.DrawImage(image, Rect);

                // Save the altered image
                Thumbnail.Save(imgFileName, format);
            }
        }

        /// <summary>
        /// Returns at once when CheckIfRunning is set and another copy of the program is detected.
        /// Otherwise it starts every configured ini file concurrently and waits for all of them.
        /// </summary>
        public async Task RunInstances(Type Class, bool CheckIfRunning = true)
        {
            if (CheckIfRunning && CheckIfProgramIsRunning()) { return; }

            // Stores the command-line arguments other than the ini-file switch for later use by
            // the class.
            Parameters = GetParametersWithoutIniFile();

            // Get inifiles
            var IniFilesSetting = await GetIniFiles();
            var Concurrency = GetConcurrency(IniFilesSetting, false);

            // Must be assigned before any RunIniFiles call, since they all wait on this shared
            // semaphore. Without a matching concurrency entry, the class's MaxConcurrency is used.
            RunIniFilesAsyncLock = new SemaphoreSlim(Concurrency == null ? MaxConcurrency : Concurrency.MaxConcurrency);
            try
            {
                // Logging happens only when at least one ini file has a non-blank name, and the
                // finally block applies the same check before closing.
                if (IniFilesUsed(IniFilesSetting))
                {
                    CreateLogFile();
                    await Write2LogFileAsync("Program Starting", "");
                }

                // All tasks start together. Constructors and log writes run freely, and only the
                // Run calls are limited by the semaphore.
                var TaskList = new List<Task>();
                foreach (var IniFile in IniFilesSetting.IniFiles)
                {
                    TaskList.Add(RunIniFiles(new RunIniFiles
                    {
                        Class = Class,
                        IniFile = IniFile,
                    }));
                }
                await Task.WhenAll(TaskList);
            }
            catch (Exception ex)
            {
                // Exceptions that RunIniFiles raises outside its own try, such as a failing
                // constructor, reach this catch through Task.WhenAll. Only the first of them is
                // reported.
                objEventLog.WriteEntry("(" + GetActualAsyncMethodName() + ") Error\r\n" + String.Join("\r\n", ex.Message), EventLogEntryType.Error);
            }
            finally
            {
                if (IniFilesUsed(IniFilesSetting))
                {
                    await CloseLogFileAsync();
                }
            }
        }

        /// <summary>
        /// Service variant: it does no already-running check and does not fill Parameters. It
        /// passes the logger to each constructor and the stopping token to each Run.
        /// </summary>
        public async Task RunInstanceService(Type Class, Object _logger, System.Threading.CancellationToken stoppingToken)
        {
            // Get inifiles
            var IniFilesSetting = await GetIniFiles();
            var Concurrency = GetConcurrency(IniFilesSetting, true);

            // Without a matching concurrency entry, up to 1000 Run calls may be active at once.
            RunIniFilesAsyncLock = new SemaphoreSlim(Concurrency == null ? 1000 : Concurrency.MaxConcurrency);
            try
            {
                if (IniFilesUsed(IniFilesSetting))
                {
                    CreateLogFile();
                    await Write2LogFileAsync("Program Starting", "");
                }

                // Start service programs
                var TaskList = new List<Task>();                 
                foreach (var IniFile in IniFilesSetting.IniFiles)
                {
                    // KeepServiceRunning is true when the ini file has no description or no
                    // concurrency entry was found. It is passed to Run as its first argument.
                    TaskList.Add(RunIniFiles(new RunIniFiles
                    {
                        Class = Class,   
                        IniFile = IniFile,   
                        ClassArguments = new object[] { _logger },
                        StoppingToken = stoppingToken, 
                        KeepServiceRunning = string.IsNullOrWhiteSpace(IniFile.Description) || Concurrency == null
                    }));
                }
                await Task.WhenAll(TaskList);
            }
            catch (Exception ex)
            {
                objEventLog.WriteEntry("(" + GetActualAsyncMethodName() + ") Error\r\n" + String.Join("\r\n", ex.Message), EventLogEntryType.Error);
            }
            finally
            {
                if (IniFilesUsed(IniFilesSetting))
                {
                    await CloseLogFileAsync();
                }
            }
        }

        /// <summary>
        /// Checks three levels in order: an entry named after ScriptName (with or without ".exe"),
        /// then "Services" or "Programs" depending on IsService, then "*". Entries with
        /// MaxConcurrency 0 are skipped, and null is returned when nothing matches. For example, a
        /// service whose settings hold only Programs=2 and *=5 gets 5, because Programs is checked
        /// only for non-services.
        /// </summary>
        private Concurrency GetConcurrency(IniFilesSetting IniFilesSetting, bool IsService)
        {
            // Get concurrency
            var Concurrency = IniFilesSetting.Concurrency.FirstOrDefault(x => x.MaxConcurrency != 0 && (x.ProgramName.Equals(ScriptName, StringComparison.OrdinalIgnoreCase) || x.ProgramName.Equals($"{ScriptName}.exe", StringComparison.OrdinalIgnoreCase)));

            if (Concurrency == null)
            {
                if (IsService) 
                { 
                    Concurrency = IniFilesSetting.Concurrency.FirstOrDefault(x => x.MaxConcurrency != 0 && x.ProgramName.Equals("Services", StringComparison.OrdinalIgnoreCase)); 
                }
                else 
                { 
                    Concurrency = IniFilesSetting.Concurrency.FirstOrDefault(x => x.MaxConcurrency != 0 && x.ProgramName.Equals("Programs", StringComparison.OrdinalIgnoreCase)); 
                }

                if (Concurrency == null)
                {
                    Concurrency = IniFilesSetting.Concurrency.FirstOrDefault(x => x.MaxConcurrency != 0 && x.ProgramName.Equals("*", StringComparison.OrdinalIgnoreCase));
                }
            }
            return Concurrency;
        }

        /// <summary>
        /// Builds the constructor arguments as the ini file followed by ClassArguments. The Run
        /// arguments are KeepServiceRunning, then StoppingToken, then RunArguments, so the class's
        /// constructor and Run signatures must accept exactly these in this order.
        /// </summary>
        private async Task RunIniFiles(RunIniFiles RunIniFiles)
        {
            var paraCls = new List<object>() { RunIniFiles.IniFile };
            if (RunIniFiles.ClassArguments != null)
            {
                paraCls.AddRange(RunIniFiles.ClassArguments);
            }
            var paraRun = new List<object>();
            if (RunIniFiles.KeepServiceRunning != null)
            {
                paraRun.Add(RunIniFiles.KeepServiceRunning);
            }
            if (RunIniFiles.StoppingToken != null)
            {
                paraRun.Add(RunIniFiles.StoppingToken);
            }
            if (RunIniFiles.RunArguments != null)
            {
                paraRun.AddRange(RunIniFiles.RunArguments);
            }
            // An empty list becomes null so that a Run method with no parameters can be invoked.
            if (paraRun.Count == 0)
            {
                paraRun = null;
            }

            // Reflection picks the constructor whose parameters match these argument types, and it
            // throws if none does.
            var instance = Activator.CreateInstance(RunIniFiles.Class, paraCls?.ToArray());

            if (!string.IsNullOrWhiteSpace(RunIniFiles.IniFile.Description))
            {
                await Write2LogFileAsync($"Run instance = {RunIniFiles.IniFile.Description}", "");
            }

            var MethodInfo = GetMethods(RunIniFiles.Class);

            // FirstOrDefault for finding the first method named "Run"
            var method = MethodInfo.FirstOrDefault(x => x.Name.Equals("Run", StringComparison.OrdinalIgnoreCase));

            // Waits here, after the instance is built, so the semaphore limits how many Run calls
            // execute at once. The finally block releases it even when Run fails.
            await RunIniFilesAsyncLock.WaitAsync();
            try
            {
                // Run must return a Task. An exception thrown synchronously inside Run arrives
                // wrapped in a TargetInvocationException, so the logged message is that wrapper's.
                Task task = (Task)method.Invoke(instance, paraRun?.ToArray());
                await task;
            }
            catch (Exception ex)
            {
                objEventLog.WriteEntry("(" + GetActualAsyncMethodName() + ") Error\r\n" + String.Join("\r\n", ex.Message), EventLogEntryType.Error);
            }
            finally
            {
                RunIniFilesAsyncLock.Release();
            }
        }

        /// <summary>
        /// Lists public instance methods, including inherited ones, of the given type.
        /// </summary>
        private static List<System.Reflection.MethodInfo> GetMethods(Type Assembly)
        {
            var methods = Assembly.GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public).ToList();
            return methods;
        }

        /// <summary>
        /// Scans arguments of the form "/&lt;IniFileParameterName&gt;:value", and the last matching
        /// argument wins. The Replace rewrites a prefix that differs only in case into the exact
        /// casing, so the case-sensitive Split can cut it away. For example, a lowercase-prefixed
        /// "/…:Main" becomes the exact prefix and splits to "Main".
        /// </summary>
        private IniFile SetIniFileParameter()
        {
            IniFile IniFile = new IniFile();

            // Parameters starts after 0 because [0] conatins the path
            foreach (var paraeter in Environment.GetCommandLineArgs().Skip(1))
            {
                if (paraeter.StartsWith($"/{IniFileParameterName}:", StringComparison.OrdinalIgnoreCase))
                {
                    string test = paraeter;
                    test = paraeter.Replace("/" + IniFileParameterName + ":", "/" + IniFileParameterName + ":", StringComparison.OrdinalIgnoreCase);
                    IniFile.Name = test.Split(new[] { $"/{IniFileParameterName}:" }, StringSplitOptions.RemoveEmptyEntries)[0];
                }
            }
            return IniFile;
        }

        /// <summary>
        /// Returns every argument except element 0, the program path, and except any ini-file
        /// switch, keeping their order.
        /// </summary>
        private List<string> GetParametersWithoutIniFile()
        {
            List<string> Parameters = new List<string>();

            foreach (var paraeter in Environment.GetCommandLineArgs().Skip(1))
            {
                if (!paraeter.StartsWith($"/{IniFileParameterName}:", StringComparison.OrdinalIgnoreCase))
                {
                    Parameters.Add(paraeter);
                }
            }
            return Parameters;
        }

        /// <summary>
        /// True only when the list exists, is not empty and has at least one entry with a non-blank
        /// name.
        /// </summary>
        private bool IniFilesUsed(IniFilesSetting IniFilesSetting)
        {
            return IniFilesSetting.IniFiles != null && IniFilesSetting.IniFiles.Count != 0 && IniFilesSetting.IniFiles.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x.Name)) != null;
        }

        /// <summary>
        /// Reads the JSON settings file with comments allowed. It drops ini entries that lack a
        /// name or file name and concurrency entries with no program name or a zero limit, then
        /// narrows the list to the one named on the command line.
        /// </summary>
        public async Task<IniFilesSetting> GetIniFiles()
        {
            if (File.Exists(Path + IniFilesName))
            {
                try
                {
                    string json = await File.ReadAllTextAsync(Path + IniFilesName);
                    var IniFilesSetting = JsonSerializer.Deserialize<IniFilesSetting>(json, new JsonSerializerOptions { ReadCommentHandling = JsonCommentHandling.Skip });
                    IniFilesSetting.IniFiles.RemoveAll(x => string.IsNullOrWhiteSpace(x.Name) || string.IsNullOrWhiteSpace(x.FileName));
                    IniFilesSetting.Concurrency.RemoveAll(x => string.IsNullOrWhiteSpace(x.ProgramName) || x.MaxConcurrency == 0);

                    SetIniFileFromParameters(IniFilesSetting);

                    return IniFilesSetting;
                }
                catch (UMS.UMSException ex)
                {
                    CreateLogFile();
                    await Write2LogFileAsync("Program Starting", "");
                    await Write2LogFileAsync("Error\r\n" + string.Join("\r\n", ex.Message), "");
                    await CloseLogFileAsync();
                    Environment.Exit(0);
                    throw;
                }
            }

            // Without a settings file, one default entry is returned so the run loops still create
            // a single instance.
            IniFilesSetting newInisFilesSettings = new IniFilesSetting();
            newInisFilesSettings.IniFiles.Add(new IniFile());
            return newInisFilesSettings;
        }

        /// <summary>
        /// When the command line names an ini file, the list is replaced by a single copy of the
        /// matching entry, found by case-insensitive name. A name with no match throws
        /// UMSException, which GetIniFiles handles.
        /// </summary>
        private void SetIniFileFromParameters(IniFilesSetting IniFilesSetting)
        {
            var IniFile = SetIniFileParameter();
            if (!string.IsNullOrWhiteSpace(IniFile.Name))
            {
                var Existing = IniFilesSetting.IniFiles.FirstOrDefault(x => x.Name.Equals(IniFile.Name, StringComparison.OrdinalIgnoreCase));
                if (Existing != null)
                {
                    IniFile.FileName = Existing.FileName;
                    IniFile.Description = Existing.Description;
                    IniFilesSetting.IniFiles.Clear();
                    IniFilesSetting.IniFiles.Add(new IniFile
                    {
                        Description = IniFile.Description,
                        Name = IniFile.Name,
                        FileName = IniFile.FileName
                    });
                }
                else
                {
                    throw new UMS.UMSException("Name not found in " + IniFilesName, UMS.UMSExceptionCode.InitialParameterError);
                }
            }
        }

        /// <summary>
        /// Overwrites the settings file with indented JSON. Comments, which the reader skips, are
        /// not carried over.
        /// </summary>
        public async Task WriteIniFiles(IniFilesSetting IniFilesSetting)
        {
            string json = JsonSerializer.Serialize(IniFilesSetting, new JsonSerializerOptions { WriteIndented = true });
            await File.WriteAllTextAsync(Path + IniFilesName, json);
        }
    }
}

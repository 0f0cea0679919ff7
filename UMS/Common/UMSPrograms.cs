namespace UMS.Common
{
    /// <summary>
    /// The UMS programs. The name is stored in log tables (JobLogs, FailSafe_Log, CustomSQLCommands)
    /// and the number in PIDs.
    /// </summary>
    public enum UMSPrograms
    {
        UMS,
        UserManagement,
        AdminServers,
        GetStudents,
        ReadExamsFromFile,
        ReadGradesFromFile,
        LMSSyncReceiver,
        CanvasSyncReceiver,
        itslearningSyncReceiver,
        GoogleApps_Drive,
        GoogleApps_Sites,
        GoogleApps_Classroom,
        GoogleApps_SharedDrive,
        Moodle,
        Moodle_Cohorts,
        Canvas,
        itslearning,
        Office365SharePoint,
        Office365OneNoteClassNotebook,
        Office365Teams,
        MitCollege,
        MSSQL,
        AzureLearningTools,
        MicrosoftGraphAPI
    }
}

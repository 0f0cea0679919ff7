namespace UMS
{
    /// <summary>
    /// Error codes of the UMS programs. Where the parts name one error in several ways,
    /// the names share one value, so a caller that tests one name catches the others.
    /// </summary>
    public enum UMSExceptionCode
    {
        UNCLASSIFIED_ERROR,
        Code01,
        InitialParameterError,
        OperationFailed,
        ServerError,
        SemanticError,
        FailedToExecuteBackendRequest,
        ClaimsWeb_AsyncTimeout,

        NotFound,
        NOT_FOUND = NotFound,
        MissingEntity,
        UserNull = MissingEntity,
        UserNotFound = MissingEntity,
        PersonNotFound = MissingEntity,
        AlreadyExists,
        USER_ALREADY_EXIST = AlreadyExists,
        USERNAME_EXIST,
        FindUserFound_InvalidParameter,
        FindUserNotFound_InvalidParameter,
        NoUserInStudents,
        PasswordIsEmpty,

        GroupNotFound,
        GroupNull = GroupNotFound,
        GroupNotUpdated,
        TeamOwnerNotFoundForGroup,
        TEAM_OWNER_NOT_FOUND = TeamOwnerNotFoundForGroup,
        NoTeamAddedToThisGroupClass,
        NOT_FOUND_TEAM = NoTeamAddedToThisGroupClass,
        UserDoesNotHaveTeamsLicens,
        SchoolClassNotFound,
        SchoolNotFound,
        MDMNotLicensed,

        NoServiceAccountForDomain,
        WrongCertificatePrivateKey,
        WebSettingsNotFound,
        License_expired,

        SMSServerError404,
        SMSServerStatusError,
        SMSModemError0x0313BadInput,
        SMSModemError6403IncorrectNumber,
        SMSGatewayError4007RecipientBlackListed,
        SMSGatewayComLost,
        DailyLimit,

        SCRIVE_Communication_Error,
        SCRIVE_Unathorized,
    }
}

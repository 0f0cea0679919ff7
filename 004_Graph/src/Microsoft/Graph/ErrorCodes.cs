using System.ComponentModel;

namespace Microsoft.Graph
{
    /// <summary>
    /// Contains the error codes Graph API will throw.
    /// If the error is not here then look at https://docs.microsoft.com/en-us/graph/errors
    /// </summary>
    [Description("Contains the error codes Graph API will throw. If the error is not here then look at https://docs.microsoft.com/en-us/graph/errors")]
    public enum ErrorCodes
    {
        /// <summary>
        /// The caller doesn't have permission to perform the action.
        /// </summary>
        [Description("The caller doesn't have permission to perform the action.")]
        accessDenied,
        /// <summary>
        /// The app or user has been throttled.
        /// </summary>
        [Description("The app or user has been throttled.")]
        activityLimitReached,
        /// <summary>
        /// An unspecified error has occurred.
        /// </summary>
        [Description("An unspecified error has occurred.")]
        generalException,
        /// <summary>
        /// The specified byte range is invalid or unavailable.
        /// </summary>
        [Description("The specified byte range is invalid or unavailable.")]
        invalidRange,
        /// <summary>
        /// The request is malformed or incorrect.
        /// </summary>
        [Description("The request is malformed or incorrect.")]
        invalidRequest,
        /// <summary>
        /// The resource could not be found.
        /// </summary>
        [Description("The resource could not be found.")]
        itemNotFound,
        /// <summary>
        /// Malware was detected in the requested resource.
        /// </summary>
        [Description("Malware was detected in the requested resource.")]
        malwareDetected,
        /// <summary>
        /// The specified item name already exists.
        /// </summary>
        [Description("The specified item name already exists.")]
        nameAlreadyExists,
        /// <summary>
        /// The action is not allowed by the system.
        /// </summary>
        [Description("The action is not allowed by the system.")]
        notAllowed,
        /// <summary>
        /// The request is not supported by the system.
        /// </summary>
        [Description("The request is not supported by the system.")]
        notSupported,
        /// <summary>
        /// The resource being updated has changed since the caller last read it, usually an eTag mismatch.
        /// </summary>
        [Description("The resource being updated has changed since the caller last read it, usually an eTag mismatch.")]
        resourceModified,
        /// <summary>
        /// The delta token is no longer valid, and the app must reset the sync state.
        /// </summary>
        [Description("The delta token is no longer valid, and the app must reset the sync state.")]
        resyncRequired,
        /// <summary>
        /// The service is not available. Try the request again after a delay. There may be a Retry-After header.
        /// </summary>
        [Description("The service is not available. Try the request again after a delay. There may be a Retry-After header.")]
        serviceNotAvailable,
        /// <summary>
        /// The user has reached their quota limit.
        /// </summary>
        [Description("The user has reached their quota limit.")]
        quotaLimitReached,
        /// <summary>
        /// The caller is not authenticated.
        /// </summary>
        [Description("The caller is not authenticated.")]
        unauthenticated,
        /// <summary>
        /// Bad request from client.
        /// </summary>
        [Description("Bad request.")]
        Request_BadRequest,
        /// <summary>
        /// Bad request from client.
        /// </summary>
        [Description("Bad request.")]
        BadRequest,
        /// <summary>
        /// Bad gateway.
        /// </summary>
        [Description("Bad gateway.")]
        BadGateway,
        /// <summary>
        /// Already exists.
        /// </summary>
        [Description("Already exists.")]
        AlreadyExists,
        /// <summary>
        /// The resource could not be found.
        /// </summary>
        [Description("The resource could not be found.")]
        NotFound,
        /// <summary>
        /// Already exists
        /// </summary>
        [Description("Already exists")]
        Conflict,
        /// <summary>
        /// Not updated
        /// </summary>
        [Description("Not updated")]
        NotUpdated,
        /// <summary>
        /// Forbidden
        /// </summary>
        [Description("Forbidden")]
        Forbidden,
        /// <summary>
        /// ErrorStorePreconditionFailed
        /// </summary>
        [Description("ErrorStorePreconditionFailed")]
        ErrorStorePreconditionFailed,
    }

    /// <summary>
    /// Contains error codes that are not documented via Microsoft Graph error codes
    /// </summary>
    public enum ErrorCodesDetails
    {
        /// <summary>
        /// ObjectConflict
        /// </summary>
        [Description("ObjectConflict")]
        ObjectConflict
    }
}

using System.ComponentModel;
using System.Linq;
using System.Text.Json.Serialization;

namespace GuardianWebCore.Scrive.Models
{
    /// <summary>
    /// Additional information about the error that occurred during an authentication session.
    /// </summary>
    public enum MitIDErrorData
    {
        /// <summary>
        /// The user cancels the process.
        /// </summary>
        [Description("the user cancels the process.")]
        UserCancel,

        /// <summary>
        /// The provided CPR doesn't match the user's actual one.
        /// </summary>
        [Description("the provided CPR doesn't match the user's actual one.")]
        CprMismatch,

        /// <summary>
        /// The embedded MitID UI returned an error.
        /// </summary>
        [Description("the embedded MitID UI returned an error.")]
        FlowError,

        /// <summary>
        /// eID service was not able to retrieve the user data from MitID.
        /// </summary>
        [Description("eID service was not able to retrieve the user data from MitID.")]
        DataRetrievalError,

        /// <summary>
        /// The user doesn't have an actual MitID Erhverv identity on employee login.
        /// </summary>
        [Description("the user doesn't have an actual MitID Erhverv identity on employeeLogin.")]
        NoBusinessIdentity

    }
}

/*
 * Wraps a UMSExceptionCode in an exception so callers can branch on ExceptionCode. Each of the
 * four constructors sets it, and the two without a message text use the code's name as the
 * message, so ServerError gives the message "ServerError".
 */
namespace UMS
{
    /// <summary>
    /// Exception of the UMS programs: carries a <see cref="UMSExceptionCode"/> that callers test.
    /// </summary>
    public class UMSException : Exception
    {
        public UMSExceptionCode ExceptionCode { get; }

        public UMSException(UMSExceptionCode uMSExceptionCode)
            : base(uMSExceptionCode.ToString())
        {
            ExceptionCode = uMSExceptionCode;
        }

        public UMSException(UMSExceptionCode uMSExceptionCode, Exception inner)
            : base(uMSExceptionCode.ToString(), inner)
        {
            ExceptionCode = uMSExceptionCode;
        }

        /// <summary>
        /// With an explicit message, the code comes last instead of first.
        /// </summary>
        public UMSException(string message, UMSExceptionCode uMSExceptionCode)
            : base(message)
        {
            ExceptionCode = uMSExceptionCode;
        }

        public UMSException(string message, Exception inner, UMSExceptionCode uMSExceptionCode)
            : base(message, inner)
        {
            ExceptionCode = uMSExceptionCode;
        }
    }
}

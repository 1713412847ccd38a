/*
 * Exception for API failures whose Message prefers the wrapped exception's message, so callers can
 * wrap with an empty message and still show the cause.
 */
using System;

namespace NicoVideo.ApiBase
{
    public class ApiException : Exception
    {
        public ApiException(string message) : base(message)
        {
        }
        public ApiException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public override string Message
        {
            get
            {
                // An empty inner message falls back to the constructor's message.
                if (InnerException == null || string.IsNullOrEmpty(InnerException.Message))
                {
                    return base.Message;
                }
                else
                {
                    return InnerException.Message;
                }
            }
        }
    }
}

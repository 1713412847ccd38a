/*
 * ApiException that keeps the failed response and builds its Message from that response's error
 * text, falling back to the given message.
 */
namespace NicoVideo
{
    public class NiconicoApiException : ApiBase.ApiException
    {
        /// <summary>
        /// With a null message, the fallback is the default Exception text.
        /// </summary>
        public NiconicoApiException(NicoResponse response) : this(response, null)
        {
        }

        public NiconicoApiException(NicoResponse response, string message) : base(message)
        {
            ErrorResponse = response;
        }

        public override string Message
        {
            get
            {
                return ErrorResponse.GetErrorMessageOrDefault(base.Message);
            }
        }

        public NicoResponse ErrorResponse { get; private set; }
    }
}

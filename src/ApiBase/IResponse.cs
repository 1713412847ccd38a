namespace NicoVideo.ApiBase
{
    public interface IResponse
    {
        /// <summary>
        /// True when the call succeeded.
        /// Each response type sets its own rule; most override it to check the fields they need.
        /// </summary>
        bool IsSuccessful { get; }
        /// <summary>
        /// The text to show when the call failed.
        /// </summary>
        string ErrorMessage { get; }
    }
}

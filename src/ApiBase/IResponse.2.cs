namespace NicoVideo.ApiBase
{
    public interface IResponse
    {
        /// <summary>
        /// True when the call succeeded.
        /// </summary>
        bool IsSuccessful { get; }
        /// <summary>
        /// The text to show when the call failed.
        /// </summary>
        string ErrorMessage { get; }
    }
}

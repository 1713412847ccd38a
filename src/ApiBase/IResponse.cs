namespace NicoVideo.ApiBase
{
    public interface IResponse
    {
        /// <summary>
        /// Each response type sets its own rule; most override it to check the fields they need.
        /// </summary>
        bool IsSuccessful { get; }

        string ErrorMessage { get; }
    }
}

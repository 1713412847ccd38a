/*
 * Null-safe failure test for any response; null counts as unsuccessful.
 */
namespace NicoVideo.ApiBase
{
    public static class ResponseHelper
    {
        public static bool IsNullOrUnsuccessful(this IResponse response)
        {
            return (response == null || !response.IsSuccessful);
        }
    }
}

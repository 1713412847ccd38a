/*
 * Formats a failed response's error for display with the menu name in front, and returns the given
 * default for null or successful responses.
 */
using SplitMediaLabs.Xsplit.AddinFramework;

namespace NicoVideo
{
    /// <summary>
    /// アプリケーション用のResponse拡張
    /// </summary>
    public static class ResponseHelper
    {
        /// <summary>
        /// Nicoページのエラーメッセージを作成して返す
        /// </summary>
        /// <param name="defaultMessage">obj.IsSuccessful==trueならば、これを返す</param>
        public static string GetErrorMessageOrDefault(this ApiBase.IResponse obj, string defaultMessage)
        {
            // A successful NicoResponse returns a null ErrorMessage, so it takes the default
            // branch.
            if (obj != null && !string.IsNullOrEmpty(obj.ErrorMessage))
            {
                return string.Format("The {0} server returned an error: {1}", NicoProps.MenuName, obj.ErrorMessage);
            }
            else
            {
                return defaultMessage;
            }
        }

    }
}

/*
 * Holds the meta block that responses share, and a generic wrapper whose success also requires a
 * non-null result field.
 */
using SplitMediaLabs.Xsplit.AddinFramework;

namespace NicoVideo
{
    public class NicoMeta
    {
        public string status;
        public string errorCode;
        public string errorMessage;
    }

    public class Response<TResult> : NicoResponse
    {
        public TResult result;
        public override bool IsSuccessful
        {
            get
            {
                return base.IsSuccessful && result != null;
            }
        }
    }
}

/*
 * Response types deserialized from the service's JSON. NicoResponse carries the meta status block,
 * a loose data dictionary and an error string, and derives ErrorMessage from meta. Each subclass
 * shown here reads typed values out of data by key and replaces IsSuccessful with checks on its
 * own fields, so meta no longer decides its success. ErrorMessage is not virtual but calls the
 * virtual IsSuccessful, so it follows each subclass's rule.
 */
using NicoVideo.ApiBase;
using System.Collections.Generic;

namespace NicoVideo
{
    public class NicoResponse : IResponse
    {
        private const string DefaultErrorMessage = "Unexpected error occured";

        public NicoMeta meta;
        /// <summary>
        /// The subclasses' typed properties read from this dictionary, so their key names must
        /// match the JSON exactly.
        /// </summary>
        public IDictionary<string, object> data;
        public string error;

        public virtual bool IsSuccessful
        {
            get
            {
                // A missing meta counts as failure; a meta with a status but no errorCode counts
                // as success.
                return (meta != null) && string.IsNullOrEmpty(meta.errorCode);
            }
        }

        public string ErrorMessage
        {
            get
            {
                if (IsSuccessful)
                {
                    return null;
                }
                else if (meta != null)
                {
                    if (!string.IsNullOrEmpty(meta.errorMessage))
                    {
                        return meta.errorMessage;
                    }
                    else
                    {
                        // For example, errorCode "404" with no message gives "Unexpected error
                        // occured (#404)".
                        return string.Format("{0} (#{1})", DefaultErrorMessage, meta.errorCode);
                    }
                }
                // Reached for failed responses that have no meta.
                return DefaultErrorMessage;
            }
        }

    }
    public class AuthTokenJson : NicoResponse
    {
        public string access_token; // 認証を通過した時に発行されたアクセストークン
        public string token_type;   // "Bearer"
        public int expires_in;      // access_tokenの有効期限 (sec)
        public string scope;
        public string refresh_token;    // アクセストークンの有効期限が切れた時以外は実行しない
        public string id_token;

        /// <summary>
        /// Success depends only on access_token, so meta and errorCode are ignored for token
        /// responses.
        /// </summary>
        public override bool IsSuccessful
        {
            get
            {
                return !string.IsNullOrEmpty(access_token);
            }
        }
    }
    public class UserJson : NicoResponse
    {
        const string userIdField = "userId";
        const string nicknameField = "nickname";
        const string hasPremiumOrStrongerRightsField = "hasPremiumOrStrongerRights";

        public string userId
        {
            get
            {
                if (data == null || !data.ContainsKey(userIdField))
                {
                    return null;
                }
                // Throws InvalidCastException if the value is not a string.
                return (string) data[userIdField];
            }
            set
            {
                // Setters create data on first use, so a UserJson can be filled in without a
                // server response.
                initDataIfNeeded();
                data[userIdField] = value;
            }
        }

        /// <summary>
        /// ユーザーのニックネーム。未設定ならばnull
        /// </summary>
        public string nickname
        {
            get
            {
                if (data == null)
                {
                    return null;
                }
                return (string) data[nicknameField];
            }
            set
            {
                initDataIfNeeded();
                data[nicknameField] = value;
            }
        }

        public bool hasPremiumOrStrongerRights
        {
            get
            {
                if (data == null)
                {
                    return false;
                }
                return (bool)data[hasPremiumOrStrongerRightsField];
            }
            set
            {
                initDataIfNeeded();
                data[hasPremiumOrStrongerRightsField] = value;
            }
        }

        private void initDataIfNeeded()
        {
            if (data == null)
            {
                data = new Dictionary<string, object>();
            }
        }

        public override bool IsSuccessful
        {
            get
            {
                // Success means a non-empty userId in data.
                return !string.IsNullOrEmpty(userId);
            }
        }
    }
    public class ProgramJson : NicoResponse
    {
        const string programIdField = "programId";
        const string nextProgramIdField = "nextProgramId";

        /// <summary>
        /// ログイン済みユーザーが配信予定日時に
        /// - 配信中なら配信中の番組
        /// - ニコ放配信中でないなら次の番組
        /// - どちらとも無い場合はnull
        /// </summary>
        public string programId
        {
            get
            {
                if (data == null || !data.ContainsKey(programIdField))
                {
                    return null;
                }
                return (string)data[programIdField];
            }
        }

        /// <summary>
        /// ログイン済みユーザーが
        /// - ニコ放配信中なら次の番組
        /// - ニコ放配信中でないならnull
        /// </summary>
        public string nextProgramId
        {
            get
            {
                if (data == null || !data.ContainsKey(nextProgramIdField))
                {
                    return null;
                }
                return (string)data[nextProgramIdField];
            }
        }

        /// <summary>
        /// 次の番組が在る場合はその番組、無いなら配信予定時間になっている番組（配信中ならそれが配信中の番組）
        /// </summary>
        public string ActiveOrNextProgramId
        {
            get
            {
                // Example: nextProgramId "b" with programId "a" gives "b"; an empty nextProgramId
                // gives "a", which may itself be null.
                if (string.IsNullOrEmpty(nextProgramId))
                {
                    return programId;
                }
                else
                {
                    return nextProgramId;
                }
            }
        }
    }

    public class BroadcastStreamJson : NicoResponse
    {
        const string urlField = "url";
        const string nameField = "name";

        public string url {
            get {
                if (data == null || !data.ContainsKey(urlField))
                {
                    return null;
                }
                return (string) data[urlField];
            }
        }
        public string name {
            get {
                if (data == null || !data.ContainsKey(nameField))
                {
                    return null;
                }
                return (string) data[nameField];
            }
        }
        public override bool IsSuccessful
        {
            get
            {
                // Both url and name must be non-empty; if either is missing the response counts as
                // a failure.
                return !(string.IsNullOrEmpty(url) || string.IsNullOrEmpty(name));
            }
        }
    }
}

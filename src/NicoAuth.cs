using SplitMediaLabs.Xsplit.AddinFramework;
using NicoVideo.ApiBase;

namespace NicoVideo
{
    /// <summary>
    /// The channel's Niconico sign-in: the token (as JSON) and the user's nickname are saved in the
    /// form's channel. Signs in with the code of the host's browser window, and gives the host the
    /// stream of the user's current or next program when the channel goes live.
    /// </summary>
    class NicoAuth : IStreamAuth
    {
        private readonly NicoProps props;
        private AuthTokenJson token;

        public NicoAuth(NicoProps props)
        {
            this.props = props;
        }

        public bool HasSavedAuthorization
        {
            get { return token != null; }
        }

        public string Username { get; private set; }

        public void LoadToken()
        {
            string saved = props.Channel.AuthToken;
            token = string.IsNullOrEmpty(saved) ? null : Utils.FromJson<AuthTokenJson>(saved);
            Username = token == null ? null : props.Channel.Username;
        }

        public void Deauthorize()
        {
            token = null;
            Username = props.Channel.AuthToken = props.Channel.Username = null;
        }

        private void Save(AuthTokenJson newToken, UserJson user)
        {
            token = newToken;
            props.Channel.AuthToken = Utils.ToJson(newToken);
            Username = props.Channel.Username = user.nickname;
        }

        /// <summary>
        /// Throws for the failed one of a token exchange's two answers.
        /// </summary>
        private static void ThrowIfFailed(AuthTokenJson newToken, UserJson user)
        {
            if (newToken.IsNullOrUnsuccessful())
            {
                throw new NiconicoApiException(newToken);
            }
            if (user.IsNullOrUnsuccessful())
            {
                throw new NiconicoApiException(user);
            }
        }

        /// <summary>
        /// Keeps the token and user when both come back; else shows the error and leaves the saved
        /// sign-in as it was.
        /// </summary>
        public bool AuthorizeWithCode(string code)
        {
            try
            {
                UserJson user;
                var newToken = Api.GetAccessTokenFromCode(code, out user);
                ThrowIfFailed(newToken, user);
                Save(newToken, user);
                return true;
            }
            catch (ApiException e)
            {
                props.ShowError(e.Message);
                return false;
            }
        }

        /// <summary>
        /// The RTMP address and stream name of the user's program on air or next scheduled; an
        /// expired access token is renewed with the refresh token first.
        /// </summary>
        public void GetStreamTarget(out string url, out string streamName)
        {
            if (token == null)
            {
                throw new NiconicoApiException(null, "Not signed in to " + NicoProps.MenuName + ": authorize the channel first.");
            }
            Api.SetAuthToken(token);
            var user = Api.GetUser();
            if (user.IsNullOrUnsuccessful())
            {
                var renewed = Api.GetAccessTokenFromRefreshToken(token.refresh_token, out user);
                ThrowIfFailed(renewed, user);
                Save(renewed, user);
            }
            var program = Api.GetProgram(user.userId);
            string programId = program == null ? null : program.ActiveOrNextProgramId;
            if (string.IsNullOrEmpty(programId))
            {
                throw new NiconicoApiException(program, "No " + NicoProps.MenuName + " program is on air or scheduled.");
            }
            var stream = Api.GetBroadcastStream(user.userId, programId);
            if (stream.IsNullOrUnsuccessful())
            {
                throw new NiconicoApiException(stream);
            }
            url = stream.url;
            streamName = stream.name;
        }
    }
}

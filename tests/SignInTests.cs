using SplitMediaLabs.StreamingSdk;
using Xunit;

namespace NicoVideo.Tests
{
    public class SignInTests
    {
        [Fact]
        public void AuthorizeKeepsTheSignInAndDeauthorizeClearsIt()
        {
            var channel = new Channel();
            using (var props = StandIn.Open(channel))
            {
                Assert.Empty(StandIn.MessagesOf(() => StandIn.ClickLink(props, "authorize")));
                Assert.Equal("Niko Taro - Switch account | Deauthorize", StandIn.AccountLink(props).Text);
                Assert.NotNull(channel.AuthToken);
            }
            using (var props = StandIn.Open(channel, editing: true))
            {
                Assert.Equal("Niko Taro - Switch account | Deauthorize", StandIn.AccountLink(props).Text);
                StandIn.ClickLink(props, "deauthorize");
                Assert.Equal("Authorize with Niconico", StandIn.AccountLink(props).Text);
                Assert.Null(channel.AuthToken);
            }
        }

        [Fact]
        public void RefusedExchangeShowsTheServersErrorAndKeepsNothing()
        {
            string secret = StandIn.Data.ClientSecret;
            // Server holds this same ServerData object, so the running server now refuses the
            // plug-in's secret with invalid_client. The finally block puts the secret back because
            // every test shares Data.
            StandIn.Data.ClientSecret = "another secret";
            try
            {
                var channel = new Channel();
                using (var props = StandIn.Open(channel))
                {
                    Assert.Equal(new[] { "The Niconico server returned an error: The client is not registered or its secret is wrong." },
                        StandIn.MessagesOf(() => StandIn.ClickLink(props, "authorize")));
                    Assert.Equal("Authorize with Niconico", StandIn.AccountLink(props).Text);
                    Assert.Null(channel.AuthToken);
                }
            }
            finally
            {
                StandIn.Data.ClientSecret = secret;
            }
        }
    }
}

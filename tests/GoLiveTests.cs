using System.Collections.Generic;
using NicoServer;
using SplitMediaLabs.StreamingSdk;
using Xunit;

namespace NicoVideo.Tests
{
    public class GoLiveTests
    {
        static string[] Target(NicoProps props)
        {
            string url, streamName;
            props.StreamAuth.GetStreamTarget(out url, out streamName);
            return new[] { url, streamName };
        }

        static string[] GoLive(params ProgramData[] programs)
        {
            StandIn.Data.Programs = new List<ProgramData>(programs);
            using (var props = StandIn.SignedIn(new Channel()))
            {
                return Target(props);
            }
        }

        /// <summary>
        /// This program is on air from 10 minutes before the server's start to 50 minutes after it.
        /// Scheduled starts at 60, so it stays the next program during a run shorter than an hour.
        /// </summary>
        static readonly ProgramData OnAir = new ProgramData { Id = "lv1", StartMinutes = -10, EndMinutes = 50 };
        static readonly ProgramData Scheduled = new ProgramData { Id = "lv2", StartMinutes = 60, EndMinutes = 120 };

        [Fact]
        public void ProgramOnAirGivesItsAddressAndStreamKey()
        {
            var first = GoLive(OnAir);
            Assert.Equal("rtmp://localhost/live/lv1", first[0]);
            Assert.NotEmpty(first[1]);
            // The server keeps one stream key per program id for as long as it runs, so a second
            // sign-in in a new dialog gets the same key.
            Assert.Equal(first, GoLive(OnAir));
        }

        [Fact]
        public void ScheduledProgramIsTakenWhileAnotherIsOnAir()
        {
            // Here the server answers programId lv1 and nextProgramId lv2. The expected address
            // requires the plug-in to pick lv2.
            Assert.Equal("rtmp://localhost/live/lv2", GoLive(OnAir, Scheduled)[0]);
        }

        [Fact]
        public void NoProgramOrNoSignInFailsWithTheMessage()
        {
            Assert.Equal("No Niconico program is on air or scheduled.", Assert.Throws<NiconicoApiException>(() => GoLive()).Message);
            using (var props = StandIn.Open(new Channel()))
            {
                Assert.Equal("Not signed in to Niconico: authorize the channel first.", Assert.Throws<NiconicoApiException>(() => Target(props)).Message);
            }
        }

        [Fact]
        public void ExpiredAccessTokenIsRenewedAndSaved()
        {
            StandIn.Data.Programs = new List<ProgramData> { OnAir };
            var channel = new Channel();
            using (var props = StandIn.SignedIn(channel))
            {
                string saved = channel.AuthToken;
                // Every access token issued so far now gets a 401. The target can only be reached
                // after a refresh_token exchange, and the new token must be saved on the channel.
                StandIn.Server.ExpireAccessTokens();
                Assert.Equal("rtmp://localhost/live/lv1", Target(props)[0]);
                Assert.NotEqual(saved, channel.AuthToken);
            }
        }
    }
}

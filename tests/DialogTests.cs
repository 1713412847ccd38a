/*
 * Opens the dialog on a new channel and checks the account link it shows and the defaults it
 * writes. It then opens another channel with the EnableMp3 app-domain switch set and expects
 * libmp3lame as the codec. The finally block clears the switch, since app-domain data stays set
 * for every later test.
 */
using System;
using SplitMediaLabs.StreamingSdk;
using Xunit;

namespace NicoVideo.Tests
{
    public class DialogTests
    {
        [Fact]
        public void NewChannelShowsAuthorizeLinkAndGetsDefaults()
        {
            var channel = new Channel();
            using (var props = StandIn.Open(channel))
            {
                var link = StandIn.AccountLink(props);
                Assert.Equal("Authorize with Niconico", link.Text);
                Assert.Equal("authorize", link.Links[0].Name);
            }
            Assert.Equal(new[] { "288k", "0", "112000", "libw7aac" }, new[] { channel.MaxBitrate, channel.AudioFormat, channel.ABitRate, channel.ACodec });

            AppDomain.CurrentDomain.SetData("EnableMp3", "true");
            try
            {
                channel = new Channel();
                StandIn.Open(channel).Dispose();
                Assert.Equal("libmp3lame", channel.ACodec);
            }
            finally
            {
                AppDomain.CurrentDomain.SetData("EnableMp3", null);
            }
        }
    }
}

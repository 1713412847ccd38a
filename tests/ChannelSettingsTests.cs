/*
 * Tests of the channel dialog's OK checks, its audio fix-up on opening and the encoding dialog's
 * Reset, each driving a NicoProps through StandIn. Controls are read by their field names. OK
 * clicks run inside MessagesOf, which collects the text of each message box. The modal encoding
 * dialog is handled by WithModal's timer while the click runs.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using SplitMediaLabs.StreamingSdk;
using SplitMediaLabs.Xsplit.AddinFramework;
using XSplit.ControlLibrary;
using Xunit;

namespace NicoVideo.Tests
{
    public class ChannelSettingsTests
    {
        [Fact]
        public void OkWithoutSignInIsRefused()
        {
            var channel = new Channel();
            using (var props = StandIn.Open(channel))
            {
                // Single holds only when the click raised exactly one message box; its text is not
                // checked, but the dialog must stay open and no username may be saved.
                Assert.Single(StandIn.MessagesOf(() => StandIn.Control<Button>(props, "btnOK").PerformClick()));
                Assert.NotEqual(DialogResult.OK, props.DialogResult);
                Assert.Null(channel.Username);
            }
        }

        [Fact]
        public void Mp3NeedsMoreThan96KbitAndTheSavedChannelIsNamedAfterItsUser()
        {
            var channel = new Channel();
            using (var props = StandIn.SignedIn(channel))
            {
                StandIn.Control<ComboBox>(props, "cboAudioCodec").Text = "libmp3lame";
                StandIn.Control<ComboBox>(props, "cboAudioBitrate").Text = "96";
                var ok = StandIn.Control<Button>(props, "btnOK");
                // 96 kbit/s is refused with exactly this text. Below, 128 then passes, and the
                // saved ABitRate is in bit/s, so 128 gives "128000".
                Assert.Equal(new[] { "MP3 audio needs a bitrate above 96 kbit/s. Choose a higher audio bitrate." }, StandIn.MessagesOf(ok.PerformClick));
                Assert.NotEqual(DialogResult.OK, props.DialogResult);

                StandIn.Control<ComboBox>(props, "cboAudioBitrate").Text = "128";
                Assert.Empty(StandIn.MessagesOf(ok.PerformClick));
                Assert.Equal(DialogResult.OK, props.DialogResult);
            }
            Assert.Equal(new[] { "NicoVideo - Niko Taro", "Niko Taro", "libmp3lame", "128000" }, new[] { channel.Name, channel.Username, channel.ACodec, channel.ABitRate });
        }

        static Channel FixedUp(bool licensed)
        {
            var channel = new Channel { ABitRate = "120000", AudioFormat = "2", AudioFormat2 = "48000/2", ACodec = "libw7aac" };
            // Opening the dialog and disposing it at once checks only what opening does to the
            // channel's audio settings. The two callers differ only in the host's Licensed flag.
            StandIn.Open(channel, host: new AddinHost { Licensed = licensed }).Dispose();
            return channel;
        }

        [Fact]
        public void AudioFixUpPicksACodecAndFormatOfTheSameChannelCountOnlyWithALicence()
        {
            // With this switch set, the licensed channel's libw7aac at 48000/2 becomes libmp3lame
            // at 44100/2. It keeps its 2 channels and 120000 bit/s. The unlicensed channel keeps
            // all four values.
            AppDomain.CurrentDomain.SetData("uselegacysamplingrate_nicovideo", "true");
            var licensed = FixedUp(true);
            Assert.Equal(new[] { "libmp3lame", "0", "44100/2", "120000" }, new[] { licensed.ACodec, licensed.AudioFormat, licensed.AudioFormat2, licensed.ABitRate });
            var unlicensed = FixedUp(false);
            Assert.Equal(new[] { "libw7aac", "2", "48000/2", "120000" }, new[] { unlicensed.ACodec, unlicensed.AudioFormat, unlicensed.AudioFormat2, unlicensed.ABitRate });
        }

        [Fact]
        public void ResetSetsBothBuffersFromTheMaxBitrate()
        {
            decimal[] buffers = null;
            using (var props = StandIn.Open(new Channel()))
            {
                // The panel's only button opens a VideoEncodingConfig modally. WithModal's timer
                // finds it, clicks Reset, reads both buffers and then closes it.
                var configure = StandIn.Control<Panel>(props, "pnlNConfigure").Controls.OfType<Button>().Single();
                StandIn.WithModal(configure.PerformClick, form =>
                {
                    var vec = (VideoEncodingConfig)form;
                    vec.Controls.OfType<Button>().Single(b => b.Text == "Reset").PerformClick();
                    buffers = new[] { vec.numBuffer.Value, vec.numBuffer2.Value };
                });
            }
            // In the stub, Reset zeros both fields before calling AfterInitFields(true), so 576
            // has to be set by that handler. 576 is twice the 288k MaxBitrate that DialogTests
            // expects for a new channel.
            Assert.Equal(new[] { 576m, 576m }, buffers);
        }
    }
}

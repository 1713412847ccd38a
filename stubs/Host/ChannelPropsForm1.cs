// Stand-in for the host program's channel properties dialog, the base of an output plug-in's
// dialog: its controls, the host's load and save steps with the plug-in's hooks between them, and
// the host's audio tables (config/*.xml beside this assembly). The host's connectivity check and
// bandwidth test are not rebuilt.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using SplitMediaLabs.StreamingSdk;
using XSplit.ControlLibrary;

namespace SplitMediaLabs.Xsplit.AddinFramework
{
    public class ChannelPropsForm1 : Form
    {
        private const string AudioBitratesPath = "config/audioBitrates2", AudioBitratesXPath = "audioBitrates2/audioBitrate";
        private const string AudioFormatsPath = "config/audioFormats2", AudioFormatsXPath = "audioFormats2/audioFormat";

        protected GroupBox grpChannel, grpChannelCustom, grpVideoEncoding, grpAudioEncoding, grpNetworkConnection;
        protected TextBox txtPassword, txtUsername, txtName, txtnumBitrate;
        protected Label lblIngest, lblLiveUsername, lblStreamChannel, lblLivePassword, lblChannel, lblVersion;
        protected ComboBox cboIngest, cboStreamChannel, cboFlashUserAgent2, cboMode, cboCodec1, cboAudioCodec, cboAudioBitrate, cboAudioFormat, cboAdapter;
        protected Panel pnlBwTest, pnlMainBorder, pnlNConfigure, pnlNExtra, pnlNBuffer, pnlNResolution, pnlNPreset, pnlNMaxKeyint, pnlNQuality, pnlStrictCBR, pnlNFPS;
        protected LinkLabel lblTestBW, lnkSignUpHere;
        protected NumericUpDown numMaxBitrate, numMaxBitrate2, numStreamDelay;
        protected PictureBox pictureBox1, pictureBox2, pbMultitrack;
        protected FlowLayoutPanel flpStreamDelay, flpMultitrack;
        protected CheckBox chkRecordStream;
        protected Button btnOK, btnCancel, btnDeleteChannel;

        protected string _serviceName;
        /// <summary>
        /// True when the host opens the dialog for a saved channel; the host sets it.
        /// </summary>
        public bool isEditing;
        protected List<ResourceManager> ResMgrs = new List<ResourceManager>();
        protected ResourceManager _resourceManager;

        public ChannelPropsForm1()
        {
            Font = new Font(FontFamily.GenericSansSerif, 10F);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ChannelDefaults = new Channel();

            grpChannel = Add(this, new GroupBox { Text = "Channel" }, 95, 15, 692, 120);
            lblLiveUsername = Add(grpChannel, new Label { Text = "Account" }, 7, 28, 85, 20);
            txtUsername = Add(grpChannel, new TextBox(), 95, 23, 467, 25);
            lblLivePassword = Add(grpChannel, new Label { Text = "Password" }, 7, 66, 85, 20);
            txtPassword = Add(grpChannel, new TextBox { UseSystemPasswordChar = true }, 95, 66, 467, 25);
            lblStreamChannel = Add(grpChannel, new Label { Text = "Stream channel" }, 7, 86, 85, 20);
            cboStreamChannel = Add(grpChannel, new ComboBox(), 95, 86, 467, 24);
            lblChannel = Add(grpChannel, new Label { Text = "Channel" }, 7, 104, 85, 20);
            lblIngest = Add(grpChannel, new Label { Text = "Ingest" }, 7, 104, 85, 20);
            cboIngest = Add(grpChannel, new ComboBox(), 95, 104, 465, 24);
            pnlBwTest = Add(grpChannel, new Panel(), 565, 23, 121, 25);
            lblTestBW = Add(pnlBwTest, new LinkLabel { Text = "Test bandwidth" }, 0, 0, 121, 25);
            lblTestBW.LinkClicked += lblTestBW_LinkClicked;

            grpChannelCustom = Add(this, new GroupBox { Text = "Custom channel", Visible = false }, 95, 15, 692, 59);
            txtName = Add(grpChannelCustom, new TextBox(), 7, 22, 300, 25);
            cboFlashUserAgent2 = Add(grpChannelCustom, new ComboBox(), 310, 22, 376, 24);

            grpVideoEncoding = Add(this, new GroupBox { Text = "Video encoding" }, 95, 80, 692, 95);
            cboCodec1 = Add(grpVideoEncoding, new ComboBox(), 95, 22, 208, 24);
            cboMode = Add(grpVideoEncoding, new ComboBox(), 310, 22, 116, 24);
            Add(grpVideoEncoding, new Label { Text = "Max bitrate" }, 7, 58, 85, 20);
            numMaxBitrate2 = Add(grpVideoEncoding, new NumericUpDown { Maximum = 100000 }, 95, 56, 100, 25);
            Add(grpVideoEncoding, new Label { Text = "kbit/s" }, 200, 58, 60, 20);
            numMaxBitrate = Add(grpVideoEncoding, new NumericUpDown { Maximum = 100000, Visible = false }, 95, 56, 100, 25);
            txtnumBitrate = Add(grpVideoEncoding, new TextBox { Visible = false }, 95, 56, 100, 25);
            pictureBox2 = Add(grpVideoEncoding, new PictureBox { Visible = false }, 0, 0, 16, 16);
            pnlNConfigure = Add(grpVideoEncoding, new Panel(), 560, 20, 126, 32);
            var btnConfigure = Add(pnlNConfigure, new Button { Text = "Configure" }, 0, 0, 120, 30);
            btnConfigure.Click += btnConfigure_Click;
            pnlNExtra = Add(grpVideoEncoding, new Panel { Visible = false }, 0, 0, 0, 0);
            pnlNBuffer = Add(grpVideoEncoding, new Panel { Visible = false }, 0, 0, 0, 0);
            pnlNResolution = Add(grpVideoEncoding, new Panel { Visible = false }, 0, 0, 0, 0);
            pnlNPreset = Add(grpVideoEncoding, new Panel { Visible = false }, 0, 0, 0, 0);
            pnlNMaxKeyint = Add(grpVideoEncoding, new Panel { Visible = false }, 0, 0, 0, 0);
            pnlNQuality = Add(grpVideoEncoding, new Panel { Visible = false }, 0, 0, 0, 0);
            pnlStrictCBR = Add(grpVideoEncoding, new Panel { Visible = false }, 0, 0, 0, 0);
            pnlNFPS = Add(grpVideoEncoding, new Panel { Visible = false }, 0, 0, 0, 0);

            grpAudioEncoding = Add(this, new GroupBox { Text = "Audio encoding" }, 95, 182, 692, 60);
            cboAudioCodec = Add(grpAudioEncoding, new ComboBox(), 95, 22, 193, 24);
            cboAudioBitrate = Add(grpAudioEncoding, new ComboBox(), 292, 22, 97, 24);
            cboAudioFormat = Add(grpAudioEncoding, new ComboBox(), 393, 22, 149, 24);

            grpNetworkConnection = Add(this, new GroupBox { Text = "Network connection" }, 95, 246, 692, 60);
            cboAdapter = Add(grpNetworkConnection, new ComboBox { Text = "Default" }, 87, 22, 599, 24);

            pictureBox1 = Add(this, new PictureBox(), 8, 15, 84, 258);
            chkRecordStream = Add(this, new CheckBox { Text = "Record stream" }, 95, 310, 200, 24);
            lblVersion = Add(this, new Label { Text = "Stand-in host" }, 636, 315, 150, 20);
            flpMultitrack = Add(this, new FlowLayoutPanel(), 119, 337, 300, 24);
            pbMultitrack = Add(flpMultitrack, new PictureBox(), 0, 0, 16, 16);
            flpStreamDelay = Add(this, new FlowLayoutPanel(), 91, 361, 300, 28);
            Add(flpStreamDelay, new Label { Text = "Stream delay (s)" }, 0, 0, 120, 24);
            numStreamDelay = Add(flpStreamDelay, new NumericUpDown(), 0, 0, 80, 24);
            lnkSignUpHere = Add(this, new LinkLabel { Text = "Sign up here" }, 95, 392, 200, 24);
            btnDeleteChannel = Add(this, new Button { Text = "Delete", Enabled = false }, 93, 422, 100, 32);
            btnOK = Add(this, new Button { Text = "OK" }, 579, 422, 100, 32);
            btnOK.Click += btnOK_Click;
            btnCancel = Add(this, new Button { Text = "Cancel", DialogResult = DialogResult.Cancel }, 687, 422, 100, 32);
            CancelButton = btnCancel;
            pnlMainBorder = Add(this, new Panel { BorderStyle = BorderStyle.FixedSingle }, 93, 12, 696, 293);
        }

        private static T Add<T>(Control parent, T control, int x, int y, int width, int height) where T : Control
        {
            control.SetBounds(x, y, width, height);
            parent.Controls.Add(control);
            return control;
        }

        public AddinHost Host { get; set; }
        public Channel Channel { get; set; }
        protected Channel ChannelDefaults { get; private set; }
        public IStreamAuth StreamAuth { get; set; }

        public virtual Guid _serviceId
        {
            get { return Guid.Empty; }
        }
        public bool FetchChannelsOnUsernameInput { get; set; }
        public bool RequiresLogin { get; set; }
        public bool SelectFlashUserAgent { get; set; }
        public string SignUpLinkUrl { get; set; }
        public virtual bool UseGeneralSampleRate { get; set; }
        protected virtual bool UseKbitAudioRate
        {
            get { return false; }
        }
        protected virtual string ChannelNameOverride
        {
            get { return null; }
        }
        protected decimal MaxBitrateToBufferSizeMultiplier
        {
            get { return 2; }
        }

        /// <summary>
        /// The host's part of opening the dialog, with the plug-in's steps in the host's order.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!isEditing)
            {
                foreach (var p in typeof(Channel).GetProperties())
                {
                    if (p.GetValue(Channel) == null)
                    {
                        p.SetValue(Channel, p.GetValue(ChannelDefaults));
                    }
                }
            }
            LoadResourceManagers();
            OnAfterFixChannelSettings(isEditing);
            var formats = GetAudioFormatsEx(AudioFormatsPath, AudioFormatsXPath);
            cboAudioCodec.Items.AddRange(formats.Keys.Select(k => k.Split('|')[1]).Distinct().ToArray<object>());
            cboAudioFormat.Items.AddRange(formats.Keys.Select(k => k.Split('|')[0]).Distinct().ToArray<object>());
            cboAudioBitrate.Items.AddRange(GetAudioBitrates(AudioBitratesPath, AudioBitratesXPath).Values.SelectMany(b => b)
                .Distinct().OrderBy(b => b).Select(b => (object)(UseKbitAudioRate ? b / 1000 : b)).ToArray());
            SetChannelToUi();
        }

        protected virtual void LoadResourceManagers()
        {
            ResMgrs.Clear();
        }

        protected virtual void OnAfterFixChannelSettings(bool isEditing)
        {
        }

        protected virtual void SetChannelToUi()
        {
            txtName.Text = Channel.Name;
            txtUsername.Text = Channel.Username;
            txtPassword.Text = Channel.Password;
            cboAudioCodec.Text = Channel.ACodec;
            int bitrate;
            int.TryParse(Channel.ABitRate, out bitrate);
            cboAudioBitrate.Text = (UseKbitAudioRate ? bitrate / 1000 : bitrate).ToString();
            cboAudioFormat.Text = Channel.AudioFormat;
            decimal maxBitrate;
            decimal.TryParse((Channel.MaxBitrate ?? "").TrimEnd('k'), out maxBitrate);
            numMaxBitrate.Value = numMaxBitrate2.Value = Math.Min(maxBitrate, numMaxBitrate2.Maximum);
        }

        protected string GetLocalizedText(string name)
        {
            foreach (var resourceManager in ResMgrs)
            {
                string text = resourceManager.GetString(name);
                if (text != null)
                {
                    return text;
                }
            }
            return name;
        }

        /// <summary>
        /// The host's check that port 443 can be reached; this stand-in has no network to check, so
        /// it passes.
        /// </summary>
        protected bool CheckPort443(bool showMessage)
        {
            return true;
        }

        protected virtual bool OnBeforeValidate()
        {
            if (RequiresLogin && (txtUsername.Text.Length == 0 || txtPassword.Text.Length == 0))
            {
                frmMessageBox.Show(this, "Sign in first: the channel has no username or password.", Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }
            return true;
        }

        protected virtual bool OnAfterValidate()
        {
            return true;
        }

        protected virtual void OnAfterSave()
        {
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (!OnBeforeValidate() || !OnAfterValidate())
            {
                return;
            }
            Channel.Username = txtUsername.Text;
            Channel.Password = txtPassword.Text;
            Channel.ACodec = cboAudioCodec.Text;
            int bitrate;
            int.TryParse(cboAudioBitrate.Text, out bitrate);
            Channel.ABitRate = (UseKbitAudioRate ? bitrate * 1000 : bitrate).ToString();
            Channel.AudioFormat = cboAudioFormat.Text;
            Channel.MaxBitrate = numMaxBitrate2.Value + "k";
            OnAfterSave();
            DialogResult = DialogResult.OK;
        }

        protected virtual bool OnBeforeTestBandwidth2()
        {
            return true;
        }

        private void lblTestBW_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (OnBeforeTestBandwidth2())
            {
                frmMessageBox.Show(this, "The host's bandwidth test is not part of this stand-in.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        protected virtual void OnVideoEncodingConfigBeforeShowDialog(VideoEncodingConfig vec)
        {
        }

        private void btnConfigure_Click(object sender, EventArgs e)
        {
            using (var vec = new VideoEncodingConfig())
            {
                OnVideoEncodingConfigBeforeShowDialog(vec);
                vec.ShowDialog(this);
            }
        }

        /// <summary>
        /// The host's audio bitrates in bit/s for each format, from the host's config file at path;
        /// null without that file.
        /// </summary>
        protected Dictionary<int, int[]> GetAudioBitrates(string path, string xpath)
        {
            var nodes = SelectConfigNodes(path, xpath);
            return nodes == null ? null : nodes.ToDictionary(n => int.Parse(n.Attributes["format"].Value),
                n => n.InnerText.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray());
        }

        /// <summary>
        /// The host's audio formats, keyed "format|codec" and named as the host shows them, in the
        /// order of the host's config file at path; null without that file.
        /// </summary>
        protected Dictionary<string, string> GetAudioFormatsEx(string path, string xpath)
        {
            var nodes = SelectConfigNodes(path, xpath);
            return nodes == null ? null : nodes.ToDictionary(n => n.Attributes["format"].Value + "|" + n.Attributes["codec"].Value, n => n.InnerText);
        }

        private static List<XmlNode> SelectConfigNodes(string path, string xpath)
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path + ".xml");
            if (!File.Exists(file))
            {
                return null;
            }
            var document = new XmlDocument();
            document.Load(file);
            return document.SelectNodes(xpath).Cast<XmlNode>().ToList();
        }

        /// <summary>
        /// The listed bitrate of the format nearest to bitrate, the lower one on a tie; bitrate
        /// itself when the format has none.
        /// </summary>
        protected int GetClosestAudioBitrate2(int bitrate, int format, Dictionary<int, int[]> bitrates)
        {
            int[] listed;
            if (!bitrates.TryGetValue(format, out listed) || listed.Length == 0)
            {
                return bitrate;
            }
            return listed.OrderBy(b => Math.Abs(b - bitrate)).ThenBy(b => b).First();
        }

        /// <summary>
        /// The format as "rate/channels", e.g. "44100/2", from its name; null for an unknown format.
        /// </summary>
        protected string FixAudioFormat(string format, Dictionary<string, string> formats)
        {
            string name = formats.Where(f => f.Key.Split('|')[0] == format).Select(f => f.Value).FirstOrDefault();
            if (name == null)
            {
                return null;
            }
            return string.Format("{0}/{1}", Regex.Match(name, @"(\d+)\s*Hz").Groups[1].Value,
                Regex.IsMatch(name, "stereo", RegexOptions.IgnoreCase) ? 2 : 1);
        }
    }
}

/*
 * Provides a channel-properties form for a streaming service by overriding hooks of a shared base
 * form. Audio defaults are set before the base load runs. Login goes through a saved authorization
 * token instead of a typed password. Validation and bandwidth testing both also require a port-443
 * check. For a new channel whose audio bitrate is below the closest allowed value, it looks for a
 * configured audio format with the same channel count whose bitrate table fits, and otherwise
 * raises the bitrate. Config flags are read once and cached in nullable fields, and the
 * authorization link label is rebuilt after every authorize or deauthorize click.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using SplitMediaLabs.StreamingSdk;
using SplitMediaLabs.Xsplit.AddinFramework;

namespace NicoVideo
{
    public class NicoProps : ChannelPropsForm1
    {
        public static string ServiceName = "NicoVideo";
        public static string MenuName = "Niconico";

        /// <summary>
        /// Written into the hidden password box before base validation runs, so that validation
        /// receives a value even though login uses the saved token.
        /// </summary>
        private const string NULL_PLACEHOLDER = "0";
        public static Bitmap ServiceIcon = Properties.Resources._16x16_Nico;

        NicoAuth oAuth;

        public override Guid _serviceId { get { return new Guid("daf47630-f747-4bfc-86c9-b630d6c3436b"); } }
        XSplit.ControlLibrary.VideoEncodingConfig custVec;
        /// <summary>
        /// Null means not yet resolved. The getter fills it from the base value on first read, and
        /// OnAfterFixChannelSettings forces it to false when it applies a legacy audio format.
        /// </summary>
        bool? useGeneralSampleRate = null;
        /// <summary>
        /// Static, so once read from config the value is shared by every instance for the life of
        /// the process.
        /// </summary>
        static bool? useLegacySamplingRate;
        static bool? obey720pCap;

        protected bool Mp3Enabled
        {
            get
            {
                // Reads an app-domain-wide data slot. A missing or unparsable value leaves
                // enableMp3 false.
                object val = AppDomain.CurrentDomain.GetData("EnableMp3");
                bool enableMp3 = false;
                if (val != null)
                {
                    bool.TryParse(val.ToString(), out enableMp3);
                }
                return enableMp3;
            }
        }

        public NicoProps()
        {
            InitializeComponent();

            _serviceName = ServiceName;
            if (DesignMode)
            {
                return;
            }

            // Skipped in the designer, where oAuth stays null. The same object serves as the base
            // StreamAuth and as the local field.
            StreamAuth = oAuth = new NicoAuth(this);
        }

        protected override void OnLoad(EventArgs e)
        {
            // Set before calling base.OnLoad so the defaults are already in place when the base
            // load runs.
            ChannelDefaults.MaxBitrate = "288k";
            ChannelDefaults.AudioFormat = "0";
            ChannelDefaults.ABitRate = "112000";
            ChannelDefaults.ACodec = Mp3Enabled ? "libmp3lame" : "libw7aac";
            base.OnLoad(e);
        }

        protected override void LoadResourceManagers()
        {
            base.LoadResourceManagers();
            string asmName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
            // Resources are looked up by the executing assembly's name under the host localization
            // path, and this manager is added after the base managers.
            _resourceManager = ResourceManager.CreateFileBasedResourceManager(asmName, Host.LocalizationPath, null);
            ResMgrs.Add(_resourceManager);
        }

        protected override bool OnBeforeValidate()
        {
            txtPassword.Text = NULL_PLACEHOLDER;
            // Short-circuits, so the port check runs only when base validation passes.
            return base.OnBeforeValidate() && CheckPort443(true);
        }

        protected override bool OnAfterValidate()
        {
            bool result = base.OnAfterValidate();
            if (result)
            {
                int audioBitrate;
                int.TryParse(cboAudioBitrate.Text, out audioBitrate);
                // UseKbitAudioRate is always true here, so the text is scaled by 1000. "96"
                // becomes 96000 and is rejected for an mp3 codec, while "128" passes. Unparsable
                // text yields 0, which is also rejected for mp3.
                if (audioBitrate * (UseKbitAudioRate ? 1000f : 1f) <= 96000 && System.Text.RegularExpressions.Regex.IsMatch(cboAudioCodec.Text, "mp3", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                {
                    XSplit.ControlLibrary.frmMessageBox.Show(GetLocalizedText("msgMp3BitrateTooLow"), Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    cboAudioBitrate.Focus();
                    result = false;
                }
            }
            return result;
        }

        protected override string ChannelNameOverride
        {
            get
            {
                // Falls back to the saved channel username when the text box is empty.
                return _serviceName + " - " + (!string.IsNullOrEmpty(txtUsername.Text) ? txtUsername.Text : Channel.Username);
            }
        }
        protected override void OnAfterSave()
        {
            base.OnAfterSave();
            // Runs after the base save, so this name replaces whatever the base stored.
            Channel.Name = ChannelNameOverride;
        }

        protected override bool UseKbitAudioRate { get { return true; } }

        private void txtUsername_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Normalizes the username to trimmed lowercase before validation continues.
            txtUsername.Text = txtUsername.Text.Trim().ToLower();
        }
        protected override bool OnBeforeTestBandwidth2()
        {
            return base.OnBeforeTestBandwidth2() && CheckPort443(true);
        }
        protected override void OnVideoEncodingConfigBeforeShowDialog(XSplit.ControlLibrary.VideoEncodingConfig vec)
        {
            base.OnVideoEncodingConfigBeforeShowDialog(vec);
            // Keeps the dialog reference that OnAfterInitFields reads, and hooks that callback
            // onto it.
            vec.AfterInitFields = OnAfterInitFields;
            custVec = vec;
        }
        void OnAfterInitFields(bool reset)
        {
            if (reset)
            {
                // On reset, both buffer fields are set to the current max bitrate times the base
                // multiplier.
                custVec.numBuffer.Value = custVec.numBuffer2.Value = numMaxBitrate2.Value * MaxBitrateToBufferSizeMultiplier;
            }
        }
        protected override void OnAfterFixChannelSettings(bool isEditing)
        {
            base.OnAfterFixChannelSettings(isEditing);
            // Audio adjustment happens only for newly created channels. Edits keep their settings.
            if (isEditing)
            {
                return;
            }

            int bitrate;
            // Parsed with invariant culture. Unparsable or non-positive text leaves bitrate at 0
            // or below, and the method returns.
            int.TryParse(Channel.ABitRate, System.Globalization.NumberStyles.Integer, System.Globalization.NumberFormatInfo.InvariantInfo, out bitrate);
            if (bitrate <= 0)
            {
                return;
            }
            Dictionary<int, int[]> ABitrates = GetAudioBitrates("config/audioBitrates2", "audioBitrates2/audioBitrate");
            if (ABitrates == null)
            {
                return;
            }
            int format;
            int.TryParse(Channel.AudioFormat, System.Globalization.NumberStyles.Integer, System.Globalization.NumberFormatInfo.InvariantInfo, out format);
            int closestBitrate = GetClosestAudioBitrate2(bitrate, format, ABitrates);
            // Stops when the bitrate already reaches the closest allowed value or the host has no
            // license. For example, 96 against a closest value of 112 continues.
            if (bitrate >= closestBitrate || !Host.HasLicense())
            {
                return;
            }

            var AudioFormats = GetAudioFormatsEx("config/audioFormats2", "audioFormats2/audioFormat");
            if (AudioFormats == null)
            {
                return;
            }
            // Channel count comes from an AudioFormat2 suffix ("/2" means 2, "/1" means 1). If
            // there is no suffix, the format's display name is checked for "stereo" or "mono". If
            // neither gives a count, the value stays 0.
            int audioDualChannel = 0;
            if (!string.IsNullOrEmpty(Channel.AudioFormat2))
            {
                audioDualChannel = Channel.AudioFormat2.EndsWith("/2") ? 2 : (Channel.AudioFormat2.EndsWith("/1") ? 1 : 0);
            }
            if (audioDualChannel == 0 && AudioFormats.ContainsKey(Channel.AudioFormat))
            {
                string name = AudioFormats[Channel.AudioFormat];
                audioDualChannel = System.Text.RegularExpressions.Regex.IsMatch(name, "stereo", System.Text.RegularExpressions.RegexOptions.IgnoreCase) ? 2 :
                    (System.Text.RegularExpressions.Regex.IsMatch(name, "mono", System.Text.RegularExpressions.RegexOptions.IgnoreCase) ? 1 : 0);
            }

            bool atcFound = false;
            string selectedAudioFormat = null, selectedAudioCodec = null;
            // Walks the formats from last to first. Since dchannel is only ever 1 or 2, a count of
            // 0 matches nothing and the method falls through to raising the bitrate.
            for (int i = AudioFormats.Count - 1; i >= 0 ; i--)
            {
                var kpEntry = AudioFormats.ElementAt(i);
                int dchannel = System.Text.RegularExpressions.Regex.IsMatch(kpEntry.Value, "stereo", System.Text.RegularExpressions.RegexOptions.IgnoreCase) ? 2 : 1;
                if (dchannel != audioDualChannel)
                {
                    continue;
                }
                // Keys are expected as "format|codec". Entries without both parts are skipped.
                string[] kIds = kpEntry.Key.Split('|');
                if (kIds.Length < 2)
                {
                    continue;
                }

                // Reuses format, overwriting the channel's parsed value with this entry's id.
                int.TryParse(kIds[0], System.Globalization.NumberStyles.Integer, System.Globalization.NumberFormatInfo.InvariantInfo, out format);
                if (!ABitrates.ContainsKey(format))
                {
                    continue;
                }
                // Scans the bitrate list from its end and takes the first value not above the
                // current bitrate. With [64, 96, 128] and a bitrate of 100, 128 is skipped and 96
                // is chosen.
                for (int j = ABitrates[format].Length - 1; j >= 0; j--)
                {
                    int val = ABitrates[format][j];
                    if (val <= bitrate)
                    {
                        selectedAudioFormat = format.ToString();
                        selectedAudioCodec = kIds[1];
                        atcFound = true;
                        break;
                    }
                }
                if (atcFound)
                {
                    break;
                }
            }
            if (atcFound)
            {
                Channel.ACodec = selectedAudioCodec;
                // The codec is always switched. Format fields change only under the legacy
                // sampling-rate flag, which also disables the general sample rate.
                if (UseLegacySamplingRate)
                {
                    Channel.AudioFormat = selectedAudioFormat;
                    Channel.AudioFormat2 = FixAudioFormat(selectedAudioFormat, AudioFormats);
                    useGeneralSampleRate = false;
                }
            }
            else
            {
                // When no format fits, the bitrate itself is raised to the closest allowed value.
                Channel.ABitRate = closestBitrate.ToString();
            }
        }

        public override bool UseGeneralSampleRate
        {
            get
            {
                if (useGeneralSampleRate == null)
                {
                    // Captures the base value only once, so later changes to the base value are
                    // not seen.
                    useGeneralSampleRate = base.UseGeneralSampleRate;
                }
                return useGeneralSampleRate.Value;
            }
            set
            {
                useGeneralSampleRate = value;
            }
        }
        internal static bool UseLegacySamplingRate
        {
            get
            {
                if (useLegacySamplingRate == null)
                {
                    // Checks two spellings of the config key with a default of false, and the
                    // result is cached for all instances.
                    useLegacySamplingRate = SplitMediaLabs.Xsplit.AddinFramework.Classes.StaticClass.CheckConfig("USELEGACYSAMPLINGRATE_NICOVIDEO", "uselegacysamplingrate_nicovideo", false);
                }
                return useLegacySamplingRate.Value;
            }
        }
        internal static bool Obey720pCap
        {
            get
            {
                if (obey720pCap == null)
                {
                    // Same lookup as above but with a default of true.
                    obey720pCap = SplitMediaLabs.Xsplit.AddinFramework.Classes.StaticClass.CheckConfig("OBEYNICONICO720PCAP", "obeyniconico720pcap", true);
                }
                return obey720pCap.Value;
            }
        }
        internal bool IsEditing
        {
            get
            {
                return isEditing;
            }
        }

        protected override void SetChannelToUi()
        {
            base.SetChannelToUi();
            // The token must be loaded before the label refresh, which reads HasSavedAuthorization
            // and Username.
            oAuth.LoadToken();
            RefreshUIAuthorizedState();
        }
        void RefreshUIAuthorizedState()
        {
            if (oAuth.HasSavedAuthorization)
            {
                txtUsername.Text = oAuth.Username;
                // The link names 'authorize' and 'deauthorize' are what lnkUsername_LinkClicked
                // compares against.
                lnkUsername.RawText = string.Format("{0} - <a name='authorize'>{1}</a> | <a name='deauthorize'>{2}</a>", oAuth.Username, GetLocalizedText("lblSwitchAccount"), GetLocalizedText("lblDeauthorize"));
            }
            else
            {
                lnkUsername.RawText = string.Format("<a name='authorize'>{0}</a>", string.Format(GetLocalizedText("lblAuthorize"), MenuName));
            }
        }

        private void lnkUsername_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Any link not named 'authorize' deauthorizes.
            if (e.Link.Name == "authorize")
            {
                // The success result is ignored here, and the label is refreshed either way.
                AuthorizeAndSave();
            }
            else
            {
                Deauthorize();
            }
            RefreshUIAuthorizedState();
        }

        private void Deauthorize()
        {
            oAuth.Deauthorize();
        }

        private bool AuthorizeAndSave()
        {
            bool success;
            using (var exAuth = new ExternalAuth())
            {
                // The outcome comes back through the out parameter, and ExternalAuth is disposed
                // once the call returns.
                exAuth.DoAuthProc(oAuth, this, Host, Api.GetWebServerAuthUrl(), out success);
            }
            return success;
        }

        internal DialogResult ShowError(string message, string title = null, IWin32Window owner = null, MessageBoxButtons mbb = MessageBoxButtons.OK, MessageBoxIcon mbi = MessageBoxIcon.Exclamation)
        {
            // An empty or null title falls back to the form's own caption.
            return XSplit.ControlLibrary.frmMessageBox.Show(owner, message, string.IsNullOrEmpty(title) ? Text : title, mbb, mbi);
        }

        protected override void Dispose(bool disposing)
        {
            // Event handlers are detached and the picture image released whether or not disposing
            // is true, and only then does the base dispose run.
            txtUsername.Validating -= txtUsername_Validating;
            if (pictureBox1.Image != null)
            {
                pictureBox1.Image.Dispose();
                pictureBox1.Image = null;
            }
            StreamAuth = null;
            lnkUsername.LinkClicked -= lnkUsername_LinkClicked;

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;
        private XSplit.ControlLibrary.LinkLabelEx lnkUsername;
        /// <summary>
        /// Builds the layout. It hides the username, password, ingest and stream-channel controls
        /// and adds the link label that stands in for login. It also wires the Validating and
        /// LinkClicked handlers that Dispose later removes.
        /// </summary>
        private void InitializeComponent()
        {
            this.lnkUsername = new XSplit.ControlLibrary.LinkLabelEx();
            this.grpChannelCustom.SuspendLayout();
            this.grpChannel.SuspendLayout();
            this.grpVideoEncoding.SuspendLayout();
            this.grpAudioEncoding.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.pnlBwTest.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxBitrate)).BeginInit();
            this.pnlNConfigure.SuspendLayout();
            this.pnlNExtra.SuspendLayout();
            this.pnlNBuffer.SuspendLayout();
            this.pnlNResolution.SuspendLayout();
            this.pnlNPreset.SuspendLayout();
            this.pnlNMaxKeyint.SuspendLayout();
            this.pnlNQuality.SuspendLayout();
            this.pnlStrictCBR.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxBitrate2)).BeginInit();
            this.flpStreamDelay.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numStreamDelay)).BeginInit();
            this.pnlNFPS.SuspendLayout();
            this.grpNetworkConnection.SuspendLayout();
            this.flpMultitrack.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbMultitrack)).BeginInit();
            this.SuspendLayout();
            // 
            // grpChannelCustom
            // 
            this.grpChannelCustom.Location = new System.Drawing.Point(95, 15);
            this.grpChannelCustom.Margin = new System.Windows.Forms.Padding(5);
            this.grpChannelCustom.Padding = new System.Windows.Forms.Padding(5);
            this.txtName.TabStop = false;
            // 
            // cboFlashUserAgent2
            // 
            this.cboFlashUserAgent2.Margin = new System.Windows.Forms.Padding(2);
            this.cboFlashUserAgent2.Size = new System.Drawing.Size(376, 24);
            // 
            // lblIngest
            // 
            this.lblIngest.Visible = false;
            // 
            // cboIngest
            // 
            this.cboIngest.Margin = new System.Windows.Forms.Padding(5);
            this.cboIngest.Size = new System.Drawing.Size(465, 24);
            this.cboIngest.Visible = false;
            // 
            // grpChannel
            // 
            this.grpChannel.Controls.Add(this.lnkUsername);
            this.grpChannel.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.grpChannel.Padding = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.grpChannel.Size = new System.Drawing.Size(692, 59);
            this.grpChannel.Controls.SetChildIndex(this.txtPassword, 0);
            this.grpChannel.Controls.SetChildIndex(this.lblIngest, 0);
            this.grpChannel.Controls.SetChildIndex(this.cboIngest, 0);
            this.grpChannel.Controls.SetChildIndex(this.txtUsername, 0);
            this.grpChannel.Controls.SetChildIndex(this.lblLiveUsername, 0);
            this.grpChannel.Controls.SetChildIndex(this.lblStreamChannel, 0);
            this.grpChannel.Controls.SetChildIndex(this.lblLivePassword, 0);
            this.grpChannel.Controls.SetChildIndex(this.cboStreamChannel, 0);
            this.grpChannel.Controls.SetChildIndex(this.pnlBwTest, 0);
            this.grpChannel.Controls.SetChildIndex(this.lblChannel, 0);
            this.grpChannel.Controls.SetChildIndex(this.lnkUsername, 0);
            // 
            // chkRecordStream
            // 
            this.chkRecordStream.Location = new System.Drawing.Point(95, 310);
            this.chkRecordStream.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(687, 422);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.btnCancel.TabIndex = 11;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(579, 422);
            this.btnOK.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.btnOK.TabIndex = 10;
            // 
            // lblStreamChannel
            // 
            this.lblStreamChannel.Location = new System.Drawing.Point(7, 86);
            this.lblStreamChannel.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.lblStreamChannel.Visible = false;
            // 
            // txtUsername
            // 
            this.txtUsername.TabStop = false;
            this.txtUsername.Visible = false;
            this.txtUsername.Validating += new System.ComponentModel.CancelEventHandler(this.txtUsername_Validating);
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(95, 66);
            this.txtPassword.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.txtPassword.Size = new System.Drawing.Size(467, 25);
            this.txtPassword.TabStop = false;
            this.txtPassword.Visible = false;
            // 
            // lblLivePassword
            // 
            this.lblLivePassword.Location = new System.Drawing.Point(7, 66);
            // 
            // cboStreamChannel
            // 
            this.cboStreamChannel.Location = new System.Drawing.Point(95, 86);
            this.cboStreamChannel.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.cboStreamChannel.Size = new System.Drawing.Size(591, 24);
            this.cboStreamChannel.Visible = false;
            // 
            // grpVideoEncoding
            // 
            this.grpVideoEncoding.Location = new System.Drawing.Point(95, 80);
            this.grpVideoEncoding.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.grpVideoEncoding.Padding = new System.Windows.Forms.Padding(7, 6, 7, 6);
            // 
            // grpAudioEncoding
            // 
            this.grpAudioEncoding.Location = new System.Drawing.Point(95, 182);
            this.grpAudioEncoding.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.grpAudioEncoding.Padding = new System.Windows.Forms.Padding(7, 6, 7, 6);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::NicoVideo.Properties.Resources.Vert_Nico;
            this.pictureBox1.Location = new System.Drawing.Point(8, 15);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(5);
            this.pictureBox1.Size = new System.Drawing.Size(84, 258);
            // 
            // lnkSignUpHere
            // 
            this.lnkSignUpHere.Location = new System.Drawing.Point(95, 392);
            this.lnkSignUpHere.Margin = new System.Windows.Forms.Padding(7, 0, 7, 0);
            this.lnkSignUpHere.Tag = "https://signup.example/nico";
            // 
            // pnlBwTest
            // 
            this.pnlBwTest.Location = new System.Drawing.Point(565, 23);
            this.pnlBwTest.Size = new System.Drawing.Size(121, 25);
            // 
            // lblTestBW
            // 
            this.lblTestBW.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.lblTestBW.Size = new System.Drawing.Size(121, 25);
            // 
            // txtnumBitrate
            // 
            this.txtnumBitrate.Margin = new System.Windows.Forms.Padding(5);
            // 
            // cboMode
            // 
            this.cboMode.Margin = new System.Windows.Forms.Padding(2);
            this.cboMode.Size = new System.Drawing.Size(116, 24);
            // 
            // cboAudioCodec
            // 
            this.cboAudioCodec.Margin = new System.Windows.Forms.Padding(2);
            this.cboAudioCodec.Size = new System.Drawing.Size(193, 24);
            // 
            // cboAudioBitrate
            // 
            this.cboAudioBitrate.Margin = new System.Windows.Forms.Padding(2);
            this.cboAudioBitrate.Size = new System.Drawing.Size(97, 24);
            // 
            // cboAudioFormat
            // 
            this.cboAudioFormat.Margin = new System.Windows.Forms.Padding(2);
            this.cboAudioFormat.Size = new System.Drawing.Size(149, 24);
            // 
            // pnlMainBorder
            // 
            this.pnlMainBorder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlMainBorder.Location = new System.Drawing.Point(93, 12);
            this.pnlMainBorder.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.pnlMainBorder.Size = new System.Drawing.Size(696, 293);
            // 
            // lblVersion
            // 
            this.lblVersion.Location = new System.Drawing.Point(636, 315);
            this.lblVersion.Margin = new System.Windows.Forms.Padding(7, 0, 7, 0);
            // 
            // cboCodec1
            // 
            this.cboCodec1.Size = new System.Drawing.Size(208, 24);
            // 
            // flpStreamDelay
            // 
            this.flpStreamDelay.Location = new System.Drawing.Point(91, 361);
            this.flpStreamDelay.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
            // 
            // grpNetworkConnection
            // 
            this.grpNetworkConnection.Location = new System.Drawing.Point(95, 246);
            this.grpNetworkConnection.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.grpNetworkConnection.Padding = new System.Windows.Forms.Padding(7, 6, 7, 6);
            // 
            // cboAdapter
            // 
            this.cboAdapter.Margin = new System.Windows.Forms.Padding(2);
            this.cboAdapter.Size = new System.Drawing.Size(599, 24);
            // 
            // btnDeleteChannel
            // 
            this.btnDeleteChannel.Location = new System.Drawing.Point(93, 422);
            this.btnDeleteChannel.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnDeleteChannel.TabIndex = 9;
            // 
            // flpMultitrack
            // 
            this.flpMultitrack.Location = new System.Drawing.Point(119, 337);
            // 
            // lnkUsername
            // 
            this.lnkUsername.ActiveLinkColor = System.Drawing.Color.SteelBlue;
            this.lnkUsername.BackColor = System.Drawing.Color.White;
            this.lnkUsername.DisabledLinkColor = System.Drawing.Color.CornflowerBlue;
            this.lnkUsername.ForeColor = System.Drawing.Color.Black;
            this.lnkUsername.LinkArea = new System.Windows.Forms.LinkArea(8, 6);
            this.lnkUsername.LinkColor = System.Drawing.Color.SteelBlue;
            this.lnkUsername.Location = new System.Drawing.Point(95, 23);
            this.lnkUsername.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lnkUsername.Name = "lnkUsername";
            this.lnkUsername.Padding = new System.Windows.Forms.Padding(3, 5, 0, 0);
            this.lnkUsername.RawText = "Email - <a name=\'authorize\'>Change</a> | <a name=\'deauthorize\'>Remove</a>";
            this.lnkUsername.Size = new System.Drawing.Size(467, 26);
            this.lnkUsername.TabIndex = 49;
            this.lnkUsername.TabStop = true;
            this.lnkUsername.Text = "Email - Change | Remove";
            this.lnkUsername.UseCompatibleTextRendering = true;
            this.lnkUsername.VisitedLinkColor = System.Drawing.Color.LightSteelBlue;
            this.lnkUsername.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkUsername_LinkClicked);
            // 
            // NicoProps
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(803, 466);
            this.FetchChannelsOnUsernameInput = false;
            this.Location = new System.Drawing.Point(0, 0);
            this.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.Name = "NicoProps";
            this.RequiresLogin = true;
            this.SelectFlashUserAgent = false;
            this.SignUpLinkUrl = "https://signup.example/nico";
            this.Text = "Niconico Properties";
            this.grpChannelCustom.ResumeLayout(false);
            this.grpChannelCustom.PerformLayout();
            this.grpChannel.ResumeLayout(false);
            this.grpChannel.PerformLayout();
            this.grpVideoEncoding.ResumeLayout(false);
            this.grpVideoEncoding.PerformLayout();
            this.grpAudioEncoding.ResumeLayout(false);
            this.grpAudioEncoding.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.pnlBwTest.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numMaxBitrate)).EndInit();
            this.pnlNConfigure.ResumeLayout(false);
            this.pnlNExtra.ResumeLayout(false);
            this.pnlNExtra.PerformLayout();
            this.pnlNBuffer.ResumeLayout(false);
            this.pnlNBuffer.PerformLayout();
            this.pnlNResolution.ResumeLayout(false);
            this.pnlNResolution.PerformLayout();
            this.pnlNPreset.ResumeLayout(false);
            this.pnlNPreset.PerformLayout();
            this.pnlNMaxKeyint.ResumeLayout(false);
            this.pnlNMaxKeyint.PerformLayout();
            this.pnlNQuality.ResumeLayout(false);
            this.pnlNQuality.PerformLayout();
            this.pnlStrictCBR.ResumeLayout(false);
            this.pnlStrictCBR.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxBitrate2)).EndInit();
            this.flpStreamDelay.ResumeLayout(false);
            this.flpStreamDelay.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numStreamDelay)).EndInit();
            this.pnlNFPS.ResumeLayout(false);
            this.pnlNFPS.PerformLayout();
            this.grpNetworkConnection.ResumeLayout(false);
            this.grpNetworkConnection.PerformLayout();
            this.flpMultitrack.ResumeLayout(false);
            this.flpMultitrack.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbMultitrack)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}

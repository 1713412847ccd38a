// Stand-in for the host program's control library: the link label, message box and video
// encoding dialog that plug-ins use.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace XSplit.ControlLibrary
{
    /// <summary>
    /// A LinkLabel set from text with anchors, such as "text &lt;a name='x'&gt;link&lt;/a&gt;":
    /// each anchor becomes a Link of that name.
    /// </summary>
    public class LinkLabelEx : LinkLabel
    {
        private string rawText;

        public string RawText
        {
            get { return rawText; }
            set
            {
                rawText = value ?? "";
                var text = new StringBuilder();
                var links = new List<LinkLabel.Link>();
                int at = 0;
                foreach (Match m in Regex.Matches(rawText, "<a name='([^']*)'>(.*?)</a>"))
                {
                    text.Append(rawText, at, m.Index - at);
                    links.Add(new LinkLabel.Link(text.Length, m.Groups[2].Length) { Name = m.Groups[1].Value });
                    text.Append(m.Groups[2].Value);
                    at = m.Index + m.Length;
                }
                Text = text.Append(rawText.Substring(at)).ToString();
                Links.Clear();
                foreach (var link in links)
                {
                    Links.Add(link);
                }
                // Mono's LinkLabel keeps the index of its focused link when its links change, and
                // fails on that index once it is past the new links; no link is focused now.
                var focusedIndex = typeof(LinkLabel).GetField("focused_index", BindingFlags.NonPublic | BindingFlags.Instance);
                if (focusedIndex != null)
                {
                    focusedIndex.SetValue(this, -1);
                }
            }
        }
    }

    public static class frmMessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(owner, text, caption, buttons, icon);
        }
    }

    /// <summary>
    /// The host's video encoding dialog, reduced to its two buffer sizes. It calls AfterInitFields
    /// with false when it sets its fields up and with true when Reset sets them back.
    /// </summary>
    public class VideoEncodingConfig : Form
    {
        public NumericUpDown numBuffer = new NumericUpDown { Location = new Point(120, 12), Maximum = 1000000 };
        public NumericUpDown numBuffer2 = new NumericUpDown { Location = new Point(120, 44), Maximum = 1000000 };
        public Action<bool> AfterInitFields;

        public VideoEncodingConfig()
        {
            Text = "Video encoding";
            ClientSize = new Size(260, 120);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            var btnReset = new Button { Text = "Reset", Location = new Point(12, 80) };
            btnReset.Click += delegate { InitFields(true); };
            var btnClose = new Button { Text = "OK", Location = new Point(170, 80), DialogResult = DialogResult.OK };
            Controls.AddRange(new Control[] {
                new Label { Text = "Buffer (kbit)", Location = new Point(12, 14), AutoSize = true }, numBuffer,
                new Label { Text = "Buffer 2 (kbit)", Location = new Point(12, 46), AutoSize = true }, numBuffer2,
                btnReset, btnClose });
            AcceptButton = btnClose;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            InitFields(false);
        }

        private void InitFields(bool reset)
        {
            if (reset)
            {
                numBuffer.Value = numBuffer2.Value = 0;
            }
            if (AfterInitFields != null)
            {
                AfterInitFields(reset);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using NicoServer;
using SplitMediaLabs.StreamingSdk;
using SplitMediaLabs.Xsplit.AddinFramework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NicoVideo.Tests
{
    /// <summary>
    /// The Niconico stand-in on a free loopback port, with the plug-in pointed at it, and the host's
    /// part of opening and clicking through the dialog.
    /// </summary>
    static class StandIn
    {
        public static readonly ServerData Data = ServerData.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "account.json"));
        public static readonly Server Server = new Server(Data);

        static StandIn()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server.Start(port);
            Environment.SetEnvironmentVariable("NICO_AUTH_BASE_URL", "http://127.0.0.1:" + port);
            Environment.SetEnvironmentVariable("NICO_API_BASE_URL", "http://127.0.0.1:" + port);
        }

        public static NicoProps Open(Channel channel, bool editing = false, AddinHost host = null)
        {
            var props = new NicoProps { Host = host ?? new AddinHost(), Channel = channel, isEditing = editing };
            props.Show();
            return props;
        }

        public static NicoProps SignedIn(Channel channel)
        {
            var props = Open(channel);
            ClickLink(props, "authorize");
            return props;
        }

        public static LinkLabel AccountLink(NicoProps props)
        {
            return (LinkLabel)props.Controls.Find("lnkUsername", true).Single();
        }

        public static void ClickLink(NicoProps props, string name)
        {
            var label = AccountLink(props);
            var link = label.Links.Cast<LinkLabel.Link>().Single(l => l.Name == name);
            typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(label, new object[] { new LinkLabelLinkClickedEventArgs(link) });
        }

        /// <summary>
        /// A control of the host dialog's, by its field name.
        /// </summary>
        public static T Control<T>(NicoProps props, string name) where T : Control
        {
            return (T)typeof(ChannelPropsForm1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(props);
        }

        /// <summary>
        /// Runs action; each modal window it opens is handed to handle, then closed.
        /// </summary>
        public static void WithModal(Action action, Action<Form> handle)
        {
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += delegate
                {
                    foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        handle(form);
                        form.Close();
                    }
                };
                timer.Start();
                action();
            }
        }

        /// <summary>
        /// Runs action and gives the text of each message box it raised.
        /// </summary>
        public static List<string> MessagesOf(Action action)
        {
            var texts = new List<string>();
            WithModal(action, box => texts.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box)));
            return texts;
        }
    }
}

using System;
using System.Windows.Forms;
using SplitMediaLabs.StreamingSdk;
using SplitMediaLabs.Xsplit.AddinFramework;

namespace NicoVideo.Example
{
    /// <summary>
    /// Does the host's part: opens the properties dialog for a new channel, and after OK asks the
    /// channel's StreamAuth where to stream, as going live does; then opens the dialog again for
    /// the saved channel, until Cancel.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            var host = new AddinHost();
            var channel = new Channel();
            bool editing = false;
            while (true)
            {
                using (var props = new NicoProps { Host = host, Channel = channel, isEditing = editing })
                {
                    if (props.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }
                    Console.WriteLine("Saved channel: {0}", channel.Name);
                    try
                    {
                        string url, streamName;
                        props.StreamAuth.GetStreamTarget(out url, out streamName);
                        Console.WriteLine("RTMP address: {0}", url);
                        Console.WriteLine("Stream name: {0}", streamName);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Going live failed: {0}", e.Message);
                    }
                }
                editing = true;
            }
        }
    }
}

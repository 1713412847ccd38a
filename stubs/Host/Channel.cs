// Stand-in for the host's streaming SDK: the settings the host keeps and saves for one channel.
namespace SplitMediaLabs.StreamingSdk
{
    public class Channel
    {
        public string Name { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string MaxBitrate { get; set; }
        public string ABitRate { get; set; }
        public string AudioFormat { get; set; }
        public string AudioFormat2 { get; set; }
        public string ACodec { get; set; }
        /// <summary>
        /// The plug-in's saved sign-in, kept and saved with the channel.
        /// </summary>
        public string AuthToken { get; set; }
    }
}

namespace PhonebookServer.NamedPipes.InterProcessComm
{
    /// <summary>
    /// A channel through which another program sends commands.
    /// </summary>
    public interface IChannelManager
    {
        /// <summary>
        /// Opens the channel and starts serving it in the background.
        /// </summary>
        void Initialize();
    }
}

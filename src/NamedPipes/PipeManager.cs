using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using PhonebookServer.DataAPI.NamedPipesInterface;
using PhonebookServer.Log;
using PhonebookServer.NamedPipes.InterProcessComm;

namespace PhonebookServer.NamedPipes.CommPipe
{
    /// <summary>
    /// Serves a named pipe, one client after another. Each message, request or reply, is a
    /// 4-byte little-endian length followed by that many bytes of UTF-8; a request is a CmdList in
    /// XML, and its reply is CmdRelayer.CmdReceive's answer.
    /// </summary>
    public class PipeManager : IChannelManager
    {
        private string pipeName;

        public PipeManager(string pipeName)
        {
            this.pipeName = pipeName;
        }

        public void Initialize()
        {
            Thread listenThread = new Thread(Listen);
            listenThread.IsBackground = true;
            listenThread.Start();
        }

        private void Listen()
        {
            try
            {
                // While one client is served, a second instance of the pipe waits for the next, so
                // that a client never finds the pipe missing between two others.
                NamedPipeServerStream pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 2);
                while (true)
                {
                    pipe.WaitForConnection();
                    NamedPipeServerStream next = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 2);
                    using (pipe)
                    {
                        try
                        {
                            Serve(pipe);
                        }
                        catch (Exception e)
                        {
                            // A failed conversation ends that client only; the pipe goes on listening.
                            Logger.Trace("CmdLog", "Pipe client failed: " + e, LogType.ERROR);
                        }
                    }
                    pipe = next;
                }
            }
            catch (Exception e)
            {
                Logger.Trace("CmdLog", "Pipe " + pipeName + " closed: " + e, LogType.ERROR);
            }
        }

        /// <summary>
        /// Answers the client's requests until it closes its end.
        /// </summary>
        private static void Serve(Stream pipe)
        {
            BinaryReader reader = new BinaryReader(pipe, Encoding.UTF8, true);
            BinaryWriter writer = new BinaryWriter(pipe, Encoding.UTF8, true);
            while (true)
            {
                byte[] length = reader.ReadBytes(4);
                if (length.Length < 4)
                    return;
                string request = Encoding.UTF8.GetString(reader.ReadBytes(BitConverter.ToInt32(length, 0)));
                byte[] reply = Encoding.UTF8.GetBytes(CmdRelayer.CmdReceive(request));
                writer.Write(reply.Length);
                writer.Write(reply);
                writer.Flush();
            }
        }
    }
}

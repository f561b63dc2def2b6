/*
 * Forwards each write straight to the wrapped stream and by default flushes after it, so the bytes
 * reach the client at once. Reading, seeking and length operations all throw
 * NotSupportedException. The four-argument Write lets a caller skip the flush and send several
 * writes together before flushing.
 */
using System;
using System.IO;

namespace PhonebookServer.HttpServer.Server
{
    /// <summary>
    /// A write-only stream that passes what is written straight on to the connection.
    /// </summary>
    internal class ImmediateResponseStream : Stream
    {
        /// <summary>
        /// Protected, so derived streams write to the same connection.
        /// </summary>
        protected Stream outputStream;

        public ImmediateResponseStream(Stream outputStream)
        {
            this.outputStream = outputStream;
        }

        public override bool CanRead => false;

        public override bool CanSeek => false;

        public override bool CanWrite => true;

        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override void Flush()
        {
            outputStream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // The standard Stream.Write always flushes, so code that only sees a Stream has each
            // write sent at once.
            Write(buffer, offset, count, true);
        }

        /// <summary>
        /// Writes the bytes to the connection, and flushes it when flush is set.
        /// </summary>
        public void Write(byte[] buffer, int offset, int count, bool flush)
        {
            outputStream.Write(buffer, offset, count);
            if (flush)
                outputStream.Flush();
        }
    }
}

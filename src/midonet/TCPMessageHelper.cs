using System;
using System.Text;
using System.Net.Sockets;
using System.Threading;

namespace midonet
{
    /// <summary>
    /// Frames messages on a TCP stream as an 8-byte header plus payload. A background thread reads
    /// frames and raises OnTCPMessage, then raises it with -1 on disconnect.
    /// </summary>
    class TCPMessageHelper : IDisposable
    {
        public delegate void TCPMessageHandler(int message, uint timestamp, byte[] data);

        private TcpClient tcpClient;
        private NetworkStream tcpStream;
        public TCPMessageHandler OnTCPMessage;
        private Thread pollingThread;

        private bool disposed = false;

        public TCPMessageHelper(TcpClient ConnectedClient, TCPMessageHandler onMessage)
        {
            this.OnTCPMessage = onMessage;
            this.tcpClient = ConnectedClient;
            this.tcpStream = ConnectedClient.GetStream();
            
            this.pollingThread = new Thread(new ThreadStart(TcpPollingThread));
            this.pollingThread.Start();
        }

        /// <summary>
        /// Read may return fewer bytes than asked for, so keep reading until exactly length bytes
        /// are in.
        /// </summary>
        private byte[] ReadStream(int length)
        {
            byte[] data = new byte[length];
            // A read of 0 bytes would wait for the next frame's data, so an empty payload skips it.
            int i = length == 0 ? 0 : this.tcpStream.Read(data, 0, length);
            while (i != length)
            {
                int read = this.tcpStream.Read(data, i, length - i);
                // Read gives 0 only once the peer has closed, so a frame cut short ends the reader.
                if (read == 0)
                    throw new System.IO.EndOfStreamException();
                i += read;
                Thread.Sleep(0); // Relax-a-bit
            }

            return data;
        }

        private void TcpPollingThread()
        {
            try
            {
                while (this.tcpClient.Connected)
                {
                    // Modified to 8 byes for TimeStamp support
                    if (this.tcpClient.Available < 8)
                    {
                        // Readable with nothing to read: the peer has closed.
                        if (this.tcpClient.Client.Poll(0, SelectMode.SelectRead) && this.tcpClient.Available == 0)
                            break;
                        Thread.Sleep(10);
                        continue;
                    }

                    // 2 Bytes - Length
                    // 2 Bytes - MessageType
                    // 4 Bytes - Timestamp
                    byte[] Header = ReadStream(8);
                    // Fields use the machine byte order of BitConverter, so both peers must share
                    // it. The length is a ushort, which caps a payload at 65535 bytes.
                    int length = BitConverter.ToUInt16(Header, 0);
                    int message = BitConverter.ToUInt16(Header, 2);
                    uint timestamp = BitConverter.ToUInt32(Header, 4);

                    // Slack-it until we download the full packet, or until the socket turns
                    // readable: ReadStream then waits for the rest and sees the peer's close.
                    while (this.tcpClient.Available < length && !this.tcpClient.Client.Poll(0, SelectMode.SelectRead))
                        Thread.Sleep(1);

                    // Length may be 0, as for GAPRESET, which gives an empty array rather than
                    // null.
                    byte[] data = ReadStream(length);

                    if (this.OnTCPMessage != null)
                        this.OnTCPMessage(message, timestamp, data);
                }
            }
            catch { }

            // Reached once however the loop ends, including on exceptions, so the owner always
            // learns of the close.
            if (this.OnTCPMessage != null)
            {
                this.OnTCPMessage(-1, 0, null);
                this.Dispose();
            }
        }

        public void Write(ushort msg, uint timestamp, byte[] data)
        {
            if (disposed)
                return;

            if (data == null)
                data = new byte[0];

            // 2 Bytes - Length
            // 2 Bytes - MessageType
            // 4 Bytes - Timestamp
            // N Bytes - Packet
            byte[] packet = new byte[data.Length + 8];
            
            // The payload must stay under 65536 bytes, because its length is written as a ushort.
            Array.Copy(BitConverter.GetBytes((ushort)data.Length), 0, packet, 0, 2);
            Array.Copy(BitConverter.GetBytes(msg), 0, packet, 2, 2);
            Array.Copy(BitConverter.GetBytes(timestamp), 0, packet, 4, 4);
            Array.Copy(data, 0, packet, 8, data.Length);

            if (this.tcpClient.Connected)
            {
                try
                {
                    // MIDI, audio and UI threads all write here. The lock keeps each frame
                    // contiguous on the stream.
                    lock (this.tcpStream)
                    {
                        this.tcpStream.Write(packet, 0, packet.Length);
                    }
                }
                catch { }
            }
        }

        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;

            try
            {
                // Closing the stream ends the reader loop through Connected or an exception.
                this.tcpStream.Close();
                this.tcpClient.Close();
            }
            catch { }
        }
    }
}

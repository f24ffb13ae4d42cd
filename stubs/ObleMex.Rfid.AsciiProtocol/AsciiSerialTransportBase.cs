// Stands in for the line framing shared by the serial transports of the ObleMex RFID reader SDK.
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace ObleMex.Rfid.AsciiProtocol
{
    /// <summary>
    /// Line framing over a byte link: a reading thread splits what arrives into lines and raises
    /// <see cref="LineReceived"/>; a read failure or end of data while connected is a lost connection.
    /// </summary>
    public abstract class AsciiSerialTransportBase : IAwareAsciiSerialTransport
    {
        private readonly object _writeLock = new object();
        private Thread _reader;
        private volatile bool _connected;

        public event EventHandler<AsciiLineEventArgs> LineReceived;

        public event EventHandler ConnectionLost;

        public bool IsConnected => _connected;

        public void WriteLine(string line)
        {
            if (!_connected)
                throw new InvalidOperationException("The reader is not connected.");
            var bytes = Encoding.ASCII.GetBytes(line + "\r\n");
            lock (_writeLock)
            {
                WriteBytes(bytes);
            }
        }

        public void Disconnect()
        {
            if (!_connected)
                return;
            _connected = false;
            CloseLink();
        }

        /// <summary>
        /// Starts reading; called once the link is open.
        /// </summary>
        protected void Start(string name)
        {
            _connected = true;
            _reader = new Thread(ReadLoop) { IsBackground = true, Name = name };
            _reader.Start();
        }

        /// <summary>
        /// Reads some bytes into the buffer; returns how many, or 0 or less at the end of the link.
        /// </summary>
        protected abstract int ReadBytes(byte[] buffer);

        protected abstract void WriteBytes(byte[] bytes);

        protected abstract void CloseLink();

        private void ReadLoop()
        {
            var buffer = new byte[1024];
            var line = new StringBuilder();
            try
            {
                while (_connected)
                {
                    var count = ReadBytes(buffer);
                    if (count <= 0)
                        break;
                    for (var i = 0; i < count; i++)
                    {
                        var c = (char)buffer[i];
                        if (c == '\n')
                        {
                            var text = line.ToString().TrimEnd('\r');
                            line.Clear();
                            if (text.Length > 0)
                                LineReceived?.Invoke(this, new AsciiLineEventArgs(text));
                        }
                        else
                        {
                            line.Append(c);
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }

            if (_connected)
            {
                _connected = false;
                CloseLink();
                ConnectionLost?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}

// Stands in for the serial transport interfaces of the ObleMex RFID reader SDK (ObleMex.Rfid.AsciiProtocol).
using System;

namespace ObleMex.Rfid.AsciiProtocol
{
    public class AsciiLineEventArgs : EventArgs
    {
        public AsciiLineEventArgs(string line)
        {
            Line = line;
        }

        public string Line { get; }
    }

    /// <summary>
    /// A serial link to a reader that carries the ASCII protocol: command lines go out, response
    /// lines come in, each ended by CR LF.
    /// </summary>
    public interface IAsciiSerialTransport
    {
        bool IsConnected { get; }

        /// <summary>
        /// Raised, on the transport's reading thread, for each line the reader sends.
        /// </summary>
        event EventHandler<AsciiLineEventArgs> LineReceived;

        void WriteLine(string line);

        void Disconnect();
    }

    /// <summary>
    /// A transport that notices when its link drops.
    /// </summary>
    public interface IAwareAsciiSerialTransport : IAsciiSerialTransport
    {
        event EventHandler ConnectionLost;
    }
}

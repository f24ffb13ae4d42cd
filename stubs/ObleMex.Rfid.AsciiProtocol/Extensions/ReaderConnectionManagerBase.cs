// Stands in for the reader connection types of the ObleMex RFID reader SDK (ObleMex.Rfid.AsciiProtocol.Extensions).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObleMex.Rfid.AsciiProtocol.Extensions
{
    /// <summary>
    /// A reader the user can connect to, as listed to the user.
    /// </summary>
    public interface INamedReader
    {
        string DisplayName { get; }

        string DisplayInfoLine { get; }
    }

    public class NamedReader : INamedReader
    {
        public string DisplayName { get; protected set; }

        public string DisplayInfoLine { get; protected set; }

        public override string ToString() => DisplayName;
    }

    public interface IReaderConnectionManager
    {
        bool IsConnected { get; }

        INamedReader ConnectedReader { get; }

        IAsciiSerialTransport ConnectionTransport { get; }

        Task<IEnumerable<INamedReader>> ListAvailableReadersAsync();

        Task ConnectAsync(INamedReader target);

        void Disconnect();

        void AddNewReader();

        void ShowSettings();
    }

    /// <summary>
    /// Keeps the one connection to a reader. A platform lists the readers and opens the transport
    /// to one; connecting to another reader first drops the current one.
    /// </summary>
    public abstract class ReaderConnectionManagerBase : IReaderConnectionManager
    {
        private readonly object _lock = new object();

        public bool IsConnected => ConnectionTransport?.IsConnected == true;

        public INamedReader ConnectedReader { get; private set; }

        public IAsciiSerialTransport ConnectionTransport { get; private set; }

        public abstract void AddNewReader();

        public abstract Task<IEnumerable<INamedReader>> ListAvailableReadersAsync();

        public abstract void ShowSettings();

        public async Task ConnectAsync(INamedReader target)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));
            Disconnect();

            var transport = await PerformConnectAsync(target);
            if (transport == null || !transport.IsConnected)
                throw new InvalidOperationException($"Unable to connect to {target.DisplayName}.");

            lock (_lock)
            {
                ConnectionTransport = transport;
                ConnectedReader = target;
            }
        }

        public void Disconnect()
        {
            IAsciiSerialTransport transport;
            lock (_lock)
            {
                transport = ConnectionTransport;
                ConnectionTransport = null;
                ConnectedReader = null;
            }
            transport?.Disconnect();
        }

        protected abstract Task<IAsciiSerialTransport> PerformConnectAsync(INamedReader target);
    }
}

// Stands in for ObleMex.Rfid.AsciiProtocol.AsciiCommander and LibraryConfiguration of the ObleMex RFID reader SDK.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObleMex.Rfid.AsciiProtocol
{
    /// <summary>
    /// Settings of the reader family the library drives.
    /// </summary>
    public class LibraryConfiguration
    {
        public static LibraryConfiguration Current { get; } = new LibraryConfiguration();

        /// <summary>
        /// Highest output power of the readers, in dBm.
        /// </summary>
        public int MaximumOutputPower { get; set; } = 29;

        /// <summary>
        /// Lowest output power of the readers, in dBm.
        /// </summary>
        public int MinimumOutputPower { get; set; } = 10;
    }

    /// <summary>
    /// Sends commands to a reader over <see cref="Transport"/> and hands each line the reader sends
    /// to the responders of <see cref="ResponderChain"/>, in order, until one takes it.
    /// </summary>
    public class AsciiCommander
    {
        private static readonly TimeSpan SynchronousTimeout = TimeSpan.FromSeconds(10);

        private readonly object _lock = new object();
        private readonly List<IAsciiCommandResponder> _responders = new List<IAsciiCommandResponder>();
        private SynchronousResponder _synchronousResponder;
        private IAsciiSerialTransport _transport;

        public IAsciiSerialTransport Transport
        {
            get { return _transport; }
            set
            {
                lock (_lock)
                {
                    if (_transport != null)
                        _transport.LineReceived -= OnLineReceived;
                    _transport = value;
                    if (_transport != null)
                        _transport.LineReceived += OnLineReceived;
                }
            }
        }

        public IEnumerable<IAsciiCommandResponder> ResponderChain
        {
            get
            {
                lock (_lock)
                {
                    return _responders.ToList();
                }
            }
        }

        public void AddResponder(IAsciiCommandResponder responder)
        {
            if (responder == null)
                throw new ArgumentNullException(nameof(responder));
            lock (_lock)
            {
                _responders.Add(responder);
            }
        }

        /// <summary>
        /// Puts the responder that <see cref="Execute"/> needs first in the chain.
        /// </summary>
        public void AddSynchronousResponder()
        {
            lock (_lock)
            {
                if (_synchronousResponder == null)
                {
                    _synchronousResponder = new SynchronousResponder();
                    _responders.Insert(0, _synchronousResponder);
                }
            }
        }

        /// <summary>
        /// Sends the command and waits until its response has ended (or the reader stays silent
        /// too long); the response is the command responder's last response.
        /// </summary>
        public void Execute(IAsciiCommand command)
        {
            if (command == null)
                throw new ArgumentNullException(nameof(command));
            var transport = RequireTransport();
            var synchronous = _synchronousResponder ?? throw new InvalidOperationException("Synchronous commands need the synchronous responder: call AddSynchronousResponder first.");
            var responder = command.Responder as AsciiCommandResponder
                ?? throw new ArgumentException("The command's responder cannot be waited on.", nameof(command));

            responder.ClearLastResponse();
            responder.ExpectResponse();
            synchronous.Begin(responder);
            try
            {
                transport.WriteLine(command.CommandLine);
                responder.WaitForResponse(SynchronousTimeout);
            }
            finally
            {
                synchronous.End();
            }
        }

        /// <summary>
        /// Sends the command without waiting; the response comes later to the given responder.
        /// </summary>
        public void ExecuteCommand(IAsciiCommand command, IAsciiCommandResponder responder)
        {
            if (command == null)
                throw new ArgumentNullException(nameof(command));
            if (responder == null)
                throw new ArgumentNullException(nameof(responder));
            var transport = RequireTransport();
            lock (_lock)
            {
                if (!_responders.Contains(responder))
                    _responders.Add(responder);
            }
            transport.WriteLine(command.CommandLine);
        }

        private IAsciiSerialTransport RequireTransport()
        {
            var transport = _transport;
            if (transport == null || !transport.IsConnected)
                throw new InvalidOperationException("The commander is not connected to a reader.");
            return transport;
        }

        private void OnLineReceived(object sender, AsciiLineEventArgs e)
        {
            foreach (var responder in ResponderChain)
            {
                if (responder.ProcessReceivedLine(e.Line))
                    return;
            }
        }

        /// <summary>
        /// While a synchronous command runs, its response goes to that command's responder.
        /// </summary>
        private sealed class SynchronousResponder : IAsciiCommandResponder
        {
            private volatile AsciiCommandResponder _current;

            public void Begin(AsciiCommandResponder responder) => _current = responder;

            public void End() => _current = null;

            public bool ProcessReceivedLine(string line) => _current?.ProcessReceivedLine(line) ?? false;

            public void ClearLastResponse() => _current?.ClearLastResponse();
        }
    }
}

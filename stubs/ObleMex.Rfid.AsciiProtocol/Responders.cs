// Stands in for the command, response and responder types of the ObleMex RFID reader SDK (ObleMex.Rfid.AsciiProtocol).
using System;
using System.Collections.Generic;
using System.Threading;

namespace ObleMex.Rfid.AsciiProtocol
{
    /// <summary>
    /// A command the reader understands: its identifier (".iv") and the line sent for it.
    /// </summary>
    public interface IAsciiCommand
    {
        string CommandName { get; }

        string CommandLine { get; }

        IAsciiCommandResponder Responder { get; }
    }

    /// <summary>
    /// One response of the reader: the command echo line ("CS: ..."), its data lines, and how it
    /// ended ("OK:", or "ER: code").
    /// </summary>
    public class AsciiResponse
    {
        internal AsciiResponse(string commandLine)
        {
            CommandLine = commandLine;
        }

        public string CommandLine { get; }

        public IList<string> Lines { get; } = new List<string>();

        public bool IsComplete { get; internal set; }

        public bool IsSuccessful { get; internal set; }

        public string ErrorCode { get; internal set; }
    }

    /// <summary>
    /// Takes the reader's lines one at a time; returns true for a line it consumed.
    /// </summary>
    public interface IAsciiCommandResponder
    {
        bool ProcessReceivedLine(string line);

        void ClearLastResponse();
    }

    /// <summary>
    /// Gathers the response of one kind of command: it starts at the command's echo line and ends at
    /// "OK:" or "ER:". Data lines in between go to the command to read.
    /// </summary>
    public class AsciiCommandResponder : IAsciiCommandResponder
    {
        private readonly string _commandName;
        private readonly Action<string, string> _dataLine;
        private readonly Action<AsciiResponse> _completed;
        private readonly ManualResetEventSlim _done = new ManualResetEventSlim(true);
        private AsciiResponse _current;

        public AsciiCommandResponder(string commandName, Action<string, string> dataLine, Action<AsciiResponse> completed)
        {
            _commandName = commandName;
            _dataLine = dataLine;
            _completed = completed;
        }

        public AsciiResponse LastResponse { get; private set; }

        public bool ProcessReceivedLine(string line)
        {
            SplitLine(line, out var header, out var value);
            if (_current == null)
            {
                if (header != "CS" || !IsEchoOf(value))
                    return false;
                _current = new AsciiResponse(value);
                _done.Reset();
                return true;
            }

            _current.Lines.Add(line);
            if (header == "OK" || header == "ER")
            {
                var response = _current;
                _current = null;
                response.IsComplete = true;
                response.IsSuccessful = header == "OK";
                response.ErrorCode = header == "ER" ? value : null;
                LastResponse = response;
                _completed?.Invoke(response);
                _done.Set();
                return true;
            }

            _dataLine?.Invoke(header, value);
            return true;
        }

        public void ClearLastResponse()
        {
            LastResponse = null;
        }

        /// <summary>
        /// Waits for the response in progress, if any, to end.
        /// </summary>
        internal bool WaitForResponse(TimeSpan timeout) => _done.Wait(timeout);

        internal void ExpectResponse()
        {
            _done.Reset();
        }

        internal bool IsEchoOf(string commandLine)
        {
            if (string.IsNullOrEmpty(commandLine))
                return false;
            var name = commandLine.Split(' ')[0];
            return string.Equals(name, _commandName, StringComparison.OrdinalIgnoreCase);
        }

        internal static void SplitLine(string line, out string header, out string value)
        {
            var colon = line.IndexOf(':');
            if (colon < 0)
            {
                header = string.Empty;
                value = line.Trim();
                return;
            }
            header = line.Substring(0, colon).Trim().ToUpperInvariant();
            value = line.Substring(colon + 1).Trim();
        }
    }
}

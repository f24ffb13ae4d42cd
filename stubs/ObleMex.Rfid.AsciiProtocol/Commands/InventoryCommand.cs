// Stands in for ObleMex.Rfid.AsciiProtocol.Commands.InventoryCommand and TransponderDataEventArgs of the ObleMex RFID reader SDK.
using System;
using System.Collections.Generic;
using System.Globalization;
using ObleMex.Rfid.AsciiProtocol.Parameters;

namespace ObleMex.Rfid.AsciiProtocol.Commands
{
    /// <summary>
    /// A transponder seen by an inventory: its EPC (hex) and, when asked for, its signal strength.
    /// </summary>
    public class TransponderData
    {
        public TransponderData(string epc)
        {
            Epc = epc;
        }

        public string Epc { get; }

        public int? Rssi { get; internal set; }
    }

    public class TransponderDataEventArgs : EventArgs
    {
        public TransponderDataEventArgs(TransponderData transponder, bool moreAvailable)
        {
            Transponder = transponder;
            MoreAvailable = moreAvailable;
        }

        public TransponderData Transponder { get; }

        /// <summary>
        /// True for every transponder of a response but the last.
        /// </summary>
        public bool MoreAvailable { get; }
    }

    /// <summary>
    /// The inventory command (".iv"): finds the transponders in the reader's field. Its settings
    /// stay with the reader, so a later trigger pull inventories the same way; the reader reports
    /// each inventory, asked for or triggered, as a response of this command. Each transponder is
    /// raised through <see cref="TransponderReceived"/> when the response ends.
    /// Lines: "EP: epc" for a transponder, "RI: rssi" after it when asked for.
    /// </summary>
    public class InventoryCommand : IAsciiCommand
    {
        private readonly List<TransponderData> _found = new List<TransponderData>();

        public InventoryCommand()
        {
            Responder = new AsciiCommandResponder(CommandName, OnDataLine, OnCompleted);
        }

        public event EventHandler<TransponderDataEventArgs> TransponderReceived;

        public string CommandName => ".iv";

        public IAsciiCommandResponder Responder { get; }

        /// <summary>
        /// Puts every inventory setting back to the reader's default before applying these.
        /// </summary>
        public bool ResetParameters { get; set; }

        /// <summary>
        /// Applies the settings without running an inventory.
        /// </summary>
        public bool TakeNoAction { get; set; }

        public TriState IncludeTransponderRssi { get; set; }

        /// <summary>
        /// Output power in dBm; 0 leaves the reader's power as it is.
        /// </summary>
        public int OutputPower { get; set; }

        public string CommandLine
        {
            get
            {
                var line = CommandName;
                if (ResetParameters)
                    line += " -x";
                if (OutputPower > 0)
                    line += " -o " + OutputPower.ToString(CultureInfo.InvariantCulture);
                line += IncludeTransponderRssi.ToArgument("-r");
                if (TakeNoAction)
                    line += " -n";
                return line;
            }
        }

        private void OnDataLine(string header, string value)
        {
            switch (header)
            {
                case "EP":
                    _found.Add(new TransponderData(value));
                    break;
                case "RI":
                    if (_found.Count > 0 && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var rssi))
                        _found[_found.Count - 1].Rssi = rssi;
                    break;
            }
        }

        private void OnCompleted(AsciiResponse response)
        {
            var found = _found.ToArray();
            _found.Clear();
            for (var i = 0; i < found.Length; i++)
                TransponderReceived?.Invoke(this, new TransponderDataEventArgs(found[i], i < found.Length - 1));
        }
    }
}

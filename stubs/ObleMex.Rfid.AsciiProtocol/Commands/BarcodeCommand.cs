// Stands in for ObleMex.Rfid.AsciiProtocol.Commands.BarcodeCommand and BarcodeEventArgs of the ObleMex RFID reader SDK.
using System;
using System.Globalization;
using ObleMex.Rfid.AsciiProtocol.Parameters;

namespace ObleMex.Rfid.AsciiProtocol.Commands
{
    public class BarcodeEventArgs : EventArgs
    {
        public BarcodeEventArgs(string barcode)
        {
            Barcode = barcode;
        }

        public string Barcode { get; }
    }

    /// <summary>
    /// The barcode command (".bc"): the reader's imager scans for up to <see cref="ScanTime"/>
    /// seconds and reports the barcode read ("BC: data"), or ends with an error when it saw none.
    /// A barcode the reader reports on a trigger pull comes as a response of this command too.
    /// </summary>
    public class BarcodeCommand : IAsciiCommand
    {
        private string _barcode;

        public BarcodeCommand()
        {
            Responder = new AsciiCommandResponder(CommandName, OnDataLine, OnCompleted);
        }

        public event EventHandler<BarcodeEventArgs> BarcodeReceived;

        public string CommandName => ".bc";

        public IAsciiCommandResponder Responder { get; }

        /// <summary>
        /// Seconds the imager scans; 0 leaves the reader's setting.
        /// </summary>
        public int ScanTime { get; set; }

        /// <summary>
        /// Whether the reader beeps and vibrates on a read.
        /// </summary>
        public TriState UseAlert { get; set; }

        public string CommandLine
        {
            get
            {
                var line = CommandName;
                if (ScanTime > 0)
                    line += " -t " + ScanTime.ToString(CultureInfo.InvariantCulture);
                line += UseAlert.ToArgument("-al");
                return line;
            }
        }

        private void OnDataLine(string header, string value)
        {
            if (header == "BC")
                _barcode = value;
        }

        private void OnCompleted(AsciiResponse response)
        {
            var barcode = _barcode;
            _barcode = null;
            if (response.IsSuccessful && barcode != null)
                BarcodeReceived?.Invoke(this, new BarcodeEventArgs(barcode));
        }
    }
}

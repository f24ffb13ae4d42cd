// Stands in for ZXing.Mobile.MobileBarcodeScanningOptions of the ZXing.Net.Mobile package.
using System.Collections.Generic;
using ZXing.Common;

namespace ZXing.Mobile
{
    /// <summary>
    /// What the scanner looks for in each camera frame.
    /// </summary>
    public class MobileBarcodeScanningOptions
    {
        public MobileBarcodeScanningOptions()
        {
            PossibleFormats = new List<BarcodeFormat>();
        }

        /// <summary>
        /// The formats to decode; empty means every format ZXing knows.
        /// </summary>
        public List<BarcodeFormat> PossibleFormats { get; set; }

        public static MobileBarcodeScanningOptions Default => new MobileBarcodeScanningOptions();

        /// <summary>
        /// The ZXing reader these options describe, used on every frame.
        /// </summary>
        public BarcodeReaderGeneric BuildBarcodeReader()
        {
            var reader = new BarcodeReaderGeneric
            {
                AutoRotate = true,
                Options = new DecodingOptions { TryHarder = true }
            };
            if (PossibleFormats != null && PossibleFormats.Count > 0)
                reader.Options.PossibleFormats = new List<BarcodeFormat>(PossibleFormats);
            return reader;
        }
    }
}

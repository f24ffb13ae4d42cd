/*
 * Reader contract close to ITagReader but without the model, image, barcode-type or RFID-type
 * strings, and with every operation asynchronous. Here Connect returns no success flag,
 * ReadBarcode returns no string, and Disconnect and SetPowerLevel return Tasks.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.Readers
{
    public interface IReader
    {
        int BatteryLevel { get; }
        int CurrentPower { get; set; }
        string Description { get; }
        bool IsConfigurable { get; }
        bool IsConnected { get; set; }
        bool IsReadyToConfigure { get; set; }
        int MaximumPower { get; set; }
        int MinimumPower { get; set; }
        string Name { get; }
        string SerialNumber { get; }
        ObservableCollection<string> Tags { get; set; }

        Task Connect();
        Task Disconnect();
        Task ReadBarcode();
        Task ReadTag();
        Task SetPowerLevel(int powerLevel);
    }
}

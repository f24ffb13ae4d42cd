/*
 * Reader device contract with identity and type strings, a battery level, and a power range set by
 * MinimumPower, MaximumPower and CurrentPower. It also has connection and configuration flags and
 * a Tags string collection. Connect reports success as a bool and ReadBarcode returns the read
 * string. ReadTag returns no value, and Tags is the only member that holds tag strings.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels
{
    public interface ITagReader
    {
        string BarcodeType { get; }
        int BatteryLevel { get; }
        int CurrentPower { get; set; }
        string Description { get; }
        string Image { get; }
        bool IsConfigurable { get; }
        bool IsConnected { get; set; }
        bool IsReadyToConfigure { get; set; }
        int MaximumPower { get; set; }
        int MinimumPower { get; set; }
        string Model { get; }
        string Name { get; }
        string RFIDType { get; }
        string SerialNumber { get; }
        ObservableCollection<string> Tags { get; set; }

        Task<bool> Connect();
        void Disconnect();
        Task<string> ReadBarcode();
        Task ReadTag();
        void SetPowerLevel(int powerLevel);
    }
}

/*
 * Extends AssetSchedule for import with a due status name and two interval objects, one for the
 * schedule frequency and one for its warning. Each is stored through SetProperty, so setting one
 * goes through the base class's change handling.
 */
using PribeVio.TESSALink.Model.Assets;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Domain.Import.Assets
{
    public class AssetScheduleImport : AssetSchedule
    {
        private string _dueStatusName;

        private AssetScheduleIntervalImport _frequency;
        private AssetScheduleIntervalImport _warning;

        public AssetScheduleImport()
        {
        }

        public string DueStatusName
        {
            get => _dueStatusName;
            set => SetProperty(ref _dueStatusName, value);
        }

        public AssetScheduleIntervalImport ScheduleFrequency
        {
            get => _frequency;
            set => SetProperty(ref _frequency, value);
        }

        public AssetScheduleIntervalImport ScheduleWarning
        {
            get => _warning;
            set => SetProperty(ref _warning, value);
        }
    }
}

/*
 * Declares a synchronization view model with a settable async command, a running flag, export and
 * synchronize operations.
 */
using PribeVio.Ignite.ViewModels;
using System;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.Settings
{
    public interface ISynchronizeViewModel
    {
        /// <summary>
        /// Subscribers receive a single bool when synchronization completes.
        /// </summary>
        event Action<bool> SyncCompleted;

        bool IsRunning { get; }

        RelayCommandAsync SynchronizeCommand { get; set; }

        Task<string> Export();
        Task ExportInteractive();
        void Load();
        Task Synchronize();
        Task SynchronizeMetadata();
    }
}

/*
 * Main window contract: a settable CurrentViewModel of the Ignite ViewModel type, a read-only
 * concrete MainContentsViewModel and a LogoutRequested event.
 */
using System;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.ViewModels.MainContents;

namespace PribeVio.TESSALink.ViewModels
{
    public interface IMainWindowViewModel
    {
        event Action LogoutRequested;

        ViewModel CurrentViewModel { get; set; }
        MainContentsViewModel MainContentsViewModel { get; }
    }
}

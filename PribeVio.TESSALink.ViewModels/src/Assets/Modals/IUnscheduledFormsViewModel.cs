/*
 * Settable Templates collection; the TemplateSelected event passes back the chosen Template
 * object.
 */
using System;
using System.Collections.ObjectModel;

namespace PribeVio.TESSALink.ViewModels.Assets.Modals
{
    public interface IUnscheduledFormsViewModel
    {
        event Action<Template> TemplateSelected;

        ObservableCollection<Template> Templates { get; set; }
    }
}

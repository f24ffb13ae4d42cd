/*
 * Load, plus two events: OnReportTemplateSelected carrying a ReportTemplate, and OnCancelAction
 * with no payload.
 */
using System;
using PribeVio.TESSALink.Model.Themes;

namespace PribeVio.TESSALink.ViewModels.Forms
{
    public interface IReportTemplateListViewModel
    {
        event Action<ReportTemplate> OnReportTemplateSelected;
        event Action OnCancelAction;

        void Load();
    }
}

/*
 * Lookup view model for workflow templates that uses the id/name/value lookup base unchanged.
 */
using PribeVio.Ignite.Mobile;
using PribeVio.TESSALink.Model.WorkflowTemplates;
using PribeVio.Ignite.ViewModels;

namespace PribeVio.TESSALink.Mobile.Popups
{
	public class WorkflowTemplateViewModel : IdNameValueObjectLookupViewModel<WorkflowTemplate>
	{
	}
}

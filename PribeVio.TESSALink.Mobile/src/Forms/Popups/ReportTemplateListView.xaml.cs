/*
 * Loads the page's ReportTemplateListViewModel each time the page appears. BindingContext must
 * already be that type, otherwise the cast throws.
 */
using PribeVio.TESSALink.ViewModels.Forms;

namespace PribeVio.TESSALink.Mobile.Forms.Popups
{
    public partial class ReportTemplateListView : Xamarin.Forms.ContentPage
    {
        public ReportTemplateListView()
        {
            InitializeComponent();

            this.Appearing += ReportTemplateListView_Appearing;
        }

        private void ReportTemplateListView_Appearing(object sender, System.EventArgs e)
        {
            ((ReportTemplateListViewModel)BindingContext).Load();
        }
    }
}

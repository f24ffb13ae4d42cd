using System;
using PribeVio.TESSALink.ViewModels.Import;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Import
{
    /// <summary>
    /// Classic import page: pick what to import, verify a file against it, then import the rows
    /// that passed.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImportView : ContentPage
    {
        public ImportView()
        {
            InitializeComponent();

            Appearing += ImportView_Appearing;
        }

        private void ImportView_Appearing(object sender, EventArgs e)
        {
            ((ImportViewModel)BindingContext).Load();
        }
    }
}

/*
 * Code-behind for a page that, every time it appears, casts its binding context to
 * IdentitySelectorViewModel and calls Load on it.
 */
using System;

using PribeVio.TESSALink.Mobile.Behaviors;
using PribeVio.TESSALink.Mobile.Converters;
using PribeVio.TESSALink.ViewModels.Settings;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Login
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class IdentitySelectorView : ContentPage
	{

		#region INITIALIZATION

		public IdentitySelectorView()
		{
			InitializeComponent();

			Appearing += IdentitySelectorView_Appearing;
		}

		#endregion

		#region EVENTS

        /// <summary>
        /// Runs on each appearance, not only the first; BindingContext must already be an
        /// IdentitySelectorViewModel, or the cast or the call throws.
        /// </summary>
        private void IdentitySelectorView_Appearing(object sender, EventArgs e)
        {
            ((IdentitySelectorViewModel)BindingContext).Load();
        }

        #endregion

    }
}

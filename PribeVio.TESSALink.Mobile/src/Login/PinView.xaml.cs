/*
 * Numeric keypad for PIN entry. Each digit button's handler passes its digit to AddNumberToPin,
 * which appends it to the text of ttbPin, and Delete_Clicked removes the last character. The
 * entered PIN exists only in ttbPin.Text, and nothing here limits its length or submits it.
 */
using PribeVio.TESSALink.Mobile.Login;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinView : ContentPage
    {
        public PinView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// There are ten handlers, one per digit button, and each passes its own fixed digit from 0
        /// to 9.
        /// </summary>
        private void NumberOne_Clicked(object sender, EventArgs e)
        {
            AddNumberToPin(1);
        }

        private void NumberTwo_Clicked(object sender, EventArgs e)
        {
            AddNumberToPin(2);
        }

        private void NumberThree_Clicked(object sender, EventArgs e)
        {
            AddNumberToPin(3);
        }

        private void NumberFour_Clicked(object sender, EventArgs e)
        {
            AddNumberToPin(4);
        }

        private void NumberFive_Clicked(object sender, EventArgs e)
        {
            AddNumberToPin(5);
        }

        private void NumberSix_Clicked(object sender, EventArgs e)
        {
            AddNumberToPin(6);
        }

        private void NumberSeven_Clicked(object sender, EventArgs e)
        {
            AddNumberToPin(7);
        }

        private void NumberEight_Clicked(object sender, EventArgs e)
        {
            AddNumberToPin(8);
        }

        private void NumberNine_Clicked(object sender, EventArgs e)
        {
            AddNumberToPin(9);
        }

        private void NumberZero_Clicked(object sender, EventArgs e)
        {
            AddNumberToPin(0);
        }

        private void Delete_Clicked(object sender, EventArgs e)
        {
            // Null or empty text is skipped, so Substring is never called with a negative length.
            if (!string.IsNullOrEmpty(ttbPin.Text) && ttbPin.Text.Length > 0)
            {
                // For example, "123" becomes "12".
                ttbPin.Text = ttbPin.Text.Substring(0, ttbPin.Text.Length - 1);// remove the last character
            }
        }

        /// <summary>
        /// Appending a null string yields just the digit, so with null text a press of 7 gives "7".
        /// Each digit from 0 to 9 adds one character, so one delete removes one digit.
        /// </summary>
        private void AddNumberToPin(int number)
        {
            ttbPin.Text = ttbPin.Text + number.ToString();
        }
    }
}

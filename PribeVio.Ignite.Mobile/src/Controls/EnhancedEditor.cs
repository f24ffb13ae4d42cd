/*
 * Subclasses the Xamarin.Forms Editor control and adds no members of its own.
 */
using Xamarin.Forms;

namespace PribeVio.Ignite.Mobile.Controls
{
    public class EnhancedEditor : Editor
    {
        public EnhancedEditor()
        {
        }
    }
}

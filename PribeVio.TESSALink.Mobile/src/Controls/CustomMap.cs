using System;
using Xamarin.Forms.Maps;

namespace PribeVio.TESSALink.Mobile.Controls
{
    /// <summary>
    /// Custom control for Map
    /// </summary>
    /// <seealso cref="Xamarin.Forms.Maps.Map" />
    public class CustomMap : Map
    {
        #region Delegates

        /// <summary>
        /// Gets or sets the native center map camera on pins.
        /// </summary>
        /// <value>
        /// The native center map camera on pins.
        /// </value>
        public Action NativeCenterMapCameraOnPins { get; set; }

        /// <summary>
        /// Centers the map camera on pins.
        /// </summary>
        public void CenterMapCameraOnPins()
        {
            // Nothing happens until a platform renderer assigns NativeCenterMapCameraOnPins;
            // calling this before then is allowed.
            NativeCenterMapCameraOnPins?.Invoke();
        }

        #endregion
    }
}

/*
 * Holds the MobileAppOptions configuration section, which Initialize binds for IOptions and also
 * reads directly to name the work directory.
 */
using Microsoft.Extensions.Options;
using System;

namespace PribeVio.TESSALink.Bootstrap.Mobile
{
    public class MobileAppOptions
    {
        public string AppCenterId { get; set; }
        public string DefaultNewAssetTagId { get; set; }
        /// <summary>
        /// Appended to "TESSALink_" to form the work directory name, so changing it points the app
        /// at a different local folder.
        /// </summary>
        public string Environment { get; set; }
        public string SpeedTestFileUrl { get; set; }
        public string VisualInspectionFormTemplateId { get; set; }
    }
}

using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Forms;

namespace PribeVio.TESSALink.Model.Jobs
{
    /// <summary>
    /// A snapshot of a completed form, stored on each asset it was applied to.
    /// </summary>
    public class MyJobTaskFormResult : ValueObject
    {
        #region Private Fields

        private DateTime? _completedDate;
        private string _performedBy;
        private FormStatus _status;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// The parameterless constructor is needed for JSON deserialization.
        /// </summary>
        public MyJobTaskFormResult() { }

        /// <summary>
        /// Creates a result based off passed in form
        /// </summary>
        /// <param name="form">Form to base result off of</param>
        public MyJobTaskFormResult(IForm form)
        {
            // Throws if the form has no CompletedDate, so it may only be built from a completed
            // form.
            CompletedDate = form.CompletedDate.Value;
            PerformedBy = form.PerformedBy;
            Status = form.Status;
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Gets or sets the date this form was performed
        /// </summary>
        [JsonProperty("completedDate")]
        public DateTime? CompletedDate
        {
            get { return _completedDate; }
            set { SetProperty(ref _completedDate, value); }
        }

        /// <summary>
        /// Gets or sets the user that performed the form
        /// </summary>
        [JsonProperty("performedBy")]
        public string PerformedBy
        {
            get { return _performedBy; }
            set { SetProperty(ref _performedBy, value); }
        }

        /// <summary>
        /// Gets or sets the status of the form
        /// </summary>
        [JsonProperty("status")]
        public FormStatus Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }

        #endregion Public Properties
    }
}

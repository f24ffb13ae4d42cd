/*
 * Holds the magnetic particle inspection record as a value object: three nullable calibration
 * dates, a comment, one picture and a nullable status, each set through SetProperty.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Forms;
using Newtonsoft.Json;
using System;

namespace PribeVio.TESSALink.Model.Pallets
{
    /// <summary>
    /// The magnetic particle inspection of a pallet item with the calibration dates of the
    /// equipment used. Status is null until the inspection is reached.
    /// </summary>
    public class MagneticParticleForm : ValueObject
    {
        /// <summary>
        /// All three calibration dates are nullable, so a date that was not entered stays null
        /// instead of taking DateTime.MinValue.
        /// </summary>
        private DateTime? _annualGaugeCALDate;

        [JsonProperty("annualGaugeCALDate")]
        public DateTime? AnnualGaugeCALDate
        {
            get { return _annualGaugeCALDate; }
            set { SetProperty(ref _annualGaugeCALDate, value); }
        }

        private DateTime? _blackLightCalDate;

        [JsonProperty("blackLightCalDate")]
        public DateTime? BlackLightCalDate
        {
            get { return _blackLightCalDate; }
            set { SetProperty(ref _blackLightCalDate, value); }
        }

        private string _comments;

        [JsonProperty("comments")]
        public string Comments
        {
            get { return _comments; }
            set { SetProperty(ref _comments, value); }
        }

        private Attachment _picture;

        [JsonProperty("picture")]
        public Attachment Picture
        {
            get { return _picture; }
            set { SetProperty(ref _picture, value); }
        }

        /// <summary>
        /// GaugeCALDate and AnnualGaugeCALDate are two separate values. The JSON keys keep the
        /// upper-case CAL while blackLightCalDate spells it Cal, and serialized data must use these
        /// exact spellings.
        /// </summary>
        private DateTime? _gaugeCALDate;

        [JsonProperty("gaugeCALDate")]
        public DateTime? GaugeCALDate
        {
            get { return _gaugeCALDate; }
            set { SetProperty(ref _gaugeCALDate, value); }
        }

        private FormStatus? _status;

        [JsonProperty("status")]
        public FormStatus? Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }
    }
}

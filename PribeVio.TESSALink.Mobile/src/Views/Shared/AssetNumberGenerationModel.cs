using PribeVio.Ignite;

namespace PribeVio.TESSALink.Mobile.Views.Shared
{
    /// <summary>
    /// Holds data related to generating Asset Numbers
    /// </summary>
    public class AssetNumberGenerationModel : ValueObject
    {
        private string _prefix;
        private string _startAt;
        private string _suffix;

        public string Prefix
        {
            get => _prefix;
            set => SetProperty(ref _prefix, value);
        }

        public string StartAt
        {
            get => _startAt;
            set => SetProperty(ref _startAt, value);
        }

        public string Suffix
        {
            get => _suffix;
            set => SetProperty(ref _suffix, value);
        }

        /// <summary>
        /// Generates an Asset Number
        /// </summary>
        /// <param name="position">passed number will add to asset number</param>
        public string Generate(int position = 0)
        {
            var generatedNumber = string.Empty;
            // The padding width is the typed length of StartAt, so leading zeros survive: "007"
            // with position 5 gives "012", while "7" gives "12".
            var startAtStringLength = string.IsNullOrEmpty(StartAt) ? 0 : StartAt.Length;
            // When StartAt is empty or not an int, no number is produced and only Prefix and
            // Suffix are returned.
            if (!string.IsNullOrEmpty(StartAt) && int.TryParse(StartAt, out var startAtNumber))
            {
                generatedNumber = (startAtNumber + position).ToString();

                //verifying generated start with zero or not
                if (generatedNumber.Length < startAtStringLength)
                    generatedNumber = generatedNumber.PadLeft(startAtStringLength, '0');
            }

            // A null Prefix or Suffix adds nothing to the result.
            return Prefix + generatedNumber + Suffix;
        }

        /// <summary>
        /// Checks whether Start at position is an integer or not
        /// </summary>
        public bool Validate()
        {
            // Zero and negative values are rejected, so "000" fails even though it parses.
            if (!string.IsNullOrEmpty(StartAt) && int.TryParse(StartAt, out var startAtNumber) &&
                startAtNumber > 0)
            {
                return true;
            }

            return false;
        }

        internal void Clear()
        {
            Prefix = default;
            StartAt = default;
            Suffix = default;
        }
    }
}

/*
 * Provides three string helpers: email validation through MailAddress parsing, lower-casing the
 * first letter of each space-separated word, and changing the case of a file name's extension
 * only.
 */
using System.IO;
using System.Net.Mail;
using System.Text;

namespace PribeVio.Ignite.Extensions
{
    public static class StringExtensions
    {
        private const char emptySpace = ' ';
        public static bool IsValidEmail(this string email)
        {
            try
            {
                var addr = new MailAddress(email);
                // MailAddress also accepts forms such as a display name followed by an address in
                // angle brackets. Comparing Address to the input rejects those forms, so only a
                // bare address passes. Any parse exception, including one for null, yields false.
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }

        public static string ToCamelCaseInvariant(this string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return value;
            }

            var sb = new StringBuilder();
            var isFirst = false;

            // Splitting on single spaces keeps empty words for repeated spaces, and the loop still
            // writes one space per separator. So "Hello  World" becomes "hello  world" with both
            // spaces kept, a leading space stays, and TrimEnd drops trailing spaces.
            var words = value.Split(emptySpace);

            foreach (var word in words)
            {
                // isFirst turns true after the first word, so a space goes before every later
                // word, whether or not that word is empty.
                if (isFirst)
                {
                    sb = sb.Append(emptySpace);
                }
                else
                {
                    isFirst = true;
                }

                if (word.Length == 0)
                {
                    continue;
                }

                sb = sb.Append(word[0].ToString().ToLowerInvariant());
                sb = sb.Append(word[1..]);
            }

            return sb.ToString().TrimEnd();
        }

        public static string ToLowerExtension(this string str)
        {
            if (!Path.HasExtension(str))
                return str;
            // Only the extension's case changes: "Report.PDF" becomes "Report.pdf". A name without
            // an extension comes back unchanged.
            return Path.ChangeExtension(str, Path.GetExtension(str).ToLower());
        }

        public static string ToUpperExtension(this string str)
        {
            if (!Path.HasExtension(str))
                return str;
            return Path.ChangeExtension(str, Path.GetExtension(str).ToUpper());
        }
    }
}

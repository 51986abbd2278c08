using System.Text;

namespace Foundation.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// snake_case of the text from <paramref name="offset"/> on: an underscore goes before each
        /// capital that follows a lower-case letter or digit, or that starts a word after an
        /// acronym; e.g. "AppVersion" gives "app_version" and "IPAddress" gives "ip_address".
        /// </summary>
        public static string ToSnakeCase(this string text, int offset)
        {
            var result = new StringBuilder(text.Length + 8);
            for (var i = offset; i < text.Length; i++)
            {
                var c = text[i];
                if (char.IsUpper(c) && i > offset)
                {
                    var previous = text[i - 1];
                    var nextIsLower = i + 1 < text.Length && char.IsLower(text[i + 1]);
                    if (char.IsLower(previous) || char.IsDigit(previous) || (char.IsUpper(previous) && nextIsLower))
                    {
                        result.Append('_');
                    }
                }

                result.Append(char.ToLowerInvariant(c));
            }

            return result.ToString();
        }
    }
}

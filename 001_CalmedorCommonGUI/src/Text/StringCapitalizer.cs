/*
 * Upper-cases the first character of a string, leaving the other characters untouched.
 */
namespace Text
{
    internal abstract class StringCapitalizer
    {
        public static string FirstCharToUpper(object input)
        {
            // Null or empty input comes back unchanged; a non-string argument makes the cast
            // throw.
            if (string.IsNullOrEmpty((string)input))
            {
                return (string)input;
            }
            char[] arr = ((string)input).ToCharArray();
            arr[0] = char.ToUpper(arr[0]);
            return new string(arr);
        }
    }
}

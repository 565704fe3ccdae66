/*
 * Converts backslashes to forward slashes for URLs; null and empty input are returned unchanged.
 */
namespace DocPacker.Utility
{
    public static class StringExtension
    {
        public static string BackSlashToForwardSlash(this string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            return input.Replace('\\', '/');
        }
    }
}

/*
 * Argument guards that throw ArgumentNullException, naming the parameter "argument" when no name
 * or only whitespace is given. NotEmpty throws the same exception type for an empty string as for
 * null, while whitespace-only strings pass.
 */
using System;

namespace DocPacker.Utility
{
    public static class ValidationHelper
    {
        public static void NotNull(object argument, string argumentName = null)
        {
            argumentName = string.IsNullOrWhiteSpace(argumentName) ? "argument" : argumentName;

            if (argument == null)
            {
                throw new ArgumentNullException(argumentName);
            }
        }

        public static void NotEmpty(string argument, string argumentName = null)
        {
            argumentName = string.IsNullOrWhiteSpace(argumentName) ? "argument" : argumentName;

            if (string.IsNullOrEmpty(argument))
            {
                throw new ArgumentNullException(argumentName);
            }
        }
    }
}

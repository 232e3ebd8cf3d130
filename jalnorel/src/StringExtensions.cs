/*
 * Uppercases only the first character; null or empty input is returned unchanged.
 */
using System;

public static class StringExtensions
{
    public static string ToFirstCapitalize(this string input)
    {
        if (string.IsNullOrEmpty(input))
            return input;

        return char.ToUpper(input[0]) + input.Substring(1);
    }
}

/*
 * String extension helpers that wrap Regex.Replace, each with a fixed RegexOptions set so callers
 * pass only the pattern and replacement.
 */
using System;
using System.Text.RegularExpressions;

namespace ShaderlabVSPro.LanguageServices
{
    static class Extensions
    {
        /// <summary>
        /// Multiline makes ^ and $ match at every line break, not only at the string's ends.
        /// </summary>
        public static string RegexReplace(this string input, string pattern, string replacement)
        {
            return Regex.Replace(input, pattern, replacement, RegexOptions.Multiline);
        }
        /// <summary>
        /// Singleline lets . also match a newline, so one match can span several lines.
        /// </summary>
        public static string RegexReplaceSingleLine(this string input,string pattern,string replacement)
        {
            return Regex.Replace(input, pattern, replacement, RegexOptions.Singleline);
        }
        /// <summary>
        /// Adds case-insensitive matching to the Multiline anchors.
        /// </summary>
        public static string RegexReplaceIngoreCase(this string input, string pattern, string replacement)
        {
            return Regex.Replace(input, pattern, replacement, RegexOptions.IgnoreCase|RegexOptions.Multiline);
        }
    }
}

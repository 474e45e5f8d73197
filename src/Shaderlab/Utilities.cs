using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.VisualStudio.Text;
using ShaderlabVSPro.LanguageServices;

namespace ShaderlabVSPro.Shaderlab
{
    /// <summary>
    /// Text helpers shared by the outlining, brace matching, quick info, comment and completion
    /// parts.
    /// </summary>
    internal static class Utilities
    {
        /// <summary>
        /// The spans of every /* */ comment in the snapshot, in document order.
        /// </summary>
        public static List<Span> GetBlockCommentSpans(ITextSnapshot snapshot)
        {
            return ShaderlabService.BlockCommentRegex.Matches(snapshot.GetText()).Cast<Match>().Select(m => new Span(m.Index, m.Length)).ToList();
        }

        public static bool IsInCommentRegion(SnapshotPoint point, IList<Span> blockComments)
        {
            return blockComments.Any(span => span.Contains(point.Position));
        }

        /// <summary>
        /// The index of the first non-whitespace character, or -1 for a blank line.
        /// </summary>
        public static int IndexOfNonWhitespaceCharacter(string text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                if (!char.IsWhiteSpace(text[i]))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Scans back from start to the nearest non-whitespace character on the same line. Returns
        /// -1 when a line break or the start of the text comes first.
        /// </summary>
        public static int IndexOfNonWSInSingleLine(string text, int start)
        {
            for (int i = start; i >= 0; i--)
            {
                if (text[i] == '\n')
                {
                    return -1;
                }

                if (!char.IsWhiteSpace(text[i]))
                {
                    return i;
                }
            }

            return -1;
        }

        public static bool IsIndentifierChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_';
        }

        public static int CountLeadingCharacters(char c, string text)
        {
            int count = 0;
            while (count < text.Length && text[count] == c)
            {
                count++;
            }

            return count;
        }
    }
}

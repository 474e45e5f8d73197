/*
 * Supplies smart indentation for Shaderlab views. It takes the nearest earlier line that has any
 * text and measures its leading whitespace, counting each tab as the view's tab size. It then adds
 * 4 when that line ends with "{", unless the current line starts with "}".
 */
using System;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Editor.OptionsExtensionMethods;
using Microsoft.VisualStudio.Utilities;

namespace ShaderlabVSPro.Shaderlab
{
    [Export(typeof(ISmartIndentProvider))]
    [ContentType("Shaderlab")]
    internal sealed class ShaderlabSmartIndentProvider : ISmartIndentProvider
    {
        public ISmartIndent CreateSmartIndent(ITextView textView)
        {
            return new SmartIndent(textView);
        }
    }

    /// <summary>
    /// Custom smart indenter for the shader language
    /// </summary>
    internal sealed class SmartIndent : ISmartIndent
    {
        private ITextView textView;
        public SmartIndent(ITextView textView)
        {
            this.textView = textView;
        }
        public void Dispose()
        {
        }

        /// <summary>
        /// this method get indentation size by line
        /// </summary>
        /// <param name="line">line</param>
        /// <returns>indentation</returns>
        public int? GetDesiredIndentation(ITextSnapshotLine line)
        {
            var text = line.GetText();

            // Walks upward one line at a time, starting just above the line being indented.
            for (int lineNumber = line.LineNumber - 1; lineNumber >= 0; lineNumber--)
            {
                var prevLine = line.Snapshot.GetLineFromLineNumber(lineNumber);

                var prevText = prevLine.GetText();

                // Only truly empty lines are skipped. A line holding only spaces still decides the
                // result, using its whitespace count.
                if (string.IsNullOrEmpty(prevText))
                {
                    continue;
                }

                var indents = GetLeadingWhitespace(prevText);

                // The step is a fixed 4 and does not follow the indent options. For example, a
                // previous line "    Pass {" gives 8, while a current line "}" below it gives 4.
                if (prevText.Trim().EndsWith("{") && !text.Trim().StartsWith("}"))
                {
                    indents += 4;
                }

                return indents;
            }

            // Reached when no earlier line has text, including for the first line of the buffer.
            return null;
        }

        /// <summary>
        /// Gets count of whitespaces in the beginning of the current line.
        /// </summary>
        /// <returns>The leading white space count.</returns>
        /// <param name="text">Text.</param>
        int GetLeadingWhitespace(string text)
        {
            var indent = 0;
            // Counts only up to the first non-blank character. A tab adds the full tab size
            // regardless of column, so "\t  x" with tab size 4 gives 6.
            for (int index = 0; index < text.Length; index++)
            {
                if (text[index] == '\t')
                {
                    indent += 
                        textView
                            .Options
                            .GetTabSize();
                }
                else if (text[index] == ' ')
                {
                    indent += 1;
                }
                else
                {
                    break;
                }
            }
            return indent;
        }
    }
}

using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Editor.OptionsExtensionMethods;
using Microsoft.VisualStudio.TextManager.Interop;
using System;

using MSXML;

namespace ShaderlabVSPro.Shaderlab
{
    /// Responsible for handling snippet expansion
    internal class ShaderlabSnippetClient : IVsExpansionClient
    {
        ITextView textView;
        IVsTextView vsTextView;
        IVsExpansion vsExpansion;
        IVsExpansionSession exSession;

        /// <summary>
        /// Null outside an expansion. GoToNextField and EndCurrentExpansion dereference it, so they
        /// need InSession to be true.
        /// </summary>
        public IVsExpansionSession session { get { return exSession; } }
        public bool InSession { get { return exSession != null; } }

        /// Constructor
        /// <param name="textView">text view</param>
        /// <param name="vsTextView">vsview</param>
        public ShaderlabSnippetClient(ITextView textView, IVsTextView vsTextView)
        {
            this.textView = textView;
            this.vsTextView = vsTextView;
            this.vsTextView.GetBuffer(out IVsTextLines textLines);
            // The text lines object of a Visual Studio text view also implements IVsExpansion, and
            // the cast relies on that.
            this.vsExpansion = (IVsExpansion)textLines;
        }

        /// Goes to next field in the snippet
        /// <returns></returns>
        public int GoToNextField()
        {
            return session.GoToNextExpansionField(0);
        }

        /// Ends current snippet expansion
        /// <param name="leaveCaret">leaveCaret</param>
        /// <returns></returns>
        public int EndCurrentExpansion(bool leaveCaret)
        {
            return session.EndCurrentExpansion(leaveCaret ? 1 : 0);
        }
        /// Inserts the named snippet
        /// <param name="path">path of the snippet</param>
        /// <param name="title">title of the snippet</param>
        /// <param name="span">span</param>
        /// <returns></returns>
        public bool InsertNamedSnippet(string path, string title, Microsoft.VisualStudio.TextManager.Interop.TextSpan span)
        {
            if (vsExpansion != null)
            {
                var snipId = new Guid(ShaderlabVSProPackage.PackageGuidString);
                // The GUID is passed as the expansion language, and 0 means no disambiguation UI.
                // On success exSession stays set until EndExpansion clears it.
                if (vsExpansion.InsertNamedExpansion(title, path, span, this, snipId, 0, out exSession) == Microsoft.VisualStudio.VSConstants.S_OK)
                    return true;
            }
            return false;
        }
        public int GetExpansionFunction(IXMLDOMNode xmlFunctionNode, string bstrFieldName, out IVsExpansionFunction pFunc)
        {
            // Returning null with S_OK means snippet fields get no expansion function.
            pFunc = null;
            return Microsoft.VisualStudio.VSConstants.S_OK;
        }
        /// Formats a span
        /// <param name="pBuffer">buffer</param>
        /// <param name="ts">textspan array</param>
        /// <returns>int value</returns>
        public int FormatSpan(IVsTextLines pBuffer, Microsoft.VisualStudio.TextManager.Interop.TextSpan[] ts)
        {

            // Only ts[0] is used. The base level comes from the indentation of its first line, and
            // brace depth is tracked from there. For example, with tab size 4, a first line at 8
            // spaces gives level 2. "if (x) {" stays at 2, the next line gets 3, and a following
            // "}" goes back to 2.
            int viewLevel = GetViewIndentationLevelAtLine(ts[0].iStartLine);
            for (int i = ts[0].iStartLine; i <= ts[0].iEndLine; i++)
            {
                string lineContent = textView.TextBuffer.CurrentSnapshot.GetLineFromLineNumber(i).GetText();
                string currentIndentation = GetIndentationString(lineContent);

                string trimmedLine = lineContent.Trim();
                // The level is read before the update, so a line ending in "{" keeps the outer
                // level and only later lines move in. A line starting with "}" moves itself out as
                // well.
                int currentIndentLevel = viewLevel;
                if (trimmedLine.EndsWith("{"))
                {
                    viewLevel++;
                }
                if (trimmedLine.StartsWith("}"))
                {
                    currentIndentLevel--;
                    viewLevel--;
                }
                // Spaces are level times tab size when tabs are converted; otherwise the width is
                // one tab per level.
                string expectedIndentation = textView.Options.IsConvertTabsToSpacesEnabled() ? new string(' ', currentIndentLevel * textView.Options.GetTabSize()) : new string('\t', currentIndentLevel);

                // Each line is applied separately, and both the line text and its start are read
                // again afterwards. Only leading whitespace is replaced, so the line count and
                // later line numbers stay valid.
                using (var edit = textView.TextBuffer.CreateEdit())
                {
                    int lineStart;
                    pBuffer.GetPositionOfLineIndex(i, 0, out lineStart);
                    var span = new Span(lineStart, currentIndentation.Length);
                    edit.Replace(span, expectedIndentation);
                    edit.Apply();
                }
            }
            return Microsoft.VisualStudio.VSConstants.S_OK;
        }
        /// Gets the indentation string of a line content.
        /// <param name="lineContent">line content</param>
        /// <returns>indent string</returns>
        private static string GetIndentationString(string lineContent)
        {
            // Returns only the leading spaces and tabs, or the whole line when it holds nothing
            // else.
            for (int i = 0; i < lineContent.Length; i++)
            {
                if (lineContent[i] != ' ' && lineContent[i] != '\t')
                {
                    return lineContent.Substring(0, i);
                }
            }
            return lineContent;
        }
        /// Returns the indentation level at a specific line.
        /// <param name="line">line number</param>
        /// <returns>indentation level</returns>
        private int GetViewIndentationLevelAtLine(int line)
        {
            string lineContent = textView.TextBuffer.CurrentSnapshot.GetLineFromLineNumber(line).GetText();
            int tabSize = textView.Options.GetTabSize();
            // Tabs are widened to tab-size spaces before the division, so "\t  x" with tab size 4
            // counts 6 spaces and gives level 1. The remainder is dropped.
            lineContent = lineContent.Replace("\t", new string(' ', tabSize));
            return Utilities.CountLeadingCharacters(' ', lineContent) / tabSize;
        }
        /// Ends expansion
        /// <returns>hresult</returns>
        public int EndExpansion()
        {
            // Clearing the session makes InSession false again.
            exSession = null;
            return Microsoft.VisualStudio.VSConstants.S_OK;
        }
        /// Checks if the provided type is valid type
        /// <param name="pBuffer">ivstextlines pBuffer</param>
        /// <param name="ts">textspan array</param>
        /// <param name="rgTypes">raw types</param>
        /// <param name="iCountTypes">type '=int futur use'</param>
        /// <param name="pfIsValidType">out parameter</param>
        /// <returns>resturns a hresult</returns>
        public int IsValidType(IVsTextLines pBuffer, Microsoft.VisualStudio.TextManager.Interop.TextSpan[] ts, string[] rgTypes, int iCountTypes, out int pfIsValidType)
        {
            // Every type and kind is accepted, so snippets are never filtered by context.
            pfIsValidType = 1;
            return Microsoft.VisualStudio.VSConstants.S_OK;
        }
        /// Checks if the kind is valid
        /// <param name="pBuffer">ivstextlines</param>
        /// <param name="ts">text spab</param>
        /// <param name="bstrKind">kind of</param>
        /// <param name="pfIsValidKind">out</param>
        /// <returns>hresult</returns>
        public int IsValidKind(IVsTextLines pBuffer, Microsoft.VisualStudio.TextManager.Interop.TextSpan[] ts, string bstrKind, out int pfIsValidKind)
        {
            pfIsValidKind = 1;
            return Microsoft.VisualStudio.VSConstants.S_OK;
        }
        /// On expansion before insertion
        /// <param name="pSession">session</param>
        /// <returns></returns>
        public int OnBeforeInsertion(IVsExpansionSession pSession)
        {
            return Microsoft.VisualStudio.VSConstants.S_OK;
        }
        /// On expansion after insertion
        /// <param name="pSession">session</param>
        /// <returns></returns>
        public int OnAfterInsertion(IVsExpansionSession pSession)
        {
            return Microsoft.VisualStudio.VSConstants.S_OK;
        }
        /// Positions the caret for editing
        /// <param name="pBuffer">ivstextline buffer</param>
        /// <param name="ts">matrx of text spans</param>
        /// <returns></returns>
        public int PositionCaretForEditing(IVsTextLines pBuffer, Microsoft.VisualStudio.TextManager.Interop.TextSpan[] ts)
        {
            return Microsoft.VisualStudio.VSConstants.S_OK;
        }
        /// On item chosen
        /// <param name="pszTitle">chosen title</param>
        /// <param name="pszPath">chosen path</param>
        /// <returns></returns>
        public int OnItemChosen(string pszTitle, string pszPath)
        {
            return Microsoft.VisualStudio.VSConstants.S_OK;
        }
    }
}

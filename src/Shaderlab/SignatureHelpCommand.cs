/*
 * Filters typed characters in a Shaderlab editor view to open and close signature help. It inserts
 * itself into the view's command chain, inspects each TYPECHAR from the standard editor command
 * set, and forwards every command, handled or not, to the next target. On '(' it reads the word
 * before the caret, rebuilds the method list from the document, its include files, macros and
 * BetterShaders tables, and triggers signature help only if the word is one of them or a built-in
 * function. On ')' it dismisses the open session.
 */
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Operations;
using ShaderlabVSPro.LanguageServices;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ShaderlabVSPro.Shaderlab
{
    /// <summary>
    /// The command handler class
    /// </summary>
    internal class SignatureHelpCommand : Microsoft.VisualStudio.OLE.Interop.IOleCommandTarget
    {
        /// <summary>
        /// Rebuilt from scratch by GetCustomMethods on every '(' keystroke, so it only reflects the
        /// text at the moment of the last lookup.
        /// </summary>
        List<ShaderlabCompletion> customMethods = new List<ShaderlabCompletion>();
        /// <summary>
        /// Handler that comes after this filter in the view's chain; Exec and QueryStatus pass
        /// every command on to it.
        /// </summary>
        Microsoft.VisualStudio.OLE.Interop.IOleCommandTarget nextCommand;
        ITextView textView;
        ITextStructureNavigator navigator;
        ISignatureHelpBroker broker;
        /// <summary>
        /// Session opened by the last '(' that named a known function; set to null once ')'
        /// dismisses it.
        /// </summary>
        ISignatureHelpSession session;
        ITextDocument textDocument;
        /// Command handler initializer
        /// <param name="textViewAdapter">textview adapter</param>
        /// <param name="textView">view'st text</param>
        /// <param name="navigator">navigator</param>
        /// <param name="broker">signature help broker</param>
        /// <param name="textDocumentFactoryService">text document factory service</param>
        public SignatureHelpCommand(Microsoft.VisualStudio.TextManager.Interop.IVsTextView textViewAdapter,
                                    ITextView textView, ITextStructureNavigator navigator, ISignatureHelpBroker broker,
                                    ITextDocumentFactoryService textDocumentFactoryService)
        {
            this.textView = textView;
            this.navigator = navigator;
            this.broker = broker;
            textViewAdapter.AddCommandFilter(this, out nextCommand);
            // Gives the document's file path, which is needed to resolve include files relative to
            // the shader.
            textDocumentFactoryService.TryGetTextDocument(textView.TextBuffer, out this.textDocument);
        }
        /// Parses the methods from the given code.
        void GetCustomMethods()
        {
            string code = textView.TextSnapshot.GetText();
            // The path decides both where include files are found and whether the BetterShaders
            // tables are added.
            string documentPath = textDocument.FilePath;
            if (customMethods != null)
            {
                customMethods.Clear();
            }
            customMethods = ShaderlabService.GetMethodsCompletions(code);

            //Get Define Macros as methods
            ShaderlabService.GetMacrosCompletions(code).ForEach(item =>
            {
                if (item.Type == ShaderlabKindType.Method)
                {
                    customMethods.Add(item);
                }
            });

            // Parallel.ForEach adds from several threads at once, so a ConcurrentBag collects
            // include results before they join the list.
            var includeMethods = new System.Collections.Concurrent.ConcurrentBag<ShaderlabCompletion>();

            // Include methods are parsed fresh each time here, with no cache, and offset 0 is
            // passed for the include search.
            System.Threading.Tasks.Parallel.ForEach(ShaderlabService.GetIncludeFilesContent(code, documentPath, true, 0), file =>
            {
                ShaderlabService.GetMethodsCompletions(file.Content).ForEach(item =>
                {
                    includeMethods.Add(item);
                });

                //Get Define Macros as methods
                ShaderlabService.GetMacrosCompletions(file.Content).ForEach(item =>
                {
                    if (item.Type == ShaderlabKindType.Method)
                    {
                        includeMethods.Add(item);
                    }
                });
            });

            //Check BetterShaders
            if (BetterShadersServices.IsBetterShaders(documentPath))
            {
                //Macro Functions
                customMethods.AddRange(ShaderlabCaching.BetterShadersMacroMethods);
                customMethods.AddRange(ShaderlabCaching.BetterShadersCommonFunctions);
            }

            // Final order is document methods, document macros, BetterShaders entries, then
            // include methods; ContainsFucntion only needs presence, so order does not matter to
            // it.
            customMethods.AddRange(includeMethods);
        }
        /// Gets the method name when caret/cursor is at '('
        /// <returns>The function name</returns>
        private string GetMethodName()
        {
            // At the start of the buffer there is no character before the caret to inspect.
            if (textView.Caret.Position.BufferPosition.Position == 0)
            {
                return string.Empty;
            }
            // Exec runs before the '(' reaches the buffer, so the name ends just before the caret;
            // whitespace is skipped so "tex2D  (" still yields "tex2D".
            SnapshotPoint point = (textView.Caret.Position.BufferPosition) - 1;
            while (char.IsWhiteSpace(point.GetChar()) && point > 0)
            {
                point -= 1;
            }
            // The navigator's word extent around the last non-space character gives the whole
            // identifier, not just the part left of the point.
            TextExtent extent = navigator.GetExtentOfWord(point);
            return extent.Span.GetText();
        }

        /// Notifies an object of command execution
        /// <param name="pguidCmdGroup">command group id</param>
        /// <param name="nCmdID">command id</param>
        /// <param name="nCmdexecopt">exec options</param>
        /// <param name="pvaIn">in pointer</param>
        /// <param name="pvaOut">out pointer</param>
        /// <returns>HRESULT</returns>
        public int Exec(ref System.Guid pguidCmdGroup, uint nCmdID,
                                            uint nCmdexecopt, System.IntPtr pvaIn, System.IntPtr pvaOut)
        {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread();
            // Only the standard editor command group is inspected; any other group goes straight
            // to the next handler.
            if (pguidCmdGroup == VSConstants.VSStd2K)
            {
                switch (nCmdID)
                {
                    case (uint)VSConstants.VSStd2KCmdID.TYPECHAR:
                        // For TYPECHAR the typed character arrives as a variant holding a 16-bit
                        // value.
                        char ch = (char)(ushort)Marshal.GetObjectForNativeVariant(pvaIn);
                        if (ch.Equals('('))
                        {
                            string word = GetMethodName();
                            //Remove previous session
                            if (session != null)
                            {
                                // A nested or repeated '(' replaces any earlier session instead of
                                // stacking a second one.
                                session.Dismiss();
                            }
                            if (ContainsFucntion(word))
                            {
                                // The broker asks the registered signature help sources to fill
                                // the session at the caret.
                                session = this.broker.TriggerSignatureHelp(textView);
                            }
                        }
                        else if (ch.Equals(')') && session != null)
                        {
                            session.Dismiss();
                            session = null;
                        }

                        break;
                }
            }
            // Forwarding last lets the character be inserted into the buffer after the session
            // decision is made.
            return nextCommand.Exec(ref pguidCmdGroup, nCmdID, nCmdexecopt, pvaIn, pvaOut);
        }
        /// Checks if the function already exists in the string builder.
        /// <param name="functionName">function name</param>
        /// <returns>boolean</returns>
        private bool ContainsFucntion(string functionName)
        {
            // Runs a full reparse of the document and its includes for each lookup, so a name
            // declared moments ago is found.
            GetCustomMethods();

            if (customMethods.Exists(item =>
            {
                // Matching is by exact, case-sensitive DisplayText equality.
                return item.DisplayText == functionName;
            }))
            {
                return true;
            }

            // Built-in functions from the data file are consulted only after no document, include
            // or macro method matched.
            var Functions = DataManager.Instance.Functions.Items;
            if (Functions.ContainsKey(functionName))
            {
                return true;
            }
            return false;
        }

        /// Determines the status of the command.
        /// <param name="pguidCmdGroup">group guid</param>
        /// <param name="cCmds">command count</param>
        /// <param name="prgCmds">command set</param>
        /// <param name="pCmdText">command text</param>
        /// <returns></returns>
        public int QueryStatus(ref System.Guid pguidCmdGroup, uint cCmds,
                                        Microsoft.VisualStudio.OLE.Interop.OLECMD[] prgCmds, System.IntPtr pCmdText)
        {
            // Status queries are not altered by this filter and are simply delegated.
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread();
            return nextCommand.QueryStatus(ref pguidCmdGroup, cCmds, prgCmds, pCmdText);
        }
    }
}

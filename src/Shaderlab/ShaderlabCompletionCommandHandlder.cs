/*
 * Intercepts editor commands for one text view, placed in the view's command chain by the
 * constructor. Exec first sends Tab, Enter and Escape to the snippet client while an expansion is
 * active. Next it lets an open completion session dismiss on Escape, or commit on Enter, Tab, or a
 * typed whitespace or punctuation character (punctuation and whitespace only outside suggestion
 * mode). It then passes the command on to nextCommandHandler so the editor edits the text.
 * Afterwards it opens or refilters completion depending on the command and the typed character.
 * The session field holds the one live session; its Dismissed handler clears it, so null means no
 * list is showing.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Settings;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Settings;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;

namespace ShaderlabVSPro.Shaderlab
{
    /// <summary>
    /// The per-view command filter that opens, filters, commits and dismisses completion, and
    /// steps through the fields of an inserted snippet.
    /// </summary>
    internal class ShaderlabCompletionCommandHandlder : Microsoft.VisualStudio.OLE.Interop.IOleCommandTarget
    {
        /// <summary>
        /// Set by the invoke-completion-list and complete-word commands. The next command this
        /// filter sees opens the list, and the flag is cleared once the list is open.
        /// </summary>
        public static bool ShowCompletionList = false;

        /// <summary>
        /// Characters, besides identifier characters, after which the completion source may have
        /// something to offer.
        /// </summary>
        private static readonly char[] TriggerCharacters = { '.', ':', '"', '/', '\\', '=', ' ', '[' };

        /// <summary>
        /// Filled in by AddCommandFilter; every command this filter does not consume ends with a
        /// call to it.
        /// </summary>
        private Microsoft.VisualStudio.OLE.Interop.IOleCommandTarget nextCommandHandler;
        private IVsTextView textViewAdapter;
        private ITextView textView;
        private ICompletionBroker broker;
        private IServiceProvider serviceProvider;
        private ShaderlabSnippetClient snippetClient;
        /// <summary>
        /// Set by TriggerCompletion and reset to null by OnSessionDismissed.
        /// </summary>
        private ICompletionSession session;

        public ShaderlabCompletionCommandHandlder(IVsTextView textViewAdapter, ITextView textView, ICompletionBroker broker, IServiceProvider serviceProvider)
        {
            this.textViewAdapter = textViewAdapter;
            this.textView = textView;
            this.broker = broker;
            this.serviceProvider = serviceProvider;
            this.snippetClient = new ShaderlabSnippetClient(textView, textViewAdapter);

            // AddCommandFilter puts this filter ahead of the view's existing handlers and hands
            // back the one that was next.
            textViewAdapter.AddCommandFilter(this, out nextCommandHandler);
        }

        /// <summary>
        /// In suggestion mode, toggled by ToggleCompletionModeCommand, typed punctuation and
        /// spaces do not commit the selected item.
        /// </summary>
        private bool IsSuggestionMode()
        {
            // The setting is read on every call, so a toggle takes effect on the next keystroke. A
            // missing value reads as false, which means commit on punctuation.
            var store = new ShellSettingsManager(serviceProvider).GetReadOnlySettingsStore(SettingsScope.UserSettings);
            return store.GetBoolean(Constants.SettingsCollection, Constants.ToggleCompletionModeProperty, false);
        }

        public int Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            // During automation, commands go straight to the next handler and completion is left
            // alone.
            if (VsShellUtilities.IsInAutomationFunction(serviceProvider))
            {
                return nextCommandHandler.Exec(ref pguidCmdGroup, nCmdID, nCmdexecopt, pvaIn, pvaOut);
            }

            bool isStd2K = pguidCmdGroup == VSConstants.VSStd2K;

            // While a snippet is being filled in, Tab moves to the next field and Enter or Escape
            // end the expansion.
            if (isStd2K && snippetClient.InSession)
            {
                // Tab is consumed here, so no tab character reaches the buffer while a snippet is
                // active.
                if (nCmdID == (uint)VSConstants.VSStd2KCmdID.TAB)
                {
                    snippetClient.GoToNextField();
                    return VSConstants.S_OK;
                }

                // Enter and Escape are consumed before the completion checks below, so during an
                // expansion they never commit or dismiss a list.
                if (nCmdID == (uint)VSConstants.VSStd2KCmdID.RETURN || nCmdID == (uint)VSConstants.VSStd2KCmdID.CANCEL)
                {
                    snippetClient.EndCurrentExpansion(false);
                    return VSConstants.S_OK;
                }
            }

            // char.MinValue marks "no character typed". It is neither whitespace nor punctuation,
            // so non-typing commands never count as commit characters.
            char typedChar = char.MinValue;
            if (isStd2K && nCmdID == (uint)VSConstants.VSStd2KCmdID.TYPECHAR)
            {
                // The TYPECHAR argument arrives as a variant holding a 16-bit character code.
                typedChar = (char)(ushort)Marshal.GetObjectForNativeVariant(pvaIn);
            }

            if (isStd2K && session != null && !session.IsDismissed)
            {
                // Escape is consumed after dismissing, so the editor does not handle it as well.
                if (nCmdID == (uint)VSConstants.VSStd2KCmdID.CANCEL)
                {
                    session.Dismiss();
                    return VSConstants.S_OK;
                }

                bool commitKey = nCmdID == (uint)VSConstants.VSStd2KCmdID.RETURN || nCmdID == (uint)VSConstants.VSStd2KCmdID.TAB;
                // Example: with suggestion mode off, typing '(' while "lerp" is selected commits
                // lerp, and the '(' still goes on to the editor, giving "lerp(".
                bool commitChar = (char.IsWhiteSpace(typedChar) || char.IsPunctuation(typedChar)) && !IsSuggestionMode();
                if (commitKey || commitChar)
                {
                    if (session.SelectedCompletionSet.SelectionStatus.IsSelected)
                    {
                        Commit();
                        // Enter and Tab are consumed by the commit; a typed character is still
                        // inserted after it.
                        if (commitKey)
                        {
                            return VSConstants.S_OK;
                        }
                    }
                    else
                    {
                        // With nothing selected, the key or character falls through to the editor,
                        // so Enter still inserts a line break.
                        session.Dismiss();
                    }
                }
            }

            // Every command that gets this far is passed on, so a typed character is already in
            // the buffer before a session below is created or filtered.
            int retVal = nextCommandHandler.Exec(ref pguidCmdGroup, nCmdID, nCmdexecopt, pvaIn, pvaOut);

            // This creates a new session even when one is open. The flag is reset so that a
            // request made through ShowCompletionList fires only once.
            if (ShowCompletionList || (isStd2K && (nCmdID == (uint)VSConstants.VSStd2KCmdID.SHOWMEMBERLIST || nCmdID == (uint)VSConstants.VSStd2KCmdID.COMPLETEWORD)))
            {
                TriggerCompletion();
                ShowCompletionList = false;
                return VSConstants.S_OK;
            }

            // A character that just committed an item, such as '.' or a space, also matches here
            // and opens a fresh list after the commit. S_OK replaces the next handler's result.
            if (typedChar != char.MinValue && (Utilities.IsIndentifierChar(typedChar) || Array.IndexOf(TriggerCharacters, typedChar) != -1))
            {
                if (session == null || session.IsDismissed)
                {
                    TriggerCompletion();
                }
                else
                {
                    session.Filter();
                }
                return VSConstants.S_OK;
            }

            // Deleting text refilters an open list but never opens one.
            if (isStd2K && (nCmdID == (uint)VSConstants.VSStd2KCmdID.BACKSPACE || nCmdID == (uint)VSConstants.VSStd2KCmdID.DELETE))
            {
                if (session != null && !session.IsDismissed)
                {
                    session.Filter();
                }
                return VSConstants.S_OK;
            }

            return retVal;
        }

        /// <summary>
        /// A snippet item replaces the typed shortcut with the snippet's expansion; any other item
        /// is committed by the session.
        /// </summary>
        private void Commit()
        {
            var completion = session.SelectedCompletionSet.SelectionStatus.Completion;
            if (completion.Properties.TryGetProperty(ShaderlabCompletionSource.SnippetPathProperty, out string path))
            {
                string title = completion.Properties.GetProperty<string>(ShaderlabCompletionSource.SnippetTitleProperty);
                // Dismiss raises Dismissed, whose handler sets session to null, so the typed
                // shortcut's span must be read before that.
                SnapshotSpan typed = session.SelectedCompletionSet.ApplicableTo.GetSpan(textView.TextSnapshot);
                session.Dismiss();
                // Removing the shortcut leaves the caret where the shortcut began. The zero-length
                // TextSpan built below at the caret makes the snippet insert there without
                // replacing text.
                textView.TextBuffer.Delete(typed);

                textViewAdapter.GetCaretPos(out int line, out int column);
                var span = new TextSpan() { iStartLine = line, iStartIndex = column, iEndLine = line, iEndIndex = column };
                snippetClient.InsertNamedSnippet(path, title, span);
                return;
            }

            // Non-snippet items are committed by the session, which replaces the applicable span
            // with the item's insertion text.
            session.Commit();
        }

        private void TriggerCompletion()
        {
            // The caret is mapped down to the first buffer that is not a projection buffer, so the
            // session is anchored in real text.
            SnapshotPoint? caretPoint = textView.Caret.Position.Point.GetPoint(buffer => !buffer.ContentType.IsOfType("projection"), PositionAffinity.Predecessor);
            if (!caretPoint.HasValue)
            {
                return;
            }

            // The true argument makes the session track the caret.
            session = broker.CreateCompletionSession(textView, caretPoint.Value.Snapshot.CreateTrackingPoint(caretPoint.Value.Position, PointTrackingMode.Positive), true);
            // The handler is attached before Start because Start may dismiss at once, and the
            // handler must then clear the field.
            session.Dismissed += OnSessionDismissed;
            session.Start();
            // Start dismisses a session for which no source offered a set.
            if (!session.IsDismissed)
            {
                // Filtering at once narrows the new list to the text already typed.
                session.Filter();
            }
        }

        private void OnSessionDismissed(object sender, EventArgs e)
        {
            session.Dismissed -= OnSessionDismissed;
            session = null;
        }

        public int QueryStatus(ref Guid pguidCmdGroup, uint cCmds, Microsoft.VisualStudio.OLE.Interop.OLECMD[] prgCmds, IntPtr pCmdText)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            // This filter reports no command state of its own.
            return nextCommandHandler.QueryStatus(ref pguidCmdGroup, cCmds, prgCmds, pCmdText);
        }
    }
}

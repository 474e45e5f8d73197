/*
 * Runs go-to-definition for Shaderlab buffers: ShaderlabService looks up the definition from the
 * caret, and this handler then opens the target file at that place or shows a message. The
 * imported editor services are passed straight on to that lookup. After each run the
 * version-update info bar is given a chance to appear.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using Microsoft.VisualStudio.Commanding;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Editor.Commanding.Commands;
using Microsoft.VisualStudio.Text.Operations;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;
using ShaderlabVSPro.LanguageServices;
using ShaderlabVSPro.Shaderlab.Misc;

namespace ShaderlabVSPro.Shaderlab
{
    [Export(typeof(ICommandHandler))]
    [ContentType("Shaderlab")]
    [Name("ShaderlabGoToDefinitionHandler")]
    internal class GoToDefinitionHandler : ICommandHandler<GoToDefinitionCommandArgs>
    {
        #region Imports

        /// <summary>
        /// Gets or sets the file document factory service.
        /// </summary>
        [Import]
        public ITextDocumentFactoryService textDocumentFactoryService
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the text navigation selector service.
        /// </summary>
        [Import]
        public ITextStructureNavigatorSelectorService TextNavigatorService
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the service provider.
        /// </summary>
        [Import]
        internal SVsServiceProvider ServiceProvider
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the text buffer factory service.
        /// </summary>
        [Import]
        internal ITextBufferFactoryService textBufferFactoryService
        {
            get;
            set;
        }


        #endregion


        #region Properties
        public string DisplayName => "ShaderlabGoToDefinitionHandler";
        #endregion

        #region Methodss

        /// <summary>
        /// The lookup starts one character before the caret. It also returns the searched word,
        /// which GoToLocation uses in its message, and a text document that this handler doesn't
        /// use.
        /// </summary>
        public bool ExecuteCommand(GoToDefinitionCommandArgs args, CommandExecutionContext executionContext)
        {
            Location location = ShaderlabService.GetDefinitionLocation(args.TextView.Caret.Position.BufferPosition.Position - 1, args.SubjectBuffer.CurrentSnapshot, this.textBufferFactoryService, this.textDocumentFactoryService, TextNavigatorService,
                out string searchedWord, out ITextDocument textDoc);

            GoToLocation(location, searchedWord);

            // Runs whether or not a definition was found.
            VersionUpdateInfoBarService.Instance.ShowInfoBaseIfNeeds(ServiceProvider);
            // Always reports the command as handled.
            return true;
        }


        private void GoToLocation(Location location, string searchWord)
        {
            // No result, a path to a file that doesn't exist, or a path ending in ".std" all count
            // as no navigable definition.
            if (location == null ||  !File.Exists(location.Uri.LocalPath) || location.Uri.LocalPath.EndsWith(".std"))
            {
                // Show a error message if no definition was found
                string message = searchWord.StartsWith("Included file is not") ? searchWord : string.Format("No definition found for '{0}'", searchWord);
                VsShellUtilities.ShowMessageBox(ServiceProvider, message, "", OLEMSGICON.OLEMSGICON_INFO, OLEMSGBUTTON.OLEMSGBUTTON_OK, OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
            }
            else
            {
                string filePath = location.Uri.LocalPath;
                // Opens the file, or activates it if it is already open, and returns its text
                // view.
                VsShellUtilities.OpenDocument(ServiceProvider, filePath, Guid.Empty, out IVsUIHierarchy uiHierarchy, out uint itemID, out IVsWindowFrame windowFrame, out IVsTextView textView);
                // Centers the target line in the view, then puts the caret on the span's start
                // line and column.
                textView.CenterLines(location.Span.iStartLine, 1);
                textView.SetCaretPos(location.Span.iStartLine, location.Span.iStartIndex);
            }
        }

        public CommandState GetCommandState(GoToDefinitionCommandArgs args)
        {
            return CommandState.Available;
        }
        #endregion
    }
}

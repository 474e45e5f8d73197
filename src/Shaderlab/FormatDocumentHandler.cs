/*
 * Reformats a whole Shaderlab document in one edit and then puts the caret back at about the same
 * relative place. The brace and macro alignment choices come from the package options page, with
 * built-in defaults when no options are found. Tab or space indentation follows the view's own
 * editor settings. The static actionExecuted flag tells UnDoCommand that a format was the last
 * action, so the next undo can adjust the caret too.
 */
using System;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Commanding;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Editor.Commanding;
using Microsoft.VisualStudio.Text.Editor.Commanding.Commands;
using Microsoft.VisualStudio.Text.Editor.OptionsExtensionMethods;
using Microsoft.VisualStudio.Utilities;
using ShaderlabVSPro.LanguageServices;

namespace ShaderlabVSPro.Shaderlab
{
    [Export(typeof(ICommandHandler))]
    [ContentType("Shaderlab")]
    [Name("ShaderlabFormatDocumentHandler")]
    internal class FormatDocumentHandler : ICommandHandler<FormatDocumentCommandArgs>
    {
        [Import]
        internal SVsServiceProvider ServiceProvider { get; set; }
        /// <summary>
        /// Shared with UnDoCommand, which clears it after its first undo following a format.
        /// </summary>
        public static bool actionExecuted = false;
        public string DisplayName => "ShaderlabFormatDocumentHandler";

        /// <summary>
        /// Public and static so other code can run a format with its own service provider. Returns
        /// false, leaving the command to other handlers, when the buffer is read-only or the caret
        /// can't be mapped into the subject buffer.
        /// </summary>
        public static bool ExecuteFormatDocument(EditorCommandArgs args, CommandExecutionContext executionContext, SVsServiceProvider ServiceProvider)
        {
           
            var options = ShaderlabVSProPackage.GetOptions<ShaderlabFormattingOptions>(ServiceProvider);
            bool breakOnBraceLine = true;
            MacroAlignmentMode macroAlignmentMode = MacroAlignmentMode.IndentationAndWithHierachy;
            // Without stored options the formatter uses brace-on-new-line and
            // IndentationAndWithHierachy.
            if(options != null)
            {
                breakOnBraceLine = options.PlaceBraceOnNewLine;
                macroAlignmentMode = options.MacrosAlignMode;
            }
            var textView = args.TextView;
            var buffer = textView.TextBuffer;
            if (!textView.TextBuffer.CheckEditAccess())
                return false;

            var position = ExtensionUtilites.GetCaretPoint(textView, args.SubjectBuffer);
            if (!position.HasValue)
                return false;
            var text = buffer.CurrentSnapshot.GetText();

            var indentSize = textView.Options.GetTabSize();
            var convertTabsToSpaces = textView.Options.IsConvertTabsToSpacesEnabled();
            // The indent unit is tab-size spaces, or a single tab character when tabs are kept.
            string tab = new string(' ', indentSize);
            if (!convertTabsToSpaces)
                tab = "\t";

            var formatter = new LanguageServices.ShaderlabFormatter(text, tab, indentSize, convertTabsToSpaces, breakOnBraceLine, macroAlignmentMode);
            var newText = formatter.FormatDocument();
            using (var editor = textView.TextBuffer.CreateEdit())
            {
                // Replacing the full snapshot span in one edit gives a single undo step.
                editor.Replace(new Span(0, textView.TextSnapshot.Length), newText);
                editor.Apply();
            }

            // Get new position
            double progress = text.Length == 0 ? 0 : ((double)position.Value.Position) / text.Length;
            // The caret keeps its fraction of the text length: caret 50 in 200 characters gives
            // 0.25, so in 240 new characters it lands at 60. Empty text gives 0 and puts the caret
            // at the start.
            int pos = (int)(newText.Length * progress);
            var newPosition = new SnapshotPoint(args.SubjectBuffer.CurrentSnapshot, pos);
            ExtensionUtilites.TryMoveCaretToAndEnsureVisible(textView, newPosition);
            actionExecuted = true;
            return true;
        }
        public bool ExecuteCommand(FormatDocumentCommandArgs args, CommandExecutionContext executionContext)
        {
            return ExecuteFormatDocument(args, executionContext, ServiceProvider);
        }

        public CommandState GetCommandState(FormatDocumentCommandArgs args)
        {
            return CommandState.Available;
        }
    }
}

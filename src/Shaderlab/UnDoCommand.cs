/*
 * Moves the caret after an undo that reverses a document format, so it stays near its relative
 * position instead of jumping. It checks and clears FormatDocumentHandler.actionExecuted, so only
 * the first undo after a format is adjusted. It returns false so the editor's own undo still runs.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Commanding;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Editor.Commanding.Commands;
using Microsoft.VisualStudio.Utilities;

namespace ShaderlabVSPro.Shaderlab
{
    [Export(typeof(ICommandHandler))]
    [ContentType("Shaderlab")]
    [Name("ShaderlabUndo")]
    class UnDoCommand : ICommandHandler<UndoCommandArgs>
    {
        public string DisplayName => "ShaderlabUndo";

        public bool ExecuteCommand(UndoCommandArgs args, CommandExecutionContext executionContext)
        {
            if (FormatDocumentHandler.actionExecuted)
            {
                int length = args.TextView.TextSnapshot.Length;
                // The fraction is taken from the formatted text before the undo runs, with 0 for
                // an empty snapshot.
                double progress = length == 0 ? 0 : ((double)args.TextView.Caret.Position.BufferPosition.Position) / length;

                // This is only needed because the edit is applied in a task after the function returns and has to be on the UI thread.
                DelayExecute(args, progress);
                FormatDocumentHandler.actionExecuted = false;
            }
            // Always unhandled, so the undo itself is left to the next handler in the chain.
            return false;
        }

        /// <summary>
        /// Async void, so the command returns before this runs and nothing awaits it.
        /// </summary>
        private async void DelayExecute(UndoCommandArgs args, double progress)
        {
            await Task.Delay(1);
            // The same fraction is applied to the restored length: caret 60 of 240 gives 0.25, so
            // in 200 characters it is 50, then 51 after the step below.
            int pos = (int)(args.TextView.TextSnapshot.Length * progress);
            // Adds one character and clamps it to the snapshot length so the point stays valid.
            pos = Math.Min(pos + 1, args.TextView.TextSnapshot.Length);
            var newPosition = new SnapshotPoint(args.SubjectBuffer.CurrentSnapshot, pos);
            ExtensionUtilites.TryMoveCaretToAndEnsureVisible(args.TextView, newPosition);
        }

        public CommandState GetCommandState(UndoCommandArgs args)
        {
            return CommandState.Available;
        }
    }
}

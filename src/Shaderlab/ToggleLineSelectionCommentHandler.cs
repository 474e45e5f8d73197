/*
 * Toggles line comments. If every non-blank line touched by the selection already starts with //,
 * the lines are uncommented; otherwise they are commented, in both cases through
 * CommentsHelper.CommentOrUnCommentBlock.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Commanding;
using Microsoft.VisualStudio.Text.Editor.Commanding.Commands;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

namespace ShaderlabVSPro.Shaderlab
{
    [Export(typeof(ICommandHandler))]
    [ContentType(Constants.ContentType)]/*指定我们的作用文件类型（一般是和自己的插件文件扩展名相同）*/
    [Name("ShaderlabToggleLineComment")]
    internal class ToggleLineSelectionCommentHandler : ICommandHandler<ToggleLineCommentCommandArgs>
    {

        public string DisplayName => "ShaderlabToggleLineComment";

        public bool ExecuteCommand(ToggleLineCommentCommandArgs args, CommandExecutionContext executionContext)
        {
            bool isAllCommented = IsAllSelectedLineAreCommented(args.TextView);
            CommentsHelper.CommentOrUnCommentBlock(args.TextView, !isAllCommented);
            // The command counts as handled whatever the helper returns.
            return true;
        }

        private bool IsAllSelectedLineAreCommented(ITextView textView)
        {
            var startLine = textView.Selection.Start.Position.GetContainingLine().LineNumber;
            var endLine = textView.Selection.End.Position.GetContainingLine().LineNumber;

            // Blank lines are skipped, so a selection of only blank lines counts as fully
            // commented; lines "// a", "", "b" give false because of "b".
            for (int i = startLine; i <= endLine; i++)
            {
                var text = textView.TextSnapshot.GetLineFromLineNumber(i).GetText().Trim();
                if (string.IsNullOrEmpty(text) == false && text.Trim().StartsWith("//") == false)
                {
                    return false;
                }
            }
            return true;
        }

        public CommandState GetCommandState(ToggleLineCommentCommandArgs args)
        {
            return CommandState.Available;
        }

    }

 
}

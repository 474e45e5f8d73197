/*
 * Handles the editor's Comment Selection command for Shaderlab buffers. It passes the text view to
 * CommentsHelper.CommentOrUnCommentBlock with true and returns the helper's result as the handled
 * flag, and the command is reported available in every state.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Commanding;
using Microsoft.VisualStudio.Utilities;
using Microsoft.VisualStudio.Text.Editor.Commanding.Commands;

namespace ShaderlabVSPro.Shaderlab
{
    [Export(typeof(ICommandHandler))]
    [ContentType(Constants.ContentType)]/*指定我们的作用文件类型（一般是和自己的插件文件扩展名相同）*/
    [Name("ShaderlabCommentSelectionHandler")]
    internal class CommentSelectionHandler : ICommandHandler<CommentSelectionCommandArgs>
    {

        public string DisplayName => "ShaderlabCommentSelectionHandler";
        
        /// <summary>
        /// 执行命令
        /// </summary>
        /// <param name="args"></param>
        /// <param name="executionContext"></param>
        /// <returns></returns>
        public bool ExecuteCommand(CommentSelectionCommandArgs args, CommandExecutionContext executionContext)
        {
            // True asks the shared helper to add comments; the uncomment handler calls the same
            // method with false.
            return CommentsHelper.CommentOrUnCommentBlock(args.TextView, true);
        }

        public CommandState GetCommandState(CommentSelectionCommandArgs args)
        {
            return CommandState.Available;
        }


    }
}

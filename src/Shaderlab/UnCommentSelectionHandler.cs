/*
 * Handles the editor's Uncomment Selection command for Shaderlab buffers by calling
 * CommentsHelper.CommentOrUnCommentBlock with false and returning its result as the handled flag.
 * The command is reported available in every state.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Commanding;
using Microsoft.VisualStudio.Utilities;
using Microsoft.VisualStudio.Text.Editor.Commanding.Commands;

namespace ShaderlabVSPro.Shaderlab
{
    [Export(typeof(ICommandHandler))]
    [ContentType(Constants.ContentType)]/*指定我们的作用文件类型（一般是和自己的插件文件扩展名相同）*/
    [Name("ShaderlabUnCommentSelectionHandler")]
    internal class UnCommentSelectionHandler : ICommandHandler<UncommentSelectionCommandArgs>
    {

        public string DisplayName => "ShaderlabUnCommentSelectionHandler";


        /// <summary>
        /// 执行命令
        /// </summary>
        /// <param name="args"></param>
        /// <param name="executionContext"></param>
        /// <returns></returns>
        public bool ExecuteCommand(UncommentSelectionCommandArgs args, CommandExecutionContext executionContext)
        {
            // False selects uncommenting in the shared helper; the Comment Selection handler
            // passes true to the same method.
            return CommentsHelper.CommentOrUnCommentBlock(args.TextView,false);
        }

        public CommandState GetCommandState(UncommentSelectionCommandArgs args)
        {
            return CommandState.Available;
        }

    }


 
}

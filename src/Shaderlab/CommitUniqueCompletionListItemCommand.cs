/*
 * Handles the editor's complete-word command for Shaderlab buffers by setting the shared static
 * ShowCompletionList flag on ShaderlabCompletionCommandHandlder, which the completion handler
 * reads.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Commanding;
using Microsoft.VisualStudio.Text.Editor.Commanding.Commands;
using Microsoft.VisualStudio.Utilities;

namespace ShaderlabVSPro.Shaderlab
{
    [Export(typeof(ICommandHandler))]
    [ContentType("Shaderlab")]
    [Name("CompleteWord")]
    class CommitUniqueCompletionListItemCommand : ICommandHandler<CommitUniqueCompletionListItemCommandArgs>
    {
        #region Properties
        public string DisplayName => "CompleteWord";
        #endregion

        #region Methods
        /// <summary>
        /// Returning true marks the command as handled, so no later handler in the chain receives
        /// it.
        /// </summary>
        public bool ExecuteCommand(CommitUniqueCompletionListItemCommandArgs args, CommandExecutionContext executionContext)
        {

            ShaderlabCompletionCommandHandlder.ShowCompletionList = true;
            return true;
        }
        /// <summary>
        /// Always available, so the command is never greyed out in Shaderlab views.
        /// </summary>
        public CommandState GetCommandState(CommitUniqueCompletionListItemCommandArgs args)
        {
            return CommandState.Available;
        }
        #endregion
    }
}

/*
 * Handles the invoke-completion-list command for Shaderlab buffers by setting the static
 * ShowCompletionList flag on ShaderlabCompletionCommandHandlder to true.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Commanding;
using Microsoft.VisualStudio.Text.Editor.Commanding.Commands;
using Microsoft.VisualStudio.Utilities;

namespace ShaderlabVSPro.Shaderlab
{
    [Export(typeof(ICommandHandler))]
    [ContentType("Shaderlab")]
    [Name("ShowCompletionListMemebers")]
    class ToggleCompletionListCommand : ICommandHandler<InvokeCompletionListCommandArgs>
    {
        #region Properties
        public string DisplayName => "ShowCompletionListMemebers";
        #endregion

        #region Methods
        /// <summary>
        /// Returns true to mark the command as handled.
        /// </summary>
        public bool ExecuteCommand(InvokeCompletionListCommandArgs args, CommandExecutionContext executionContext)
        {

            ShaderlabCompletionCommandHandlder.ShowCompletionList = true;
            return true;
        }
        /// <summary>
        /// Always available in Shaderlab views.
        /// </summary>
        public CommandState GetCommandState(InvokeCompletionListCommandArgs args)
        {
            return CommandState.Available;
        }
        #endregion
    }
}

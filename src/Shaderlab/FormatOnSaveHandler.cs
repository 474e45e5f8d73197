using Microsoft.VisualStudio.Commanding;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Editor.Commanding.Commands;
using Microsoft.VisualStudio.Utilities;

using System.ComponentModel.Composition;

namespace ShaderlabVSPro.Shaderlab
{
    /// <summary>
    /// Formats the whole document before a save, only when FormatOnSave is enabled.
    /// </summary>
    [Export(typeof(ICommandHandler))]
    [ContentType(Constants.ContentType)]/*指定我们的作用文件类型（一般是和自己的插件文件扩展名相同）*/
    [Name("ShaderlabFormatOnSave")]
    internal class FormatOnSaveHandler : ICommandHandler<SaveCommandArgs>
    {
        [Import]
        internal SVsServiceProvider ServiceProvider { get; set; }

        public string DisplayName => "ShaderlabFormatOnSave";

        /// <summary>
        /// 执行命令
        /// </summary>   
        public bool ExecuteCommand(SaveCommandArgs args, CommandExecutionContext executionContext)
        {
            var GlobalOptions = ShaderlabVSProPackage.GetOptions<ShaderlabFormattingOptions>(ServiceProvider);
            // If the options are missing or the setting is off, the document is left unformatted.
            // Either way false lets the save go on to the next handler.
            if (GlobalOptions == null || GlobalOptions.FormatOnSave ==false)
            {
                return false;
            }

            // Uses the same formatting path as Format Document, passing along this save command's
            // arguments and context.
            FormatDocumentHandler.ExecuteFormatDocument(args, executionContext, ServiceProvider);
            return false;
        }


        public CommandState GetCommandState(SaveCommandArgs args)
        {
            return CommandState.Available;
        }

    }
}

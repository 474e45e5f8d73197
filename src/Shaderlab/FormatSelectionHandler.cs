using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Commanding;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Editor.OptionsExtensionMethods;
using Microsoft.VisualStudio.Text.Editor.Commanding.Commands;
using Microsoft.VisualStudio.Utilities;
using ShaderlabVSPro.LanguageServices;

namespace ShaderlabVSPro.Shaderlab
{
    /// <summary>
    /// Handle formatting the selection of a document.
    /// However, it may actually format the entire document in some instances.
    ///     for example, if you right-click on a function and select the format selection item, it will format the entire function
    ///     but if nothing is needed to be formatted inside a valid SnapshotSpan, it will just skip formatting.
    /// </summary>
    [Export(typeof(ICommandHandler))]
    [ContentType(Constants.ContentType)]/*指定我们的作用文件类型（一般是和自己的插件文件扩展名相同）*/
    [Name("ShaderlabFormatSelectionHandler")]
    internal class FormatSelectionHandler : ICommandHandler<FormatSelectionCommandArgs>
    {
        [Import]
        internal SVsServiceProvider ServiceProvider { get; set; }

        public string DisplayName => "ShaderlabFormatSelectionHandler";

        /// <summary>
        /// 执行命令
        /// </summary>
        /// <param name="args"></param>
        /// <param name="executionContext"></param>
        /// <returns></returns>
        public bool ExecuteCommand(FormatSelectionCommandArgs args, CommandExecutionContext executionContext)
        {
            // Without the options page, these defaults apply: braces on a new line and macros
            // aligned by indentation and hierarchy.
            var GlobalOptions = ShaderlabVSProPackage.GetOptions<ShaderlabFormattingOptions>(ServiceProvider);
            bool PlaceBraceOnNewLine = true;
            MacroAlignmentMode macroAlignmentMode = MacroAlignmentMode.IndentationAndWithHierachy;
            if(GlobalOptions != null)
            {
                PlaceBraceOnNewLine = GlobalOptions.PlaceBraceOnNewLine;
                macroAlignmentMode = GlobalOptions.MacrosAlignMode;
            }

            var textView = args.TextView; //编码窗口
            var buffer = textView.TextBuffer;     //编码窗口内容
            //编码缓冲器类可以理解为 右面黑色编码区的内容
            if (!(args.TextView.TextBuffer.CheckEditAccess()))
            {
                return false;
            }


            //简单理解就是获取文本光标所在行位置（由于文本可能有分栏，所以用SubjectBuffer获取主分栏的光标）
            var caretPoint = ExtensionUtilites.GetCaretPoint(textView, args.SubjectBuffer);
            if (caretPoint == null)
            {
                return false;
            }

            //获取编码区所有内容文本
            var text = buffer.CurrentSnapshot.GetText();

            //获取缩进配置
            var tabSize = textView.Options.GetTabSize();
            var convertTabsToSpaces = textView.Options.IsConvertTabsToSpacesEnabled();
            // One indent level is tabSize spaces, or a single tab when tabs are kept.
            var indentString = new string(' ', tabSize);
            if (convertTabsToSpaces == false)
            {
                indentString = "\t";
            }

            // builder类用来构建符合HLSL格式的代码字符串文本
            var formatter = new ShaderlabFormatter(text, indentString, tabSize, convertTabsToSpaces, PlaceBraceOnNewLine,macroAlignmentMode);

            //获取我们选中的光标范围
            var selection = textView.Selection;

            SnapshotSpan formattedSpan;

            //builder类根据我们选中的光标范围，构建新的文本字符串
            var formattedText = formatter.FormatSelection(textView, selection, out formattedSpan);

            //将文本字符串应用到编码缓冲器
            using (var edit = textView.TextBuffer.CreateEdit())
            {
                // The whole result goes in as one edit, which makes a single new buffer version.
                edit.Replace(formattedSpan, formattedText);
                edit.Apply();
            }

            // The caret moves to the start of the replaced span and is scrolled into view.
            ExtensionUtilites.TryMoveCaretToAndEnsureVisible(textView, formattedSpan.Start);

            return true;
        }

        public CommandState GetCommandState(FormatSelectionCommandArgs args)
        {
            return CommandState.Available;
        }
    }
}

/*
 * Formatting settings page shown in the Visual Studio options dialog. FormatDocumentHandler reads
 * its brace and macro settings through ShaderlabVSProPackage.GetOptions.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;
using ShaderlabVSPro.LanguageServices;

namespace ShaderlabVSPro.Shaderlab
{
    [Guid("C474108B-819D-4189-9B46-F1F2997229E5")]
    class ShaderlabFormattingOptions : DialogPage
    {
        [Category("Formatting Style")]
        [DisplayName("Place open brace on new line")]
        [DefaultValue(true)]
        public bool PlaceBraceOnNewLine { get; set; } = true;

        [Category("Formatting Style")]
        [DisplayName("Align macro modes")]
        [DefaultValue(MacroAlignmentMode.IndentationAndWithHierachy)]
        public MacroAlignmentMode MacrosAlignMode { get; set; }

        [Category("Formatting")]
        [DisplayName("Auto Format On Save")]
        [DefaultValue(false)]
        public bool FormatOnSave { get; set; }
    }
}

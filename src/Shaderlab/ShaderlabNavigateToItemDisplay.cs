/*
 * Presents one CodeSymbol as a Navigate To result. The name, description and extra text are read
 * from the symbol, and the icon comes from the shared icon factory by symbol type. NavigateTo
 * opens the symbol's file through the service provider, then moves the view and caret to where the
 * symbol starts.
 */
using Microsoft.VisualStudio.Language.NavigateTo.Interfaces;
using Microsoft.VisualStudio.PlatformUI;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using ShaderlabVSPro.LanguageServices;
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;

namespace ShaderlabVSPro.Shaderlab
{
    internal sealed class ShaderlabNavigateToItemDisplay : INavigateToItemDisplay
    {
        private CodeSymbol symbol;

        private ShaderlabNavigateToIconFactory iconFactory;

        private IServiceProvider serviceProvider;

        public System.Drawing.Icon Glyph
        {
            get
            {
                return iconFactory.GetIcon(symbol.Type);
            }
        }

        public string Name
        {
            get
            {
                return symbol.Name;
            }
        }

        public string AdditionalInformation
        {
            get
            {
                string fileName = Path.GetFileName(symbol.Location.Uri.LocalPath);
                // Path.GetFileName keeps only the file name, so a symbol frag located at
                // C:\Shaders\Unlit.shader is shown as "(type) frag (in Unlit.shader)", with the
                // symbol's Type in place of type.
                return string.Format("({0}) {1} (in {2})", symbol.Type, symbol.Name, fileName);
            }
        }

        public string Description
        {
            get
            {
                return symbol.Name;
            }
        }

        public ReadOnlyCollection<DescriptionItem> DescriptionItems
        {
            get
            {
                // No description rows are supplied; the property returns null rather than an empty
                // collection.
                return null;
            }
        }

        public void NavigateTo()
        {
            Microsoft.VisualStudio.Shell.Interop.IVsUIHierarchy iVsUIHierarchy;
            uint itemId;
            Microsoft.VisualStudio.TextManager.Interop.IVsTextView textView;
            Microsoft.VisualStudio.Shell.Interop.IVsWindowFrame windowFrame;
            ShaderlabVSPro.LanguageServices.Location location = symbol.Location;
            // Guid.Empty asks for the primary logical view; the textView out parameter is the view
            // the next two calls act on.
            VsShellUtilities.OpenDocument(serviceProvider, location.Uri.LocalPath, Guid.Empty, out iVsUIHierarchy, out itemId, out windowFrame, out textView);
            // The start line is centered first, then the caret is placed at the start line and
            // column from the symbol's span.
            textView.CenterLines(location.Span.iStartLine, 1);
            textView.SetCaretPos(location.Span.iStartLine, location.Span.iStartIndex);
        }

        public ShaderlabNavigateToItemDisplay(CodeSymbol codeSymbol, ShaderlabNavigateToIconFactory iconFactory, IServiceProvider serviceProvider)
        {
            symbol = codeSymbol;
            this.iconFactory = iconFactory;
            this.serviceProvider = serviceProvider;
        }
    }
}

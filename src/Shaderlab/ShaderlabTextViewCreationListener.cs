/*
 * MEF calls VsTextViewCreated for each new editable Shaderlab view adapter. It gets the WPF view
 * behind the adapter and attaches the completion and signature help command filters. They are
 * stored as singleton properties keyed by type, so a repeated call for the same view creates
 * neither filter twice. The view's properties also hold the filters for as long as the view lives.
 * Adapters without a WPF view are skipped.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Operations;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;

namespace ShaderlabVSPro.Shaderlab
{
    /// <summary>
    /// Adds the completion and signature help command filters to every editable Shaderlab view.
    /// </summary>
    [Export(typeof(IVsTextViewCreationListener))]
    [ContentType(Constants.ContentType)]
    [TextViewRole(PredefinedTextViewRoles.Editable)]
    internal class ShaderlabTextViewCreationListener : IVsTextViewCreationListener
    {
        [Import]
        internal IVsEditorAdaptersFactoryService AdapterService { get; set; }

        [Import]
        internal ICompletionBroker CompletionBroker { get; set; }

        [Import]
        internal ISignatureHelpBroker SignatureHelpBroker { get; set; }

        [Import]
        internal ITextStructureNavigatorSelectorService NavigatorService { get; set; }

        [Import]
        internal ITextDocumentFactoryService TextDocumentFactoryService { get; set; }

        [Import]
        internal SVsServiceProvider ServiceProvider { get; set; }

        public void VsTextViewCreated(IVsTextView textViewAdapter)
        {
            ITextView textView = AdapterService.GetWpfTextView(textViewAdapter);
            // With no WPF view, neither filter is added and the view gets no completion or
            // signature help.
            if (textView == null)
            {
                return;
            }

            // Each filter adds itself to the view's command chain when it is created.
            textView.Properties.GetOrCreateSingletonProperty(() => new ShaderlabCompletionCommandHandlder(textViewAdapter, textView, CompletionBroker, ServiceProvider));
            // AddCommandFilter puts each new filter at the front of the chain. Since this one is
            // created second, it sees commands before the completion filter does.
            textView.Properties.GetOrCreateSingletonProperty(() => new SignatureHelpCommand(textViewAdapter, textView,
                NavigatorService.GetTextStructureNavigator(textView.TextBuffer), SignatureHelpBroker, TextDocumentFactoryService));
        }
    }
}

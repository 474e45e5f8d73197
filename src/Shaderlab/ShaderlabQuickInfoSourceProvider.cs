/*
 * Registers the Shaderlab quick info source with MEF, ordered before the default presenter. It
 * exposes the navigator, document and buffer factory services that the source reads through its
 * provider reference.
 */
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Operations;
using Microsoft.VisualStudio.Utilities;
using System.ComponentModel.Composition;

namespace ShaderlabVSPro.Shaderlab
{
    [Export(typeof(IAsyncQuickInfoSourceProvider))]
    [Name("ShaderlabQuickInfoSourceProvider")]
    [Order(Before = "Default Quick Info Presenter")]
    [ContentType("Shaderlab")]
    internal class ShaderlabQuickInfoSourceProvider : IAsyncQuickInfoSourceProvider
    {
        [Import]
        public ITextStructureNavigatorSelectorService NavigatorService;


        [Import]
        public ITextDocumentFactoryService textDocumentFactoryService { get; set; }

        [Import]
        public ITextBufferFactoryService textBufferFactoryService { get; set; }

        public IAsyncQuickInfoSource TryCreateQuickInfoSource(ITextBuffer textBuffer)
        {
            // One source per buffer is stored in the buffer's properties, so repeated requests
            // reuse it and its static table is built only once.
            return textBuffer.Properties.GetOrCreateSingletonProperty(() => new ShaderlabQuickInfoSource(this, textBuffer));
        }
    }
}

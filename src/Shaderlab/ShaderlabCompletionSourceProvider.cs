/*
 * MEF exports this provider for Shaderlab content, and the editor calls TryCreateCompletionSource
 * for each buffer. The provider hands itself, the buffer and the buffer's document to a new
 * ShaderlabCompletionSource, which can reach the imported services through it. Buffers without a
 * document get null and so get no Shaderlab completion.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Operations;
using Microsoft.VisualStudio.Utilities;

namespace ShaderlabVSPro.Shaderlab
{
    /// <summary>
    /// Creates the completion source for Shaderlab buffers that have a text document, since the
    /// source reads the document's path to resolve includes.
    /// </summary>
    [Export(typeof(ICompletionSourceProvider))]
    [ContentType(Constants.ContentType)]
    [Name("ShaderlabCompletionSourceProvider")]
    internal class ShaderlabCompletionSourceProvider : ICompletionSourceProvider
    {
        /// <summary>
        /// MEF fills these imports before the editor asks for a source. They are internal so the
        /// completion source can read them through the provider.
        /// </summary>
        [Import]
        internal ITextDocumentFactoryService textDocumentFactoryService { get; set; }

        [Import]
        internal ITextBufferFactoryService textBufferFactoryService { get; set; }

        [Import]
        internal ITextStructureNavigatorSelectorService TextNavigatorService { get; set; }

        [Import]
        internal IGlyphService glyphService { get; set; }

        public ICompletionSource TryCreateCompletionSource(ITextBuffer textBuffer)
        {
            if (!textDocumentFactoryService.TryGetTextDocument(textBuffer, out ITextDocument document))
            {
                // Returning null tells the editor this provider adds no source for the buffer.
                return null;
            }

            return new ShaderlabCompletionSource(this, textBuffer, document);
        }
    }
}

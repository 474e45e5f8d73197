/*
 * Gives every Shaderlab text view a new ShaderlabQuickInfoController through MEF, passing this
 * provider, which carries the imported asynchronous quick info broker.
 */
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Operations;
using Microsoft.VisualStudio.Utilities;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace ShaderlabVSPro.Shaderlab
{
    [Export(typeof(IIntellisenseControllerProvider))]
    [Name("ShaderlabQuickInfoControllerProvider")]
    [ContentType("Shaderlab")]
    internal class ShaderlabQuickInfoControllerProvider : IIntellisenseControllerProvider
    {

        [Import]
        public IAsyncQuickInfoBroker QuickInfoBroker { get; set; }

        /// <summary>
        /// Called by the editor for each Shaderlab view; it always creates a new controller and
        /// never returns null.
        /// </summary>
        public IIntellisenseController TryCreateIntellisenseController(ITextView textView, IList<ITextBuffer> subjectBuffers)
        {
            return new ShaderlabQuickInfoController(textView, subjectBuffers, this);
        }
    }
}

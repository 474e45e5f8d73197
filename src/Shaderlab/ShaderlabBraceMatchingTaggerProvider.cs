/*
 * MEF-exported view tagger provider that Visual Studio's editor queries for text marker tags on
 * views of Shaderlab content. For each view and buffer it returns a new ShaderlabBracesTagger.
 */
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using System.ComponentModel.Composition;

namespace ShaderlabVSPro.Shaderlab
{
    [Export(typeof(IViewTaggerProvider))]
    [ContentType(Constants.ContentType)]
    [TagType(typeof(TextMarkerTag))]
    internal class ShaderlabBraceMatchingTaggerProvider : IViewTaggerProvider
    {
        public ITagger<T> CreateTagger<T>(ITextView textView, ITextBuffer buffer) where T : ITag
        {
            // Returning null tells the editor that this provider supplies no tagger for the
            // request.
            if (textView == null || buffer == null)
                return null;

            // The as cast yields null when T cannot be satisfied by ShaderlabBracesTagger.
            return new ShaderlabBracesTagger(textView, buffer) as ITagger<T>;
        }
    }
}

/*
 * Exports the outlining tagger for Shaderlab buffers and keeps one ShaderlabOutlining per buffer
 * in its property bag, so repeated requests for the same buffer share one tagger.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace ShaderlabVSPro.Shaderlab
{
    [Export(typeof(ITaggerProvider))]
    [TagType(typeof(OutliningRegionTag))]
    [ContentType(Constants.ContentType)]
    internal class ShaderlabOutliningTagProvider : ITaggerProvider
    {
        public ITagger<T> CreateTagger<T>(ITextBuffer buffer) where T : ITag
        {
            return buffer.Properties.GetOrCreateSingletonProperty<ITagger<T>>(() => new ShaderlabOutlining(buffer) as ITagger<T>);
        }
    }
}

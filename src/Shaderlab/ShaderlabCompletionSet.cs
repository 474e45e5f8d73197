using System.Collections.Generic;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;

namespace ShaderlabVSPro.Shaderlab
{
    /// <summary>
    /// The completion set the Shaderlab completion source offers. Filtering and best-match
    /// selection are the base set's, by display text.
    /// </summary>
    internal class ShaderlabCompletionSet : CompletionSet
    {
        public ShaderlabCompletionSet(string moniker, string displayName, ITrackingSpan applicableTo, IEnumerable<Completion> completions, IEnumerable<Completion> completionBuilders)
            : base(moniker, displayName, applicableTo, completions, completionBuilders)
        {
        }
    }
}

/*
 * Supplies hover quick info for Shaderlab buffers. Built-in documentation for values, functions,
 * Intellisense items and tags is merged once into a static table shared by every instance, and
 * later sources replace earlier entries with the same key. On a hover, the word under the trigger
 * point must lie outside block comments and hold only letters, digits and underscores. A built-in
 * entry wins; otherwise ShaderlabService supplies the word's definition comments and variable
 * type, shown as plain or classified text.
 */
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Adornments;
using Microsoft.VisualStudio.Text.Operations;
using ShaderlabVSPro.LanguageServices;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ShaderlabVSPro.Shaderlab
{
    internal class ShaderlabQuickInfoSource : IAsyncQuickInfoSource
    {
        private ShaderlabQuickInfoSourceProvider provider;
        private ITextBuffer textBuffer;

        /// <summary>
        /// Static, so the first instance builds it and all later instances in the process reuse it.
        /// </summary>
        static Dictionary<string, string> BuiltInQuickInfos;

        private bool isDisposed;
        public ShaderlabQuickInfoSource(ShaderlabQuickInfoSourceProvider provider, ITextBuffer textBuffer)
        {
            this.provider = provider;
            this.textBuffer = textBuffer;
            this.isDisposed = false;

            QuickInfoInitIfNeeds();
        }

        public void Dispose()
        {
            // Guards repeat calls; nothing is released beyond setting the flag and suppressing
            // finalization.
            if (!isDisposed)
            {
                System.GC.SuppressFinalize(this);
                isDisposed = true;
            }
        }

        void QuickInfoInitIfNeeds() 
        {
            if (BuiltInQuickInfos == null)
            {
                BuiltInQuickInfos = new Dictionary<string, string>();

                // Order sets precedence: Values first, then Functions, then Intellisense items and
                // tags, each overwriting any same key added before it.
                AddQuickInfoFromDataCategory(DataManager.Instance.Values, (ValueDocument v) => v.documentation);
                AddQuickInfoFromDataCategory(DataManager.Instance.Functions, (FunctionDocument v) => v.documentation);

                AddIntelliseDataToQuickInfo();
            }
        }

        void AddIntelliseDataToQuickInfo() 
        {
            foreach (var i in DataManager.Instance.Intellisenses.Items)
            {
                AddOrUpdateToQuickInfo(i.Key, i.Value.documentation);
            }

            foreach (var i in DataManager.Instance.Intellisenses.Tags)
            {
                AddOrUpdateToQuickInfo(i.Key, i.Value.documentation);
            }
        }

        /// <summary>
        /// Last writer wins: an existing key gets the new text, so a duplicate key never throws.
        /// </summary>
        void AddOrUpdateToQuickInfo(string key, string value) 
        {
            if (!BuiltInQuickInfos.ContainsKey(key))
            {
                BuiltInQuickInfos.Add(key, value);
            }
            else 
            {
                BuiltInQuickInfos[key] = value;
            }
        }

        /// <summary>
        /// The getter picks the documentation string out of each item type, letting one loop serve
        /// both Values and Functions.
        /// </summary>
        void AddQuickInfoFromDataCategory<T>(DataCategory<Dictionary<string, T>> dataCategory, System.Func<T, string> getter) 
        {
            foreach (var i in dataCategory.Items)
            {
                AddOrUpdateToQuickInfo(i.Key, getter(i.Value));
            }
        }

        public Task<QuickInfoItem> GetQuickInfoItemAsync(IAsyncQuickInfoSession session, CancellationToken cancellationToken)
        {
            // Null when the trigger point cannot be mapped to this buffer's current snapshot, and
            // then no quick info is shown.
            SnapshotPoint? triggerPoint = session.GetTriggerPoint(textBuffer.CurrentSnapshot);
            if (triggerPoint == null)
                return System.Threading.Tasks.Task.FromResult<QuickInfoItem>(null);

            // Don't bring up quick info in comment region.
            List<Span> cachedBlockCommontSpan = Utilities.GetBlockCommentSpans(textBuffer.CurrentSnapshot);
            if (Utilities.IsInCommentRegion(triggerPoint.Value, cachedBlockCommontSpan))
                return System.Threading.Tasks.Task.FromResult<QuickInfoItem>(null);

            ITextStructureNavigator navigator = provider.NavigatorService.GetTextStructureNavigator(textBuffer);

            ITextSnapshot snapshot = triggerPoint.Value.Snapshot;
            TextExtent extent = navigator.GetExtentOfWord(triggerPoint.Value);
            
            // Whitespace and other insignificant extents give no quick info.
            if (!extent.IsSignificant) return System.Threading.Tasks.Task.FromResult<QuickInfoItem>(null);
            

            SnapshotSpan span = navigator.GetExtentOfWord(triggerPoint.Value).Span;

            string keyword = span.GetText().Trim();

            //不允包括含有符号的Word，过滤Word包括点或其他符号
            if (string.IsNullOrEmpty(keyword) || !keyword.All(c => char.IsLetterOrDigit(c) || c == '_'))
                return System.Threading.Tasks.Task.FromResult<QuickInfoItem>(null);

            // The span starts at the word's start and is as long as the trimmed keyword;
            // EdgeInclusive lets it grow with typing at either edge.
            ITrackingSpan tracking = snapshot.CreateTrackingSpan(span.Start.Position, keyword.Length, SpanTrackingMode.EdgeInclusive);

            QuickInfoItem quickInfo;

            string doc;
            // A key that is present with empty documentation counts as missing and falls through
            // to the definition lookup.
            BuiltInQuickInfos.TryGetValue(keyword, out doc);
            if (!string.IsNullOrEmpty(doc))
            {
                quickInfo = new QuickInfoItem(tracking, doc);
                return System.Threading.Tasks.Task.FromResult<QuickInfoItem>(quickInfo);
            }


            // Comment lines tied to the word's definition, possibly none; every path below uses
            // them.
            List<string> structDefinitions = ShaderlabService.TryGetDefinitionCommentLines(triggerPoint.Value.Position, session.TextView.TextSnapshot, provider.textBufferFactoryService, provider.textDocumentFactoryService, provider.NavigatorService);

            ITextDocument cacheDocument;
            if (provider.textDocumentFactoryService.TryGetTextDocument(textBuffer, out cacheDocument))
            {
                string cacheContent = textBuffer.CurrentSnapshot.GetText();
                string path = cacheDocument.FilePath;
                // Types are parsed from the whole current text on each hover.
                List<TypeInformation> cacheTypes = ShaderlabService.GetAllTypesInDocument(cacheContent, path);

                int index = span.End.Position;
                // Moves one character past the word, clamped to the last character: in a
                // 100-character text a word ending at 40 gives 41, and one ending at 98 or later
                // gives 99.
                index = (index < cacheContent.Length - 2) ? index + 1 : cacheContent.Length - 1;

                
                string typeName = ShaderlabService.GetVariablesTypeName(cacheContent, path, index, cacheTypes);
                // With no variable type, the tip shows the definition comments joined by spaces,
                // or the bare keyword when there are none.
                if (string.IsNullOrEmpty(typeName)) 
                {
                    quickInfo = new QuickInfoItem(tracking, (structDefinitions.Count > 0) ? string.Join(" ", structDefinitions) : keyword);
                    return System.Threading.Tasks.Task.FromResult<QuickInfoItem>(quickInfo);
                }

                // A type declared in this document that is not a built-in struct is coloured as a
                // Shaderlab type, and any other type name gets the keyword colour; a
                // document-declared v2f, for example, gives ShaderlabType.
                string typeClassification = cacheTypes.Any(t => t.Label == typeName && !ShaderlabVSDefinition.BuiltInTypes.Contains("struct " + typeName)) ? "ShaderlabType" : "ShaderlabKeyword";
                if (structDefinitions.Count > 0)
                {
                    // Two stacked rows: the type and the word, such as "v2f o", then the
                    // definition comments.
                    ContainerElement quickInfoPanel = new Microsoft.VisualStudio.Text.Adornments.ContainerElement(Microsoft.VisualStudio.Text.Adornments.ContainerElementStyle.Stacked,
                    new Microsoft.VisualStudio.Text.Adornments.ClassifiedTextElement(
                                new Microsoft.VisualStudio.Text.Adornments.ClassifiedTextRun(typeClassification, typeName),
                                new Microsoft.VisualStudio.Text.Adornments.ClassifiedTextRun("ShaderlabText", " "),
                                new Microsoft.VisualStudio.Text.Adornments.ClassifiedTextRun("ShaderlabText", keyword)
                            ),
                            new Microsoft.VisualStudio.Text.Adornments.ClassifiedTextElement(
                                new Microsoft.VisualStudio.Text.Adornments.ClassifiedTextRun("ShaderlabText", string.Join(" ", structDefinitions))
                            )
                        );
                    quickInfo = new QuickInfoItem(tracking, quickInfoPanel);
                }
                else
                {
                    // The same first row, with no comments row beneath it.
                    ContainerElement quickInfoPanel = new Microsoft.VisualStudio.Text.Adornments.ContainerElement(Microsoft.VisualStudio.Text.Adornments.ContainerElementStyle.Stacked,
                    new Microsoft.VisualStudio.Text.Adornments.ClassifiedTextElement(
                            new Microsoft.VisualStudio.Text.Adornments.ClassifiedTextRun(typeClassification, typeName),
                            new Microsoft.VisualStudio.Text.Adornments.ClassifiedTextRun("ShaderlabText", " "),
                            new Microsoft.VisualStudio.Text.Adornments.ClassifiedTextRun("ShaderlabText", keyword)
                        )
                    );

                    quickInfo = new QuickInfoItem(tracking, quickInfoPanel);
                }


                return System.Threading.Tasks.Task.FromResult<QuickInfoItem>(quickInfo);
            }


            // Reached only when the buffer has no text document, and it shows plain text as in the
            // no-type case.
            quickInfo = new QuickInfoItem(tracking, (structDefinitions.Count > 0) ? string.Join(" ", structDefinitions) : keyword);

            return System.Threading.Tasks.Task.FromResult<QuickInfoItem>(quickInfo);
        }
    }
}

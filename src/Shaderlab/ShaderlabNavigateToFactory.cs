/*
 * Lets the Navigate To window list Shaderlab symbols from the document in the active editor view.
 * The MEF-exported factory hands each request a new item provider, and that provider reads the
 * factory's imported editor services. StartSearch cancels any earlier search, then on a pool
 * thread resolves the active view to its text document. It asks ShaderlabService for that
 * document's symbols and reports every top-level symbol and direct child whose name contains the
 * search text, ignoring case. Each hit becomes a NavigateToItem whose kind is mapped from the
 * symbol type and whose display comes from the provider's own display factory.
 */
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Language.NavigateTo.Interfaces;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;
using System;
using System.ComponentModel.Composition;
using System.Threading;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Shell;
using ShaderlabVSPro.LanguageServices;

//https://devblogs.microsoft.com/visualstudio/how-do-i-use-the-navigate-to-window-to-find-my-project-item-files-and-symbols/
namespace ShaderlabVSPro.Shaderlab
{
    [Export(typeof(INavigateToItemProviderFactory))]
    [Name("ShaderlabNavigateToFactory")]
    [ContentType("Shaderlab")]
    internal class ShaderlabNavigateToFactory : INavigateToItemProviderFactory
    {
        /// <summary>
        /// Set by MEF import; the provider reaches these through its factory field, and
        /// glyphService feeds the icon factory it builds.
        /// </summary>
        [Import] internal IVsEditorAdaptersFactoryService adaptersFactoryService { get; set; }
        [Import] internal ITextDocumentFactoryService textDocumentFactoryService { get; set; }
        [Import] internal IGlyphService glyphService { get; set; }

        /// <summary>
        /// Always succeeds and builds a fresh provider per call, handing it the service provider
        /// used to look up the text manager.
        /// </summary>
        public bool TryCreateNavigateToItemProvider(IServiceProvider serviceProvider, out INavigateToItemProvider provider)
        {
            provider = new ShaderlabNavigateToItemProvider(this, serviceProvider);
            return true;
        }
    }

    internal class ShaderlabNavigateToItemProvider : INavigateToItemProvider
    {
        /// <summary>
        /// Replaced on every StopSearch because a cancelled source stays cancelled; its token only
        /// keeps a queued search from starting, as the search body does not check it.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private ShaderlabNavigateToFactory factory;
        private IServiceProvider serviceProvider;
        private INavigateToItemDisplayFactory displayFactory;
        private Microsoft.VisualStudio.Text.PatternMatching.PatternMatch patternMatch;
        private IVsTextManager vsTextManager;

        public ShaderlabNavigateToItemProvider(ShaderlabNavigateToFactory factory, IServiceProvider serviceProvider)
        {
            this.factory = factory;
            this.serviceProvider = serviceProvider;
            this.displayFactory = new ShaderlabNavigateToItemDisplayFactory(new ShaderlabNavigateToIconFactory(this.factory.glyphService), serviceProvider);
            // One Substring match, not case sensitive, is built once and shared by every item this
            // provider reports.
            this.patternMatch = new Microsoft.VisualStudio.Text.PatternMatching.PatternMatch(Microsoft.VisualStudio.Text.PatternMatching.PatternMatchKind.Substring, false, false);
            // Null when the service cannot be found; StartSearch then reports done at once with no
            // items.
            this.vsTextManager = serviceProvider.GetService(typeof(SVsTextManager)) as IVsTextManager;
        }

        public void Dispose()
        {
            StopSearch();
            ((ShaderlabNavigateToItemDisplayFactory)displayFactory).Dispose();
        }

        public void StartSearch(INavigateToCallback callback, string searchValue)
        {
            // Cancels the previous search's token first, so a new search replaces any earlier one
            // on this provider.
            StopSearch();

            if (vsTextManager == null)
            {
                callback.Done();
                return;
            }

            // Searches only the document in the active view, off the UI thread. However the work
            // ends, even cancelled before it starts, the callback is told the search is done.
            System.Threading.Tasks.Task.Run(() =>
            {

                IVsTextView vsTextView = null;
                // The 0 asks for the active view whether or not it has focus, and the null buffer
                // accepts a view on any buffer.
                vsTextManager.GetActiveView(0, null, out vsTextView);

                IWpfTextView textView = factory.adaptersFactoryService.GetWpfTextView(vsTextView);
                // No active view, or one that is not a text view.
                if (textView == null)
                    return;
                ITextDocument textDocument;
                // A buffer with no text document leaves textDocument null and ends the search with
                // no items.
                factory.textDocumentFactoryService.TryGetTextDocument(textView.TextBuffer, out textDocument);

                if (textDocument == null)
                    return;

                string filePath = textDocument.FilePath;
                ITextSnapshot snapshot = textDocument.TextBuffer.CurrentSnapshot;
                string fileName = System.IO.Path.GetFileName(filePath);

                // An empty path gives nothing to pass to ShaderlabService, so no items are
                // reported.
                if (string.IsNullOrEmpty(filePath) || snapshot == null)
                    return;

                // Matching lowercases both sides, so searching "tex" finds a symbol named
                // "_MainTex".
                ShaderlabService.GetDocumentSymbols(filePath, snapshot, true).ForEach(sym =>
                {
                    if (sym.Name.ToLower().Contains(searchValue.ToLower()))
                    {
                        callback.AddItem(ToItem(sym));
                    }

                    // Children are searched one level deep only and independently of the parent,
                    // so a child can match when its parent does not.
                    foreach (var child in sym.Children)
                    {
                        if (child.Name.ToLower().Contains(searchValue.ToLower()))
                        {
                            callback.AddItem(ToItem(child));
                        }
                    }
                });
            }, _cancellationTokenSource.Token).ContinueWith(task => callback.Done(), System.Threading.Tasks.TaskScheduler.Default);
        }

        NavigateToItem ToItem(CodeSymbol symbol)
        {
            // The symbol itself becomes the item's tag, and every item carries the same shared
            // pattern match and display factory.
            NavigateToItem item = new NavigateToItem(symbol.Name, ToKind(symbol.Type), "Shaderlab", null, symbol, patternMatch, displayFactory);
            return item;
        }

        string ToKind(ShaderlabKindType kindType)
        {
            // Several Shaderlab kinds share one Navigate To kind: Values and Constants become
            // Constant, Variables becomes Field, Folder and File become File, and Macros becomes
            // Property.
            switch (kindType)
            {
                case ShaderlabKindType.Type:
                    return NavigateToItemKind.Structure;
                case ShaderlabKindType.Property:
                    return NavigateToItemKind.Property;
                case ShaderlabKindType.Event:
                    return NavigateToItemKind.Event;
                case ShaderlabKindType.Field:
                    return NavigateToItemKind.Field;
                case ShaderlabKindType.Method:
                    return NavigateToItemKind.Method;
                case ShaderlabKindType.Values:
                    return NavigateToItemKind.Constant;
                case ShaderlabKindType.Constants:
                    return NavigateToItemKind.Constant;
                case ShaderlabKindType.Variables:
                    return NavigateToItemKind.Field;
                case ShaderlabKindType.Folder:
                    return NavigateToItemKind.File;
                case ShaderlabKindType.File:
                    return NavigateToItemKind.File;
                case ShaderlabKindType.Macros:
                    return NavigateToItemKind.Property;
            }

            // Kinds with no case above, such as KeyWords, Literal and Snippet, are listed as
            // OtherSymbol.
            return NavigateToItemKind.OtherSymbol;
        }

        public void StopSearch()
        {
            // The old token is cancelled, then a fresh source is swapped in for the next
            // StartSearch.
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();
        }
    }
}

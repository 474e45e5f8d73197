using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.VisualStudio.Commanding;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Adornments;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Editor.Commanding;
using Microsoft.VisualStudio.Text.Editor.Commanding.Commands;
using Microsoft.VisualStudio.Text.Operations;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using Shaderlab.Stubs;
using ShaderlabVSPro.LanguageServices;

namespace ShaderlabHost
{
    /// <summary>
    /// Plays Visual Studio's part for one document: the extension's MEF parts composed with the
    /// stand-in editor services, a buffer with the "Shaderlab" content type, its text document and
    /// a view, and one method per job that calls the export Visual Studio would call.
    /// </summary>
    public class EditorHost
    {
        public static readonly IContentType ShaderlabContentType = new ContentType("Shaderlab", new ContentType("code", new ContentType("text")));

        private static readonly Lazy<CompositionContainer> Container = new Lazy<CompositionContainer>(Compose);

        public EditorHost(string filePath, string text)
        {
            Buffer = new Shaderlab.Stubs.TextBuffer(text, ShaderlabContentType);
            Document = Service<ITextDocumentFactoryService>().CreateTextDocument(Buffer, Path.GetFullPath(filePath));
            View = new TextView(Buffer);
        }

        public ITextBuffer Buffer { get; }

        public ITextDocument Document { get; }

        public ITextView View { get; }

        public string Text => Buffer.CurrentSnapshot.GetText();

        public int Caret => View.Caret.Position.BufferPosition.Position;

        /// <summary>
        /// The extension's types that load here, without the WPF format definitions, and the
        /// stand-in services. There is no Visual Studio shell, so the service provider is null.
        /// </summary>
        private static CompositionContainer Compose()
        {
            var extensionTypes = Assembly.Load("ShaderlabVSPro").GetTypes().Where(LoadsWithoutWpf);
            var catalog = new TypeCatalog(extensionTypes.Concat(typeof(TextView).Assembly.GetTypes()));
            var container = new CompositionContainer(catalog, CompositionOptions.IsThreadSafe);
            container.ComposeExportedValue<SVsServiceProvider>(null);
            return container;
        }

        /// <summary>
        /// MEF reads every member of a part, and a member whose signature names a WPF type cannot
        /// load here; such types, and the format definitions, stay out of the catalog.
        /// </summary>
        private static bool LoadsWithoutWpf(Type type)
        {
            try
            {
                return new TypeCatalog(type).Parts.SelectMany(p => p.ExportDefinitions)
                    .All(e => e.ContractName != "Microsoft.VisualStudio.Text.Classification.EditorFormatDefinition");
            }
            catch (TypeLoadException)
            {
                return false;
            }
            catch (FileNotFoundException)
            {
                return false;
            }
        }

        public static T Service<T>() => Container.Value.GetExportedValue<T>();

        /// <summary>
        /// The Shaderlab export of contract T, and with a name, the one of that name.
        /// </summary>
        public static T Export<T>(string name = null)
        {
            return Container.Value.GetExports<T, IDictionary<string, object>>()
                .First(e => e.Metadata.TryGetValue("ContentTypes", out object types) && ((IEnumerable<string>)types).Contains("Shaderlab")
                    && (name == null || name.Equals(e.Metadata["Name"])))
                .Value;
        }

        public int Position(int line, int column) => Buffer.CurrentSnapshot.GetLineFromLineNumber(line).Start.Position + column;

        public void MoveCaret(int position) => View.Caret.MoveTo(new SnapshotPoint(Buffer.CurrentSnapshot, position));

        public void Select(int start, int end) => View.Selection.Select(new SnapshotSpan(Buffer.CurrentSnapshot, Span.FromBounds(start, end)), false);

        private bool RunCommand<TArgs>(string handlerName, TArgs args) where TArgs : CommandArgs
        {
            var handler = (ICommandHandler<TArgs>)Export<ICommandHandler>(handlerName);
            return handler.ExecuteCommand(args, new CommandExecutionContext(new UIThreadOperationContext()));
        }

        /// <summary>
        /// Classifies line by line, as the editor asks for visible lines. Block comment spans come
        /// back with every line, so each span is listed once.
        /// </summary>
        public List<ClassificationSpan> Classify()
        {
            var classifier = Export<IClassifierProvider>().GetClassifier(Buffer);
            var seen = new HashSet<string>();
            var spans = new List<ClassificationSpan>();
            foreach (var line in Buffer.CurrentSnapshot.Lines)
            {
                foreach (var span in classifier.GetClassificationSpans(line.Extent))
                {
                    if (seen.Add(span.Span.Span + span.ClassificationType.Classification))
                    {
                        spans.Add(span);
                    }
                }
            }

            return spans.OrderBy(s => s.Span.Start.Position).ToList();
        }

        public List<ITagSpan<IOutliningRegionTag>> Outline()
        {
            var tagger = Export<ITaggerProvider>().CreateTagger<IOutliningRegionTag>(Buffer);
            var all = new NormalizedSnapshotSpanCollection(new SnapshotSpan(Buffer.CurrentSnapshot, 0, Buffer.CurrentSnapshot.Length));
            return tagger.GetTags(all).OrderBy(t => t.Span.Start.Position).ToList();
        }

        public List<SnapshotSpan> Braces(int caret)
        {
            var tagger = Export<IViewTaggerProvider>().CreateTagger<TextMarkerTag>(View, Buffer);
            MoveCaret(caret);
            var all = new NormalizedSnapshotSpanCollection(new SnapshotSpan(Buffer.CurrentSnapshot, 0, Buffer.CurrentSnapshot.Length));
            return tagger.GetTags(all).Select(t => t.Span).ToList();
        }

        public int? Indent(int line)
        {
            return Export<ISmartIndentProvider>().CreateSmartIndent(View).GetDesiredIndentation(Buffer.CurrentSnapshot.GetLineFromLineNumber(line));
        }

        public string Format()
        {
            RunCommand("ShaderlabFormatDocumentHandler", new FormatDocumentCommandArgs(View, Buffer));
            return Text;
        }

        public string FormatSelection(int start, int end)
        {
            Select(start, end);
            RunCommand("ShaderlabFormatSelectionHandler", new FormatSelectionCommandArgs(View, Buffer));
            return Text;
        }

        public string Comment(int firstLine, int lastLine) =>
            RunOnLines(firstLine, lastLine, "ShaderlabCommentSelectionHandler", new CommentSelectionCommandArgs(View, Buffer));

        public string Uncomment(int firstLine, int lastLine) =>
            RunOnLines(firstLine, lastLine, "ShaderlabUnCommentSelectionHandler", new UncommentSelectionCommandArgs(View, Buffer));

        public string ToggleComment(int firstLine, int lastLine) =>
            RunOnLines(firstLine, lastLine, "ShaderlabToggleLineComment", new ToggleLineCommentCommandArgs(View, Buffer));

        /// <summary>
        /// Selects the lines from the start of the first to the end of the last, runs the command
        /// and returns the new text.
        /// </summary>
        private string RunOnLines<TArgs>(int firstLine, int lastLine, string handlerName, TArgs args) where TArgs : CommandArgs
        {
            var snapshot = Buffer.CurrentSnapshot;
            Select(snapshot.GetLineFromLineNumber(firstLine).Start, snapshot.GetLineFromLineNumber(lastLine).End);
            RunCommand(handlerName, args);
            return Text;
        }

        /// <summary>
        /// Formats with the caret at the given position, then undoes. The undo handler leaves the
        /// undo itself to the editor, which puts the old text back here, and moves the caret once
        /// that is done, from a continuation posted to the UI thread.
        /// </summary>
        public (int formatted, int undone) UndoAfterFormat(int caret)
        {
            MoveCaret(caret);
            string original = Text;
            Format();
            int formatted = Caret;

            var uiThread = new QueueSynchronizationContext();
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(uiThread);
            try
            {
                if (!RunCommand("ShaderlabUndo", new UndoCommandArgs(View, Buffer)))
                {
                    using (var edit = Buffer.CreateEdit())
                    {
                        edit.Replace(new Span(0, Buffer.CurrentSnapshot.Length), original);
                        edit.Apply();
                    }
                }
                uiThread.RunPosted();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }

            return (formatted, Caret);
        }

        /// <summary>
        /// The quick info content as text: a plain string, or the runs of each classified line.
        /// </summary>
        public string QuickInfo(int position)
        {
            var source = Export<IAsyncQuickInfoSourceProvider>().TryCreateQuickInfoSource(Buffer);
            var session = new QuickInfoSession(View, Buffer.CurrentSnapshot.CreateTrackingPoint(position, PointTrackingMode.Positive));
            var item = source.GetQuickInfoItemAsync(session, CancellationToken.None).Result;
            return item == null ? null : ContentText(item.Item);
        }

        private static string ContentText(object content)
        {
            switch (content)
            {
                case ContainerElement container:
                    return string.Join("\n", container.Elements.Select(ContentText));
                case ClassifiedTextElement text:
                    return string.Concat(text.Runs.Select(r => r.Text));
                default:
                    return content?.ToString();
            }
        }

        public List<ISignature> Signatures(int position)
        {
            var source = Export<ISignatureHelpSourceProvider>().TryCreateSignatureHelpSource(Buffer);
            var session = new SignatureHelpSession(Buffer.CurrentSnapshot.CreateTrackingPoint(position, PointTrackingMode.Positive));
            var signatures = new List<ISignature>();
            source.AugmentSignatureHelpSession(session, signatures);
            return signatures;
        }

        /// <summary>
        /// Looks up the word before the caret, as the go-to-definition command does; opening the
        /// file is the shell's part.
        /// </summary>
        internal Location Definition(int caret, out string searchedWord)
        {
            return ShaderlabService.GetDefinitionLocation(caret - 1, Buffer.CurrentSnapshot, Service<ITextBufferFactoryService>(),
                Service<ITextDocumentFactoryService>(), Service<ITextStructureNavigatorSelectorService>(), out searchedWord, out ITextDocument document);
        }

        /// <summary>
        /// The symbols Navigate To offers for a search text: top-level symbols and their children
        /// whose names contain it, ignoring case.
        /// </summary>
        internal List<CodeSymbol> Symbols(string searchValue)
        {
            var found = new List<CodeSymbol>();
            foreach (var symbol in ShaderlabService.GetDocumentSymbols(Document.FilePath, Buffer.CurrentSnapshot, true))
            {
                found.AddRange(new[] { symbol }.Concat(symbol.Children).Where(s => s.Name.ToLower().Contains(searchValue.ToLower())));
            }

            return found.OrderBy(s => s.Start).ToList();
        }

        /// <summary>
        /// Stands for the UI thread: continuations posted to it run when the host pumps it.
        /// </summary>
        private class QueueSynchronizationContext : SynchronizationContext
        {
            private readonly BlockingCollection<Action> posted = new BlockingCollection<Action>();

            public override void Post(SendOrPostCallback callback, object state) => posted.Add(() => callback(state));

            public void RunPosted()
            {
                if (posted.TryTake(out Action action, TimeSpan.FromSeconds(10)))
                {
                    action();
                }
            }
        }
    }
}

// Stand-in for the Visual Studio editor: the word navigator, the classification type registry,
// the quick info and signature help sessions and the UI thread operation context that commands
// run with. Members the extension does not call throw NotImplementedException.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Operations;
using Microsoft.VisualStudio.Utilities;

namespace Shaderlab.Stubs
{
    [Export(typeof(ITextStructureNavigatorSelectorService))]
    public class TextStructureNavigatorSelectorService : ITextStructureNavigatorSelectorService
    {
        /// <summary>
        /// Returns a word navigator for every buffer and ignores the buffer's content type, whereas
        /// the editor's service picks the navigator registered for that content type.
        /// </summary>
        public ITextStructureNavigator GetTextStructureNavigator(ITextBuffer textBuffer) => new WordNavigator(textBuffer);

        ITextStructureNavigator ITextStructureNavigatorSelectorService.CreateTextStructureNavigator(ITextBuffer textBuffer, IContentType contentType) => throw new NotImplementedException();
    }

    /// <summary>
    /// A word is a run of letters, digits and '_', and is significant. Any other character is an
    /// extent of its own that is not.
    /// </summary>
    public class WordNavigator : ITextStructureNavigator
    {
        private readonly ITextBuffer textBuffer;

        internal WordNavigator(ITextBuffer textBuffer)
        {
            this.textBuffer = textBuffer;
        }

        IContentType ITextStructureNavigator.ContentType => throw new NotImplementedException();

        public TextExtent GetExtentOfWord(SnapshotPoint currentPosition)
        {
            var snapshot = currentPosition.Snapshot;
            int position = currentPosition.Position;
            if (position == snapshot.Length || !IsWordChar(snapshot[position]))
            {
                return new TextExtent(new SnapshotSpan(snapshot, position, position == snapshot.Length ? 0 : 1), false);
            }

            int start = position;
            while (start > 0 && IsWordChar(snapshot[start - 1]))
            {
                start--;
            }

            int end = position;
            while (end < snapshot.Length && IsWordChar(snapshot[end]))
            {
                end++;
            }

            return new TextExtent(new SnapshotSpan(snapshot, start, end - start), true);
        }

        private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_';

        SnapshotSpan ITextStructureNavigator.GetSpanOfEnclosing(SnapshotSpan activeSpan) => throw new NotImplementedException();
        SnapshotSpan ITextStructureNavigator.GetSpanOfFirstChild(SnapshotSpan activeSpan) => throw new NotImplementedException();
        SnapshotSpan ITextStructureNavigator.GetSpanOfNextSibling(SnapshotSpan activeSpan) => throw new NotImplementedException();
        SnapshotSpan ITextStructureNavigator.GetSpanOfPreviousSibling(SnapshotSpan activeSpan) => throw new NotImplementedException();
    }

    /// <summary>
    /// Knows the classification types that the composed parts define, by their Name.
    /// </summary>
    [Export(typeof(IClassificationTypeRegistryService))]
    public class ClassificationTypeRegistryService : IClassificationTypeRegistryService
    {
        private readonly Dictionary<string, IClassificationType> types = new Dictionary<string, IClassificationType>();

        [ImportMany(typeof(ClassificationTypeDefinition))]
        internal IEnumerable<Lazy<ClassificationTypeDefinition, IDictionary<string, object>>> Definitions { get; set; }

        /// <summary>
        /// Base types named in a definition's metadata are not recorded, so every type handed out
        /// here has none, and a name with no definition is cached as null.
        /// </summary>
        public IClassificationType GetClassificationType(string type)
        {
            if (!types.ContainsKey(type))
            {
                bool defined = Definitions.Any(d => d.Metadata.TryGetValue("Name", out object name) && type.Equals(name));
                types[type] = defined ? new ClassificationType(type) : null;
            }

            return types[type];
        }

        IClassificationType IClassificationTypeRegistryService.CreateClassificationType(string type, IEnumerable<IClassificationType> baseTypes) => throw new NotImplementedException();
        IClassificationType IClassificationTypeRegistryService.CreateTransientClassificationType(IEnumerable<IClassificationType> baseTypes) => throw new NotImplementedException();
        IClassificationType IClassificationTypeRegistryService.CreateTransientClassificationType(IClassificationType[] baseTypes) => throw new NotImplementedException();
        ILayeredClassificationType IClassificationTypeRegistryService.GetClassificationType(ClassificationLayer layer, string type) => throw new NotImplementedException();
        ILayeredClassificationType IClassificationTypeRegistryService.CreateClassificationType(ClassificationLayer layer, string type, IEnumerable<IClassificationType> baseTypes) => throw new NotImplementedException();
    }

    public class ClassificationType : IClassificationType
    {
        internal ClassificationType(string classification)
        {
            Classification = classification;
        }

        public string Classification { get; }

        IEnumerable<IClassificationType> IClassificationType.BaseTypes => throw new NotImplementedException();

        /// <summary>
        /// Throws here, whereas the editor answers true for the type's own name and for the names
        /// of its base types.
        /// </summary>
        bool IClassificationType.IsOfType(string type) => throw new NotImplementedException();
    }

    public class QuickInfoSession : IAsyncQuickInfoSession
    {
        private readonly ITrackingPoint triggerPoint;

        public QuickInfoSession(ITextView textView, ITrackingPoint triggerPoint)
        {
            TextView = textView;
            this.triggerPoint = triggerPoint;
        }

        public ITextView TextView { get; }

        /// <summary>
        /// Gives null for any buffer but the trigger point's own, whereas the editor's session maps
        /// the point through the view's buffer graph into other buffers.
        /// </summary>
        public SnapshotPoint? GetTriggerPoint(ITextSnapshot snapshot) => snapshot.TextBuffer == triggerPoint.TextBuffer ? triggerPoint.GetPoint(snapshot) : (SnapshotPoint?)null;

        PropertyCollection IPropertyOwner.Properties => throw new NotImplementedException();

        ITrackingPoint IAsyncQuickInfoSession.GetTriggerPoint(ITextBuffer textBuffer) => throw new NotImplementedException();
        Task IAsyncQuickInfoSession.DismissAsync() => throw new NotImplementedException();
        ITrackingSpan IAsyncQuickInfoSession.ApplicableToSpan => throw new NotImplementedException();
        IEnumerable<object> IAsyncQuickInfoSession.Content => throw new NotImplementedException();
        bool IAsyncQuickInfoSession.HasInteractiveContent => throw new NotImplementedException();
        QuickInfoSessionOptions IAsyncQuickInfoSession.Options => throw new NotImplementedException();
        QuickInfoSessionState IAsyncQuickInfoSession.State => throw new NotImplementedException();
        event EventHandler<QuickInfoSessionStateChangedEventArgs> IAsyncQuickInfoSession.StateChanged { add => throw new NotImplementedException(); remove => throw new NotImplementedException(); }
    }

    public class SignatureHelpSession : ISignatureHelpSession
    {
        private readonly ITrackingPoint triggerPoint;

        public SignatureHelpSession(ITrackingPoint triggerPoint)
        {
            this.triggerPoint = triggerPoint;
        }

        /// <summary>
        /// Like the quick info session, this gives null for any buffer but the trigger point's own,
        /// with no mapping through a buffer graph.
        /// </summary>
        public SnapshotPoint? GetTriggerPoint(ITextSnapshot textSnapshot) => textSnapshot.TextBuffer == triggerPoint.TextBuffer ? triggerPoint.GetPoint(textSnapshot) : (SnapshotPoint?)null;

        ITextView IIntellisenseSession.TextView => throw new NotImplementedException();
        PropertyCollection IPropertyOwner.Properties => throw new NotImplementedException();

        ReadOnlyObservableCollection<ISignature> ISignatureHelpSession.Signatures => throw new NotImplementedException();
        ISignature ISignatureHelpSession.SelectedSignature { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        event EventHandler<SelectedSignatureChangedEventArgs> ISignatureHelpSession.SelectedSignatureChanged { add => throw new NotImplementedException(); remove => throw new NotImplementedException(); }
        ITrackingPoint IIntellisenseSession.GetTriggerPoint(ITextBuffer textBuffer) => throw new NotImplementedException();
        void IIntellisenseSession.Start() => throw new NotImplementedException();
        void IIntellisenseSession.Dismiss() => throw new NotImplementedException();
        void IIntellisenseSession.Recalculate() => throw new NotImplementedException();
        bool IIntellisenseSession.Match() => throw new NotImplementedException();
        void IIntellisenseSession.Collapse() => throw new NotImplementedException();
        IIntellisensePresenter IIntellisenseSession.Presenter => throw new NotImplementedException();
        bool IIntellisenseSession.IsDismissed => throw new NotImplementedException();
        event EventHandler IIntellisenseSession.PresenterChanged { add => throw new NotImplementedException(); remove => throw new NotImplementedException(); }
        event EventHandler IIntellisenseSession.Dismissed { add => throw new NotImplementedException(); remove => throw new NotImplementedException(); }
        event EventHandler IIntellisenseSession.Recalculated { add => throw new NotImplementedException(); remove => throw new NotImplementedException(); }
    }

    /// <summary>
    /// Commands are given a context as the editor does; none of the extension's handlers read it.
    /// </summary>
    public class UIThreadOperationContext : IUIThreadOperationContext
    {
        /// <summary>
        /// Every member throws, including UserCancellationToken and Dispose, which the editor's
        /// context supplies so that a command can observe cancellation and end the operation.
        /// </summary>
        IUIThreadOperationScope IUIThreadOperationContext.AddScope(bool allowCancellation, string description) => throw new NotImplementedException();
        void IUIThreadOperationContext.TakeOwnership() => throw new NotImplementedException();
        CancellationToken IUIThreadOperationContext.UserCancellationToken => throw new NotImplementedException();
        bool IUIThreadOperationContext.AllowCancellation => throw new NotImplementedException();
        string IUIThreadOperationContext.Description => throw new NotImplementedException();
        IEnumerable<IUIThreadOperationScope> IUIThreadOperationContext.Scopes => throw new NotImplementedException();
        void IDisposable.Dispose() => throw new NotImplementedException();
        PropertyCollection IPropertyOwner.Properties => throw new NotImplementedException();
    }
}

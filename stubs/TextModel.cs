// Stand-in for the Visual Studio editor: the text model (buffer, snapshots, lines, versions, edits,
// tracking points and spans, content type). Edits really change the text and tracking really
// follows them; members the extension does not call throw NotImplementedException.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;

namespace Shaderlab.Stubs
{
    public class ContentType : IContentType
    {
        private readonly IContentType[] baseTypes;

        public ContentType(string typeName, params IContentType[] baseTypes)
        {
            TypeName = typeName;
            this.baseTypes = baseTypes;
        }

        public string TypeName { get; }

        string IContentType.DisplayName => throw new NotImplementedException();

        IEnumerable<IContentType> IContentType.BaseTypes => throw new NotImplementedException();

        public bool IsOfType(string type)
        {
            return string.Equals(TypeName, type, StringComparison.OrdinalIgnoreCase) || baseTypes.Any(b => b.IsOfType(type));
        }
    }

    public class TextBuffer : ITextBuffer
    {
        public TextBuffer(string text, IContentType contentType)
        {
            ContentType = contentType;
            CurrentSnapshot = new TextSnapshot(this, new TextVersion(this, 0, text.Length), text);
        }

        public IContentType ContentType { get; }

        public ITextSnapshot CurrentSnapshot { get; private set; }

        public PropertyCollection Properties { get; } = new PropertyCollection();

        public event EventHandler<TextContentChangingEventArgs> Changing;

        public event EventHandler<TextContentChangedEventArgs> Changed;

        public ITextEdit CreateEdit() => new TextEdit(this, (TextSnapshot)CurrentSnapshot);

        /// <summary>
        /// Always true here, whereas the editor's buffer returns false on a thread other than the
        /// one that took ownership of it.
        /// </summary>
        public bool CheckEditAccess() => true;

        /// <summary>
        /// Applies the changes of one edit, all given against the snapshot the edit began on, as a
        /// single new version.
        /// </summary>
        internal ITextSnapshot Apply(TextSnapshot before, List<TextChange> changes)
        {
            bool canceled = false;
            // Only Changing and Changed are raised, whereas the editor's buffer also raises
            // ChangedHighPriority, ChangedLowPriority and PostChanged around an edit.
            Changing?.Invoke(this, new TextContentChangingEventArgs(before, null, args => canceled = true));
            if (canceled || changes.Count == 0)
            {
                return before;
            }

            // The edit's snapshot is not compared with CurrentSnapshot. The editor throws when
            // another edit was applied after this one began. Here the new text is built from the
            // older snapshot and then replaces the current one.
            var ordered = changes.OrderBy(c => c.Position).ToList();
            var text = new StringBuilder();
            int last = 0;
            foreach (var change in ordered)
            {
                text.Append(before.GetText(last, change.Position - last)).Append(change.NewText);
                last = change.Position + change.OldLength;
            }
            text.Append(before.GetText(last, before.Length - last));

            var version = ((TextVersion)before.Version).CreateNext(ordered, text.Length);
            var after = new TextSnapshot(this, version, text.ToString());
            CurrentSnapshot = after;
            Changed?.Invoke(this, new TextContentChangedEventArgs(before, after, EditOptions.None, null));
            return after;
        }

        ITextEdit ITextBuffer.CreateEdit(EditOptions options, int? reiteratedVersionNumber, object editTag) => throw new NotImplementedException();
        IReadOnlyRegionEdit ITextBuffer.CreateReadOnlyRegionEdit() => throw new NotImplementedException();
        void ITextBuffer.TakeThreadOwnership() => throw new NotImplementedException();
        void ITextBuffer.ChangeContentType(IContentType newContentType, object editTag) => throw new NotImplementedException();
        ITextSnapshot ITextBuffer.Insert(int position, string text) => throw new NotImplementedException();
        ITextSnapshot ITextBuffer.Delete(Span deleteSpan) => throw new NotImplementedException();
        ITextSnapshot ITextBuffer.Replace(Span replaceSpan, string replaceWith) => throw new NotImplementedException();
        bool ITextBuffer.IsReadOnly(int position) => throw new NotImplementedException();
        bool ITextBuffer.IsReadOnly(int position, bool isEdit) => throw new NotImplementedException();
        bool ITextBuffer.IsReadOnly(Span span) => throw new NotImplementedException();
        bool ITextBuffer.IsReadOnly(Span span, bool isEdit) => throw new NotImplementedException();
        NormalizedSpanCollection ITextBuffer.GetReadOnlyExtents(Span span) => throw new NotImplementedException();
        bool ITextBuffer.EditInProgress => throw new NotImplementedException();
        event EventHandler<SnapshotSpanEventArgs> ITextBuffer.ReadOnlyRegionsChanged { add => throw new NotImplementedException(); remove => throw new NotImplementedException(); }
        event EventHandler<TextContentChangedEventArgs> ITextBuffer.ChangedLowPriority { add => throw new NotImplementedException(); remove => throw new NotImplementedException(); }
        event EventHandler<TextContentChangedEventArgs> ITextBuffer.ChangedHighPriority { add => throw new NotImplementedException(); remove => throw new NotImplementedException(); }
        event EventHandler ITextBuffer.PostChanged { add => throw new NotImplementedException(); remove => throw new NotImplementedException(); }
        event EventHandler<ContentTypeChangedEventArgs> ITextBuffer.ContentTypeChanged { add => throw new NotImplementedException(); remove => throw new NotImplementedException(); }
    }

    /// <summary>
    /// One replacement of OldLength characters at Position, given against the older version.
    /// </summary>
    internal class TextChange
    {
        public int Position;
        public int OldLength;
        public string NewText;
    }

    public class TextVersion : ITextVersion
    {
        private List<TextChange> changesToNext;

        internal TextVersion(ITextBuffer buffer, int versionNumber, int length)
        {
            TextBuffer = buffer;
            VersionNumber = versionNumber;
            Length = length;
        }

        public ITextVersion Next { get; private set; }

        public int VersionNumber { get; }

        int ITextVersion.ReiteratedVersionNumber => throw new NotImplementedException();

        public int Length { get; }

        public ITextBuffer TextBuffer { get; }

        internal TextVersion CreateNext(List<TextChange> orderedChanges, int newLength)
        {
            changesToNext = orderedChanges;
            var next = new TextVersion(TextBuffer, VersionNumber + 1, newLength);
            Next = next;
            return next;
        }

        /// <summary>
        /// Follows a position from this version to a later one through the changes in between.
        /// A point inside or at the start of replaced text moves to the end of the new text when
        /// its mode is Positive, and to its start otherwise.
        /// </summary>
        internal int TrackForward(int position, PointTrackingMode mode, ITextVersion target)
        {
            // Tracking goes forward only. A target version before this one, or one from another
            // buffer, runs off the end of the chain and throws ArgumentException. The editor can
            // also track a point back to an earlier version.
            TextVersion version = this;
            while (version != target)
            {
                if (version.Next == null)
                {
                    throw new ArgumentException("The target version does not follow this one.");
                }

                int delta = 0;
                foreach (var change in version.changesToNext)
                {
                    int newLength = change.NewText.Length;
                    if (position < change.Position)
                    {
                        break;
                    }

                    bool after = position > change.Position + change.OldLength || (change.OldLength > 0 && position == change.Position + change.OldLength);
                    if (after)
                    {
                        delta += newLength - change.OldLength;
                        continue;
                    }

                    position = change.Position + delta + (mode == PointTrackingMode.Positive ? newLength : 0);
                    delta = 0;
                    break;
                }

                position += delta;
                version = (TextVersion)version.Next;
            }

            return position;
        }

        ITrackingPoint ITextVersion.CreateTrackingPoint(int position, PointTrackingMode trackingMode) => throw new NotImplementedException();
        ITrackingPoint ITextVersion.CreateTrackingPoint(int position, PointTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) => throw new NotImplementedException();
        ITrackingSpan ITextVersion.CreateTrackingSpan(Span span, SpanTrackingMode trackingMode) => throw new NotImplementedException();
        ITrackingSpan ITextVersion.CreateTrackingSpan(Span span, SpanTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) => throw new NotImplementedException();
        ITrackingSpan ITextVersion.CreateTrackingSpan(int start, int length, SpanTrackingMode trackingMode) => throw new NotImplementedException();
        ITrackingSpan ITextVersion.CreateTrackingSpan(int start, int length, SpanTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) => throw new NotImplementedException();
        ITrackingSpan ITextVersion.CreateCustomTrackingSpan(Span span, TrackingFidelityMode trackingFidelity, object customState, CustomTrackToVersion behavior) => throw new NotImplementedException();
        INormalizedTextChangeCollection ITextVersion.Changes => throw new NotImplementedException();
    }

    public class TextSnapshot : ITextSnapshot
    {
        private readonly string text;
        private readonly List<int> lineStarts = new List<int>() { 0 };

        internal TextSnapshot(ITextBuffer buffer, ITextVersion version, string text)
        {
            TextBuffer = buffer;
            Version = version;
            this.text = text;
            // Only \r, \n and \r\n end a line here, whereas the editor's snapshot also breaks
            // lines at U+0085, U+2028 and U+2029.
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                {
                    i++;
                }

                if (text[i] == '\n' || text[i] == '\r')
                {
                    lineStarts.Add(i + 1);
                }
            }
        }

        public ITextBuffer TextBuffer { get; }

        public IContentType ContentType => TextBuffer.ContentType;

        public ITextVersion Version { get; }

        public int Length => text.Length;

        public int LineCount => lineStarts.Count;

        public IEnumerable<ITextSnapshotLine> Lines => Enumerable.Range(0, LineCount).Select(GetLineFromLineNumber);

        public char this[int position] => text[position];

        public string GetText() => text;

        public string GetText(Span span) => text.Substring(span.Start, span.Length);

        public string GetText(int startIndex, int length) => text.Substring(startIndex, length);

        public ITextSnapshotLine GetLineFromLineNumber(int lineNumber)
        {
            if (lineNumber < 0 || lineNumber >= LineCount)
            {
                throw new ArgumentOutOfRangeException(nameof(lineNumber));
            }

            int start = lineStarts[lineNumber];
            int endIncludingBreak = lineNumber + 1 < LineCount ? lineStarts[lineNumber + 1] : text.Length;
            int end = endIncludingBreak;
            while (end > start && (text[end - 1] == '\n' || text[end - 1] == '\r'))
            {
                end--;
            }

            return new TextSnapshotLine(this, lineNumber, start, end, endIncludingBreak);
        }

        public int GetLineNumberFromPosition(int position)
        {
            if (position < 0 || position > text.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(position));
            }

            int index = lineStarts.BinarySearch(position);
            return index >= 0 ? index : ~index - 1;
        }

        public ITextSnapshotLine GetLineFromPosition(int position) => GetLineFromLineNumber(GetLineNumberFromPosition(position));

        public ITrackingPoint CreateTrackingPoint(int position, PointTrackingMode trackingMode) => new TrackingPoint(this, position, trackingMode);

        public ITrackingSpan CreateTrackingSpan(Span span, SpanTrackingMode trackingMode) => new TrackingSpan(this, span, trackingMode);

        public ITrackingSpan CreateTrackingSpan(int start, int length, SpanTrackingMode trackingMode) => new TrackingSpan(this, new Span(start, length), trackingMode);

        char[] ITextSnapshot.ToCharArray(int startIndex, int length) => throw new NotImplementedException();
        void ITextSnapshot.CopyTo(int sourceIndex, char[] destination, int destinationIndex, int count) => throw new NotImplementedException();
        ITrackingPoint ITextSnapshot.CreateTrackingPoint(int position, PointTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) => throw new NotImplementedException();
        ITrackingSpan ITextSnapshot.CreateTrackingSpan(Span span, SpanTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) => throw new NotImplementedException();
        ITrackingSpan ITextSnapshot.CreateTrackingSpan(int start, int length, SpanTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) => throw new NotImplementedException();
        void ITextSnapshot.Write(System.IO.TextWriter writer, Span span) => throw new NotImplementedException();
        void ITextSnapshot.Write(System.IO.TextWriter writer) => throw new NotImplementedException();
    }

    public class TextSnapshotLine : ITextSnapshotLine
    {
        internal TextSnapshotLine(ITextSnapshot snapshot, int lineNumber, int start, int end, int endIncludingLineBreak)
        {
            Snapshot = snapshot;
            LineNumber = lineNumber;
            Start = new SnapshotPoint(snapshot, start);
            End = new SnapshotPoint(snapshot, end);
            EndIncludingLineBreak = new SnapshotPoint(snapshot, endIncludingLineBreak);
        }

        public ITextSnapshot Snapshot { get; }

        public int LineNumber { get; }

        public SnapshotPoint Start { get; }

        public SnapshotPoint End { get; }

        public SnapshotPoint EndIncludingLineBreak { get; }

        public SnapshotSpan Extent => new SnapshotSpan(Start, End);

        SnapshotSpan ITextSnapshotLine.ExtentIncludingLineBreak => throw new NotImplementedException();

        public int Length => End - Start;

        int ITextSnapshotLine.LengthIncludingLineBreak => throw new NotImplementedException();

        int ITextSnapshotLine.LineBreakLength => throw new NotImplementedException();

        public string GetText() => Extent.GetText();

        string ITextSnapshotLine.GetTextIncludingLineBreak() => throw new NotImplementedException();
        string ITextSnapshotLine.GetLineBreakText() => throw new NotImplementedException();
    }

    public class TextEdit : ITextEdit
    {
        private readonly TextBuffer buffer;
        private readonly List<TextChange> changes = new List<TextChange>();

        internal TextEdit(TextBuffer buffer, TextSnapshot snapshot)
        {
            this.buffer = buffer;
            Snapshot = snapshot;
        }

        public ITextSnapshot Snapshot { get; }

        public bool Insert(int position, string text) => Replace(position, 0, text);

        public bool Delete(int startPosition, int charsToDelete) => Replace(startPosition, charsToDelete, string.Empty);

        public bool Delete(Span deleteSpan) => Replace(deleteSpan.Start, deleteSpan.Length, string.Empty);

        public bool Replace(Span replaceSpan, string replaceWith) => Replace(replaceSpan.Start, replaceSpan.Length, replaceWith);

        public bool Replace(int startPosition, int charsToReplace, string replaceWith)
        {
            // Records the change and always returns true, with no check of range, overlap or
            // read-only regions. The editor's edit throws ArgumentOutOfRangeException for a span
            // outside the snapshot, rejects overlapping changes and returns false for a change
            // into a read-only region.
            changes.Add(new TextChange() { Position = startPosition, OldLength = charsToReplace, NewText = replaceWith });
            return true;
        }

        /// <summary>
        /// Nothing stops Apply from running twice on one edit, which the editor forbids with an
        /// exception.
        /// </summary>
        public ITextSnapshot Apply() => buffer.Apply((TextSnapshot)Snapshot, changes);

        /// <summary>
        /// Does nothing here. The editor cancels an edit that is disposed before Apply, while here
        /// its recorded changes are simply never used.
        /// </summary>
        public void Dispose()
        {
        }

        bool ITextEdit.Insert(int position, char[] characterBuffer, int startIndex, int length) => throw new NotImplementedException();
        bool ITextEdit.HasEffectiveChanges => throw new NotImplementedException();
        bool ITextEdit.HasFailedChanges => throw new NotImplementedException();
        void ITextBufferEdit.Cancel() => throw new NotImplementedException();
        bool ITextBufferEdit.Canceled => throw new NotImplementedException();
    }

    public class TrackingPoint : ITrackingPoint
    {
        private readonly ITextSnapshot snapshot;
        private readonly int position;

        internal TrackingPoint(ITextSnapshot snapshot, int position, PointTrackingMode mode)
        {
            this.snapshot = snapshot;
            this.position = position;
            TrackingMode = mode;
        }

        public ITextBuffer TextBuffer => snapshot.TextBuffer;

        public PointTrackingMode TrackingMode { get; }

        public int GetPosition(ITextVersion version) => ((TextVersion)snapshot.Version).TrackForward(position, TrackingMode, version);

        public int GetPosition(ITextSnapshot target) => GetPosition(target.Version);

        public SnapshotPoint GetPoint(ITextSnapshot target) => new SnapshotPoint(target, GetPosition(target));

        char ITrackingPoint.GetCharacter(ITextSnapshot snapshot) => throw new NotImplementedException();
        TrackingFidelityMode ITrackingPoint.TrackingFidelity => throw new NotImplementedException();
    }

    public class TrackingSpan : ITrackingSpan
    {
        private readonly TrackingPoint start;
        private readonly TrackingPoint end;

        internal TrackingSpan(ITextSnapshot snapshot, Span span, SpanTrackingMode mode)
        {
            TrackingMode = mode;
            bool startPositive = mode == SpanTrackingMode.EdgeExclusive || mode == SpanTrackingMode.EdgePositive;
            bool endPositive = mode == SpanTrackingMode.EdgeInclusive || mode == SpanTrackingMode.EdgePositive;
            start = new TrackingPoint(snapshot, span.Start, startPositive ? PointTrackingMode.Positive : PointTrackingMode.Negative);
            end = new TrackingPoint(snapshot, span.End, endPositive ? PointTrackingMode.Positive : PointTrackingMode.Negative);
        }

        public ITextBuffer TextBuffer => start.TextBuffer;

        public SpanTrackingMode TrackingMode { get; }

        public Span GetSpan(ITextVersion version)
        {
            int startPosition = start.GetPosition(version);
            return Span.FromBounds(startPosition, Math.Max(startPosition, end.GetPosition(version)));
        }

        public SnapshotSpan GetSpan(ITextSnapshot snapshot) => new SnapshotSpan(snapshot, GetSpan(snapshot.Version));

        public string GetText(ITextSnapshot snapshot) => GetSpan(snapshot).GetText();

        public SnapshotPoint GetStartPoint(ITextSnapshot snapshot) => GetSpan(snapshot).Start;

        public SnapshotPoint GetEndPoint(ITextSnapshot snapshot) => GetSpan(snapshot).End;

        TrackingFidelityMode ITrackingSpan.TrackingFidelity => throw new NotImplementedException();
    }
}

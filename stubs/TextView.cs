// Stand-in for the Visual Studio editor: a text view with caret, selection, options (tab size,
// convert tabs), an identity buffer graph, a scroller that does nothing and the view lines the
// formatter asks for. Members the extension does not call throw NotImplementedException.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;
using Microsoft.VisualStudio.Text.Projection;
using Microsoft.VisualStudio.Utilities;

namespace Shaderlab.Stubs
{
    public class TextView : ITextView
    {
        public TextView(ITextBuffer textBuffer)
        {
            TextBuffer = textBuffer;
            BufferGraph = new BufferGraph(textBuffer);
            Caret = new TextCaret(this);
            Selection = new TextSelection(this);
        }

        public ITextBuffer TextBuffer { get; }

        public ITextSnapshot TextSnapshot => TextBuffer.CurrentSnapshot;

        public ITextCaret Caret { get; }

        public ITextSelection Selection { get; }

        public IEditorOptions Options { get; } = new EditorOptions();

        public IBufferGraph BufferGraph { get; }

        public IViewScroller ViewScroller { get; } = new ViewScroller();

        /// <summary>
        /// IsClosed is always false in this stub and Close throws; in Visual Studio a view reports
        /// true once it has been closed.
        /// </summary>
        public bool IsClosed => false;

        /// <summary>
        /// This stub gives the whole snapshot line around the position. Visual Studio returns a
        /// line from its formatted layout, and with word wrap that line can cover only part of a
        /// snapshot line.
        /// </summary>
        public ITextViewLine GetTextViewLineContainingBufferPosition(SnapshotPoint bufferPosition) => new TextViewLine(bufferPosition.GetContainingLine());

        PropertyCollection IPropertyOwner.Properties => throw new NotImplementedException();

        void ITextView.DisplayTextLineContainingBufferPosition(SnapshotPoint bufferPosition, double verticalDistance, ViewRelativePosition relativeTo) => throw new NotImplementedException();
        void ITextView.DisplayTextLineContainingBufferPosition(SnapshotPoint bufferPosition, double verticalDistance, ViewRelativePosition relativeTo, double? viewportWidthOverride, double? viewportHeightOverride) => throw new NotImplementedException();
        SnapshotSpan ITextView.GetTextElementSpan(SnapshotPoint point) => throw new NotImplementedException();
        void ITextView.Close() => throw new NotImplementedException();
        void ITextView.QueueSpaceReservationStackRefresh() => throw new NotImplementedException();
        bool ITextView.InLayout => throw new NotImplementedException();
        ITextViewLineCollection ITextView.TextViewLines => throw new NotImplementedException();
        ITrackingSpan ITextView.ProvisionalTextHighlight { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        ITextViewRoleSet ITextView.Roles => throw new NotImplementedException();
        ITextSnapshot ITextView.VisualSnapshot => throw new NotImplementedException();
        ITextViewModel ITextView.TextViewModel => throw new NotImplementedException();
        ITextDataModel ITextView.TextDataModel => throw new NotImplementedException();
        double ITextView.MaxTextRightCoordinate => throw new NotImplementedException();
        double ITextView.ViewportLeft { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        double ITextView.ViewportTop => throw new NotImplementedException();
        double ITextView.ViewportRight => throw new NotImplementedException();
        double ITextView.ViewportBottom => throw new NotImplementedException();
        double ITextView.ViewportWidth => throw new NotImplementedException();
        double ITextView.ViewportHeight => throw new NotImplementedException();
        double ITextView.LineHeight => throw new NotImplementedException();
        bool ITextView.IsMouseOverViewOrAdornments => throw new NotImplementedException();
        bool ITextView.HasAggregateFocus => throw new NotImplementedException();
        event EventHandler<TextViewLayoutChangedEventArgs> ITextView.LayoutChanged { add => throw new NotImplementedException(); remove => throw new NotImplementedException(); }
        event EventHandler ITextView.ViewportLeftChanged { add => throw new NotImplementedException(); remove => throw new NotImplementedException(); }
        event EventHandler ITextView.ViewportHeightChanged { add => throw new NotImplementedException(); remove => throw new NotImplementedException(); }
        event EventHandler ITextView.ViewportWidthChanged { add => throw new NotImplementedException(); remove => throw new NotImplementedException(); }
        event EventHandler<MouseHoverEventArgs> ITextView.MouseHover { add => throw new NotImplementedException(); remove => throw new NotImplementedException(); }
        event EventHandler ITextView.Closed { add => throw new NotImplementedException(); remove => throw new NotImplementedException(); }
        event EventHandler ITextView.LostAggregateFocus { add => throw new NotImplementedException(); remove => throw new NotImplementedException(); }
        event EventHandler ITextView.GotAggregateFocus { add => throw new NotImplementedException(); remove => throw new NotImplementedException(); }
    }

    /// <summary>
    /// The caret keeps a tracking point, so it follows edits made around it.
    /// </summary>
    public class TextCaret : ITextCaret
    {
        private readonly TextView view;
        private ITrackingPoint point;

        internal TextCaret(TextView view)
        {
            this.view = view;
            point = view.TextSnapshot.CreateTrackingPoint(0, PointTrackingMode.Positive);
        }

        public event EventHandler<CaretPositionChangedEventArgs> PositionChanged;

        public CaretPosition Position
        {
            get
            {
                var position = point.GetPoint(view.TextSnapshot);
                // The affinity is always Successor here and the position never lies in virtual
                // space. The Visual Studio caret keeps the affinity and the virtual spaces it was
                // moved with.
                return new CaretPosition(new VirtualSnapshotPoint(position), new MappingPoint(point), PositionAffinity.Successor);
            }
        }

        public CaretPosition MoveTo(SnapshotPoint bufferPosition)
        {
            var oldPosition = Position;
            point = bufferPosition.Snapshot.CreateTrackingPoint(bufferPosition.Position, PointTrackingMode.Positive);
            PositionChanged?.Invoke(this, new CaretPositionChangedEventArgs(view, oldPosition, Position));
            return Position;
        }

        /// <summary>
        /// Virtual spaces in the argument are dropped, so the caret lands at the buffer position
        /// itself. The Visual Studio caret can stay in virtual space past the end of a line.
        /// </summary>
        public CaretPosition MoveTo(VirtualSnapshotPoint bufferPosition) => MoveTo(bufferPosition.Position);

        void ITextCaret.EnsureVisible() => throw new NotImplementedException();
        CaretPosition ITextCaret.MoveTo(ITextViewLine textLine, double xCoordinate) => throw new NotImplementedException();
        CaretPosition ITextCaret.MoveTo(ITextViewLine textLine, double xCoordinate, bool captureHorizontalPosition) => throw new NotImplementedException();
        CaretPosition ITextCaret.MoveTo(ITextViewLine textLine) => throw new NotImplementedException();
        CaretPosition ITextCaret.MoveTo(SnapshotPoint bufferPosition, PositionAffinity caretAffinity) => throw new NotImplementedException();
        CaretPosition ITextCaret.MoveTo(SnapshotPoint bufferPosition, PositionAffinity caretAffinity, bool captureHorizontalPosition) => throw new NotImplementedException();
        CaretPosition ITextCaret.MoveTo(VirtualSnapshotPoint bufferPosition, PositionAffinity caretAffinity) => throw new NotImplementedException();
        CaretPosition ITextCaret.MoveTo(VirtualSnapshotPoint bufferPosition, PositionAffinity caretAffinity, bool captureHorizontalPosition) => throw new NotImplementedException();
        CaretPosition ITextCaret.MoveToPreferredCoordinates() => throw new NotImplementedException();
        CaretPosition ITextCaret.MoveToNextCaretPosition() => throw new NotImplementedException();
        CaretPosition ITextCaret.MoveToPreviousCaretPosition() => throw new NotImplementedException();
        ITextViewLine ITextCaret.ContainingTextViewLine => throw new NotImplementedException();
        double ITextCaret.Left => throw new NotImplementedException();
        double ITextCaret.Width => throw new NotImplementedException();
        double ITextCaret.Right => throw new NotImplementedException();
        double ITextCaret.Top => throw new NotImplementedException();
        double ITextCaret.Height => throw new NotImplementedException();
        double ITextCaret.Bottom => throw new NotImplementedException();
        bool ITextCaret.OverwriteMode => throw new NotImplementedException();
        bool ITextCaret.InVirtualSpace => throw new NotImplementedException();
        bool ITextCaret.IsHidden { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    }

    /// <summary>
    /// With nothing selected, the selection is empty at the caret.
    /// </summary>
    public class TextSelection : ITextSelection
    {
        private readonly TextView view;
        private ITrackingSpan span;

        internal TextSelection(TextView view)
        {
            this.view = view;
        }

        bool ITextSelection.IsActive { get => true; set => throw new NotImplementedException(); }

        public VirtualSnapshotPoint Start => new VirtualSnapshotPoint(span == null ? view.Caret.Position.BufferPosition : span.GetStartPoint(view.TextSnapshot));

        public VirtualSnapshotPoint End => new VirtualSnapshotPoint(span == null ? view.Caret.Position.BufferPosition : span.GetEndPoint(view.TextSnapshot));

        public bool IsEmpty => Start == End;

        /// <summary>
        /// This stub ignores isReversed. In Visual Studio that flag decides which end of the span
        /// becomes the anchor point and which the active point.
        /// </summary>
        public void Select(SnapshotSpan selectionSpan, bool isReversed)
        {
            span = selectionSpan.Snapshot.CreateTrackingSpan(selectionSpan, SpanTrackingMode.EdgeExclusive);
        }

        void ITextSelection.Select(VirtualSnapshotPoint anchorPoint, VirtualSnapshotPoint activePoint) => throw new NotImplementedException();
        VirtualSnapshotSpan? ITextSelection.GetSelectionOnTextViewLine(ITextViewLine line) => throw new NotImplementedException();
        void ITextSelection.Clear() => throw new NotImplementedException();
        ITextView ITextSelection.TextView => throw new NotImplementedException();
        NormalizedSnapshotSpanCollection ITextSelection.SelectedSpans => throw new NotImplementedException();
        ReadOnlyCollection<VirtualSnapshotSpan> ITextSelection.VirtualSelectedSpans => throw new NotImplementedException();
        VirtualSnapshotSpan ITextSelection.StreamSelectionSpan => throw new NotImplementedException();
        TextSelectionMode ITextSelection.Mode { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        bool ITextSelection.IsReversed => throw new NotImplementedException();
        bool ITextSelection.ActivationTracksFocus { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        VirtualSnapshotPoint ITextSelection.ActivePoint => throw new NotImplementedException();
        VirtualSnapshotPoint ITextSelection.AnchorPoint => throw new NotImplementedException();
        event EventHandler ITextSelection.SelectionChanged { add => throw new NotImplementedException(); remove => throw new NotImplementedException(); }
    }

    /// <summary>
    /// Options by name, starting with a tab size of 4 and tabs converted to spaces.
    /// </summary>
    public class EditorOptions : IEditorOptions
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>()
        {
            { DefaultOptions.TabSizeOptionId.Name, 4 },
            { DefaultOptions.ConvertTabsToSpacesOptionId.Name, true },
        };

        /// <summary>
        /// A key missing from the dictionary throws KeyNotFoundException in this stub. In Visual
        /// Studio an option that is defined but was never set gives the default value from its
        /// definition.
        /// </summary>
        public T GetOptionValue<T>(EditorOptionKey<T> key) => (T)values[key.Name];

        /// <summary>
        /// This stub only stores the value and raises no event. In Visual Studio, setting a value
        /// that changes an option raises OptionChanged.
        /// </summary>
        public void SetOptionValue<T>(EditorOptionKey<T> key, T value) => values[key.Name] = value;

        T IEditorOptions.GetOptionValue<T>(string optionId) => throw new NotImplementedException();
        object IEditorOptions.GetOptionValue(string optionId) => throw new NotImplementedException();
        void IEditorOptions.SetOptionValue(string optionId, object value) => throw new NotImplementedException();
        bool IEditorOptions.IsOptionDefined(string optionId, bool localScopeOnly) => throw new NotImplementedException();
        bool IEditorOptions.IsOptionDefined<T>(EditorOptionKey<T> key, bool localScopeOnly) => throw new NotImplementedException();
        bool IEditorOptions.ClearOptionValue(string optionId) => throw new NotImplementedException();
        bool IEditorOptions.ClearOptionValue<T>(EditorOptionKey<T> key) => throw new NotImplementedException();
        IEnumerable<EditorOptionDefinition> IEditorOptions.SupportedOptions => throw new NotImplementedException();
        IEditorOptions IEditorOptions.GlobalOptions => throw new NotImplementedException();
        IEditorOptions IEditorOptions.Parent { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        event EventHandler<EditorOptionChangedEventArgs> IEditorOptions.OptionChanged { add => throw new NotImplementedException(); remove => throw new NotImplementedException(); }
    }

    /// <summary>
    /// A view over a single buffer: mapping down matches that buffer or nothing, and mapping up
    /// follows the point's edits into the target snapshot.
    /// </summary>
    public class BufferGraph : IBufferGraph
    {
        internal BufferGraph(ITextBuffer topBuffer)
        {
            TopBuffer = topBuffer;
        }

        public ITextBuffer TopBuffer { get; }

        public SnapshotPoint? MapDownToFirstMatch(SnapshotPoint position, PointTrackingMode trackingMode, Predicate<ITextSnapshot> match, PositionAffinity affinity)
        {
            // Only the snapshot passed in is tested. A Visual Studio buffer graph walks down
            // through projection buffers to their source buffers, so the two agree only for a
            // buffer with no projections.
            return match(position.Snapshot) ? position : (SnapshotPoint?)null;
        }

        public SnapshotPoint? MapUpToSnapshot(SnapshotPoint point, PointTrackingMode trackingMode, PositionAffinity affinity, ITextSnapshot targetSnapshot)
        {
            if (point.Snapshot.TextBuffer != targetSnapshot.TextBuffer)
            {
                return null;
            }

            return point.Snapshot.CreateTrackingPoint(point.Position, trackingMode).GetPoint(targetSnapshot);
        }

        Collection<ITextBuffer> IBufferGraph.GetTextBuffers(Predicate<ITextBuffer> match) => throw new NotImplementedException();
        IMappingPoint IBufferGraph.CreateMappingPoint(SnapshotPoint point, PointTrackingMode trackingMode) => throw new NotImplementedException();
        IMappingSpan IBufferGraph.CreateMappingSpan(SnapshotSpan span, SpanTrackingMode trackingMode) => throw new NotImplementedException();
        SnapshotPoint? IBufferGraph.MapDownToBuffer(SnapshotPoint position, PointTrackingMode trackingMode, ITextBuffer targetBuffer, PositionAffinity affinity) => throw new NotImplementedException();
        SnapshotPoint? IBufferGraph.MapDownToSnapshot(SnapshotPoint position, PointTrackingMode trackingMode, ITextSnapshot targetSnapshot, PositionAffinity affinity) => throw new NotImplementedException();
        SnapshotPoint? IBufferGraph.MapDownToInsertionPoint(SnapshotPoint position, PointTrackingMode trackingMode, Predicate<ITextSnapshot> match) => throw new NotImplementedException();
        NormalizedSnapshotSpanCollection IBufferGraph.MapDownToBuffer(SnapshotSpan span, SpanTrackingMode trackingMode, ITextBuffer targetBuffer) => throw new NotImplementedException();
        NormalizedSnapshotSpanCollection IBufferGraph.MapDownToSnapshot(SnapshotSpan span, SpanTrackingMode trackingMode, ITextSnapshot targetSnapshot) => throw new NotImplementedException();
        NormalizedSnapshotSpanCollection IBufferGraph.MapDownToFirstMatch(SnapshotSpan span, SpanTrackingMode trackingMode, Predicate<ITextSnapshot> match) => throw new NotImplementedException();
        SnapshotPoint? IBufferGraph.MapUpToBuffer(SnapshotPoint point, PointTrackingMode trackingMode, PositionAffinity affinity, ITextBuffer targetBuffer) => throw new NotImplementedException();
        SnapshotPoint? IBufferGraph.MapUpToFirstMatch(SnapshotPoint point, PointTrackingMode trackingMode, Predicate<ITextSnapshot> match, PositionAffinity affinity) => throw new NotImplementedException();
        NormalizedSnapshotSpanCollection IBufferGraph.MapUpToBuffer(SnapshotSpan span, SpanTrackingMode trackingMode, ITextBuffer targetBuffer) => throw new NotImplementedException();
        NormalizedSnapshotSpanCollection IBufferGraph.MapUpToSnapshot(SnapshotSpan span, SpanTrackingMode trackingMode, ITextSnapshot targetSnapshot) => throw new NotImplementedException();
        NormalizedSnapshotSpanCollection IBufferGraph.MapUpToFirstMatch(SnapshotSpan span, SpanTrackingMode trackingMode, Predicate<ITextSnapshot> match) => throw new NotImplementedException();
        event EventHandler<GraphBuffersChangedEventArgs> IBufferGraph.GraphBuffersChanged { add => throw new NotImplementedException(); remove => throw new NotImplementedException(); }
        event EventHandler<GraphBufferContentTypeChangedEventArgs> IBufferGraph.GraphBufferContentTypeChanged { add => throw new NotImplementedException(); remove => throw new NotImplementedException(); }
    }

    public class ViewScroller : IViewScroller
    {
        /// <summary>
        /// This method does nothing. The Visual Studio scroller moves the viewport so that the span
        /// becomes visible.
        /// </summary>
        public void EnsureSpanVisible(SnapshotSpan span, EnsureSpanVisibleOptions options)
        {
        }

        void IViewScroller.ScrollViewportVerticallyByPixels(double distanceToScroll) => throw new NotImplementedException();
        void IViewScroller.ScrollViewportVerticallyByLine(ScrollDirection direction) => throw new NotImplementedException();
        void IViewScroller.ScrollViewportVerticallyByLines(ScrollDirection direction, int count) => throw new NotImplementedException();
        bool IViewScroller.ScrollViewportVerticallyByPage(ScrollDirection direction) => throw new NotImplementedException();
        void IViewScroller.ScrollViewportHorizontallyByPixels(double distanceToScroll) => throw new NotImplementedException();
        void IViewScroller.EnsureSpanVisible(SnapshotSpan span) => throw new NotImplementedException();
        void IViewScroller.EnsureSpanVisible(VirtualSnapshotSpan span, EnsureSpanVisibleOptions options) => throw new NotImplementedException();
    }

    /// <summary>
    /// A view line is the whole text line here, as there is no word wrap.
    /// </summary>
    public class TextViewLine : ITextViewLine
    {
        private readonly ITextSnapshotLine line;

        internal TextViewLine(ITextSnapshotLine line)
        {
            this.line = line;
        }

        public SnapshotPoint Start => line.Start;

        public SnapshotPoint End => line.End;

        SnapshotPoint? ITextViewLine.GetBufferPositionFromXCoordinate(double xCoordinate, bool textOnly) => throw new NotImplementedException();
        SnapshotPoint? ITextViewLine.GetBufferPositionFromXCoordinate(double xCoordinate) => throw new NotImplementedException();
        VirtualSnapshotPoint ITextViewLine.GetVirtualBufferPositionFromXCoordinate(double xCoordinate) => throw new NotImplementedException();
        VirtualSnapshotPoint ITextViewLine.GetInsertionBufferPositionFromXCoordinate(double xCoordinate) => throw new NotImplementedException();
        bool ITextViewLine.ContainsBufferPosition(SnapshotPoint bufferPosition) => throw new NotImplementedException();
        SnapshotSpan ITextViewLine.GetTextElementSpan(SnapshotPoint bufferPosition) => throw new NotImplementedException();
        TextBounds ITextViewLine.GetCharacterBounds(SnapshotPoint bufferPosition) => throw new NotImplementedException();
        TextBounds ITextViewLine.GetCharacterBounds(VirtualSnapshotPoint bufferPosition) => throw new NotImplementedException();
        TextBounds ITextViewLine.GetExtendedCharacterBounds(SnapshotPoint bufferPosition) => throw new NotImplementedException();
        TextBounds ITextViewLine.GetExtendedCharacterBounds(VirtualSnapshotPoint bufferPosition) => throw new NotImplementedException();
        TextBounds? ITextViewLine.GetAdornmentBounds(object identityTag) => throw new NotImplementedException();
        Collection<TextBounds> ITextViewLine.GetNormalizedTextBounds(SnapshotSpan bufferSpan) => throw new NotImplementedException();
        bool ITextViewLine.IntersectsBufferSpan(SnapshotSpan bufferSpan) => throw new NotImplementedException();
        ReadOnlyCollection<object> ITextViewLine.GetAdornmentTags(object providerTag) => throw new NotImplementedException();
        object ITextViewLine.IdentityTag => throw new NotImplementedException();
        ITextSnapshot ITextViewLine.Snapshot => throw new NotImplementedException();
        bool ITextViewLine.IsFirstTextViewLineForSnapshotLine => throw new NotImplementedException();
        bool ITextViewLine.IsLastTextViewLineForSnapshotLine => throw new NotImplementedException();
        double ITextViewLine.Baseline => throw new NotImplementedException();
        SnapshotSpan ITextViewLine.Extent => throw new NotImplementedException();
        IMappingSpan ITextViewLine.ExtentAsMappingSpan => throw new NotImplementedException();
        SnapshotSpan ITextViewLine.ExtentIncludingLineBreak => throw new NotImplementedException();
        IMappingSpan ITextViewLine.ExtentIncludingLineBreakAsMappingSpan => throw new NotImplementedException();
        int ITextViewLine.Length => throw new NotImplementedException();
        int ITextViewLine.LengthIncludingLineBreak => throw new NotImplementedException();
        SnapshotPoint ITextViewLine.EndIncludingLineBreak => throw new NotImplementedException();
        int ITextViewLine.LineBreakLength => throw new NotImplementedException();
        double ITextViewLine.Left => throw new NotImplementedException();
        double ITextViewLine.Top => throw new NotImplementedException();
        double ITextViewLine.Height => throw new NotImplementedException();
        double ITextViewLine.TextTop => throw new NotImplementedException();
        double ITextViewLine.TextBottom => throw new NotImplementedException();
        double ITextViewLine.TextHeight => throw new NotImplementedException();
        double ITextViewLine.TextLeft => throw new NotImplementedException();
        double ITextViewLine.TextRight => throw new NotImplementedException();
        double ITextViewLine.TextWidth => throw new NotImplementedException();
        double ITextViewLine.Width => throw new NotImplementedException();
        double ITextViewLine.Bottom => throw new NotImplementedException();
        double ITextViewLine.Right => throw new NotImplementedException();
        double ITextViewLine.EndOfLineWidth => throw new NotImplementedException();
        double ITextViewLine.VirtualSpaceWidth => throw new NotImplementedException();
        bool ITextViewLine.IsValid => throw new NotImplementedException();
        LineTransform ITextViewLine.LineTransform => throw new NotImplementedException();
        LineTransform ITextViewLine.DefaultLineTransform => throw new NotImplementedException();
        VisibilityState ITextViewLine.VisibilityState => throw new NotImplementedException();
        double ITextViewLine.DeltaY => throw new NotImplementedException();
        TextViewLineChange ITextViewLine.Change => throw new NotImplementedException();
    }

    public class MappingPoint : IMappingPoint
    {
        private readonly ITrackingPoint point;

        internal MappingPoint(ITrackingPoint point)
        {
            this.point = point;
        }

        ITextBuffer IMappingPoint.AnchorBuffer => throw new NotImplementedException();

        public SnapshotPoint? GetPoint(ITextBuffer targetBuffer, PositionAffinity affinity)
        {
            return targetBuffer == point.TextBuffer ? point.GetPoint(targetBuffer.CurrentSnapshot) : (SnapshotPoint?)null;
        }

        SnapshotPoint? IMappingPoint.GetPoint(ITextSnapshot targetSnapshot, PositionAffinity affinity) => throw new NotImplementedException();
        SnapshotPoint? IMappingPoint.GetPoint(Predicate<ITextBuffer> match, PositionAffinity affinity) => throw new NotImplementedException();
        SnapshotPoint? IMappingPoint.GetInsertionPoint(Predicate<ITextBuffer> match) => throw new NotImplementedException();
        IBufferGraph IMappingPoint.BufferGraph => throw new NotImplementedException();
    }
}

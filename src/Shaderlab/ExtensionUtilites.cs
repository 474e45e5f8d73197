/*
 * Provides editor helpers that locate the word just before the caret, map the caret into a chosen
 * buffer, and move the caret to a point and scroll it into view. Mapping between buffers runs
 * through the view's buffer graph. ClassifyBufferMapDirection first decides whether the target
 * buffer is the same buffer, lies below the start buffer through projection, lies above it, or is
 * unrelated. MapUpOrDownToBuffer then picks the matching graph call. The caret move maps the point
 * up into the view's own snapshot and expands any outlining around it before moving and scrolling.
 */
using System;
using System.Linq;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Operations;
using Microsoft.VisualStudio.Text.Outlining;
using Microsoft.VisualStudio.Text.Projection;
using Microsoft.VisualStudio.TextManager.Interop;

namespace ShaderlabVSPro.Shaderlab
{
    internal static class ExtensionUtilites
    {
        public static TextExtent? GetSelectedWordSpan(this ITextView textView, ITextStructureNavigatorSelectorService textNavigatorService)
        {
            try
            {
                // Looks at the character before the caret, so a caret just after a word still
                // selects that word. At buffer position 0 the subtraction throws, and the catch
                // turns that into null.
                var position = textView.Caret.Position.BufferPosition - 1;

                return textNavigatorService.GetTextStructureNavigator(textView.TextBuffer).GetExtentOfWord(position);

            }
            catch
            {
                return null;
            }
        }

        public static SnapshotPoint? GetCaretPoint(this ITextView textView, ITextBuffer subjectBuffer)
        {
            var clickedCaretPosition = textView.Caret.Position;

            // The caret's position is in the view's top buffer. The result is null when the
            // subject buffer is unrelated to it.
            return MapUpOrDownToBuffer(textView.BufferGraph, clickedCaretPosition.BufferPosition, subjectBuffer);
        }
        private static SnapshotPoint? MapUpOrDownToBuffer(this IBufferGraph bufferGraph, SnapshotPoint point, ITextBuffer targetBuffer)
        {
            BufferMapDirection direction = ClassifyBufferMapDirection(point.Snapshot.TextBuffer, targetBuffer);

            switch (direction)
            {
                case BufferMapDirection.Identity:
                    return point;

                case BufferMapDirection.Down:
                    try
                    {
                        // Only an insertion point in the target buffer's current snapshot is
                        // accepted as the match.
                        return bufferGraph.MapDownToInsertionPoint(point, PointTrackingMode.Positive, s => s == targetBuffer.CurrentSnapshot);
                    }
                    catch (ArgumentOutOfRangeException) when (bufferGraph.TopBuffer.ContentType.TypeName == "Interactive Content")
                    {
                        // This catch applies only when the top buffer has the "Interactive
                        // Content" content type. For any other content type the out-of-range
                        // exception propagates to the caller.
                        return null;
                    }

                case BufferMapDirection.Up:
                    // Predecessor affinity makes a point on a seam between projected spans attach
                    // to the text before it.
                    return bufferGraph.MapUpToBuffer(point, PointTrackingMode.Positive, PositionAffinity.Predecessor, targetBuffer);
        
                default:
                    return null;
            }
        }

        enum BufferMapDirection
        {
            Identity,
            Up,
            Down,
            Unrelated
        }

        /// <summary>
        /// The checks run in a fixed order. Identity comes first, then whether the destination sits
        /// beneath the start buffer (Down), then whether the start sits beneath the destination
        /// (Up).
        /// </summary>
        private static BufferMapDirection ClassifyBufferMapDirection(ITextBuffer startBuffer, ITextBuffer destinationBuffer)
        {
            if (startBuffer == destinationBuffer)
            {
                return BufferMapDirection.Identity;
            }

            if (startBuffer is IProjectionBufferBase sourceAsProjection && IsSourceBuffer(sourceAsProjection, destinationBuffer))
            {
                return BufferMapDirection.Down;
            }

            if (destinationBuffer is IProjectionBufferBase destinationAsProjection && IsSourceBuffer(destinationAsProjection, startBuffer))
            {
                return BufferMapDirection.Up;
            }

            return BufferMapDirection.Unrelated;
        }

        /// <summary>
        /// Recurses through nested projection buffers. For example, if top projects P and P
        /// projects B, then B counts as a source of top even though B is not a direct source.
        /// </summary>
        private static bool IsSourceBuffer(IProjectionBufferBase top, ITextBuffer bottom)
        {
            return top.SourceBuffers.Contains(bottom) ||
                top.SourceBuffers.OfType<IProjectionBufferBase>().Any(b => IsSourceBuffer(b, bottom));
        }
        /// <summary>
        /// The public entry wraps a plain point as a virtual point with no virtual spaces.
        /// </summary>
        public static bool TryMoveCaretToAndEnsureVisible(this ITextView textView, SnapshotPoint point,
            IOutliningManagerService outliningManagerService = null,
            EnsureSpanVisibleOptions ensureSpanVisibleOptions = EnsureSpanVisibleOptions.None)
        => textView.TryMoveCaretToAndEnsureVisible(new VirtualSnapshotPoint(point), outliningManagerService, ensureSpanVisibleOptions);

        private static bool TryMoveCaretToAndEnsureVisible(this ITextView textView, VirtualSnapshotPoint point,
            IOutliningManagerService outliningManagerService = null,
            EnsureSpanVisibleOptions ensureSpanVisibleOptions = EnsureSpanVisibleOptions.None)
        {
            if (textView.IsClosed)
            {
                return false;
            }

            // A point that cannot be mapped into the view's snapshot, such as one from an
            // unrelated buffer, makes the move fail with false.
            var positionInView = textView.GetPositionInView(point.Position);

            if (!positionInView.HasValue)
            {
                return false;
            }

            if (outliningManagerService != null)
            {
                var outliningManager = outliningManagerService.GetOutliningManager(textView);

                // A zero-length span at the target, with a predicate that accepts every region,
                // expands all collapsed regions containing that point so the caret is not left
                // hidden.
                outliningManager?.ExpandAll(new SnapshotSpan(positionInView.Value, 0), x => true);
            }

            // Carries over the caller's virtual spaces so a position past the end of the line is
            // kept.
            var moveToPoint = new VirtualSnapshotPoint(positionInView.Value, point.VirtualSpaces);

            var desiredCaretPosition = textView.Caret.MoveTo(moveToPoint);
            // Scrolls to the position MoveTo actually returned, which may differ from the
            // requested one.
            var span = new SnapshotSpan(desiredCaretPosition.BufferPosition, 0);
            textView.ViewScroller.EnsureSpanVisible(span, ensureSpanVisibleOptions);
            return true;
        }

        private static SnapshotPoint? GetPositionInView(this ITextView textView,
            SnapshotPoint point)
        {
            return textView.BufferGraph.MapUpToSnapshot(point, PointTrackingMode.Positive, PositionAffinity.Successor,
                textView.TextSnapshot);
        }
    }
}

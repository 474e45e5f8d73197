/*
 * Starts quick info for one view's Shaderlab subject buffers. A mouse hover is mapped down to a
 * subject buffer. If no quick info is showing, the provider's broker starts a session there with
 * mouse tracking, so the tip follows the pointer and closes when it leaves. Detach unhooks the
 * hover handler for the controller's own view. ConnectSubjectBuffer and DisconnectSubjectBuffer do
 * nothing, so the buffer list given at construction is the one used.
 */
using System.Collections.Generic;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;

namespace ShaderlabVSPro.Shaderlab
{
    /// <summary>
    /// Starts quick info when the mouse rests over text of a subject buffer.
    /// </summary>
    internal class ShaderlabQuickInfoController : IIntellisenseController
    {
        private ITextView textView;
        private IList<ITextBuffer> subjectBuffers;
        private ShaderlabQuickInfoControllerProvider provider;

        public ShaderlabQuickInfoController(ITextView textView, IList<ITextBuffer> subjectBuffers, ShaderlabQuickInfoControllerProvider provider)
        {
            this.textView = textView;
            this.subjectBuffers = subjectBuffers;
            this.provider = provider;

            textView.MouseHover += OnTextViewMouseHover;
        }

        private void OnTextViewMouseHover(object sender, MouseHoverEventArgs e)
        {
            // The hover position is in the view's top buffer; it is mapped down to the first
            // subject buffer it falls in.
            SnapshotPoint? point = textView.BufferGraph.MapDownToFirstMatch(new SnapshotPoint(textView.TextSnapshot, e.Position),
                PointTrackingMode.Positive, snapshot => subjectBuffers.Contains(snapshot.TextBuffer), PositionAffinity.Predecessor);

            // The point is null when the hover is over text of no subject buffer. The active check
            // keeps a second session from starting while one is shown.
            if (point != null && !provider.QuickInfoBroker.IsQuickInfoActive(textView))
            {
                ITrackingPoint triggerPoint = point.Value.Snapshot.CreateTrackingPoint(point.Value.Position, PointTrackingMode.Positive);
                // The task is discarded, so the handler returns at once and does not observe its
                // result or errors.
                _ = provider.QuickInfoBroker.TriggerQuickInfoAsync(textView, triggerPoint, QuickInfoSessionOptions.TrackMouse);
            }
        }

        public void Detach(ITextView textView)
        {
            // Only the view this controller hooked is unhooked. Afterwards textView is null.
            if (this.textView == textView)
            {
                this.textView.MouseHover -= OnTextViewMouseHover;
                this.textView = null;
            }
        }

        public void ConnectSubjectBuffer(ITextBuffer subjectBuffer)
        {
        }

        public void DisconnectSubjectBuffer(ITextBuffer subjectBuffer)
        {
        }
    }
}

/*
 * Highlights a matching brace pair near the caret in a Shaderlab buffer. The constructor
 * subscribes to caret moves. Each move stores the caret's point, mapped into the source buffer, in
 * currentChar, and when that point exists it raises TagsChanged over the whole current snapshot so
 * the editor asks GetTags again. GetTags translates the stored point to the snapshot being tagged.
 * It tries the character at the caret as an opening brace, then the one before it as a closing
 * brace, and uses FindPartner to walk the text counting nesting while skipping braces inside block
 * comments. A matched pair yields two one-character marker tags; an unmatched brace yields none.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;

namespace ShaderlabVSPro.Shaderlab
{
    /// <summary>
    /// Marks the brace at the caret, or the one just before it, together with its partner. Braces
    /// inside block comments are skipped.
    /// </summary>
    internal class ShaderlabBracesTagger : ITagger<TextMarkerTag>
    {
        /// <summary>
        /// Keys are opening braces and values closing ones. The opening check uses ContainsKey and
        /// the closing check searches the values, so a pair added here works in both directions.
        /// </summary>
        private static readonly Dictionary<char, char> BracePairs = new Dictionary<char, char>()
        {
            { '{', '}' },
            { '(', ')' },
            { '[', ']' },
        };

        private ITextView textView;
        private ITextBuffer sourceBuffer;
        /// <summary>
        /// Null when the caret's point does not map into sourceBuffer; GetTags yields nothing while
        /// it is null.
        /// </summary>
        private SnapshotPoint? currentChar;

        public event EventHandler<SnapshotSpanEventArgs> TagsChanged;

        public ShaderlabBracesTagger(ITextView textView, ITextBuffer sourceBuffer)
        {
            this.textView = textView;
            this.sourceBuffer = sourceBuffer;

            textView.Caret.PositionChanged += CaretPositionChanged;
            UpdateAtCaretPosition(textView.Caret.Position);
        }

        private void CaretPositionChanged(object sender, CaretPositionChangedEventArgs e)
        {
            UpdateAtCaretPosition(e.NewPosition);
        }

        private void UpdateAtCaretPosition(CaretPosition caretPosition)
        {
            // GetPoint maps the caret through the view's buffer graph to sourceBuffer. When it
            // does not map, currentChar becomes null and no TagsChanged is raised.
            currentChar = caretPosition.Point.GetPoint(sourceBuffer, caretPosition.Affinity);
            if (currentChar.HasValue)
            {
                // The whole snapshot is invalidated because both the old and the new highlighted
                // pair may lie anywhere in the document.
                TagsChanged?.Invoke(this, new SnapshotSpanEventArgs(new SnapshotSpan(sourceBuffer.CurrentSnapshot, 0, sourceBuffer.CurrentSnapshot.Length)));
            }
        }

        public IEnumerable<ITagSpan<TextMarkerTag>> GetTags(NormalizedSnapshotSpanCollection spans)
        {
            if (spans.Count == 0 || !currentChar.HasValue)
            {
                yield break;
            }

            SnapshotPoint caret = currentChar.Value;
            // All spans in a normalized collection share one snapshot, so the first span's
            // snapshot serves for all.
            ITextSnapshot snapshot = spans[0].Snapshot;
            if (caret.Snapshot != snapshot)
            {
                // With positive tracking, text inserted exactly at the caret leaves the point
                // after the insertion.
                caret = caret.TranslateTo(snapshot, PointTrackingMode.Positive);
            }

            string text = snapshot.GetText();
            List<Span> blockComments = Utilities.GetBlockCommentSpans(snapshot);

            // An opening brace at the caret wins over a closing brace just before it.
            int open = caret.Position;
            // The open < text.Length check is needed because a caret at the end of the document
            // has no character under it.
            if (open < text.Length && BracePairs.ContainsKey(text[open]) && !Utilities.IsInCommentRegion(caret, blockComments))
            {
                // Example: for "{ {} }" with the caret at 0, depth goes to 2 at the '{' at 2, back
                // to 1 at the '}' at 3, and to 0 at 5, so 5 is the partner.
                int partner = FindPartner(snapshot, text, blockComments, open, text[open], BracePairs[text[open]], 1);
                if (partner != -1)
                {
                    yield return CreateTag(snapshot, open);
                    yield return CreateTag(snapshot, partner);
                }
                // When the brace at the caret is unmatched, a closing brace just before the caret
                // is not tried either.
                yield break;
            }

            int close = caret.Position - 1;
            if (close >= 0 && BracePairs.ContainsValue(text[close]) && !Utilities.IsInCommentRegion(new SnapshotPoint(snapshot, close), blockComments))
            {
                // Reverse lookup of the opening character. Each closing character appears once
                // among the values, so exactly one key matches.
                char openChar = '\0';
                foreach (var pair in BracePairs)
                {
                    if (pair.Value == text[close])
                    {
                        openChar = pair.Key;
                    }
                }

                // Example: for "(a(b))" with the caret at 6, close is 5. Walking left, depth
                // becomes 2 at 4, then 1 at 2, then 0 at 0, so 0 is returned.
                int partner = FindPartner(snapshot, text, blockComments, close, text[close], openChar, -1);
                if (partner != -1)
                {
                    yield return CreateTag(snapshot, partner);
                    // The partner is yielded first so the two tags come in document order.
                    yield return CreateTag(snapshot, close);
                }
            }
        }

        /// <summary>
        /// Walks from start in the given direction, counting nested pairs, and returns the
        /// position of the partner brace, or -1 when the braces never balance.
        /// </summary>
        private static int FindPartner(ITextSnapshot snapshot, string text, IList<Span> blockComments, int start, char self, char partner, int direction)
        {
            // Depth 1 accounts for the brace at start, which the loop never revisits. Only self
            // and partner characters count, so a different kind of brace between them does not
            // affect matching.
            int depth = 1;
            for (int i = start + direction; i >= 0 && i < text.Length; i += direction)
            {
                char c = text[i];
                if (c != self && c != partner)
                {
                    continue;
                }

                // The comment test comes after the character filter, so the scan over comment
                // spans runs only for brace characters.
                if (Utilities.IsInCommentRegion(new SnapshotPoint(snapshot, i), blockComments))
                {
                    continue;
                }

                depth += c == self ? 1 : -1;
                if (depth == 0)
                {
                    return i;
                }
            }

            return -1;
        }

        private static TagSpan<TextMarkerTag> CreateTag(ITextSnapshot snapshot, int position)
        {
            // The tag carries the ShaderlabBracesMarker type, which decides how the highlight
            // looks.
            return new TagSpan<TextMarkerTag>(new SnapshotSpan(snapshot, position, 1), new TextMarkerTag(Constants.ShaderlabBracesMarker));
        }
    }
}

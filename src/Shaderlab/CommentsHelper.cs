using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using System;

namespace ShaderlabVSPro.Shaderlab
{
    class CommentsHelper
    {
        /// <summary>
        /// Passing true for comment inserts markers and passing false removes them; positions are
        /// computed in the mapped Shaderlab buffer, not in the view's top buffer.
        /// </summary>
        public static bool CommentOrUnCommentBlock(ITextView textView, bool comment)
        {
            SnapshotPoint selectionStart, selectionEnd;
            SnapshotPoint? selectionStartPoint;
            SnapshotPoint? selectionEndPoint;
            if (textView.Selection.IsActive && !textView.Selection.IsEmpty)
            {
                selectionStart = textView.Selection.Start.Position;
                selectionEnd = textView.Selection.End.Position;
                selectionStartPoint = textView.BufferGraph.MapDownToFirstMatch(selectionStart, PointTrackingMode.Positive, IsShaderlabContent, PositionAffinity.Successor);
                var endLine = selectionEnd.GetContainingLine();
                if (endLine.Start == selectionEnd)
                {
                    selectionEnd = selectionEnd.Snapshot.GetLineFromLineNumber(endLine.LineNumber - 1).End;
                }
                selectionEndPoint = textView.BufferGraph.MapDownToFirstMatch(selectionEnd, PointTrackingMode.Positive, IsShaderlabContent, PositionAffinity.Successor);
            }
            else
            {
                // With no selection, the range collapses to the caret's single line.
                selectionStart = textView.Caret.Position.BufferPosition;
                selectionEnd = selectionStart;
                selectionStartPoint = textView.BufferGraph.MapDownToFirstMatch(selectionStart, PointTrackingMode.Positive, IsShaderlabContent, PositionAffinity.Successor);
                selectionEndPoint = selectionStartPoint;
            }

            // Mapping yields null when the point does not fall in Shaderlab content, for example
            // in a projected buffer of another type.
            if (selectionStartPoint.HasValue && selectionEndPoint.HasValue)
            {
                int startLine = selectionStartPoint.Value.GetContainingLine().LineNumber;
                int endLine = selectionEndPoint.Value.GetContainingLine().LineNumber;
                // All inserts and deletes are queued against positions in the same snapshot and
                // committed together, so earlier changes do not shift the offsets of later ones.
                using (var edit = selectionStartPoint.Value.Snapshot.TextBuffer.CreateEdit())
                {
                    if (comment)
                    {
                        // Finds the smallest indentation column among non-blank lines. With
                        // indents of 4 and 8, "//" goes at column 4 on both lines, which keeps
                        // them aligned.
                        int leastWhiteSpaceColumn = Int32.MaxValue;
                        for (int current = startLine; current <= endLine; current++)
                        {
                            var currentText = selectionStartPoint.Value.Snapshot.GetLineFromLineNumber(current).GetText();
                            int firstNonWhiteSpaceColumn = Utilities.IndexOfNonWhitespaceCharacter(currentText);
                            if (firstNonWhiteSpaceColumn >= 0 && firstNonWhiteSpaceColumn < leastWhiteSpaceColumn)
                            {
                                leastWhiteSpaceColumn = firstNonWhiteSpaceColumn;
                            }
                        }

                        for (int current = startLine; current <= endLine; current++)
                        {
                            var currentLine = selectionStartPoint.Value.Snapshot.GetLineFromLineNumber(current);
                            // Blank lines are skipped. If every line is blank, the column stays
                            // Int32.MaxValue but is never used, so nothing is inserted.
                            if (string.IsNullOrWhiteSpace(currentLine.GetText()))
                            {
                                continue;
                            }

                            edit.Insert(currentLine.Start.Position + leastWhiteSpaceColumn, "//");
                        }
                    }
                    else
                    {
                        for (int current = startLine; current <= endLine; current++)
                        {
                            var currentLine = selectionStartPoint.Value.Snapshot.GetLineFromLineNumber(current);
                            string lineText = currentLine.GetText();
                            string trimmedText = lineText.Trim();
                            // Only the first "//" is removed, so "////x" becomes "//x" and each
                            // call strips one level.
                            if (trimmedText.StartsWith("//"))
                            {
                                // Because the trimmed text starts with "//", the first occurrence
                                // in the untrimmed line is the leading marker after the
                                // indentation.
                                int startPosition = lineText.IndexOf("//");
                                if (startPosition != -1)
                                {
                                    edit.Delete(currentLine.Start.Position + startPosition, 2);
                                }
                            }
                            else
                            {
                                if (trimmedText.EndsWith("*/"))
                                {
                                    int endPosition = lineText.IndexOf("*/");
                                    edit.Delete(currentLine.Start.Position + endPosition, 2);
                                }
                                if (trimmedText.StartsWith("/*"))
                                {
                                    int startPosition = lineText.IndexOf("/*");
                                    edit.Delete(currentLine.Start.Position + startPosition, 2);
                                }
                                // A leading "*" is removed only in multi-line ranges, where it is
                                // treated as a block-comment continuation. On a single line, text
                                // such as "*p" is kept.
                                if (startLine != endLine && trimmedText.StartsWith("*"))
                                {
                                    int wrongPosition = lineText.IndexOf("*");
                                    edit.Delete(currentLine.Start.Position + wrongPosition, 1);
                                }
                            }
                        }
                    }
                    // Nothing changes in the buffer until Apply runs; disposing the edit without
                    // applying it discards the queued changes.
                    edit.Apply();
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Predicate for MapDownToFirstMatch; IsOfType also accepts content types derived from the
        /// Shaderlab type.
        /// </summary>
        static bool IsShaderlabContent(ITextSnapshot snap)
        {
            return snap.ContentType.IsOfType(Constants.ContentType);
        }
    }
}

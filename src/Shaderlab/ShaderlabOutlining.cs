/*
 * Finds collapsible regions in a Shaderlab buffer and serves them as outlining tags. On
 * construction and on each buffer change, every line is scanned in parallel and classified by the
 * first rule that matches: a //region marker, a keyword pair such as CGPROGRAM/ENDCG outside block
 * comments, a preprocessor #if group, or an opening brace. Each match is stored as start and end
 * line numbers in a Region, the whole list is replaced, and TagsChanged is raised. GetTags later
 * turns the stored regions into tag spans, choosing start point, collapsed text and hover preview
 * by region type.
 */
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Tagging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace ShaderlabVSPro.Shaderlab
{
    /// <summary>
    /// One foldable area as zero-based snapshot line numbers; Type selects which Handle method
    /// builds its tag span.
    /// </summary>
    internal class Region
    {
        public int Start { get; set; }
        public int End { get; set; }
        public RegionType Type { get; set; }
    }

    internal class ShaderlabOutlining : ITagger<OutliningRegionTag>
    {
        /// <summary>
        /// Keys are matched as a prefix of the trimmed line, and these markers are tested before
        /// the block-comment check.
        /// </summary>
        private static Dictionary<string, string> RegionPairs = new Dictionary<string, string>()
        {
            { "//region", "//endregion" },
            { "//#region", "//#endregion" }
        };
        /// <summary>
        /// Several openers share one closer, for example CGPROGRAM and CGINCLUDE both end at ENDCG;
        /// MatchPairs groups them so that a nested opener of either kind raises the depth.
        /// </summary>
        private static Dictionary<string, string> ProgramBlockPairs = new Dictionary<string, string>()
        {
            { "CGPROGRAM","ENDCG"},
            { "HLSLPROGRAM","ENDHLSL"},
            { "GLSLPROGRAM","ENDGLSL"},
            { "CBUFFER_START","CBUFFER_END"},
            { "CGINCLUDE","ENDCG"},
            { "HLSLINCLUDE","ENDHLSL"},
            { "GLSLINCLUDE","ENDGLSL"},

            { "UNITY_INSTANCING_CBUFFER_START","UNITY_INSTANCING_CBUFFER_END"},
            { "BEGIN_OPTIONS","END_OPTIONS"},
            { "BEGIN_PROPERTIES","END_PROPERTIES"},

            { "BEGIN_CBUFFER","END_CBUFFER"},
            { "BEGIN_DEFINES","END_DEFINES"},
            { "BEGIN_CODE","END_CODE"},

            { "BEGIN_SUBSHADERS","END_SUBSHADERS"},
            { "BEGIN_PASS","END_PASS"},

            { "BEGIN_BLACKBOARD","END_BLACKBOARD"},
            { "BEGIN_CUSTOM_PASS","END_CUSTOM_PASS"},

        };

        /// <summary>
        /// Keys are compared with all spaces and tabs removed from the line, so "# if" and "#ifdef"
        /// both match "#if", while "#el" lets #elif and #else lines open a region of their own.
        /// </summary>
        public static Dictionary<string, List<string>> MacrosPairs = new Dictionary<string, List<string>>()
        {
            { "#if", new List<string>(){ "#elif","#else","#endif" } },
            { "#el", new List<string>(){ "#elif","#else","#endif" } },
        };

        private ITextBuffer textBuffer;
        private List<Region> regions;

        /// <summary>
        /// Regions are built here and after every change, so GetTags only reads the stored list.
        /// </summary>
        public ShaderlabOutlining(ITextBuffer buffer)
        {
            textBuffer = buffer;
            regions = new List<Region>();
            textBuffer.Changed += textBuffer_Changed;
            GetRegions();
        }

        void textBuffer_Changed(object sender, TextContentChangedEventArgs e)
        {
            // Only the change that produced the current snapshot triggers a scan; if the buffer
            // has already moved on, the event for the newer snapshot does the rescan.
            if (e.After == textBuffer.CurrentSnapshot)
                GetRegions();
        }

        private void GetRegions()
        {
            var snapshot = textBuffer.CurrentSnapshot;
            var tempRegions = new ConcurrentBag<Region>();
            var blockComments = Utilities.GetBlockCommentSpans(snapshot);
            // Lines run concurrently, so results collect in a ConcurrentBag and do not end up in
            // line order; each line adds at most one region because every rule returns once it
            // matches.
            Parallel.ForEach(snapshot.Lines, (line =>
            {
                Region region = MatchPairs(line, RegionPairs);

                if (region != null)
                {
                    tempRegions.Add(region);
                    return;
                }

                if (Utilities.IsInCommentRegion(line.Start, blockComments))
                    return;

                region = MatchPairs(line, ProgramBlockPairs);

                if (region != null)
                {
                    tempRegions.Add(region);
                    return;
                }

                region = MatchMacros(line);
                if (region != null)
                {
                    tempRegions.Add(region);
                    return;
                }

                // Only the first { on a line opens a region; for "{ {" one region is made, ending
                // at the brace that closes the first.
                int index = line.GetText().IndexOf('{');
                if (index != -1)
                {
                    Region curRegion = new Region();
                    curRegion.Start = line.LineNumber;
                    curRegion.Type = RegionType.Block;

                    SnapshotPoint? point = FindMatchEndRegion(line.Start + index, blockComments);

                    if (point!=null)
                    {
                        // A region is kept only when a matching } was found, and it ends on the
                        // line holding that brace.
                        curRegion.End = point.Value.GetContainingLine().LineNumber;
                        tempRegions.Add(curRegion);
                    }
                    
                }
            }));

            // The shared list is replaced only after the parallel scan finishes, and the event
            // covers the whole snapshot so all tags are requested again.
            regions.Clear();
            regions.AddRange(tempRegions);

            if (this.TagsChanged != null)
                this.TagsChanged(this, new SnapshotSpanEventArgs(new SnapshotSpan(snapshot, 0, snapshot.Length)));

        }

        private Region MatchMacros(ITextSnapshotLine line)
        {
            foreach (var pair in MacrosPairs)
            {
                // Stripping whitespace turns "  # if  FOO" into "#ifFOO", which matches the "#if"
                // key.
                if (line.GetText().Trim().Replace(" ", "").Replace("\t", "").StartsWith(pair.Key))
                {
                    int end = FindEndMacroPairMatch(line.LineNumber + 1, pair.Value);
                    if (end > 0)
                    {
                        return new Region()
                        {
                            Start = line.LineNumber,
                            End = end - 1,
                            Type = RegionType.Macros
                        };
                    }
                }
            }

            return null;
        }

        private int FindEndMacroPairMatch(int startLineNumber, List<string> endParis)
        {
            int count = 1;
            var snapshot = textBuffer.CurrentSnapshot;
            for (int i = startLineNumber; i < snapshot.LineCount; i++)
            {
                var lineText = snapshot.GetLineFromLineNumber(i).GetText().Trim().Replace(" ", "").Replace("\t", "");

                if (lineText.StartsWith("#if"))
                {
                    count +=1;
                    continue;
                }


                foreach (var item in endParis)
                {
                    if (lineText.StartsWith(item))
                    {
                        if (count > 1)
                        {
                            if(item.StartsWith("#end") == false)
                            {
                                break;
                            }
                            count -= 1;
                            break;
                        }
                        return i;
                    }
                }

                if (count == 0)
                  return i;
            }

            return -1;
        }

        private Region MatchPairs(ITextSnapshotLine line, Dictionary<string, string> pairs)
        {
            // Reverse map from each closer to every opener that shares it, passed on so that
            // FindEndPairMatch counts any of those openers as nesting.
            Dictionary<string, List<string>> SameValueKeys = new Dictionary<string, List<string>>();
            foreach (var item in pairs)
            {
                if (SameValueKeys.ContainsKey(item.Value))
                {
                    SameValueKeys[item.Value].Add(item.Key);
                }
                else
                {
                    SameValueKeys.Add(item.Value, new List<string>() { item.Key });
                }
            }

            foreach (var pair in pairs)
            {
                if (line.GetText().Trim().StartsWith(pair.Key))
                {
                    int end = FindEndPairMatch(line.LineNumber + 1, pair.Value, SameValueKeys[pair.Value]);
                    if (end > 0)
                    {
                        return new Region()
                        {
                            Start = line.LineNumber,
                            End = end,
                            Type = RegionType.Pair
                        };
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// count starts at 1 for the opener, rises on a line starting with any opener sharing this
        /// closer, and falls on a line starting with the closer; the line where it reaches 0 is
        /// returned, or -1 if none. For CGPROGRAM (0), CGINCLUDE (2), ENDCG (4), ENDCG (6), count
        /// goes 2, 1, 0, so 6 is returned.
        /// </summary>
        private int FindEndPairMatch(int startLineNumber, string endPair, List<string> SameValueKeys)
        {
            var snapshot = textBuffer.CurrentSnapshot;
            int count = 1;
            for (int i = startLineNumber; i < snapshot.LineCount; i++)
            {
                var lineText = snapshot.GetLineFromLineNumber(i).GetText();
                
                if(SameValueKeys.Any((key) => lineText.Trim().StartsWith(key)))
                {
                    count += 1;
                }

                if (lineText.Trim().StartsWith(endPair))
                {
                    count -= 1;
                }

                if (count == 0)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Walks forward from the opening brace with depth 1, skipping braces inside block comments
        /// only, and returns the brace that brings the depth to 0, or null if the text ends first.
        /// </summary>
        private SnapshotPoint? FindMatchEndRegion(SnapshotPoint start, IList<Span> blockComments)
        {
            SnapshotPoint currentPoint = start;
            int count = 1;
            // Stopping one position early keeps currentPoint + 1 inside the snapshot.
            while (currentPoint.Position < start.Snapshot.Length - 1)
            {
                currentPoint = currentPoint + 1;

                Char ch = currentPoint.GetChar();

                if (ch == '{' && (!Utilities.IsInCommentRegion(currentPoint, blockComments)))
                {
                    count++;
                }

                if (ch == '}' && (!Utilities.IsInCommentRegion(currentPoint, blockComments)))
                {
                    count--;
                }

                if (count == 0)
                    break;
            }

            if (count == 0)
                return currentPoint;
            else
                return null;
        }

        //Required for ITagger implementation
        public event EventHandler<SnapshotSpanEventArgs> TagsChanged;

        /// <summary>
        /// The requested spans are not used for filtering: every stored region that fits the
        /// current snapshot is returned on each call.
        /// </summary>
        public IEnumerable<ITagSpan<OutliningRegionTag>> GetTags(NormalizedSnapshotSpanCollection spans)
        {
            if (spans.Count == 0)
                yield break;

            List<Region> currentRegions = this.regions;
            var entire = new SnapshotSpan(textBuffer.CurrentSnapshot, 0, textBuffer.CurrentSnapshot.Length);
            int startLineNumber = entire.Start.GetContainingLine().LineNumber;
            int endLineNumber = entire.End.GetContainingLine().LineNumber;
            foreach (var region in currentRegions)
            {
                // A region left from an earlier, longer snapshot whose End is past the current
                // last line is skipped here.
                if (region.Start >= startLineNumber && region.End <= endLineNumber)
                {
                    switch (region.Type)
                    {
                        case RegionType.Block:
                            yield return HandleBlockRegion(entire, region);
                            break;
                        case RegionType.Pair:
                            yield return HandlePairRegion(entire, region);
                            break;
                        case RegionType.Macros:
                            yield return HandleMacroPair(entire, region);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Starts at the end of the directive line so the #if text stays visible, and ends at the
        /// end of the line before the closing directive, collapsed to "...".
        /// </summary>
        private TagSpan<OutliningRegionTag> HandleMacroPair(SnapshotSpan entire, Region region)
        {
            var startPoint = entire.Snapshot.GetLineFromLineNumber(region.Start).End;
            var endPoint = entire.Snapshot.GetLineFromLineNumber(region.End).End;
            var hoverText = GetHoverText(entire, startPoint, endPoint);
            var collapsedForm = "...";

            var tag = new OutliningRegionTag(false, false, collapsedForm, hoverText);
            return new TagSpan<OutliningRegionTag>(new SnapshotSpan(startPoint, endPoint), tag);
        }

        /// <summary>
        /// Starts at the first non-blank character of the opening line and ends at the end of the
        /// closing line. The label is the opening line with region markers removed, so "//region
        /// Lighting" shows "Lighting", while a bare "//region" leaves nothing and keeps its full
        /// text.
        /// </summary>
        private TagSpan<OutliningRegionTag> HandlePairRegion(SnapshotSpan entire, Region region)
        {
            var startLine = entire.Snapshot.GetLineFromLineNumber(region.Start);
            var text = startLine.GetText();
            var index = Utilities.IndexOfNonWhitespaceCharacter(text);
            var startPoint = (startLine.Start + index);

            var endPoint = entire.Snapshot.GetLineFromLineNumber(region.End).End;
            var hoverText = GetHoverText(entire, startPoint, endPoint);
            var collapsedForm = text.Trim();
            foreach (var item in RegionPairs.Keys)
            {
                collapsedForm = collapsedForm.Replace(item, "").Trim();
            }
            if (string.IsNullOrEmpty(collapsedForm))
                collapsedForm = text.Trim();


            var tag = new OutliningRegionTag(false, false, collapsedForm, hoverText);
            return new TagSpan<OutliningRegionTag>(new SnapshotSpan(startPoint, endPoint), tag);
        }


        /// <summary>
        /// Starts at the last { on the opening line; when that line begins with {, the start moves
        /// back to the end of the previous line so a signature line followed by a brace line
        /// collapses to the signature and "...".
        /// </summary>
        private TagSpan<OutliningRegionTag> HandleBlockRegion(SnapshotSpan entire, Region region)
        {
            var startLine = entire.Snapshot.GetLineFromLineNumber(region.Start);
            var text = startLine.GetText();
            var index = text.LastIndexOf("{");
            var startPoint = (startLine.Start + index);
            if (region.Start > 0)
            {
                if (text.Trim().Equals("{") || text.Trim().StartsWith("{"))
                {
                    startPoint = entire.Snapshot.GetLineFromLineNumber(region.Start-1).End;
                }
            }
            var endPoint = entire.Snapshot.GetLineFromLineNumber(region.End).End;
            var hoverText = GetHoverText(entire, startPoint, endPoint);
            var collapsedForm = "...";
            var tag = new OutliningRegionTag(false, false, collapsedForm, hoverText);
            return new TagSpan<OutliningRegionTag>(new SnapshotSpan(startPoint, endPoint), tag);
        }

        /// <summary>
        /// Copies the region's lines, shifting them left by the first line's indentation where a
        /// line is at least that indented; with a first-line indent of 4, a line indented 8 loses 4
        /// characters and one indented 2 is kept whole. A negative first-line width turns the shift
        /// off, and after nine lines "..." is appended and copying stops.
        /// </summary>
        private string GetHoverText(SnapshotSpan entire, SnapshotPoint regionStart, SnapshotPoint regionEnd)
        {
            StringBuilder hoverText = new StringBuilder();

            var spaceCount = Utilities.IndexOfNonWhitespaceCharacter(regionStart.GetContainingLine().GetText());

            for (int i = regionStart.GetContainingLine().LineNumber; i <= regionEnd.GetContainingLine().LineNumber; i++)
            {
                string text = entire.Snapshot.GetLineFromLineNumber(i).GetText();
                if (Utilities.IndexOfNonWhitespaceCharacter(text) >= spaceCount && spaceCount >= 0)
                {
                    hoverText.AppendLine(text.Substring(spaceCount));
                }
                else
                {
                    hoverText.AppendLine(text);
                }

                if (i - regionStart.GetContainingLine().LineNumber >= 8)
                {
                    hoverText.AppendLine("...");
                    break;
                }

            }

            return hoverText.ToString();
        }
    }
}

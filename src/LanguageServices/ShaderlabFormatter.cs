/*
 * Reformats Shaderlab shader source text. ShaderlabService.GetCodeSegments splits the text into
 * typed segments. formatCodeSegments leaves comment and string segments as they are, and runs
 * regex passes over code segments to lay out braces, space operators and tidy control-flow and
 * preprocessor lines. The rejoined text then goes through the property pass, the indentation pass
 * (formatCodeTextWithLevels), the Tags pass and the switch-case pass, in that order. The
 * indentation pass walks lines once, tracking a nesting level plus state for block comments, macro
 * blocks, multi-line argument lists and case bodies, as shaped by the chosen MacroAlignmentMode
 * and brace placement. FormatSelection runs the same pipeline on a widened region, starting from
 * an indent level inferred from the lines above.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System;

using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using ShaderlabVSPro.Shaderlab;

namespace ShaderlabVSPro.LanguageServices
{
    /// <summary>
    /// Shaderlab code formatter
    /// </summary>
    internal class ShaderlabFormatter
    {
        /// <summary>
        /// The Shaderlab code
        /// </summary>
        private string code;

        /// <summary>
        /// The tab char
        /// </summary>
        private string tabs;

        /// <summary>
        /// The tab size
        /// </summary>
        private int tabSize;

        /// <summary>
        /// Insert space or not
        /// </summary>
        private bool isInsertSpaces;

        /// <summary>
        /// Place curly brace on a new line
        /// </summary>
        private bool placeBraceOnNewLine;

        private MacroAlignmentMode alignMacrosMode;

        /// <summary>
        /// The comment regular expression
        /// </summary>
        private static Regex CommentPattern = new Regex(@"((\/\/.+)|(\/\*[\s\S]*?\*\/))", RegexOptions.ExplicitCapture | RegexOptions.Compiled);

        /// <summary>
        /// The string regular expression
        /// </summary>
        private static Regex StringPattern = new Regex(@"""[^\n]*?(?<!\\)""", RegexOptions.ExplicitCapture | RegexOptions.Compiled);
        /// <summary>
        /// Initializes static members of the <see cref="ShaderlabFormatter"/> class.
        /// </summary>
        static ShaderlabFormatter()
        {
            // Regex.CacheSize is process-wide and sizes the cache used by static Regex methods, so
            // this setting affects every Regex user in the process, not only this class.
            Regex.CacheSize = 128;
        }

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ShaderlabFormatter"/> class.
        /// </summary>
        /// <param name="code">The Shaderlab code.</param>
        /// <param name="tabs">The Tab string.</param>
        /// <param name="tabSize">Size of the tab.</param>
        /// <param name="insertSpaces">if set to <c>true</c> [insert spaces].</param>
        /// <param name="placeBraceOnNewLine">if set to <c>true</c> [place brace on new line].</param>
        /// <param name="alignMacrosMode">Macro align mode</param>
        public ShaderlabFormatter(string code, string tabs, int tabSize, bool insertSpaces, bool placeBraceOnNewLine = true, MacroAlignmentMode alignMacrosMode = MacroAlignmentMode.IndentationAndWithHierachy)
        {
            // Settings are only stored here; no formatting happens until FormatDocument or
            // FormatSelection is called. tabs is the unit string repeated once per indent level,
            // while tabSize converts tab characters into columns when measuring existing
            // indentation.
            this.code = code;
            this.tabs = tabs;
            this.tabSize = tabSize;
            this.placeBraceOnNewLine = placeBraceOnNewLine;
            this.alignMacrosMode = alignMacrosMode;
            this.isInsertSpaces = insertSpaces;
        }

        #endregion

        /// <summary>
        /// Formats the document.
        /// </summary>
        /// <returns>Formatted code</returns>
        public string FormatDocument()
        {
            // Comment and string segments come back unchanged from formatCodeSegments, so operator
            // and brace rewriting cannot alter literal text or comment wording.
            List<CodeSegment> segments = ShaderlabService.GetCodeSegments(this.code);

            for (int i = 0; i < segments.Count; i++)
            {
                segments[i] = this.formatCodeSegments(segments[i]);
            }

            // Segments are rejoined in their original order before the whole-text passes.
            // Indentation needs the complete line structure, comments included, to track levels
            // across segment boundaries.
            StringBuilder sb = new StringBuilder();
            segments.ForEach(element =>
            {
                sb.Append(element.Code);
            });

            // The property pass runs before indentation. Tags and switch-case spacing run
            // afterwards and only change text within lines, so they do not disturb the computed
            // indentation.
            string code = this.FormatProperties(sb.ToString());

            code = this.formatCodeTextWithLevels(code);

            code = this.FormatTags(code);

            code = this.FormatSwitchCase(code);

            return code;
        }

        /// <summary>
        /// Formats the lines touched by the current selection and returns the new text.
        /// selectedSpan reports the widened span that text must replace, which can be larger than
        /// the user's selection.
        /// </summary>
        public string FormatSelection(ITextView textView, ITextSelection selection, out SnapshotSpan selectedSpan)
        {
            ITextSnapshot snapshot = textView.TextSnapshot;
            // Takes the start of the rendered line holding the selection start and the end of the
            // one holding its end, so partly selected lines are formatted whole.
            SnapshotPoint startPos = textView.GetTextViewLineContainingBufferPosition(selection.Start.Position).Start;
            SnapshotPoint endPos = textView.GetTextViewLineContainingBufferPosition(selection.End.Position).End;

            string fullCode = snapshot.GetText();

            // If a boundary falls inside a string literal or a comment, it is moved to that
            // literal's start or end, so a partial literal is never fed to the regex passes.
            // Strings are checked before comments for each boundary.
            startPos = this.GetBoundaryIfMatch(snapshot, fullCode, startPos, StringPattern, true);
            startPos = this.GetBoundaryIfMatch(snapshot, fullCode, startPos, CommentPattern, true);
            endPos = this.GetBoundaryIfMatch(snapshot, fullCode, endPos, StringPattern, false);
            endPos = this.GetBoundaryIfMatch(snapshot, fullCode, endPos, CommentPattern, false);

            SnapshotSpan span = new SnapshotSpan(startPos, endPos);
            // Only the widened span is segmented, so segment types are decided from the selected
            // text alone.
            List<CodeSegment> segments = ShaderlabService.GetCodeSegments(snapshot.GetText(span));

            for (int i = 0; i < segments.Count; i++)
            {
                segments[i] = this.formatCodeSegments(segments[i]);
            }

            StringBuilder sb = new StringBuilder();
            segments.ForEach(element =>
            {
                sb.Append(element.Code);
            });

            string selectionCode = sb.ToString();

            // A selection holding nothing but a single brace is reduced to that bare brace, so the
            // indentation pass sees exactly "{" or "}" and adjusts the level for it alone.
            if (selectionCode.Trim() == "{" || selectionCode.Trim() == "}")
            {
                selectionCode = selectionCode.Trim();
            }
            else
            {
                selectionCode = this.FormatProperties(selectionCode);
            }


            string code = this.FormatProperties(selectionCode);

            // The starting level is inferred from the text above the selection. Passing true for
            // isFormattingSelection disables the first-macro special case in the hierarchy macro
            // modes.
            int level = this.GetLevelOfLastNonEmptyLine(snapshot, startPos);
            code = this.formatCodeTextWithLevels(code, level, true);

            code = this.FormatTags(code);

            code = this.FormatSwitchCase(code);

            // Reports the span actually formatted, widened to whole lines and literal boundaries,
            // so the caller replaces exactly the text that was reformatted.
            selectedSpan = new SnapshotSpan(startPos, endPos);
            return code;
        }

        /// <summary>
        /// Estimates the indent level of the first selected line. It takes the nearest non-blank
        /// line above, measures its indentation and adds one if that line opens a block. It then
        /// adjusts for if/else constructs without braces, using the two lines above and the first
        /// selected line.
        /// </summary>
        private int GetLevelOfLastNonEmptyLine(ITextSnapshot textSnapshot, SnapshotPoint startPos)
        {
            int startLine = startPos.GetContainingLine().LineNumber - 1;

            if (startLine <= 0)
            {
                return 0;
            }

            int level = 0;

            // Example with tabSize 4: a previous line "    if (x)" measures 1 and starts with
            // "if", so the level becomes 2. A previous line "    x = 1;" stops at 1.
            for (int i = startLine; i > 0; i--)
            {
                string code = textSnapshot.GetLineFromLineNumber(i).GetText();
                if (!string.IsNullOrEmpty(code.Trim()))
                {
                    level = this.GetLevelCount(code);

                    string trimed = code.Trim();
                    // One is added when the trimmed line starts with "{" (and is not a backslash
                    // continuation), ends with "{", or starts with #if, #el, if or el. Any other
                    // line breaks out of the loop with its own level.
                    if (!trimed.StartsWith("{") || trimed.EndsWith(@"\"))
                    {
                        if (!trimed.EndsWith("{") && !trimed.StartsWith("#if") && !trimed.StartsWith("#el") && !trimed.StartsWith("if") && !trimed.StartsWith("el"))
                        {
                            break;
                        }

                    }

                    level++;
                    break;
                }



            }

            int lineNumber = startPos.GetContainingLine().LineNumber;

            // line1 is two lines above the start, line2 the line directly above, and line3 the
            // first selected line.
            if (lineNumber >= 2)
            {
                var line1 = textSnapshot.GetLineFromLineNumber(startLine - 1).GetText().Trim();
                var line2 = textSnapshot.GetLineFromLineNumber(startLine).GetText().Trim();
                var line3 = textSnapshot.GetLineFromLineNumber(lineNumber).GetText().Trim();

                // A "{" placed right after an if/else line belongs at the if's own level, so the
                // increment made for the if line is undone and returned immediately.
                if (line3.StartsWith("{"))
                {
                    if (line2.StartsWith("if") || line2.StartsWith("el"))
                    {
                        level--;
                        return level;
                    }
                }

                // An else that does not follow an if, "}" or else line, and any "else if", are
                // moved back one level to line up with the if they continue.
                if (line3.StartsWith("el") && !line2.StartsWith("if") && !line2.StartsWith("}") && !line2.StartsWith("el"))
                {
                    level--;
                }
                else if (line3.StartsWith("else if"))
                {
                    level--;
                }
                else if (line3.StartsWith("if") || line3.StartsWith("#if"))
                {
                    // An if or #if directly after a brace-less else, seen as "else" two lines up
                    // and no "}" on the line above, is moved back one level.
                    if (line1.IndexOf("else") != -1 && line2.IndexOf("}") == -1)
                    {
                        level--;
                    }
                }

            }

            return level;
        }

        /// <summary>
        /// Gets the level cout.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <returns>The count of tab.</returns>
        public int GetLevelCount(string code)
        {
            // Converts leading whitespace into columns, counting a tab as tabSize and any other
            // whitespace char as one, then rounds up to whole levels. Example with tabSize 4: "\t
            // x" gives 4 + 2 = 6 columns, and ceil(6 / 4) = 2. Replacing tabs first when inserting
            // spaces gives the same column count.
            if (this.isInsertSpaces)
            {
                code = code.Replace("\t", this.GetRepeatText(" ", this.tabSize));
            }

            int spaceCount = 0;
            for (int i = 0; i < code.Length; i++)
            {
                char c = code[i];
                if (char.IsWhiteSpace(c))
                {
                    spaceCount += c == '\t' ? this.tabSize : 1;
                }
                else
                {
                    break;
                }
            }

            return (int)Math.Ceiling((double)spaceCount / this.tabSize);
        }

        /// <summary>
        /// Scans every match of the pattern in the full buffer text and returns the first match
        /// whose range contains checkPos, counting both ends as inside. Example: a string literal
        /// spanning positions 10 to 15 moves position 12 to 10 when retStart is true, or to 15
        /// otherwise. With no match the point comes back unchanged.
        /// </summary>
        private SnapshotPoint GetBoundaryIfMatch(ITextSnapshot textSnapshot, string fullCode, SnapshotPoint checkPos, Regex pattern, bool retStart)
        {
            MatchCollection mc = pattern.Matches(fullCode);

            int startPosition = checkPos.Position;

            foreach (Match m in mc)
            {
                int start = m.Index;
                int end = m.Index + m.Length;

                if (startPosition >= start && startPosition <= end)
                {
                    if (retStart)
                    {
                        return new SnapshotPoint(textSnapshot, start);
                    }
                    else
                    {
                        return new SnapshotPoint(textSnapshot, end);
                    }
                }
            }


            return checkPos;
        }

        /// <summary>
        /// Reads the lines.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <returns>Lines string</returns>
        private List<string> ReadLines(string code)
        {
            // Splits on \r\n, \n or \r without keeping terminators. Empty text gives an empty
            // list, and a trailing line break adds no empty final line.
            List<string> lines = new List<string>();
            using (StringReader reader = new StringReader(code))
            {
                string line = reader.ReadLine();

                while (line != null)
                {
                    lines.Add(line);
                    line = reader.ReadLine();
                }
            }

            return lines;
        }

        /// <summary>
        /// Formats the code without process symbols
        /// </summary>
        /// <param name="code">The Shaderlab code</param>
        /// <param name="startLevel">Start level</param>
        /// <param name="isFormattingSelection">Is formatting selection</param>
        /// <returns>Formatted code</returns>
        private string formatCodeTextWithLevels(string code, int startLevel = 0, bool isFormattingSelection = false)
        {
            // Indentation pass. Each line is trimmed and prefixed with GetTabByLevel(level), and
            // level rises and falls as braces, BEGIN_/END_ markers, macros, case labels and open
            // argument lists are met. Lines are rejoined with \r\n whatever endings the input had.
            List<string> lines = this.ReadLines(code);
            int level = startLevel;

            // mutiLiesCode is true inside an argument list left open by a trailing "(". isMacrOld
            // marks that a macro line has been seen. macroStack holds the level saved at each #if.
            // macroCloseSymboCount counts extra code levels that a later #endif must undo.
            bool mutiLiesCode = false;
            bool isMacrOld = false;
            int macroTabLevel = 0;

            Stack<int> macroStack = new Stack<int>();
            int macroCloseSymboCount = 0;

            bool isMutiLinedComment = false;
            int commentBlockLevel = 0;

            bool isMulitiCaseLine = false;
            for (int i = 0; i < lines.Count; i++)
            {

                string trimedLine = lines[i];
                trimedLine = trimedLine.Replace("\r", string.Empty);

                // More closers than openers would drive the level negative; it is clamped so
                // indentation restarts at column 0.
                if (level < 0)
                {
                    level = 0;
                }

                // Blank lines stay empty, get no indentation and leave all state untouched.
                if (string.IsNullOrEmpty(trimedLine))
                {
                    lines[i] = trimedLine;
                    continue;
                }

                // A line continuing a backslash-terminated line keeps its inner indentation
                // relative to the current level instead of being fully trimmed.
                if (i - 1 >= 0 && lines[i - 1].Trim().EndsWith(@"\"))
                {
                    int levelCount = this.tabSize * level;

                    // Replace as spaces, so we can keep indexs the same
                    trimedLine = trimedLine.Replace(@"\t", new string(' ', this.tabSize));
                    // Tabs are expanded to spaces, then the line is cut at the current level's
                    // column, or at the tab stop at or before its first character if it is
                    // indented less. Example with tabSize 4 and level 1: ten leading spaces keep
                    // 6, and two leading spaces give start 2 - 2 % 4 = 0 and keep both.
                    string spacedLine = trimedLine.Replace("\t", this.GetRepeatText(" ", this.tabSize));
                    int index = Utilities.IndexOfNonWhitespaceCharacter(spacedLine);

                    if (index == -1 || index < levelCount)
                    {
                        int start = index - (index % this.tabSize);
                        trimedLine = spacedLine.Substring(start);
                    }
                    else
                    {
                        trimedLine = spacedLine.Substring(levelCount);
                    }

                }
                else
                {
                    trimedLine = trimedLine.Trim();
                }

                // BEGIN_/END_ marker lines themselves get no indentation. They only raise or lower
                // the level for the lines after them.
                if (trimedLine.StartsWith("BEGIN_"))
                {
                    lines[i] = trimedLine.Trim();
                    level += 1;
                    continue;
                }
                else if (trimedLine.StartsWith("END_"))
                {

                    lines[i] = trimedLine.Trim();
                    level -= 1;
                    continue;
                }

                if (!isMutiLinedComment)
                {
                    if (trimedLine.StartsWith("/*") && trimedLine.IndexOf("*/") == -1)
                    {
                        isMutiLinedComment = true;
                        commentBlockLevel = Utilities.IndexOfNonWhitespaceCharacter(lines[i].Replace("\t", this.GetRepeatText(" ", this.tabSize)));
                        lines[i] = this.GetTabByLevel(level) + trimedLine;
                        continue;
                    }
                    else
                    {
                        // Default indentation for the line at the current level. Later branches
                        // overwrite lines[i] when the line belongs at another level.
                        lines[i] = this.GetTabByLevel(level) + trimedLine;
                    }

                    // Single-line // comments are indented but never change the level.
                    if (trimedLine.StartsWith("//"))
                    {
                        continue;
                    }
                }

                if (trimedLine.EndsWith("*/") & isMutiLinedComment)
                {
                    isMutiLinedComment = false;
                    commentBlockLevel = 0;
                    lines[i] = this.GetTabByLevel(level) + trimedLine;
                }
                else if (isMutiLinedComment)
                {
                    // Inner lines of an open block comment keep any indentation beyond the opening
                    // column; see GetBlockCommentFormattedString.
                    lines[i] = this.GetBlockCommentFormattedString(lines[i], level, commentBlockLevel);
                }
                else
                {
                    // Every macro branch below ends with continue, so a macro line handled there
                    // never reaches the brace, case or argument-list checks.
                    switch (this.alignMacrosMode)
                    {
                        case MacroAlignmentMode.IndentationAndWithHierachy:
                            // The first macro line met while formatting a whole document keeps the
                            // default indentation. If it is an #if below the top level, that level
                            // is saved and the body is indented one deeper.
                            if (this.IsMacroLine(trimedLine) && (!isMacrOld) && (!isFormattingSelection))
                            {
                                isMacrOld = true;
                                if (trimedLine.StartsWith("#if"))
                                {
                                    macroTabLevel = level;
                                    macroStack.Push(macroTabLevel);
                                    if (level > 0)
                                    {
                                        level++;
                                    }
                                }

                                continue;
                            }
                            else if (trimedLine.StartsWith("#if"))
                            {
                                // At level 0 with no macro seen, #if only marks isMacrOld.
                                // Otherwise the level rises by one. In both cases the #if's own
                                // level (level - 1, floored at 0) is pushed for the matching
                                // #else/#endif.
                                if ((!isMacrOld) && (level == 0))
                                {
                                    isMacrOld = true;
                                }
                                else
                                {
                                    level++;
                                }

                                macroStack.Push(Math.Max(level - 1, 0));
                                continue;
                            }
                            else if (this.IsMacroLine(trimedLine))
                            {
                                // #else, #elif and #endif align with the level saved by the
                                // innermost #if, or with the current level if none was saved.
                                // Example: at level 1, "#if A" pushes 1 and sets level 2; "#else"
                                // is written at 1 and resets level to 2; "#endif" is written at 1,
                                // restores level 1 and pops.
                                if (macroStack.Count > 0)
                                {
                                    macroTabLevel = macroStack.Peek();
                                }
                                else
                                {
                                    macroTabLevel = level;
                                }

                                if (trimedLine.StartsWith("#endif"))
                                {
                                    lines[i] = this.GetTabByLevel(macroTabLevel) + trimedLine;
                                    level = macroTabLevel;
                                    if (macroStack.Count > 0)
                                    {
                                        macroStack.Pop();
                                    }
                                }
                                else if (trimedLine.StartsWith("#el"))
                                {
                                    lines[i] = this.GetTabByLevel(macroTabLevel) + trimedLine;
                                    level = macroTabLevel + 1;
                                }

                                continue;
                            }

                            break;
                        case MacroAlignmentMode.NoIndentationAndWithHierachy:
                            // In this mode macro lines are indented by their own nesting depth in
                            // macroTabLevel, not by code level. A first line that is #ifdef or
                            // #ifndef does not deepen that nesting.
                            if (this.IsMacroLine(trimedLine) && (!isMacrOld) && (!isFormattingSelection))
                            {
                                lines[i] = this.GetTabByLevel(macroTabLevel) + trimedLine;
                                isMacrOld = true;
                                if (trimedLine.StartsWith("#if") && (!trimedLine.StartsWith("#ifd") && !trimedLine.StartsWith("#ifn")))
                                {
                                    macroTabLevel++;
                                }

                                continue;
                            }
                            else if (this.IsMacroLine(trimedLine))
                            {
                                // Example: with macroTabLevel 0, "#if A" is written at column 0
                                // and nesting becomes 1; its "#endif" is written at 1 - 1 = 0 and
                                // nesting returns to 0.
                                if (trimedLine.StartsWith("#if"))
                                {
                                    lines[i] = this.GetTabByLevel(macroTabLevel) + trimedLine;
                                    macroTabLevel++;

                                    // When an #if directly follows another macro line other than
                                    // #endif, the code level may be raised too. That raise is
                                    // counted so the matching #endif can lower it again.
                                    if (i > 0)
                                    {
                                        string preLine = lines[i - 1].Trim();
                                        if (this.IsMacroLine(preLine) && !preLine.StartsWith("#en") && level < macroTabLevel)
                                        {
                                            macroCloseSymboCount++;
                                            level++;
                                        }
                                    }

                                }
                                else if (trimedLine.StartsWith("#endif"))
                                {
                                    lines[i] = this.GetTabByLevel(macroTabLevel - 1) + trimedLine;
                                    if (macroCloseSymboCount > 0)
                                    {
                                        level--;
                                        macroCloseSymboCount--;
                                    }

                                    macroTabLevel = Math.Max(macroTabLevel - 1, 0);
                                }
                                else if (trimedLine.StartsWith("#else") || trimedLine.StartsWith("#elif"))
                                {
                                    lines[i] = this.GetTabByLevel(macroTabLevel - 1) + trimedLine;
                                }
                                else
                                {
                                    lines[i] = this.GetTabByLevel(macroTabLevel) + trimedLine;
                                }

                                continue;
                            }

                            break;
                        case MacroAlignmentMode.IndentationButWihtouHierachy:
                            // In this mode #if sits one level left of the surrounding code, and
                            // the code level is never changed by macros. Other macro lines reuse
                            // the level saved by the innermost #if and #endif pops it.
                            if (trimedLine.StartsWith("#if"))
                            {
                                macroStack.Push(Math.Max(level - 1, 0));
                                lines[i] = this.GetTabByLevel(macroStack.Peek()) + trimedLine;
                                continue;
                            }
                            else if (this.IsMacroLine(trimedLine))
                            {
                                if (macroStack.Count > 0)
                                {
                                    macroTabLevel = macroStack.Peek();
                                }
                                else
                                {
                                    macroTabLevel = level;
                                }

                                lines[i] = this.GetTabByLevel(macroTabLevel) + trimedLine;
                                if (trimedLine.StartsWith("#endif") && macroStack.Count > 0)
                                {
                                    macroStack.Pop();
                                }

                                continue;
                            }

                            break;
                        case MacroAlignmentMode.NoIndentationButWithoutHierachy:
                            // Macro lines go to column 0 and never change the level.
                            if (this.IsMacroLine(trimedLine))
                            {
                                lines[i] = trimedLine;
                                continue;
                            }
                            break;
                    }

                    // A non-macro line ending in "{" raises the level for the lines after it; the
                    // brace line keeps its own default indentation.
                    if (this.placeBraceOnNewLine)
                    {
                        if (trimedLine.EndsWith("{") && !trimedLine.StartsWith("#"))
                        {
                            level++;
                            continue;
                        }
                    }
                    else
                    {
                        // With braces on the same line, a line like "} else {" is written one
                        // level left and leaves the level unchanged, because it closes one block
                        // and opens another.
                        if (trimedLine.EndsWith("{"))
                        {

                            bool e1 = trimedLine.StartsWith(")");
                            bool e2 = trimedLine.EndsWith(") {");
                            bool e3 = e1 || e2;
                            if (trimedLine.StartsWith("}"))
                            {
                                lines[i] = this.GetTabByLevel(level - 1) + trimedLine;
                                continue;
                            }
                            else if (e3 && mutiLiesCode)
                            {
                                if (trimedLine.StartsWith(")"))
                                {
                                    lines[i] = this.GetTabByLevel(level - 1) + trimedLine;
                                }
                                else
                                {
                                    // Splits ") {" onto its own line at the argument list's outer
                                    // level. Example: at level 2 with tabs "\t", "int b) {"
                                    // becomes "\t\tint b\r\n\t) {", one list entry holding two
                                    // output lines.
                                    lines[i] = this.GetTabByLevel(level) + trimedLine.Replace(") {", string.Format("\r\n{0}) {{", this.GetTabByLevel(level - 1)));
                                }

                                mutiLiesCode = false;
                                continue;
                            }
                            else
                            {
                                level++;
                                continue;
                            }
                        }

                    }

                    // A case or default label ending in ":" keeps the current indentation, and the
                    // lines after it go one level deeper until a line starting with return or
                    // ending in break or break; brings the level back. That closing line is still
                    // written at body depth.
                    if ((trimedLine.StartsWith("case") || trimedLine.StartsWith("default")))
                    {
                        if (trimedLine.EndsWith(":"))
                        {
                            level ++;   
                            isMulitiCaseLine = true;
                        }
                    }


                    if (isMulitiCaseLine)
                    {
                        if (trimedLine.StartsWith("return") || (trimedLine.Replace(";", string.Empty).Trim().EndsWith("break")))
                        {
                            level--;
                            isMulitiCaseLine = false;
                        }
                    }

                    // Somting like this:
                    // Code:
                    //      int foo(int aa)
                    // Code isn't end with ';'                    
                    if(!trimedLine.StartsWith("//") && !trimedLine.StartsWith("/*") && !trimedLine.StartsWith("//") && !trimedLine.StartsWith("*") && trimedLine.EndsWith("(") && !trimedLine.StartsWith("#"))
                    {
                        // The lines after an opening "(" line are indented one level as arguments,
                        // until a line starting with ")" (dedented to the call's level) or ending
                        // in ")" or ");" ends the list.
                        level++;
                        mutiLiesCode = true;
                    }
                    else if (mutiLiesCode)
                    {
                        if (trimedLine.StartsWith(")"))
                        {
                            lines[i] = this.GetTabByLevel(level - 1) + trimedLine;
                            level--;
                            mutiLiesCode = false;
                        }
                        else if (trimedLine.EndsWith(")") || trimedLine.RegexReplace(@"\\s", string.Empty).EndsWith(");"))
                        {
                            level--;
                            mutiLiesCode = false;
                        }

                    }
                    else if (trimedLine.StartsWith("#endif") || trimedLine.StartsWith("}"))
                    {
                        // A line starting with "}" is written one level left and lowers the level.
                        // Inside a backslash-continued macro it keeps the current level and the
                        // level is not changed.
                        if (i > 0 && lines[i - 1].Trim().EndsWith(@"\"))
                        {
                            lines[i] = this.GetTabByLevel(level) + trimedLine;
                        }
                        else
                        {
                            lines[i] = this.GetTabByLevel(level - 1) + trimedLine;
                            level--;
                        }
                    }
                    else if (trimedLine.StartsWith("#else") || trimedLine.StartsWith("#elif"))
                    {
                        lines[i] = this.GetTabByLevel(level - 1) + trimedLine;
                    }
                    else if (i > 0)
                    {
                        // Handles statements without braces. Example: after "if (a)", the line "x
                        // = 1;" is written at level + 1 without changing level, so only that one
                        // statement is indented; a "{" line there stays at the if's level.
                        string pre = lines[i - 1].Trim();

                        // The same applies after a line containing && or || on it or the line
                        // before, unless the current line matches IsProperties or the previous
                        // line is a macro or a comment.
                        if ((pre.EndsWith(")") || pre.StartsWith("else")) && (pre.StartsWith("if") || pre.StartsWith("else if") || (((i - 2 >= 0) && (lines[i - 2].Trim().IndexOf("&&") != -1 || lines[i - 2].Trim().IndexOf("||") != -1) || (pre.IndexOf("&&") != -1 || pre.IndexOf("||") != -1)))) && !this.IsProperties(trimedLine) && !pre.StartsWith("#") && !pre.StartsWith("//"))
                        {
                            if (trimedLine.StartsWith("{"))
                            {
                                lines[i] = this.GetTabByLevel(level) + trimedLine;
                            }
                            else if (!trimedLine.StartsWith("else"))
                            {
                                lines[i] = this.GetTabByLevel(level + 1) + trimedLine;
                            }
                        }
                        else if ((pre.StartsWith("else") && !pre.EndsWith("{")) || (pre.EndsWith("else") && !pre.StartsWith("#")))
                        {
                            // A statement after a bare else, or after a line ending in "else", is
                            // likewise indented one extra level for that line only.
                            lines[i] = this.GetTabByLevel(level + 1) + trimedLine;
                        }
                    }



                }
            }

            return string.Join("\r\n", lines);
        }

        private string GetBlockCommentFormattedString(string line, int level, int blockLevel)
        {
            int index = Utilities.IndexOfNonWhitespaceCharacter(line.Replace("\t", this.GetRepeatText(" ", this.tabSize)));

            if (index <= blockLevel)
            {
                return this.GetTabByLevel(level) + line.Trim();
            }
            else
            {
                int countblockLevel = index - blockLevel;

                if (this.isInsertSpaces)
                {
                    return this.GetTabByLevel(level) + this.GetRepeatText(" ", countblockLevel) + line.Trim();
                }
                else
                {
                    // Find index
                    int originIndex = Utilities.IndexOfNonWhitespaceCharacter(line);
                    // Walks back from the first non-blank char, summing columns (tab = tabSize),
                    // and keeps the original whitespace from where the sum equals the extra.
                    // Example with blockLevel 4 and tabSize 4: "\t\t * x" has extra 9 - 4 = 5;
                    // walking back, space gives 1 and tab gives 5, so "\t * x" is kept. If the sum
                    // never hits exactly, the line is trimmed.
                    if (originIndex > 0)
                    {
                        int count = 0;
                        int actualIndex = -1;
                        for (int i = originIndex - 1; i >= 0; i--)
                        {
                            if (line[i] == '\t')
                            {
                                count += this.tabSize;
                            }
                            else
                            {
                                count++;
                            }

                            if (countblockLevel == count)
                            {
                                actualIndex = i;
                                break;
                            }
                        }

                        if (actualIndex >= 0)
                        {
                            return this.GetTabByLevel(level) + line.Substring(actualIndex).Replace("\r", string.Empty);
                        }
                        else
                        {
                            return this.GetTabByLevel(level) + line.Trim();
                        }
                    }
                    else
                    {
                        return this.GetTabByLevel(level) + line.Trim();
                    }
                }


            }
        }

        private bool IsMacroLine(string lineText)
        {
            return lineText.StartsWith("#") && !lineText.StartsWith("#pragma") && !lineText.StartsWith("#include");
        }

        /// <summary>
        /// Formats the string.
        /// </summary>
        /// <param name="cs">The code segment.</param>
        /// <returns>Formatted code segment</returns>
        private CodeSegment formatCodeSegments(CodeSegment cs)
        {
            // Comment, string and whitespace-only segments are returned as the same instance. Only
            // code segments are rewritten.
            string code = cs.Code;

            if (cs.Type == CodeSegmentType.Comment)
            {
                return cs;
            }
            else if (cs.Type == CodeSegmentType.String)
            {
                return cs;
            }

            if (string.IsNullOrEmpty(code.Trim()))
            {
                return cs;
            }

            StringBuilder sb = new StringBuilder();

            // Skip macro line
            using (StringReader reader = new StringReader(code))
            {
                // Braces on #define lines, and on lines continuing a backslash-ended line, are
                // swapped for marker tokens. The brace passes below then cannot split macro bodies
                // across lines; the markers turn back into braces at the end.
                string line = reader.ReadLine();
                string lastString = string.Empty;
                while (line != null)
                {
                    string trimed = line.Trim();
                    // lastString holds the previous line trimmed (set below), so a continuation is
                    // recognised even when trailing spaces follow the backslash.
                    if (trimed.StartsWith("#define") || lastString.EndsWith(@"\"))
                    {
                        line = line.Replace("{", "____shaderlabvscode__zdakuohao__zalsafen__");
                        line = line.Replace("}", "____shaderlabvscode__ydakuohao__zalsafen__");
                    }

                    lastString = line;

                    line = reader.ReadLine();

                    // The final line is appended without a terminator. Earlier lines get
                    // AppendLine, which writes Environment.NewLine.
                    if (line == null)
                    {
                        sb.Append(lastString);
                    }
                    else
                    {
                        sb.AppendLine(lastString);
                    }


                    lastString = trimed;
                }
            }

            // Keep the line ending as original
            if (code.EndsWith("\n"))
            {
                // ReadLine drops the final terminator, so this stops a segment that ended in a
                // line break from merging with the segment after it.
                sb.AppendLine();
            }

            // Pass order matters: FormatSymbols first puts braces on their own lines.
            // FormatControlFlow then rejoins "}" and "else" and expands empty blocks according to
            // the brace option, and FormatMacros tidies "#  if" spacing last.
            code = sb.ToString();

            // Format Symbols
            code = this.FormatSymbols(code);

            // Removes spaces and tabs around CGPROGRAM, ENDCG and the other block markers when a
            // line break follows them, so the marker line holds only the keyword.
            code = this.FormatProgramClourse(code);

            // Format control flow
            code = this.FormatControlFlow(code);

            // Format macros
            code = this.FormatMacros(code);

            // Restores the braces masked before the passes, leaving macro bodies exactly as
            // written.
            code = code.Replace("____shaderlabvscode__zdakuohao__zalsafen__", "{");
            code = code.Replace("____shaderlabvscode__ydakuohao__zalsafen__", "}");

            return new CodeSegment(code, cs.Type);
        }

        /// <summary>
        /// Formats the tags.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <returns>Formatted tag code</returns>
        private string FormatTags(string code)
        {
            // First puts a single space before each known tag key, swallowing the preceding
            // newlines, so several tags on separate lines join into one line. Then a Tags block
            // whose content fits on one line is collapsed to "Tags { ... }" and its trailing
            // newline is dropped.
            code = code.RegexReplaceIngoreCase(@"\s*""(RenderType|Queue|DisableBatching|ForceNoShadowCasting|IgnoreProjector|CanUseSpriteAtlas|PreviewType|LightMode|PassFlags|RequireOptions)""", " \"$1\"");

            return code.RegexReplaceIngoreCase(@"(Tags|tags)\s*?{\s*([ \S]*?)\s*}\n?", @"$1 { $2 }");
        }

        /// <summary>
        /// A marker at the very end of the text, with no line break after it, is not matched.
        /// </summary>
        private string FormatProgramClourse(string code)
        {
            return code.RegexReplaceIngoreCase(@"(\n?)[ \t]*?(CGPROGRAM|ENDCG|GLSLPROGRAM|ENDGLSL|HLSLPROGRAM|ENDHLSL)([ \t]*)([\r\n]+)", "$1$2$4");
        }
        /// <summary>
        /// Format the format
        /// </summary>
        /// <param name="code">The code</param>
        /// <returns>Formatted code</returns>
        private string FormatMacros(string code)
        {
            // Code case
            // #      if SHADERPASS == SHADERPASS_SHADOWCASTER
            code = code.RegexReplaceSingleLine(@"#[ \t]+?(" + @"if|elif|else|endif" + @")+", "#$1");

            // Collapses space between "#" and if, elif, else or endif. Only that keyword part is
            // matched, so "#  ifdef" becomes "#ifdef" and "#  ifndef" becomes "#ifndef".
            return code;
        }

        /// <summary>
        /// Formats the symbols
        /// </summary>
        /// <param name="code">The generated code</param>
        /// <returns>Formatted code</returns>
        private string FormatSymbols(string code)
        {
            // Each "{" is preceded by a line break, or by a space when braces stay on the same
            // line, and followed by a line break; each "}" moves to its own line. Empty pairs are
            // rejoined as " { }". Example with same-line braces: "void f(){x;}" becomes "void f()
            // {\r\nx;\r\n}".
            string lcs = this.placeBraceOnNewLine ? "\r\n" : " ";
            string line1 = code.RegexReplaceIngoreCase(@"\s*{[ \t]*\r?\n?", lcs + "{\r\n");
            string line2 = line1.RegexReplaceIngoreCase(@"\s*}[ \t]?", "\r\n}");
            string empty = line2.RegexReplaceIngoreCase(@"\s*{\s*}", " { }");

            var semicolon = this.FormatSemicolon(empty);

            return this.FormatLineSymbols(semicolon);
        }

        /// <summary>
        /// Formats the semicolon
        /// </summary>
        /// <param name="code">The code</param>
        /// <returns>Formatted code</returns>
        private string FormatSemicolon(string code)
        {
            // Keeps "};" together and ends the line after it, and writes "; \" for
            // backslash-continued macro lines.
            string line1 = code.RegexReplaceIngoreCase(@"}\s*;\r?\n?", "};\r\n");
            return line1.RegexReplaceIngoreCase(@";\s*\\", "; \\");
        }


        /// <summary>
        /// Formats the line symbols
        /// </summary>
        /// <param name="code">The code</param>
        /// <returns> Formatted code</returns>
        private string FormatLineSymbols(string code)
        {
            // The space after a #define name is protected by a marker so the next pass, which
            // removes space before "(", does not turn "#define X (1)" into the function-like
            // "#define X(1)".
            string replaceFomrat = code.RegexReplaceIngoreCase(@"(#define)[ \t]+([\w\d_]+)[ \t]", @"$1 $2______shaderlabvscode________zalsafen__________");

            // Single-char operators are spaced first. The later passes then re-merge compound
            // operators those spaces split apart, e.g. "a+=b" → "a + = b" → "a += b".
            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*\([ \t]*", @"(");

            replaceFomrat = replaceFomrat.Replace("______shaderlabvscode________zalsafen__________", " ");

            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*=[ \t]*", @" = ");

            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*-[ \t]*", @" - ");

            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*:[ \t]*", @" : ");

            // Re-tightens "::" after the colon pass turned "a::b" into "a : : b".
            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"([a-zA-Z0-9_]+)[ \t]*:[ \t]*:[ \t]*([a-zA-Z0-9_]+)", "$1::$2");

            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*\+[ \t]*", @" + ");

            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*>[ \t]*", @" > ");

            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*<[ \t]*", @" < ");

            // Re-tightens "<name>" after the < and > passes spaced it, e.g. "Texture2D < float4 >
            // " becomes "Texture2D<float4> ".
            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*<[ \t]*?([a-zA-Z0-9_]+)[ \t]*?>", "<$1>");

            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*\*[ \t]*", @" * ");

            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*\/[ \t]*", @" / ");

            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*%[ \t]*", @" % ");

            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*&[ \t]*", @" & ");

            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*\|[ \t]*", @" | ");

            // Drops space before ")"; space after "(" was already removed above.
            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*\)", @")");

            // Rejoins a "//" that the "/" pass split into " /  / ".
            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*\/[ \t]*\/[ \t]*", @" // ");

            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"\)\(", @") (");

            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*>[ \t]*>[ \t]*", @" >> ");

            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*<[ \t]*<[ \t]*", @" << ");

            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*-[ \t]*-[ \t]*", @" -- ");

            // Drops the single spaces around "--" and "++" produced by the passes above, so "i --
            // ;" becomes "i--;".
            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"([a-zA-Z0-9_]*?)[ \t]\-\-[ \t]([a-zA-Z0-9_]*?)", @"$1--$2");

            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*\+[ \t]*\+[ \t]*", @" ++ ");

            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"([a-zA-Z0-9_]*?)[ \t]\+\+[ \t]([a-zA-Z0-9_]*?)", @"$1++$2");

            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*=[ \t]*", @" = ");

            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*-[ \t]*=[ \t]*", @" -= ");

            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*\*[ \t]*=[ \t]*", @" *= ");

            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*=[ \t]*=[ \t]*", @" == ");

            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*&[ \t]*&[ \t]*", @" && ");

            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*\|[ \t]*\|[ \t]*", @" || ");

            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*\+[ \t]*=[ \t]*", @" += ");

            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*<[ \t]*=[ \t]*", @" <= ");

            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*>[ \t]*=[ \t]*", @" >= ");

            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*\/[ \t]*=[ \t]", @" /= ");

            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*![ \t]*=[ \t]*", @" != ");

            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*&[ \t]*=[ \t]*", @" &= ");

            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*\|[ \t]*=[ \t]*", @" |= ");

            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*\^[ \t]*=[ \t]*", @" ^= ");

            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*%[ \t]*=[ \t]*", @" %= ");

            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*<[ \t]*<[ \t]*=[ \t]*", @" <<= ");

            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*>[ \t]*>[ \t]*=[ \t]*", @" >>= ");

            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*\+[ \t]*\+[ \t]*=[ \t]*=[ \t]*", @"++ == ");

            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*-[ \t]*-[ \t]*=[ \t]*=[ \t]*", @"-- == ");

            // Commas get no space before and exactly one after.
            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*?,[ \t]*", @", ");

            // Spaces the ternary "?". The unary-sign passes that follow re-attach "-" and "+" to
            // numbers after "=", return, commas, "(" and offset.
            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"[ \t]*\?[ \t]*", @" ? ");

            // http://regexr.com/3fthk
            // float a = 1e-3;
            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"(\d+)e[ \t]*-[ \t]*(\d+)", @"$1e-$2");

            // http://regexr.com/3fujv
            // float a = -32;
            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"(=)[ \t]*(-|\+)[ \t]*(\w+)", @"$1 $2$3");

            // http://regexr.com/3funu
            // return -32;
            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"(return)[ \t]*(-|\+)[ \t]*(\w+)", @"$1 $2$3");

            // http://regexr.com/3fura
            // foo(a, -32)
            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"(,)[ \t]*(-|\+)[ \t]*(\w+)", @"$1 $2$3");

            // http://regexr.com/3fus0
            // foo(-32)
            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"(\()[ \t]*(-|\+)[ \t]*(\w+)", @"$1$2$3");

            // http://regexr.com/3fusl
            // Offset -1, -1
            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"(offset)[ \t]*(-|\+)[ \t]*(\w+)", @"$1 $2$3");

            // http://regexr.com/3fut8
            // #define BBB_AA -32;
            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"(#define)[ \t]*([\w\d_]+)[ \t]*([-+])[ \t]*(\w)", @"$1 $2 $3$4");

            // http://regexr.com/3fvnn
            // foo(0.1f, -32);
            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"(\s*--)([_|\w]+)+", @" - -$2");

            // http://regexr.com/3fu32
            // return(a.rgb);
            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"(return)[ \t]*\(", @"return (");

            // http://regexr.com/3fub8
            // example:
            // fixed4 _Color;
            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"(\S*?)\s*<\s*(\S*)\s*>\s*(\S*)\s*?(;)", @"$1<$2> $3$4");

            // http://regexr.com/3fucq
            // example:
            // fixed4 _Color=(0.0, 0.0, 0.0);
            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"(\S*?)\s*<\s*(\S*)\s*>\s*(\S*)\s*?(=)", @"$1<$2> $3 $4");

            // Undoes " : " spacing inside preprocessor lines. Each pass fixes only the first
            // spaced colon after each "#", since a match spans from the "#" to that colon, so ten
            // passes handle up to ten colons.
            for (int i = 0; i < 10; i++)
            {
                replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"(#[\w: \t]+?)([\s]+?):[ \t]+", @"$1:");
            }
            // http://regexr.com/3fua2
            // return a;
            replaceFomrat = replaceFomrat.RegexReplaceIngoreCase(@"(return|uniform|struct|sampler|sampler2D|sampler3D|samplerCUBE|string|triangle|triangleadj|vector|((float|int|uint|bool|half|fixed|double)(\d*?|\d*?x\d*?)))[ \t]+(\w+)", @"$1 $5");

            // The last pass, just above, leaves exactly one space between a type or keyword such
            // as float4 or return and the name after it.
            return replaceFomrat;
        }

        /// <summary>
        /// Formats the switch case.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <returns>Formatted code</returns>
        private string FormatSwitchCase(string code)
        {
            // Runs after indentation to undo the " : " spacing FormatLineSymbols gave labels:
            // "case   X :" becomes "case X:" and "default :" becomes "default:". Only labels that
            // are a single non-space token match.
            return code.RegexReplaceIngoreCase(@"case[ \t]+(\S*)[ \t]*:", @"case $1:").RegexReplaceIngoreCase(@"default[ \t]*:", @"default:");
        }

        /// <summary>
        /// Formats the control flow.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <returns>Formated code</returns>
        private string FormatControlFlow(string code)
        {
            // Empty blocks after ")", else or do become an open block with a blank line inside. A
            // "}" followed by else is joined with a line break or a space according to the brace
            // option. Example with same-line braces: "if(x) { }" becomes "if (x) { \r\n\r\n}".
            string lcs = this.placeBraceOnNewLine ? "\r\n" : " ";
            string ifElse = code.RegexReplace(@"\)[ \t]*{[ \t]*}", ")" + lcs + "{ \r\n\r\n}");
            string line2 = ifElse.RegexReplace(@"else[ \t]*{[ \t]*}", "else" + lcs + "{ \r\n\r\n}");
            string line3 = line2.RegexReplace(@"\}[ \t\r\n]*else", "}" + lcs + "else");
            string line4 = line3.RegexReplace(@"do[ \t]*{[ \t]*}", "do" + lcs + "{ \r\n\r\n}");
            string line5 = line4.RegexReplace(@"if[ \t]*\(", "if (");
            return line5.RegexReplace(@"for\s*\(([\s\S]*?)\s*;\s*([\s\S]*?)\s*;\s*([\s\S]*?)\s*?\)", @"for ($1; $2; $3)");
        }

        /// <summary>
        /// Formats the property.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <returns>Formatted code</returns>
        private string FormatProperties(string code)
        {
            // Normalises Shaderlab property declarations. Example: `_Color("Main Color",Color)=`
            // becomes `_Color ("Main Color", Color) =`; text after the "=" is left unchanged.
            return code.RegexReplaceIngoreCase(@"([\S]*?)\s*?\(""([\s\S]*?)""\s*,\s*([\s\S]+?)\)\s*=", @"$1 (""$2"", $3) =");
        }

        /// <summary>
        /// Determines whether the code is property
        /// </summary>
        /// <param name="code">The string code</param>
        /// <returns>The result of determination</returns>
        private bool IsProperties(string code)
        {
            // Used by the brace-less body check so a property declaration after an if-like line is
            // not indented as its body.
            return Regex.IsMatch(code, @"[_\d\w]+?\s*?\(""[\s\S]*?"",[\s\S]*?\)\s*?=");
        }

        /// <summary>
        /// Gets the tab char by level
        /// </summary>
        /// <param name="level">The level</param>
        /// <returns>Tab string</returns>
        private string GetTabByLevel(int level)
        {
            // Negative levels clamp to 0. Example: tabs "    " at level 2 gives eight spaces.
            if (level < 0)
            {
                level = 0;
            }

            return this.GetRepeatText(this.tabs, level);
        }

        /// <summary>
        /// Gets the string by repeat n
        /// </summary>
        /// <param name="text">The text</param>
        /// <param name="repeat">The number</param>
        /// <returns>the repeat string</returns>
        private string GetRepeatText(string text, int repeat)
        {
            // Gives an empty string for null or empty text, a negative count or a count of zero.
            StringBuilder sb = new StringBuilder();
            if (string.IsNullOrEmpty(text) || repeat < 0)
            {
                return string.Empty;
            }

            for (int i = 0; i < repeat; i++)
            {
                sb.Append(text);
            }

            return sb.ToString();
        }
    }
}

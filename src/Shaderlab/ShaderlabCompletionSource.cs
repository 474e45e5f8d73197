/*
 * Supplies Visual Studio completion lists for Shaderlab documents by inspecting the text around
 * the caret and choosing one context. The contexts are property drawers, include paths, shader
 * config lines, Tags blocks, and, outside comments and strings, semantics, '::' members, '.'
 * members or general identifiers. Each branch yields a list of Completion objects and a tracking
 * span for the text the chosen item will replace, and a set is offered only when a span was found.
 * General identifier completion merges symbols from the current code with symbols from include
 * files, which are read in parallel through a per-file timestamped cache, then deduplicated and
 * sorted. The glyph map and snippet list are static fields built on first use and shared by every
 * instance.
 */
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Operations;
using ShaderlabVSPro.LanguageServices;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace ShaderlabVSPro.Shaderlab
{

    internal partial class ShaderlabCompletionSource : ICompletionSource, IDisposable
    {

        /// <summary>
        /// Supplies the navigator, glyph, text document and text buffer services that the span
        /// finders, glyph lookup and include-file symbol scan rely on.
        /// </summary>
        private ShaderlabCompletionSourceProvider sourceProvider;
        private ITextBuffer textBuffer;
        /// <summary>
        /// Its FilePath drives every extension check and include lookup in
        /// AugmentCompletionSession.
        /// </summary>
        private ITextDocument textDocument;
        /// <summary>
        /// Built lazily by GetGlyph on its first call and then shared by all instances.
        /// </summary>
        private static Dictionary<ShaderlabKindType, ImageSource> GlyphMap;
        /// <summary>
        /// Filled once from GetSnippets the first time identifier completion runs, then reused for
        /// every later session.
        /// </summary>
        private static List<Completion> SnippetCompletions;

        static ShaderlabCompletionSource()
        {

        }

        public ShaderlabCompletionSource(ShaderlabCompletionSourceProvider completonSourceProvider, ITextBuffer textBuffer, ITextDocument document)
        {
            sourceProvider = completonSourceProvider;
            this.textBuffer = textBuffer;
            this.textDocument = document;
        }

        /// <summary>
        /// Builds the general identifier list. Methods, types, variables and macros are each taken
        /// from the current code first and then from every include file, with the BetterShaders
        /// extras added only for BetterShaders documents. The offset is passed to the include
        /// lookup so it can judge which includes apply at the caret.
        /// </summary>
        private List<Completion> GetNormalSetCompletions(string code, string documentPath, int offset)
        {
            var includeFiles = ShaderlabService.GetIncludeFilesContent(code, documentPath, true, offset);
            var isBetterShaders = BetterShadersServices.IsBetterShaders(documentPath);

            List<ShaderlabCompletion> completionItems = ShaderlabService.GetMethodsCompletions(code);
            ConcurrentBag<ShaderlabCompletion> methodGetterTasks = new ConcurrentBag<ShaderlabCompletion>();
            // Include-file methods come from the cache unless the file changed, in which case they
            // are reparsed and re-cached.
            ParallelForEachIncludeFile(methodGetterTasks, CachingType.MethodCompletion, includeFiles, file => ShaderlabService.GetMethodsCompletions(file.Content), ShaderlabCaching.CacheDocumentMethods, ShaderlabCaching.GetDocumentMethods);
            completionItems.AddRange(methodGetterTasks);
            if (isBetterShaders)
            {
                completionItems.AddRange(ShaderlabCaching.BetterShadersCommonFunctions);
            }
            completionItems.AddRange(ShaderlabService.GetPropertiesCompletions(code));

            // Custom types are gathered separately because their names also feed the variable scan
            // below.
            List<ShaderlabCompletion> customTypeInFile = ShaderlabService.GetTypesCompletions(code, documentPath);
            ConcurrentBag<ShaderlabCompletion> typeGetterTasks = new ConcurrentBag<ShaderlabCompletion>();
            ParallelForEachIncludeFile(typeGetterTasks, CachingType.TypeCompletion, includeFiles,
                file => ShaderlabService.GetTypesCompletions(file.Content, file.Path),
                ShaderlabCaching.CacheDocumentTypeCompletions, ShaderlabCaching.GetDocumentTypeCompletions);
            customTypeInFile.AddRange(typeGetterTasks);
            var additionType = new List<string>();
            // Each full type name is recorded before any template suffix is cut, so a type shown
            // as "Buffer<T>" adds "Buffer<T>" to the name list but appears in the completion list
            // as "Buffer" with insert text "Buffer".
            customTypeInFile.ForEach(s =>
            {
                if (s != null && !string.IsNullOrEmpty(s.DisplayText))
                {
                    additionType.Add(s.DisplayText);
                }
                int templateStart = s.DisplayText.IndexOf("<");
                if (templateStart != -1)
                {
                    //is template
                    s.DisplayText = s.DisplayText.Substring(0, templateStart);
                    s.InsertText = s.DisplayText;
                }
            });
            completionItems.AddRange(customTypeInFile);
            // The names are joined into one alternation string, for example "Light|SurfaceData",
            // which the variable scan receives as the extra type names it should recognise as
            // declarations.
            var additionTypeList = string.Join("|", additionType.ToArray());
            completionItems.AddRange(ShaderlabService.GetVariablesCompletions(code, additionTypeList, false));

            ConcurrentBag<CodeSymbol> variableGetterTask = new ConcurrentBag<CodeSymbol>();
            var contentType = textBuffer.ContentType;
            // Variables in include files are read from the document symbol cache of a text
            // document opened for each include, and only symbols of the Variables kind are kept.
            ParallelForEachIncludeFile(variableGetterTask, CachingType.VariableCompletion, includeFiles, file =>
            {
                var includeDocument = ShaderlabCaching.GetTextDocument(file, contentType, sourceProvider.textDocumentFactoryService, sourceProvider.textBufferFactoryService);
                return ShaderlabService.GetDocumentSymbolsFromCache(file, includeDocument, true).Where(s => s.Type == ShaderlabKindType.Variables);
            }, ShaderlabCaching.CacheDocumentVariablesCompletion, ShaderlabCaching.GetDocumentVariablesCompletions);
            // Each include-file variable becomes a completion whose display, insert and
            // description texts are all its name.
            completionItems.AddRange(variableGetterTask.Select(v => new ShaderlabCompletion(v.Name, v.Name, v.Name, ShaderlabKindType.Variables, "")));
            completionItems.AddRange(ShaderlabService.GetMacrosCompletions(code));
            ConcurrentBag<ShaderlabCompletion> macroGetterTask = new ConcurrentBag<ShaderlabCompletion>();
            ParallelForEachIncludeFile(macroGetterTask, CachingType.Macro, includeFiles, file => ShaderlabService.GetMacrosCompletions(file.Content), ShaderlabCaching.CacheDocumentMacros, ShaderlabCaching.GetDocumentMacros);
            completionItems.AddRange(macroGetterTask);
            if (isBetterShaders)
            {
                completionItems.AddRange(ShaderlabCaching.BetterShadersMacros);
            }
            // Data-defined completions come after the document's own items, so in the later
            // deduplication they take precedence over a same-kind, same-name item found earlier.
            completionItems.AddRange(ShaderlabCaching.CompletionsFromData);
            if (isBetterShaders)
            {
                completionItems.AddRange(BetterShadersServices.GetKeywords());
            }

            //去重并排序
            return GetUniqueSortedList(completionItems);
        }

        /// <summary>
        /// Walks the list from the end, so when two items share a kind and display text the one
        /// added last is kept and earlier ones are dropped. Null entries are skipped. The survivors
        /// are then sorted by display-text length, shortest first.
        /// </summary>
        private List<Completion> GetUniqueSortedList(List<ShaderlabCompletion> list)
        {
            var defineSet = new HashSet<string>();
            var rtnList = new List<Completion>();
            for (int i = list.Count - 1; i >= 0; i--)
            {
                var item = list[i];
                if (item == null)
                {
                    continue;
                }

                // The key combines the kind name and the display text, for example "Method_lerp",
                // so a method and a variable with the same name both survive.
                var idx = string.Format("{0}_{1}", item.Type, item.DisplayText);
                if (defineSet.Contains(idx))
                {
                    continue;
                }

                rtnList.Add(ToCompletion(item));
                defineSet.Add(idx);
            }
            // List.Sort is not stable, so items of equal length can come out in any order relative
            // to each other.
            rtnList.Sort((item1, item2) =>
            {
                return item1.DisplayText.Length - item2.DisplayText.Length;
            });

            return rtnList;
        }

        /// <summary>
        /// Runs the getter or the cache for every include file on parallel threads and pours the
        /// results into the shared bag, which is why callers use a ConcurrentBag and why the order
        /// of its items is not fixed. The caching type selects which of the file's cached
        /// categories the modification check applies to.
        /// </summary>
        private void ParallelForEachIncludeFile<T>(ConcurrentBag<T> storageBag, CachingType type, List<IncludeFile> includeFiles, Func<IncludeFile, IEnumerable<T>> completionGetter, Action<string, long, IEnumerable<T>> cacheSetter, Func<string, IEnumerable<T>> cacheGetter)
        {
            Parallel.ForEach(includeFiles, file =>
            {

                IEnumerable<T> completions;
                // A changed file is reparsed and its result stored under its path with its current
                // timestamp, so the next call for an unchanged file reads the cache instead.
                if (ShaderlabCaching.IsFileModified(file, type))
                {
                    completions = completionGetter(file);
                    cacheSetter(file.Path, file.Timestamp, completions);
                }
                else
                {
                    completions = cacheGetter(file.Path);
                }

                foreach (var item in completions)
                {
                    storageBag.Add(item);
                }
            });

        }

        /// <summary>
        /// Takes the word under the character just before the caret, as reported by the text
        /// structure navigator. The span is edge-inclusive so it grows as the user keeps typing the
        /// word.
        /// </summary>
        private ITrackingSpan FindTokenSpan(ICompletionSession completionSession)
        {
            SnapshotPoint currentPoint = (completionSession.TextView.Caret.Position.BufferPosition) - 1;
            ITextStructureNavigator navigator = sourceProvider.TextNavigatorService.GetTextStructureNavigator(textBuffer);
            TextExtent currentWordExtent = navigator.GetExtentOfWord(currentPoint);
            return currentPoint.Snapshot.CreateTrackingSpan(currentWordExtent.Span, SpanTrackingMode.EdgeInclusive);
        }

        /// <summary>
        /// Finds the path segment being typed inside an include directive. Tracing #include
        /// "Lib/Fo|o.cginc" with the caret after "Fo": the backward scan stops at '/', the forward
        /// scan stops at the closing quote, and the span covers "Foo.cginc".
        /// </summary>
        private ITrackingSpan GetFileIncludeSpan(ICompletionSession session)
        {
            SnapshotPoint currentPoint = (session.TextView.Caret.Position.BufferPosition) - 1;
            var start = currentPoint;
            var end = currentPoint;

            var curr = start.GetChar();
            // Stops at the nearest quote, slash, backslash or newline before the caret, so only
            // the last path segment is replaced.
            while (!(curr == '"' || curr == '/' || curr == '\\' || curr == '\n'))
            {
                start = start - 1;
                curr = start.GetChar();
            }
            // The closing quote may not be typed yet, so the scan stops at the end of the line.
            var lineEnd = currentPoint.GetContainingLine().End;
            while (end < lineEnd && end.GetChar() != '"')
            {
                end = end + 1;
            }
            // The length runs from just after the stop character up to but not including the end
            // position, and is clamped to zero when the two scans meet.
            int replaceLength = end - start - 1;


            return currentPoint.Snapshot.CreateTrackingSpan(new Span(start + 1, replaceLength < 0 ? 0 : replaceLength), SpanTrackingMode.EdgeExclusive);
        }

        /// <summary>
        /// Expects tokens in ascending offset order and stops at the first token that starts after
        /// the position. The range test is inclusive at the token's end, so a position right after
        /// a comment's last character counts as inside it; a token at offset 10 with text length 5
        /// covers positions 10 through 15.
        /// </summary>
        private bool IsInCommentOrStrings(int pos, List<Token> tokens)
        {
            for (int i = 0; i < tokens.Count; i++)
            {
                if (pos >= tokens[i].offset && pos <= tokens[i].offset + tokens[i].text.Length)
                {
                    var scope = tokens[i].scope;
                    if (scope == "ShaderlabLineComment" || scope == "ShaderlabComment" || tokens[i].scope == "ShaderlabString")
                    {
                        return true;
                    }
                }
                if (pos < tokens[i].offset)
                {
                    break;
                }
            }
            return false;
        }

        /// <summary>
        /// Maps a completion kind to its icon, building the whole map on the first call. Constants
        /// and Literal share the constant icon, and any kind missing from the map also falls back
        /// to that icon.
        /// </summary>
        private ImageSource GetGlyph(ShaderlabKindType type)
        {
            if (GlyphMap == null)
            {
                GlyphMap = new Dictionary<ShaderlabKindType, ImageSource>();
                var glyphService = sourceProvider.glyphService;
                GlyphMap.Add(ShaderlabKindType.Folder, glyphService.GetGlyph(StandardGlyphGroup.GlyphOpenFolder, StandardGlyphItem.GlyphItemPublic));
                GlyphMap.Add(ShaderlabKindType.File, glyphService.GetGlyph(StandardGlyphGroup.GlyphBscFile, StandardGlyphItem.GlyphItemPublic));
                GlyphMap.Add(ShaderlabKindType.Type, glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupClass, StandardGlyphItem.GlyphItemPublic));

                GlyphMap.Add(ShaderlabKindType.Property, glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupProperty, StandardGlyphItem.GlyphItemPublic));

                GlyphMap.Add(ShaderlabKindType.Event, glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupEvent, StandardGlyphItem.GlyphItemPublic));

                GlyphMap.Add(ShaderlabKindType.Field, glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupField, StandardGlyphItem.GlyphItemPublic));

                GlyphMap.Add(ShaderlabKindType.KeyWords, glyphService.GetGlyph(StandardGlyphGroup.GlyphKeyword, StandardGlyphItem.GlyphItemPublic));

                GlyphMap.Add(ShaderlabKindType.Method, glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupMethod, StandardGlyphItem.GlyphItemPublic));

                GlyphMap.Add(ShaderlabKindType.Values, glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupValueType, StandardGlyphItem.GlyphItemPublic));

                GlyphMap.Add(ShaderlabKindType.Variables, glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupVariable, StandardGlyphItem.GlyphItemPublic));

                GlyphMap.Add(ShaderlabKindType.Snippet, glyphService.GetGlyph(StandardGlyphGroup.GlyphCSharpExpansion, StandardGlyphItem.GlyphItemShortcut));

                GlyphMap.Add(ShaderlabKindType.Constants, glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupConstant, StandardGlyphItem.GlyphItemPublic));

                GlyphMap.Add(ShaderlabKindType.Literal, glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupConstant, StandardGlyphItem.GlyphItemPublic));
            }

            if (GlyphMap.ContainsKey(type))
            {
                return GlyphMap[type];
            }

            return sourceProvider.glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupConstant, StandardGlyphItem.GlyphItemPublic);
        }

        /// <summary>
        /// Converts the project's completion item into a Visual Studio Completion, carrying display
        /// text, insert text, description and the kind's icon.
        /// </summary>
        private Completion ToCompletion(ShaderlabCompletion scompletion)
        {
            return new Completion(scompletion.DisplayText, scompletion.InsertText, scompletion.Description, GetGlyph(scompletion.Type), null);
        }
        #region Tags
        /// <summary>
        /// Returns the text between the first case-insensitive "tags" before the position and the
        /// position, trimmed, or an empty string when no "tags" occurs. Because the first
        /// occurrence is used, an earlier Tags block decides the result.
        /// </summary>
        private string GetTagsCode(string code, int pos)
        {
            var headerCode = code.Substring(0, pos); //取到当前code，看看是不是Pass{tags内部
            var idx = headerCode.ToLower().IndexOf("tags");
            if (idx != -1)//在Pass难，检查Tag内部，可能的情况Tags { Key = Value }
            {
                return headerCode.Substring(idx + 4).Trim();
            }
            return string.Empty;
        }

        /// <summary>
        /// Treats the caret as inside a Tags block when the text after "tags" opens with '{' and
        /// contains no '}' yet, for example "{ \"Queue\"=".
        /// </summary>
        private bool IsInTagsClourse(string code, int pos)
        {
            var tagsCode = GetTagsCode(code, pos);
            if (!string.IsNullOrEmpty(tagsCode) && tagsCode.StartsWith("{") && !tagsCode.Contains("}"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Decides between key and value completion by counting the fields typed so far in the Tags
        /// block. An empty list is returned for an out-of-range position, empty code, an all-blank
        /// tail, or a quote that just closed a string.
        /// </summary>
        private List<Completion> GetTagsCompletions(string code, int pos)
        {
            var rtn = new List<Completion>();
            if (pos >= code.Length || pos < 0 || string.IsNullOrEmpty(code))
            {
                return rtn;
            }

            var tagsCode = GetTagsCode(code, pos);

            int last = Utilities.IndexOfNonWSInSingleLine(tagsCode, tagsCode.Length - 1);

            if (last == -1)
            {
                return rtn;
            }

            char lastChar = tagsCode[last];

            // A final quote with an even number of quotes means the string just closed, so nothing
            // is offered; an odd count means a string is open.
            if (lastChar == '"')
            {
                int count = 0;
                foreach (var item in tagsCode)
                {
                    if (item == '"')
                    {
                        ++count;
                    }
                }
                if (count % 2 == 0)
                {
                    return rtn;
                }
            }
            // Braces and quotes become '=' and spaces are removed, so "{ \"Queue\"=\"" turns into
            // "==Queue===" and splits into ["Queue"]. After a finished pair such as "{
            // \"Queue\"=\"Geometry\" \"" the split is ["Queue", "Geometry"].
            var split = tagsCode.Replace('{', '=').Replace('"', '=').Replace(" ", "").Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
            // Nothing typed yet after the brace, so every known tag key is offered.
            if (split.Length == 0)
            {
                return ShaderlabCaching.TagsKeyCompletions.Select(ToCompletion).ToList();
            }
            bool followedByQuote = false;
            if (pos <= code.Length - 1)
            {
                // Checks the character at the caret: if a quote already follows, inserting another
                // would double it, so quotes are stripped from the insert text.
                var nextCh = code[pos];
                followedByQuote = nextCh == '"';
            }
            //Value
            if (split.Length % 2 == 1)
            {
                // An odd field count means the last field is a key still waiting for its value, so
                // values for that key are offered, with the last character passed along to the
                // lookup.
                rtn = ShaderlabService.GetTagsValueCompletionsFromKey(split[split.Length - 1].Trim(), lastChar).Select(it =>
                {
                    if (ShaderlabCompletionCommandHandlder.ShowCompletionList | followedByQuote)
                    {
                        it.InsertText = it.InsertText.Replace("\"", "");
                    }
                    return it;
                })
                .Select(ToCompletion).ToList();
            }
            else
            {
                //任意Key
                if (lastChar != '=')
                {
                    rtn = ShaderlabCaching.TagsKeyCompletions.Select(it =>
                    {
                        // The cached items are shared, so a copy takes the stripped text.
                        if (ShaderlabCompletionCommandHandlder.ShowCompletionList | followedByQuote)
                        {
                            it = new ShaderlabCompletion(it.DisplayText, it.InsertText.Replace("\"", ""), it.Description, it.Type, it.Documentaion);
                        }
                        return it;
                    })
                    .Select(ToCompletion).ToList();
                }
            }
            return rtn;
        }

        /// <summary>
        /// Returns an empty span at the caret, so the chosen tag text is inserted rather than
        /// replacing typed text; edge-inclusive tracking lets the span widen as the user types.
        /// </summary>
        private ITrackingSpan GetTagsSpan(ICompletionSession session)
        {
            SnapshotPoint currentPoint = (session.TextView.Caret.Position.BufferPosition) - 1;

            int replaceLength = 0;
            return currentPoint.Snapshot.CreateTrackingSpan(new Span(currentPoint + 1, replaceLength), SpanTrackingMode.EdgeInclusive);
        }

        #endregion

        #region Semantic

        /// <summary>
        /// Detects a semantic after a colon, for example "float4 pos : SV" with the position on
        /// 'V': the scan skips "SV" and the space and lands on ':'. Preprocessor lines, a "::"
        /// scope and any line containing '?' are rejected, the last so a ternary's colon is not
        /// read as a semantic.
        /// </summary>
        private bool IsInSemantic(string lineText, int posInLine)
        {
            if (string.IsNullOrEmpty(lineText) || lineText.Trim().StartsWith("#"))
            {
                return false;
            }
            if (posInLine < 0 || posInLine >= lineText.Length)
            {
                return false;
            }
            int insertPosInLine = posInLine;
            // Only letters, digits and whitespace are skipped, so an underscore stops the scan and
            // makes the check fail.
            while (insertPosInLine >= 0 &&
             (char.IsWhiteSpace(lineText[insertPosInLine]) || char.IsLetterOrDigit(lineText[insertPosInLine])))
            {
                insertPosInLine--;
            }
            // A "::" is a scope, not the colon before a semantic.
            if (insertPosInLine > 1 && lineText[insertPosInLine] == ':' && lineText[insertPosInLine - 1] == ':')
            {
                return false;
            }
            return insertPosInLine >= 0 && lineText[insertPosInLine] == ':' && lineText.IndexOf("?") == -1;
        }

        /// <summary>
        /// Starts from the caret itself, walks back to confirm a colon, then measures the word
        /// immediately before the caret. For ": SV" with the caret after 'V', the span starts at
        /// 'S' with length 2. Without a colon it falls back to the navigator's word span.
        /// </summary>
        private ITrackingSpan FindSemanticSpan(ICompletionSession session)
        {
            SnapshotPoint currentPoint = (session.TextView.Caret.Position.BufferPosition);
            var start = currentPoint;
            while (start >= 0 && (char.IsWhiteSpace(start.GetChar()) ||
            char.IsLetterOrDigit(start.GetChar())))
            {
                start -= 1;
            }
            if (start.GetChar() == ':')
            {
                var end = currentPoint - 1;
                while (end >= start && char.IsLetterOrDigit(end.GetChar()))
                {
                    end -= 1;
                }
                int length = Math.Max(0, currentPoint - end - 1);
                return currentPoint.Snapshot.CreateTrackingSpan(new Span(end + 1, length), SpanTrackingMode.EdgeInclusive);
            }
            return FindTokenSpan(session);
        }
        #endregion

        #region variablesDot
        /// <summary>
        /// True when the letters and digits before the position are preceded by a '.', as in
        /// "o.Alb" with the position on 'b'.
        /// </summary>
        private bool IsInVariableIntellisense(string lineText, int posInLine)
        {
            if (string.IsNullOrEmpty(lineText))
            {
                return false;
            }
            if (posInLine < 0 || posInLine >= lineText.Length)
            {
                return false;
            }
            int insertPosInLine = posInLine;
            while (insertPosInLine >= 0 &&
             (char.IsLetterOrDigit(lineText[insertPosInLine])))
            {
                insertPosInLine--;
            }

            return insertPosInLine >= 0 && lineText[insertPosInLine] == '.';
        }

        /// <summary>
        /// For "o.Alb" with the caret after 'b', the scan from 'b' stops on the '.', and the span
        /// starts after the dot with length 3, covering "Alb" up to the caret.
        /// </summary>
        private ITrackingSpan GetVariableSpan(ICompletionSession session)
        {
            SnapshotPoint currentPoint = (session.TextView.Caret.Position.BufferPosition) - 1;
            var start = currentPoint;
            while (start >= 0 && (char.IsWhiteSpace(start.GetChar()) ||
            char.IsLetterOrDigit(start.GetChar())))
            {
                start -= 1;
            }
            if (start.GetChar() == '.')
            {
                int length = Math.Max(0, currentPoint - start);
                return currentPoint.Snapshot.CreateTrackingSpan(new Span(start + 1, length), SpanTrackingMode.EdgeInclusive);
            }

            return FindTokenSpan(session);
        }

        /// <summary>
        /// Resolves the type of the expression before the caret, takes the first document type that
        /// ShaderlabService.IsTypeLike matches against it, and lists that type's fields and
        /// instance methods. Without a match the list is empty.
        /// </summary>
        private List<Completion> GetVariablesCompletions(string code, string documentPath, int pos)
        {
            var filter = new HashSet<string>();
            var allTypesInDocument = ShaderlabService.GetAllTypesInDocument(code, documentPath);

            string typeName = ShaderlabService.GetVariablesTypeName(code, documentPath, pos, allTypesInDocument);


            TypeInformation searched = allTypesInDocument.FirstOrDefault(t => ShaderlabService.IsTypeLike(typeName, t.Label));

            var completionItems = new List<Completion>();
            if (searched != null)
            {
                // Fields are added as variable completions with their type as the description and
                // are not deduplicated.
                searched.Fields.ForEach(f =>
                {
                    var comp = ToCompletion(new ShaderlabCompletion(f.Name, f.Name, f.Type, ShaderlabKindType.Variables, ""));
                    completionItems.Add(comp);

                });
                // Methods are deduplicated by display text, and those whose documentation starts
                // with "static" are left for the '::' completion path.
                searched.Methods.ForEach(f =>
                {
                    if (filter.Contains(f.DisplayText))
                    {
                        return;
                    }
                    if (!string.IsNullOrEmpty(f.Documentaion))
                    {
                        var s = f.Documentaion.TrimStart();
                        if (s.StartsWith("static"))
                        {
                            return;
                        }
                    }
                    var comp = ToCompletion(f);

                    completionItems.Add(comp);
                    filter.Add(comp.DisplayText);
                });
            }
            return completionItems;
        }
        #endregion

        #region ShaderConfig

        /// <summary>
        /// The trimmed line is tested against ShaderlabService.ShaderConfigPattern; an empty or
        /// null line never matches.
        /// </summary>
        private bool IsInShaderConfigLine(string lineText)
        {
            if (string.IsNullOrEmpty(lineText))
            {
                return false;
            }
            var text = lineText.Trim();
            return ShaderlabService.ShaderConfigPattern.IsMatch(text);
        }

        /// <summary>
        /// Takes the line's first word, lowercases it and looks it up case-insensitively among the
        /// data-defined intellisense keys. Each value of the matched key becomes a Values
        /// completion with its key as the text and its value as the description; with no match the
        /// list is empty.
        /// </summary>
        private List<Completion> GetShaderConfigCopmletions(string lineText)
        {
            var instr = lineText.Trim().Split(new char[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries)[0].ToLower();
            var keys = DataManager.Instance.Intellisenses.Items.Keys;
            List<Completion> completions = new List<Completion>();
            foreach (var key in keys)
            {
                if (key.Equals(instr, StringComparison.OrdinalIgnoreCase))
                {
                    completions = DataManager.Instance.Intellisenses.Items[key].values
                        .Select((item) =>
                        {
                            return ToCompletion(new ShaderlabCompletion(item.Key, item.Key, item.Value, ShaderlabKindType.Values, "")
                            );
                        }).ToList();
                }
            }

            return completions;
        }
        #endregion

        #region StaticMember

        /// <summary>
        /// True only when the two characters ending at the position are "::", that is, right after
        /// the second colon is typed; preprocessor lines are excluded.
        /// </summary>
        private bool IsInStaticMemberCall(string lineText, int posInLine)
        {
            if (string.IsNullOrEmpty(lineText) || lineText.Trim().StartsWith("#"))
            {
                return false;
            }
            if (posInLine < 1 || posInLine >= lineText.Length)
            {
                return false;
            }
            return lineText[posInLine] == ':' && lineText[posInLine - 1] == ':';
        }

        /// <summary>
        /// An empty span at the caret, since nothing after "::" has been typed yet.
        /// </summary>
        private ITrackingSpan GetStaticMemeberSpan(ICompletionSession session)
        {
            SnapshotPoint currentPoint = (session.TextView.Caret.Position.BufferPosition);
            return currentPoint.Snapshot.CreateTrackingSpan(new Span(currentPoint, 0), SpanTrackingMode.EdgeInclusive);
        }

        /// <summary>
        /// Reads the word before "::" and lists the static methods of the document type with
        /// exactly that label. Tracing "  Foo::" with the caret at 7: the scan starts on the first
        /// colon at 5, walks back to the space at 1, and the trimmed substring is "Foo".
        /// </summary>
        private List<Completion> GetStaticMembers(string code, string documentPath, int pos)
        {
            var p = pos - 2;

            // Stops on the first whitespace character, so the type word begins just after it.
            while (p > 0 && p < code.Length - 1)
            {
                char c = code[p];
                if (char.IsWhiteSpace(c) || c == '\n' || c == '\t')
                {
                    break;
                }
                p--;
            }
            var rtn = new List<Completion>();
            var typeWord = code.Substring(p, pos - 2 - p).Trim();
            var searched = ShaderlabService.GetAllTypesInDocument(code, documentPath).FirstOrDefault(t => t.Label == typeWord);
            if (searched == null)
            {
                return rtn;
            }
            // Here the "static" prefix is read from the method's description, unlike the member
            // path, which reads its documentation.
            searched.Methods.ForEach(m =>
            {
                if (m.Description.TrimStart().StartsWith("static"))
                {
                    rtn.Add(ToCompletion(m));
                }
            });
            return rtn;
        }


        #endregion

        #region Snippet

        /// <summary>
        /// Accepts lines whose first non-blank character is '['. The regex is unanchored and its
        /// repeat may match nothing, so it succeeds whenever the text up to and including the
        /// position contains a '['; a caret still in the leading whitespace gives an empty string
        /// and fails.
        /// </summary>
        private bool IsInProperyDrawer(string lineText, int inLinePos)
        {
            if (string.IsNullOrEmpty(lineText))
            {
                return false;
            }
            if (!lineText.TrimStart().StartsWith("["))
            {
                return false;
            }
            var searchRule = "\\[[\\w\\d]*";
            return Regex.IsMatch(lineText.Substring(0, inLinePos + 1).TrimStart(), searchRule);
        }

        /// <summary>
        /// Scans the whole snapshot text backward from the character before the caret to the
        /// nearest '[' and spans from just after it to the caret, so "[Hdr" yields "Hdr". If no
        /// bracket is found the scan ends at 0 and the span starts at 1.
        /// </summary>
        private ITrackingSpan GetPropertyDrawerSpan(ICompletionSession session)
        {
            SnapshotPoint currentPoint = (session.TextView.Caret.Position.BufferPosition);
            var start = currentPoint.Position - 1;
            var text = session.TextView.TextSnapshot.GetText();
            while (start > 0)
            {
                if (text[start] == '[')
                {
                    break;
                }
                start -= 1;
            }
            int length = currentPoint.Position - start - 1;
            length = length < 0 ? 0 : length;
            return currentPoint.Snapshot.CreateTrackingSpan(new Span(start + 1, length), SpanTrackingMode.EdgeInclusive);
        }
        #endregion
        /// <summary>
        /// Chooses exactly one completion context from the caret position, tried in a fixed order,
        /// and adds a single set named "Token" when that context produced a replacement span.
        /// </summary>
        public void AugmentCompletionSession(ICompletionSession session, IList<CompletionSet> completionSets)
        {
            List<Completion> items = new List<Completion>();

            SnapshotPoint caret = session.TextView.Caret.Position.BufferPosition;
            int caretPos = caret.Position;
            var text = caret.Snapshot.GetText();
            ITextSnapshotLine line = caret.GetContainingLine();
            var lineText = line.GetText();
            // The index of the character just before the caret within its line, which every
            // line-based check uses as its position.
            var inLinePos = caretPos - line.Start.Position - 1;
            char last = text[caretPos - 1];
            var path = textDocument.FilePath;
            ITrackingSpan span = null;
            // Property drawers are offered in both ".shader" and ".surfshader" files, with the
            // BetterShaders drawers added only for the latter.
            var isSurfaceShader = path.EndsWith(".surfshader");
            if ((path.EndsWith(".shader") | isSurfaceShader) && IsInProperyDrawer(lineText, inLinePos))
            {
                items = ShaderlabCaching.PropertyDrawers.Select(ToCompletion).ToList();
                if (isSurfaceShader)
                {
                    items.AddRange(BetterShadersServices.GetPropertyDrawers().Select(ToCompletion));
                }
                span = GetPropertyDrawerSpan(session);
            }
            else if (ShaderlabService.IsInIncludeLine(lineText))
            {
                // Include paths are listed only right after a slash, backslash or quote, so typing
                // within a name does not reopen the list.
                if (last == '/' || last == '\\' || last == '"')
                {
                    items = ShaderlabService.GetIncludeFileCompletions(path, lineText).Select(ToCompletion).ToList();
                    span = GetFileIncludeSpan(session);
                }
            }
            else if (IsInShaderConfigLine(lineText))
            {
                items = GetShaderConfigCopmletions(lineText);
                span = FindTokenSpan(session);
            }
            else if (IsInTagsClourse(text, caretPos))
            {
                // Tag completions open only after a quote, an '=' or a space, the characters that
                // begin a key or value.
                if (last == '"' || last == '=' || last == ' ')
                {
                    items = GetTagsCompletions(text, caretPos);
                    span = GetTagsSpan(session);
                }
            }
            else
            {
                // The whole text is tokenised so the caret can be checked against comment and
                // string tokens before any code completion is offered.
                var tokens = LanguageReposity.Instance.GetParser(ShaderlabVSDefinition.ShaderlabVS.Id).Parse(text);
                if (!IsInCommentOrStrings(caretPos, tokens))
                {
                    if (IsInSemantic(lineText, inLinePos))
                    {
                        items = ShaderlabService.GetRegistersFromData().Select(ToCompletion).ToList();
                        span = FindSemanticSpan(session);
                    }
                    // This check is a separate if, so when it matches, its items and span replace
                    // any semantic result set just above.
                    if (IsInStaticMemberCall(lineText, inLinePos))
                    {
                        items = GetStaticMembers(text, path, caretPos);
                        span = GetStaticMemeberSpan(session);
                    }
                    else if (IsInVariableIntellisense(lineText, inLinePos))
                    {
                        items = GetVariablesCompletions(text, path, caretPos);
                        span = GetVariableSpan(session);
                    }
                    else if (Utilities.IsIndentifierChar(last))
                    {
                        if (SnippetCompletions == null)
                        {
                            SnippetCompletions = GetSnippets();
                        }
                        items.AddRange(SnippetCompletions);
                        // The caret point converts to its integer position, which becomes the
                        // offset for the include-file lookup.
                        items.AddRange(GetNormalSetCompletions(text, path, caret));
                        span = FindTokenSpan(session);
                    }
                }

            }

            // A branch that matched but found no span, such as an include line whose last
            // character is not a separator, adds no set, so no list appears.
            if (span != null)
            {
                completionSets.Add(new ShaderlabCompletionSet("Token", "Token", span, items, null));
            }
        }

        private bool isDispose;
        /// <summary>
        /// Only records that disposal happened and suppresses finalization; a second call does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (!isDispose)
            {
                GC.SuppressFinalize(this);
                isDispose = true;
            }
        }
    }
}

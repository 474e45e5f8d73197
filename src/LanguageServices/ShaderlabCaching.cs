/*
 * Caches data for the Shaderlab language services as static, process-wide state. Fixed completion
 * lists are built once, either in the static constructor or on first access. Per-file results are
 * stored by path and tracked in one timestamp table keyed by caching kind plus path. A getter
 * serves its stored entry only while the timestamp it is given matches the recorded one; otherwise
 * it rebuilds the entry and records the new timestamp. SetFileModified forces the next check to
 * rebuild.
 */
namespace ShaderlabVSPro.LanguageServices
{
    using Microsoft.VisualStudio.Text;
    using Microsoft.VisualStudio.Text.Editor;
    using Microsoft.VisualStudio.Utilities;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;

    internal static class ShaderlabCaching
    {
        /// <summary>
        /// Lazily filled completion lists: each starts null and is set on its property's first
        /// read, then kept for the life of the process.
        /// </summary>
        private static List<ShaderlabCompletion> completionsFromData;
        private static List<ShaderlabCompletion> propertyDrawers;
        private static List<ShaderlabCompletion> tagsKeyCompletions;
        private static List<ShaderlabCompletion> betterShadersCommonFunctions;
        private static List<ShaderlabCompletion> betterShadersMacros;
        private static List<ShaderlabCompletion> betterShadersMacroMethods;
        /// <summary>
        /// Maps caching kind name plus lowercased path to the last timestamp seen, so each kind
        /// tracks staleness on its own for the same file.
        /// </summary>
        private static ConcurrentDictionary<string, long> FileModifiedMap = new ConcurrentDictionary<string, long>();
        /// <summary>
        /// Per-document member caches keyed by lowercased path; they are written by CacheMembers
        /// and read back by GetMemebers.
        /// </summary>
        private static ConcurrentDictionary<string, IEnumerable<TypeInformation>> documentTypesMap = new ConcurrentDictionary<string, IEnumerable<TypeInformation>>();
        private static ConcurrentDictionary<string, IEnumerable<ShaderlabCompletion>> documentTypeCompletionMap = new ConcurrentDictionary<string, IEnumerable<ShaderlabCompletion>>();
        private static ConcurrentDictionary<string, IEnumerable<ShaderlabCompletion>> documentMethodsMap = new ConcurrentDictionary<string, IEnumerable<ShaderlabCompletion>>();
        private static ConcurrentDictionary<string, IEnumerable<ShaderlabCompletion>> documentMarcoMap = new ConcurrentDictionary<string, IEnumerable<ShaderlabCompletion>>();
        private static ConcurrentDictionary<string, IEnumerable<CodeSymbol>> documentVariableMap = new ConcurrentDictionary<string, IEnumerable<CodeSymbol>>();
        /// <summary>
        /// File text keyed by the path exactly as passed. Unlike the member maps, this key is not
        /// lowercased.
        /// </summary>
        private static ConcurrentDictionary<string, string> FileContentMap = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Editor documents keyed by the path as passed, so their key case can differ from the
        /// lowercased timestamp key.
        /// </summary>
        private static ConcurrentDictionary<string, ITextDocument> TextDocumentMap = new ConcurrentDictionary<string, ITextDocument>();
        /// <summary>
        /// Code symbol lists keyed by the ignoreArgs flag text followed by the raw path, for
        /// example "True" + path, so each flag value gets its own entry.
        /// </summary>
        private static ConcurrentDictionary<string, List<CodeSymbol>> CodeSymbolsMap = new ConcurrentDictionary<string, List<CodeSymbol>>();

        public static List<ShaderlabCompletion> CompletionsFromData
        {
            get
            {
                // The static constructor already fills this list, so this branch only runs if the
                // field is null at read time.
                if(completionsFromData == null)
                {
                    InitCompletionsData();
                }

                return completionsFromData;
            }
        }

        public static List<ShaderlabCompletion> PropertyDrawers
        {
            get
            {
                if (propertyDrawers == null)
                {
                    propertyDrawers = ShaderlabService.GetPropertyDrawersCompletions();
                }

                return propertyDrawers;
            }
        }

        public static List<ShaderlabCompletion> TagsKeyCompletions
        {
            get
            {
                if (tagsKeyCompletions == null)
                {
                    tagsKeyCompletions = ShaderlabService.GetTagsKeyCompletions();
                }

                return tagsKeyCompletions;
            }
        }

        public static List<ShaderlabCompletion> BetterShadersCommonFunctions
        {
            get
            {
                if (betterShadersCommonFunctions == null)
                {
                    betterShadersCommonFunctions = BetterShadersServices.GetCommonFunctions();
                }

                return betterShadersCommonFunctions;
            }
        }

        public static List<ShaderlabCompletion> BetterShadersMacros
        {
            get
            {
                if (betterShadersMacros == null)
                {
                    betterShadersMacros = ShaderlabService.GetMacrosCompletions(BetterShadersServices.GetMacrosCode());
                }

                return betterShadersMacros;
            }
        }

        public static List<ShaderlabCompletion> BetterShadersMacroMethods
        {
            get
            {
                if (betterShadersMacroMethods == null)
                {
                    // Reads BetterShadersMacros, so this also loads the macro list if it is not
                    // loaded yet, then keeps only the entries whose kind is Method.
                    betterShadersMacroMethods = BetterShadersMacros.Where(m => m.Type == ShaderlabKindType.Method).ToList();
                }

                return betterShadersMacroMethods;
            }
        }

        #region new Caches

        /// <summary>
        /// Builds the data-file completions eagerly, on the class's first use.
        /// </summary>
        static ShaderlabCaching()
        {
            InitCompletionsData();
        }

        private static void InitCompletionsData()
        {
            // Replaces the list with a new one rather than appending, so calling this again does
            // not duplicate entries. The order is CG functions, values, keywords, then registers.
            completionsFromData = new List<ShaderlabCompletion>();
            completionsFromData.AddRange(ShaderlabService.GetCGFunctionsFromData());
            completionsFromData.AddRange(ShaderlabService.GetValuesFromData());
            completionsFromData.AddRange(ShaderlabService.GetNormalKeywordsFromData());
            completionsFromData.AddRange(ShaderlabService.GetRegistersFromData());
        }

        public static List<CodeSymbol> GetDocumentCodeSymbols(IncludeFile file, ITextDocument document, bool ignoreArgs, Func<string, ITextSnapshot, bool, List<CodeSymbol>> update)
        {
            // A bool concatenated with a string becomes "True" or "False" followed by the path.
            string cacheKey = ignoreArgs + file.Path;
            // Staleness is checked under one DocumentCodeSymbol key per path, shared by both flag
            // variants. This method does not write that timestamp; it is only recorded when
            // IsFileModified first sees the path or when SetFileModified sets it.
            if (!IsFileModified(file, CachingType.DocumentCodeSymbol) && CodeSymbolsMap.ContainsKey(cacheKey))
            {
                return CodeSymbolsMap[cacheKey];
            }
            // The caller's update delegate parses the document's current snapshot. Its result is
            // stored as returned, even if it is null.
            var symbols = update.Invoke(file.Path, document.TextBuffer.CurrentSnapshot, ignoreArgs);
            if (CodeSymbolsMap.ContainsKey(cacheKey))
            {
                CodeSymbolsMap[cacheKey] = symbols;
            }
            else
            {
                CodeSymbolsMap.TryAdd(cacheKey, symbols);
            }

            return symbols;
        }

        public static string GetFileContent(string path, long timestamp)
        {
            // On a path's first check, IsFileModified records the timestamp and returns true. The
            // ContainsKey test still forces a read if an earlier read of this path stored no text.
            if (!IsFileModified(path, timestamp, CachingType.FileContent) && FileContentMap.ContainsKey(path))
            {
                return FileContentMap[path];
            }

            var content = FileExtensions.ReadFile(path);

            // Unreadable files yield an empty string, and nothing is cached for them, so later
            // calls try the read again.
            if (content == null)
            {
                return string.Empty;
            }

            if (FileContentMap.ContainsKey(path))
            {
                FileContentMap[path] = content;
            }
            else
            {
                FileContentMap.TryAdd(path, content);
            }

            // Records the timestamp only after the text is stored. The next call with the same
            // timestamp then returns the cached text.
            UpdateFileTimestamp(path, timestamp, CachingType.FileContent);
            return content;
        }

        public static ITextDocument GetTextDocument(IncludeFile file, IContentType contentType, ITextDocumentFactoryService textDocumentFactoryService, ITextBufferFactoryService textBufferFactoryService)
        {
            string path = file.Path;
            long timestampe = file.Timestamp;
            // The same timestamp rule as GetFileContent applies, tracked under its own
            // TextDoucment kind.
            if (!IsFileModified(path, timestampe, CachingType.TextDoucment) && TextDocumentMap.ContainsKey(path))
            {
                return TextDocumentMap[path];
            }

            // A fresh buffer is built from the content already held in the IncludeFile; the file
            // is not read from disk here.
            var buffer = textBufferFactoryService.CreateTextBuffer(file.Content, contentType);
            var textDocument = textDocumentFactoryService.CreateTextDocument(buffer, path);

            if (TextDocumentMap.ContainsKey(path))
            {
                TextDocumentMap[path] = textDocument;
            }
            else
            {
                TextDocumentMap.TryAdd(path, textDocument);
            }

            UpdateFileTimestamp(path, timestampe, CachingType.TextDoucment);
            return textDocument;
        }

        /// <summary>
        /// Each Cache/Get pair below wraps CacheMembers and GetMemebers with one map and one
        /// CachingType.
        /// </summary>
        public static void CacheDocumentMacros(string documentPath, long timestamp, IEnumerable<ShaderlabCompletion> methods)
        {
            CacheMembers(documentPath, timestamp, methods, documentMarcoMap, CachingType.Macro);
        }

        public static IEnumerable<ShaderlabCompletion> GetDocumentMacros(string documentPath)
        {
            return GetMemebers(documentPath, documentMarcoMap);
        }

        public static void CacheDocumentMethods(string documentPath, long timestamp, IEnumerable<ShaderlabCompletion> methods)
        {
            CacheMembers(documentPath, timestamp, methods, documentMethodsMap, CachingType.MethodCompletion);
        }

        public static IEnumerable<ShaderlabCompletion> GetDocumentMethods(string documentPath)
        {
            return GetMemebers(documentPath, documentMethodsMap);
        }

        public static void CacheDocumentTypeCompletions(string documentPath, long timestamp, IEnumerable<ShaderlabCompletion> types)
        {
            CacheMembers(documentPath, timestamp, types, documentTypeCompletionMap, CachingType.TypeCompletion);
        }

        public static IEnumerable<ShaderlabCompletion> GetDocumentTypeCompletions(string documentPath)
        {
            return GetMemebers(documentPath, documentTypeCompletionMap);
        }

        public static void CacheDocumentVariablesCompletion(string documentPath, long timestap, IEnumerable<CodeSymbol> variables)
        {
            CacheMembers(documentPath, timestap, variables, documentVariableMap, CachingType.VariableCompletion);
        }

        public static IEnumerable<CodeSymbol> GetDocumentVariablesCompletions(string documentPath)
        {
            return GetMemebers(documentPath, documentVariableMap);
        }

        public static void CacheDocumentTypes(string documentPath, long timestamp, IEnumerable<TypeInformation> infos)
        {
            CacheMembers(documentPath, timestamp, infos, documentTypesMap, CachingType.Types);
        }

        public static IEnumerable<TypeInformation> GetDocumentTypes(string documentPath)
        {
            return GetMemebers(documentPath, documentTypesMap);
        }
        #endregion

        #region caching conditional

        /// <summary>
        /// long.MaxValue differs from any real timestamp, so the next IsFileModified check for this
        /// path and kind returns true. The entry stays that way until a cache method records a new
        /// timestamp for it.
        /// </summary>
        public static void SetFileModified(string filePath, CachingType type)
        {
            UpdateFileTimestamp(filePath, long.MaxValue, type);
        }

        public static bool IsFileModified(IncludeFile document, CachingType type)
        {
            if (document == null)
            {
                return false;
            }

            return IsFileModified(document.Path, document.Timestamp, type);
        }

        public static bool IsFileModified(string documentPath, long checkTimeStamp, CachingType type)
        {
            // Enum ToString gives the member name, so FileContent with path "C:\A.cginc" gives the
            // key "FileContentc:\a.cginc".
            string cachingKey = type.ToString() + documentPath.ToLower();

            if (FileModifiedMap.ContainsKey(cachingKey))
            {
                // A stored 0 always counts as modified, whatever timestamp is passed in.
                if (FileModifiedMap[cachingKey] == 0)
                {
                    return true;
                }
                return FileModifiedMap[cachingKey] != checkTimeStamp;
            }

            // The first check for a key records the caller's timestamp and reports modified. A
            // later check with that same timestamp then reports unmodified.
            FileModifiedMap.TryAdd(cachingKey, checkTimeStamp);
            return true;
        }
        #endregion

        #region helper
        /// <summary>
        /// Inserts the key or overwrites it, using the same key format as IsFileModified, so the
        /// two stay in step.
        /// </summary>
        private static void UpdateFileTimestamp(string documentPath, long timestamp, CachingType type)
        {
            string cachingKey = type.ToString() + documentPath.ToLower();
            if (FileModifiedMap.ContainsKey(cachingKey))
            {
                FileModifiedMap[cachingKey] = timestamp;
            }
            else
            {
                FileModifiedMap.TryAdd(cachingKey, timestamp);
            }
        }

        private static IEnumerable<T> GetMemebers<T>(string documentPath, ConcurrentDictionary<string, IEnumerable<T>> map)
        {
            // Lookup is case-insensitive on the path, matching the lowercased keys that
            // CacheMembers writes.
            string key = documentPath.ToLower();
            if (!map.ContainsKey(key))
            {
                // An unknown path yields a new empty list, not null, so callers can enumerate
                // without a null check.
                return new List<T>();
            }

            return map[key];
        }

        private static void CacheMembers<T>(string documentPath, long timestamp, IEnumerable<T> objects, ConcurrentDictionary<string, IEnumerable<T>> map, CachingType type)
        {
            // Null or empty paths are skipped entirely, so neither the map nor the timestamp table
            // changes.
            if (string.IsNullOrEmpty(documentPath))
            {
                return;
            }

            // The enumerable is stored as passed, without ToList. A deferred query would therefore
            // run again on every enumeration.
            var cachePath = documentPath.ToLower();
            if (map.ContainsKey(cachePath))
            {
                map[cachePath] = objects;
            }
            else
            {
                map.TryAdd(cachePath, objects);
            }

            // The original path is passed here because UpdateFileTimestamp lowercases it itself.
            UpdateFileTimestamp(documentPath, timestamp, type);
        }
        #endregion
    }
}

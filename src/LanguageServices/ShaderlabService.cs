/*
 * Pulls editor-intelligence data out of ShaderLab and HLSL source text: completion items,
 * navigable code symbols, struct types with their fields, the graph of included files, and `///`
 * documentation lines. Most steps run a regex over the raw document text. Hand-written brace or
 * parenthesis counting then finds where a struct or method body ends, or where a signature really
 * starts. GetDocumentSymbols first collects every struct name from the document, its include files
 * and the built-in type source, and joins them into a regex alternation so declarations of user
 * types are recognised like built-in ones. GetDefinitionLocation ties this together: it takes the
 * word under the caret, resolves any member-access chain to its container type, searches the
 * document's symbols and then the include files, and returns the candidate nearest the caret. Many
 * loops run through Parallel into ConcurrentBag collections, so result lists do not follow match
 * order.
 */
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Operations;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace ShaderlabVSPro.LanguageServices
{
    /// <summary>
    /// Stateless helpers; every member is static and the only shared state is the read-only regex
    /// and path tables below, while caching of parsed include files is delegated to
    /// ShaderlabCaching.
    /// </summary>
    static class ShaderlabService
    {
        public readonly static Regex BlockCommentRegex = new Regex(@"/\*(\*(?!/)|[^*])*\*/",
            RegexOptions.ExplicitCapture | RegexOptions.Compiled);

        /// <summary>
        /// Matches a type token, whitespace, a name captured in group 1, and then one or more line
        /// breaks before '(', i.e. a declaration whose parameter list opens on the next line.
        /// </summary>
        public readonly static Regex BreakingLineFunctionsRegex = new Regex(@"[0-9a-zA-Z_]+\s+([0-9a-zA-Z_]+)[\r\n]+\(",
            RegexOptions.Compiled);

        /// <summary>
        /// The lazy `.+?` consumes a single character, so a match covers only the keyword, its
        /// whitespace and one following character; IgnoreCase lets `zwrite` and `ZWrite` both
        /// match.
        /// </summary>
        public readonly static Regex ShaderConfigPattern =
            new Regex(@"(Blend|ZWrite|ZTest|Cull|Comp|Fail|ZFail|Offset|Lighting|SeparateSpecular|AlphaTest|Mode|Bind)\s.+?",
            RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// `#include`, optional whitespace, then a quoted path; the lazy `.*?` stops at the first
        /// closing quote, which GetIncludeFiles relies on when it splits the match on quotes.
        /// </summary>
        public readonly static Regex IncludeDefinitionPattern = new Regex(@"#include\s*?"".*?""",
            RegexOptions.Compiled);

        /// <summary>
        /// Matches a property header up to its '=', e.g. `_Color ("Tint", Color) =`; the quoted
        /// part is greedy, so it extends to the last quote before the comma-separated remainder.
        /// </summary>
        public readonly static Regex PropertyDefinitionPattern = new Regex(@"[_0-9a-zA-Z]+?\s*\(\s*"".*""\s*,.+?\)\s*=",
            RegexOptions.Compiled);

        /// <summary>
        /// Only the name and an optional parameter list are matched, never the macro body;
        /// consumers slice the match at index 8, the length of `#define` plus one separator, and
        /// trim any extra spaces or tabs.
        /// </summary>
        public readonly static Regex MacrosPattern = new Regex(@"#define[ \t]+([\d\w_]+)(\([\d\w_, ]+\))?",
            RegexOptions.ExplicitCapture | RegexOptions.Compiled);

        /// <summary>
        /// A function header ending in its opening '{': optional `static`, a return type, a name
        /// that must not begin with `if` or `for`, a parameter list from a restricted character
        /// set, an optional `: SEMANTIC` or comment tail, then whitespace and '{'. Because the
        /// leading tokens are lazy, a match can start words earlier than the real signature and
        /// contain several '(' characters; GetMethodCodeLinesFromCode and GetRealMethodSymbol trim
        /// such matches back.
        /// </summary>
        public readonly static Regex MethodPattern = new Regex(@"(static\s+)?[\d\w_]+?\s+?(?!if|for)[\d\w_]+?\s*?\([\(\)\*/\s\d\w,:_\.=<>\[\]]*?\)\s*?([:/]+?[\s\d\w_=]+?){0,1}\s+?\{",
            RegexOptions.Multiline | RegexOptions.ExplicitCapture | RegexOptions.Compiled);

        /// <summary>
        /// Same header shape as MethodPattern but without the trailing '{'. It is used for member
        /// functions inside struct text and to test whether a definition line is a declaration.
        /// </summary>
        private readonly static Regex MethodDeclarationPattern = new Regex(@"(static\s+)?[\d\w_]+?\s+?(?!if|for)[\d\w_]+?\s*?\([\(\)\*/\s\d\w,:_\.=<>\[\]]*?\)\s*?([:/]+?[\s\d\w_=]+?){0,1}",
            RegexOptions.Multiline | RegexOptions.ExplicitCapture | RegexOptions.Compiled);

        /// <summary>
        /// Used only to count '(' characters: exactly one means a MethodPattern match covers a
        /// single signature, and more means the match began too early.
        /// </summary>
        private readonly static Regex CheckMethodPattern = new Regex(@"\(",
            RegexOptions.Compiled);

        /// <summary>
        /// The lazy body stops at the first '}', so nested braces are not handled here; callers
        /// rescan from the first '{' with a depth counter to find the real closing brace.
        /// </summary>
        public readonly static Regex StructPattern =
            new Regex(@"\bstruct\b\s*?[\S]*?\s*?\{[\s\S]*?\}[\s]*?;?",
            RegexOptions.Multiline | RegexOptions.Compiled);

        /// <summary>
        /// An uppercase word ending in PROGRAM or INCLUDE up to the first `END`, so `CGPROGRAM ...
        /// ENDCG` matches through the `END` of `ENDCG`; GetIncludeFiles uses these blocks to limit
        /// include scanning to the caret's program.
        /// </summary>
        public readonly static Regex ProgramBlockPattern =
            new Regex(@"[A-Z]+?(PROGRAM|INCLUDE)[\s\S]+?END",
            RegexOptions.Multiline | RegexOptions.Compiled);

        /// <summary>
        /// Library file names resolved against the current document through PathManager.GetPath;
        /// those that resolve are searched in addition to the document's own includes whenever
        /// includeBuiltInLibrary is true.
        /// </summary>
        public static string[] BuiltInShaderLibrary = new string[]
        {
            "Packages/com.unity.render-pipelines.core/ShaderLibrary/SpaceTransforms.hlsl",
            "UnityPBSLighting.cginc",
            "UnityShaderUtilities.cginc",
            "HLSLSupport.cginc",
            "UnityShaderVariables.cginc",
            "Lighting.cginc",
            "inc/sm5.std",
        };

        /// <summary>
        /// Builds a variable-declaration regex as a string: a known type, or any name in
        /// addinationType (a `|`-joined alternation of struct names), followed by whitespace and
        /// one or more comma-separated names. With ignoreArgs the names must end in ';', '=' or
        /// '['. Otherwise ':', ')' and ',' also end a match, so parameters and fields with
        /// semantics are caught: `float4 pos : POSITION;` matches as `float4 pos :` in that mode,
        /// while in ignoreArgs mode no match starts at `float4`.
        /// </summary>
        public static string GetVariablesPattern(string addinationType, bool ignoreArgs = false)
        {
            // HLSL resource and buffer types, each with an optional single-token template argument
            // such as `<float4>`; the extra closing parenthesis at the end balances the group that
            // variableTypes opens before it.
            var registerTypes = @"(InputPatch|OutputPatch|RWByteAddressBuffer|RWBuffer|ConsumeStructuredBuffer|ByteAddressBuffer|Buffer|AppendStructuredBuffer|Texture2DMS|Texture2DMSArray|TextureCube|TextureCubeArray|Texture1DArray|RWTexture1DArray|RWTexture2DArray|Texture2DArray|RWTexture2D|Texture2D|StructuredBuffer|RWStructuredBuffer|RWTexture3D|Texture3D|RWTexture1D|Texture1D)(<[\w\d]+?>)?)";

            // Adds shader sampler and struct type names plus scalar, vector and matrix forms of
            // the numeric types: the digit suffix covers `float`, `float4` and `float4x4` alike.
            var variableTypes = $"({registerTypes}|SurfaceOutput|appdata_base|appdata_tan|appdata_full|appdata_img|sampler|sampler2D|sampler3D|samplerCUBE|string|triangle|triangleadj|vector|((float|int|uint|bool|half|fixed|double)(\\d*?|\\d*?x\\d*?))";

            string patternStr;
            // An empty or null addinationType leaves the `|{addinationType}` branch out entirely;
            // an empty alternation branch would match a zero-length type.
            if (string.IsNullOrEmpty(addinationType))
            {
                if (ignoreArgs)
                    patternStr = $"({variableTypes})\\s+?[\\w\\d_,\\s]+?\\s*?[;=\\[]";
                else
                    patternStr = $"({variableTypes})\\s+?([\\w\\d_,\\s]+[;=]|[\\w\\d_,\\s]+?\\s*?[:;\\)=,\\[])";
            }
            else
            {
                if (ignoreArgs)
                    patternStr = $"({variableTypes}|{addinationType})\\s+?[\\w\\d_,\\s]+?\\s*?[;=\\[]";
                else
                    patternStr = $"({variableTypes}|{addinationType})\\s+?([\\w\\d_,\\s]+[;=]|[\\w\\d_,\\s]+?\\s*?[:;\\)=,\\[])";
            }
            return patternStr;
        }

        /// <summary>
        /// Every struct found in the document, its include files and the built-in type source
        /// becomes a Type completion whose description is simply "struct".
        /// </summary>
        public static List<ShaderlabCompletion> GetTypesCompletions(string code, string documentPath)
        {
            var types = GetAllTypesInDocument(code, documentPath);
            var items = types.Select(t =>
            {
                return new ShaderlabCompletion(t.Label, t.Label, "struct", ShaderlabKindType.Type,"");
            }).ToList();
            return items;
        }

        /// <summary>
        /// 解析代码，获取所有StructCode
        /// </summary>
        public static List<string> GetTypeDefinitionFullCode(string code)
        {
            // The regex match supplies only where each struct starts; its lazy body ends at the
            // first '}', so the real end is found by counting braces below.
            var types = new List<string>();
            /*
             * parses struct time.
             * 1,struct info starts with '{' symbol
             * 2, it ends with '}' symobol
             */
            var matches = StructPattern.Matches(code);
            foreach (Match match in matches)
            {
                int indentLevel = 1;
                // strs[0] is the text before the first '{'; scanning starts one character after
                // that brace with depth already 1.
                var strs = match.Value.Split(new char[] { '{' }, 2);
                // Example: for `struct A { struct B { float x; }; float y; };` the depth goes 1,
                // 2, 1, 0, and the saved text runs from `struct` up to but not including the final
                // '}'. A struct whose braces never balance before the end of the code adds
                // nothing.
                for (int i = match.Index + strs[0].Length + 1; i < code.Length; i++)
                {
                    if (code[i] == '{')
                        indentLevel++;
                    if (code[i] == '}')
                        indentLevel--;
                    if (indentLevel == 0)
                    {
                        types.Add(code.Substring(match.Index, i - match.Index));
                        break;
                    }
                }
            }
            return types;
        }

        /// <summary>
        /// Every method signature found in the code becomes a Method completion whose display and
        /// insertion text is the name, whose description is the signature without its trailing '{',
        /// and whose last argument is the raw signature text. Signatures whose second token is
        /// empty are dropped, and the ConcurrentBag makes the output order vary between runs.
        /// </summary>
        public static List<ShaderlabCompletion> GetMethodsCompletions(string code)
        {
            var set = new ConcurrentBag<ShaderlabCompletion>();
            Parallel.ForEach(GetMethodCodeLinesFromCode(code), matchValue =>
            {
                var methodName = GetMethodNameFromSignatureCode(matchValue);
                if (string.IsNullOrEmpty(methodName))
                    return;
                // Every string yielded by GetMethodCodeLinesFromCode ends with the '{' that
                // MethodPattern requires, so dropping the last character leaves the bare signature
                // for the description.
                string doc = matchValue.Substring(0, matchValue.Length - 1).Trim();
                var item = new ShaderlabCompletion(methodName, methodName, doc, ShaderlabKindType.Method,matchValue);
                set.Add(item);
            });
            
            return new List<ShaderlabCompletion>(set);
        }
        /// <summary>
        /// Turns MethodPattern matches into single signatures. A match with one '(' is kept as is.
        /// Otherwise the scan walks back from the end counting parentheses until the parameter
        /// list's '(' balances the last ')', then continues back to the previous newline and keeps
        /// the text after it. Example: a match ending in `...x);\nfloat4 frag(v2f i) {` keeps
        /// `float4 frag(v2f i) {`. If no newline precedes the balance point, the whole match is
        /// kept.
        /// </summary>
        static IEnumerable<string> GetMethodCodeLinesFromCode(string code)
        {
            var methods = new ConcurrentBag<string>();
            var testMethods = MethodPattern.Matches(code);
            Parallel.For(0, testMethods.Count, (index) =>
            {
                var matchValue = testMethods[index].Value;
                if (CheckMethodPattern.Matches(matchValue).Count == 1)
                {
                    methods.Add(matchValue);
                }
                else
                {
                    var propertyLength = matchValue.Length - 1;
                    // -1 means no ')' seen yet; a '(' met before any ')' drives the counter below
                    // zero rather than to 0, so it cannot trigger the header search.
                    var firstLeft = -1;
                    var find = false;
                    var methodFindHeader = false;
                    for (int i = propertyLength; i >= 0; i--)
                    {
                        var c = matchValue[i];
                        if (methodFindHeader)
                        {
                            if (c == '\n')
                            {
                                // i + 1 skips the newline itself, so the kept text starts at the
                                // first character of the signature's line.
                                methods.Add(matchValue.Substring(i + 1));
                                find = true;
                                break;
                            }
                            continue;
                        }
                        if (c == ')')
                        {
                            if (firstLeft == -1)
                                firstLeft = 1;
                            else
                                firstLeft++;
                        }
                        if (c == '(')
                        {
                            firstLeft--;
                        }

                        if (firstLeft == 0)
                        {
                            methodFindHeader = true;
                        }
                    }
                    if (!find)
                        methods.Add(matchValue);
                }
            });
            return methods;
        }

        /// <summary>
        /// Replacing both parentheses with commas turns `_Color ("Tint", Color) =` into the parts
        /// `_Color `, `"Tint"`, ` Color`, ` =`, giving the name from part 0 and the property type
        /// from part 2 as the description; headers that split into fewer than four parts yield null
        /// and are skipped.
        /// </summary>
        public static List<ShaderlabCompletion> GetPropertiesCompletions(string code)
        {
            return GetCompletionFromMatchResult(code, PropertyDefinitionPattern, match =>
            {
                var heads = match.Value.Replace("(", ",").Replace(")", ",").Split(new char[] { ',' });
                if (heads.Length >= 4)
                    return new ShaderlabCompletion(heads[0].Trim(), heads[0].Trim(), heads[2].Trim(), ShaderlabKindType.Property,"");
                return null;
            });
        }
        /// <summary>
        /// Each declaration match is cut at its first space into type and rest, and every declared
        /// name becomes a Variables completion described by that type. Example: `float3 a, b;`
        /// yields `a` and `b`, both described as `float3`. A match whose type is followed by a tab
        /// or line break rather than a space splits into one part and adds nothing.
        /// </summary>
        public static List<ShaderlabCompletion> GetVariablesCompletions(string code, string addictionType, bool ingoreArgs = false)
        {
            var items = new ConcurrentBag<ShaderlabCompletion>();
            var pattern = GetVariablesPattern(addictionType, ingoreArgs);
            // ExplicitCapture is added here because the pattern string carries many unnamed groups
            // that only structure the alternation.
            var results = Regex.Matches(code, pattern, RegexOptions.ExplicitCapture);
            Parallel.For(0, results.Count, (i) =>
            {
                var match = results[i];
                // The final character is whichever terminator ended the match (';', '=', ':', ')',
                // ',' or '['), so it is removed before splitting off the type.
                var heads = match.Value.Substring(0, match.Value.Length - 1).Split(new char[] { ' ' }, 2);

                if (heads.Length == 2)
                {
                    string type = heads[0].Trim();
                    var variablesName = GetVariablesNameInPatternMatch(match.Value);
                    foreach (var name in variablesName)
                    {
                        var item = new ShaderlabCompletion(name, name, type, ShaderlabKindType.Variables,"");
                        items.Add(item);
                    }
                }
            });
            return items.ToList();
        }
        /// <summary>
        /// Function-like macros are offered as methods, with the name and parameter list as
        /// description: `#define LERP(a,b,t)` gives name `LERP` and description `LERP(a,b,t)`.
        /// Object-like macros use the Macros kind, with the whole `#define NAME` text as
        /// description.
        /// </summary>
        public static List<ShaderlabCompletion> GetMacrosCompletions(string code)
        {
            return GetCompletionFromMatchResult(code, MacrosPattern, match =>
            {
                var defineText = match.Value;
                var left = defineText.IndexOf("(");
                if (left != -1)
                {
                    // Index 8 skips `#define` and one separator; the slice up to the '(' is
                    // trimmed so extra spaces or tabs before the name do not remain.
                    var macroName = defineText.Substring(8, left - 8).Trim();
                    return new ShaderlabCompletion(macroName, macroName, defineText.Substring(8).Trim(), ShaderlabKindType.Method,"");
                }
                else
                {
                    var macroName = defineText.Substring(8).Trim();
                    return new ShaderlabCompletion(macroName, macroName, defineText, ShaderlabKindType.Macros,"");
                }
            });
        }

        /// <summary>
        /// Runs the handler on every match concurrently and keeps only non-null results, so
        /// handlers must not depend on match order or shared mutable state; a null handler returns
        /// an empty list after the regex has already run.
        /// </summary>
        static List<ShaderlabCompletion> GetCompletionFromMatchResult(string code, Regex regex, Func<Match, ShaderlabCompletion> handler)
        {
            var items = new ConcurrentBag<ShaderlabCompletion>();
            var matchResults = regex.Matches(code);
            if (handler == null)
                return items.ToList();
            Parallel.For(0, matchResults.Count, (i) =>
            {
                var match = matchResults[i];
                var item = handler(match);
                if (item != null)
                    items.Add(item);
            });
            return items.ToList();
        }

        /// <summary>
        /// Builds keyword completions from the "reg" list in DataManager's keyword data, the same
        /// list GetRegKeywordsFromData reads.
        /// </summary>
        public static List<ShaderlabCompletion> GetRegistersFromData()
        {
            return DataManager.Instance.Keywords.Items["reg"].Select(item => new ShaderlabCompletion(item, item, "", ShaderlabKindType.KeyWords,"")).ToList();
        }
        public static List<ShaderlabCompletion> GetCGFunctionsFromData()
        {
            // Descriptions come from the function data's documentation, and the last argument
            // takes the first Synopsis entry, so each function entry is expected to have at least
            // one synopsis.
            return DataManager.Instance.Functions.Items.Select(item => new ShaderlabCompletion(item.Key, item.Key, item.Value.documentation, ShaderlabKindType.Method,item.Value.Synopsis[0])).ToList();
        }
        public static List<ShaderlabCompletion> GetNormalKeywordsFromData()
        {
            return DataManager.Instance.Keywords.Items["normal"].Select(item => new ShaderlabCompletion(item, item, "", ShaderlabKindType.KeyWords,"")).ToList();
        }
        public static List<ShaderlabCompletion> GetValuesFromData()
        {
            return DataManager.Instance.Values.Items.Select(item => new ShaderlabCompletion(item.Key, item.Key, item.Value.documentation, ShaderlabKindType.Values,"")).ToList();
        }

        public static List<ShaderlabCompletion> GetRegKeywordsFromData()
        {
            return DataManager.Instance.Keywords.Items["reg"].Select(item => new ShaderlabCompletion(item, item, "", ShaderlabKindType.KeyWords,"")).ToList();
        }
        public static List<ShaderlabCompletion> GetTagsKeyCompletions()
        {
            // The insertion text is the tag key followed by a closing double quote, completing a
            // quoted tag name.
            return DataManager.Instance.Intellisenses.Tags.Keys.Select(key => new ShaderlabCompletion(key, $"{key}\"", "", ShaderlabKindType.KeyWords,"")).ToList();
        }
        public static List<ShaderlabCompletion> GetPropertyDrawersCompletions()
        {
            return DataManager.Instance.Intellisenses.PropertyDrawers.Keys.Select(key => new ShaderlabCompletion(key, key, "", ShaderlabKindType.KeyWords,"")).ToList();
        }
        /// <summary>
        /// Only the first include path on the line is used. PathManager.TranslatePath turns it into
        /// candidate locations relative to the document. Entries prefixed `local:` are mapping
        /// names listed as folders as they stand. Every other entry is treated as a directory whose
        /// files and subfolders are listed, excluding names starting with '.' or ending in `.meta`.
        /// </summary>
        public static List<ShaderlabCompletion> GetIncludeFileCompletions(string documentPath, string lineText)
        {
            var items = new List<ShaderlabCompletion>();
            var results = GetIncludeFiles(lineText);
            if (results.Length == 0)
                return items;
            var result = results[0];
            // result is the partial path typed so far, lowercased by GetIncludeFiles.
            var paths = PathManager.TranslatePath(documentPath, result);

            foreach (var path in paths)
            {
                if (path.StartsWith("local:"))
                {
                    // 6 is the length of the `local:` prefix.
                    var mappingName = path.Substring(6);
                    items.Add(new ShaderlabCompletion(mappingName, mappingName, "",ShaderlabKindType.Folder,""));
                    continue;
                }
                var files = Directory.GetFiles(path);
                foreach (var file in files)
                {
                    // Hidden names starting with "." and names ending in ".meta" are left out.
                    if (!Path.GetFileName(file).StartsWith(".") && !file.EndsWith(".meta"))
                    {
                        var fileName = Path.GetFileName(file);
                        items.Add(new ShaderlabCompletion(fileName, fileName, "", ShaderlabKindType.File,""));
                    }
                }
                var folders = Directory.GetDirectories(path);
                foreach (var folder in folders)
                {
                    if (!Path.GetFileName(folder).StartsWith(".") && !folder.EndsWith(".meta"))
                    {
                        var folderName = Path.GetFileName(folder);
                        // Folder names pass through PathManager.GetCleanPackagePolderName before
                        // display, so the shown name can differ from the name on disk.
                        folderName = PathManager.GetCleanPackagePolderName(folderName);
                        items.Add(new ShaderlabCompletion(folderName, folderName, "", ShaderlabKindType.Folder,""));
                    }
                }
            }
            return items;
        }
        /// <summary>
        /// The trigger character decides the quoting: after a '"' only the closing quote is
        /// appended, e.g. `Opaque"`, while any other trigger inserts `"Opaque"`. A key absent from
        /// the tag data yields an empty list, and each value's description is its data entry.
        /// </summary>
        public static List<ShaderlabCompletion> GetTagsValueCompletionsFromKey(string key, char triggerWord)
        {
            var tags = DataManager.Instance.Intellisenses.Tags;
            var items = new List<ShaderlabCompletion>();
            if (tags.ContainsKey(key))
            {
                foreach (var item in tags[key].values)
                {
                    items.Add(new ShaderlabCompletion(item.Key, string.Format(triggerWord == '"' ? "{0}\"" : "\"{0}\"", item.Key), item.Value, ShaderlabKindType.Values,""));
                }

            }
            return items;
        }
        /// <summary>
        /// Merges three sources: built-in function data, methods parsed from the given code, and
        /// methods from every transitively included file including the built-in library. Include
        /// files are reparsed only when ShaderlabCaching reports them modified for method
        /// completion, and the fresh results are then stored under the file path and timestamp.
        /// </summary>
        public static List<ShaderlabCompletion> GetAllMethodInfo(string code, string documentPath)
        {
            var includeFiles = GetIncludeFilesContent(code, documentPath, true);
            var methods = GetCGFunctionsFromData();
            methods.AddRange(GetMethodsCompletions(code));
            var concurrentSet = new ConcurrentBag<ShaderlabCompletion>();
            Parallel.ForEach(includeFiles, file =>
            {
                IEnumerable<ShaderlabCompletion> fileMethods;
                if (ShaderlabCaching.IsFileModified(file, CachingType.MethodCompletion))
                {
                    var parsedMethods = GetMethodsCompletions(file.Content);
                    ShaderlabCaching.CacheDocumentMethods(file.Path, file.Timestamp, parsedMethods);
                    fileMethods = parsedMethods;
                }
                else
                    fileMethods = ShaderlabCaching.GetDocumentMethods(file.Path);
                // A file reported unmodified may still have no cached method list, in which case
                // it contributes nothing.
                if (fileMethods == null)
                    return;
                foreach (var item in fileMethods)
                    concurrentSet.Add(item);
            });
            methods.AddRange(concurrentSet);
            return methods;
        }

        /// <summary>
        /// ShaderlabCaching decides whether to reuse stored symbols for the include file;
        /// GetDocumentSymbols is passed in as the parser for when it must rebuild them from the
        /// document.
        /// </summary>
        public static List<CodeSymbol> GetDocumentSymbolsFromCache(IncludeFile incFile, ITextDocument document, bool ignoreArgs)
        {
            return ShaderlabCaching.GetDocumentCodeSymbols(incFile, document, ignoreArgs, GetDocumentSymbols);
        }

        /// <summary>
        /// Builds the symbol list for one snapshot in a fixed order: struct types with their fields
        /// and member functions, methods with their local variables, macros, global variables, then
        /// material properties. The global-variable step receives the list built so far, because it
        /// drops any variable already recorded as a child of a type or method.
        /// </summary>
        public static List<CodeSymbol> GetDocumentSymbols(string documentPath, ITextSnapshot snapshot, bool ignoreArgs)
        {
            var code = snapshot.GetText();
            var typesAndFields = GetAllTypesInDocument(code, documentPath);
            // Struct labels are joined into a regex alternation such as `v2f|appdata`, which
            // GetVariablesPattern inserts as extra declaration types; whitespace-only labels are
            // left out.
            var addtionTypeCategory = string.Join("|", typesAndFields.Where(t => !string.IsNullOrEmpty(t.Label.Trim())).Select(t => t.Label).ToArray());
            var typeCodeSymbols = GetTypeCodeSymbols(documentPath, code, snapshot, addtionTypeCategory);
            typeCodeSymbols.AddRange(GetMethodCodeSymbols(documentPath, code, snapshot, addtionTypeCategory, ignoreArgs));
            typeCodeSymbols.AddRange(GetMacrosCodeSymbols(documentPath, code, snapshot));
            typeCodeSymbols.AddRange(GetDocumentVariableCodeSymbols(documentPath, code, snapshot, addtionTypeCategory, true, typeCodeSymbols));
            typeCodeSymbols.AddRange(GetPropertyCodeSymbols(documentPath, code, snapshot));
            return typeCodeSymbols;
        }

        /// <summary>
        /// Property matches start with the property name, so the first token before a space, tab or
        /// '(' replaces the whole matched header.
        /// </summary>
        static List<CodeSymbol> GetPropertyCodeSymbols(string documentPath, string code, ITextSnapshot snapshot)
        {
            var symbols = GetCodeSymbolMatchResults(code, documentPath, PropertyDefinitionPattern.Matches, snapshot, ShaderlabKindType.Property);
            symbols.ForEach(s =>
            {
                var strs = s.Name.Split(new char[] { ' ', '\t', '(' }, StringSplitOptions.RemoveEmptyEntries);
                s.Name = strs[0];
            });
            return symbols;
        }
        /// <summary>
        /// For each struct match the name is the token after `struct`: `struct v2f {` yields `v2f`.
        /// The struct body is then extended to its balancing '}' in the full code. Fields are found
        /// with the variable pattern and member functions with MethodDeclarationPattern, and both
        /// are attached as children. Child positions are offsets within the struct text plus the
        /// struct's start in the document.
        /// </summary>
        public static List<CodeSymbol> GetTypeCodeSymbols(string documentPath, string fullCode, ITextSnapshot snapshot, string additionType)
        {
            var symbols = GetCodeSymbolMatchResults(fullCode, documentPath, StructPattern.Matches, snapshot, ShaderlabKindType.Type);
            symbols.ForEach(s =>
            {
                string originalTypeDefinitionStr = s.Name;
                string[] nameHeaders = s.Name.Split(new char[] { ' ', '\t', '\r', '\n', '{', '}' }, StringSplitOptions.RemoveEmptyEntries);
                s.Name = nameHeaders[1];


                // Only the part before the first '{' is needed: its length plus one places the
                // scan just inside the body at depth 1, mirroring GetTypeDefinitionFullCode.
                string[] splitHeaders = originalTypeDefinitionStr.Split(new char[] { '{' });
                int indentLevel = 1;
                for (int i = s.Start + splitHeaders[0].Length + 1; i < fullCode.Length; i++)
                {
                    if (fullCode[i] == '{')
                        indentLevel++;
                    if (fullCode[i] == '}')
                        indentLevel--;
                    if (indentLevel == 0)
                    {
                        // If the braces never balance, originalTypeDefinitionStr keeps the
                        // header-only text from the symbol name and children are searched in that
                        // shorter text.
                        originalTypeDefinitionStr = fullCode.Substring(s.Start, i - s.Start);
                        break;
                    }
                }

                // ignoreArgs is left false here, so fields followed by a semantic such as `float4
                // pos : SV_POSITION;` are matched.
                var variablePattern = GetVariablesPattern(additionType);
                var matches = Regex.Matches(originalTypeDefinitionStr, variablePattern, RegexOptions.ExplicitCapture);
                for (int i = 0; i < matches.Count; i++)
                {
                    var match = matches[i];
                    var variablesName = GetVariablesNameInPatternMatch(match.Value);
                    foreach (var name in variablesName)
                    {
                        // match.Index is relative to the struct text, so adding the struct's Start
                        // gives the document offset used for the span and for the nearest-symbol
                        // distance later.
                        int start = match.Index + s.Start;
                        var cs = new CodeSymbol(name, ShaderlabKindType.Field,
                            new Location()
                            {
                                Uri = new Uri(documentPath),
                                Span = GetTextSpanFromPosition(snapshot, start)
                            })
                        { Start = start };
                        s.Children.Add(cs);
                    }
                }

                // Member functions are matched without requiring a '{', so declarations and
                // definitions inside the struct both become Method children.
                matches = MethodDeclarationPattern.Matches(originalTypeDefinitionStr);
                for (int i = 0; i < matches.Count; i++)
                {
                    int start = matches[i].Index + s.Start;
                    var cs = new CodeSymbol(GetMethodNameFromSignatureCode(matches[i].Value), ShaderlabKindType.Method,
                        new Location()
                        {
                            Uri = new Uri(documentPath),
                            Span = GetTextSpanFromPosition(snapshot, start)
                        })
                    { Start = start };

                    s.Children.Add(cs);
                }
            });
            return symbols;
        }

        /// <summary>
        /// Uses the same index-8 slicing as GetMacrosCompletions; a macro with a parameter list is
        /// re-tagged as a Method symbol so it is treated like a function.
        /// </summary>
        static List<CodeSymbol> GetMacrosCodeSymbols(string documentPath, string code, ITextSnapshot snapshot)
        {
            var symbols = GetCodeSymbolMatchResults(code, documentPath, MacrosPattern.Matches, snapshot, ShaderlabKindType.Macros);
            symbols.ForEach(s =>
            {
                var index = s.Name.IndexOf("(");
                if (index != -1)
                {
                    s.Name = s.Name.Substring(8, index - 8).Trim();
                    s.Type = ShaderlabKindType.Method;
                }
                else
                    s.Name = s.Name.Substring(8).Trim();
            });
            return symbols;
        }


        /// <summary>
        /// Applies the backward parenthesis scan of GetMethodCodeLinesFromCode to a symbol, working
        /// on the full document instead of the match text. It mutates cs in place: when the
        /// parameter list's '(' balances and an earlier newline is found, Start moves to the start
        /// of that line and Name becomes the text from there to the original match end. A match
        /// with a single '(' is returned untouched.
        /// </summary>
        static CodeSymbol GetRealMethodSymbol(CodeSymbol cs, string fullCode)
        {
            var leftCount = CheckMethodPattern.Matches(cs.Name);
            if (leftCount.Count == 1)
                return cs;

            // end is one past the last matched character, so the scan begins just after the '{'
            // and walks backwards.
            var end = cs.Start + cs.Name.Length;
            var firstLeft = -1;
            var find = false;
            for (int i = end; i >= 0; i--)
            {
                var c = fullCode[i];
                if (find)
                {
                    if (c == '\n')
                    {
                        cs.Start = i + 1;
                        cs.Name = fullCode.Substring(cs.Start, end - cs.Start);
                        break;
                    }
                    continue;
                }

                if (c == ')')
                {
                    if (firstLeft == -1)
                        firstLeft = 1;
                    else
                        firstLeft++;
                }
                if (c == '(')
                {
                    firstLeft--;
                }
                if (firstLeft == 0)
                    find = true;
            }
            return cs;
        }
        /// <summary>
        /// 获取代码文档中的方法
        /// </summary>
        public static List<CodeSymbol> GetMethodCodeSymbols(string documentPath, string code, ITextSnapshot snapshot, string additionType, bool ignoreArgs)
        {
            // Comment-line filtering is off for method matches; each match is first trimmed to its
            // real signature, then its locals are gathered and its name reduced to the method
            // name, in parallel, so the returned order varies.
            var matchSymbols = GetCodeSymbolMatchResults(code, documentPath, MethodPattern.Matches, snapshot, ShaderlabKindType.Method, false);
            var bag = new ConcurrentBag<CodeSymbol>();
            Parallel.ForEach(matchSymbols, s =>
            {
                var cs = GetRealMethodSymbol(s, code);
                GetMethodCodeSymbolFromMatch(cs, code, snapshot, additionType, ignoreArgs);
                bag.Add(cs);
            });
            return new List<CodeSymbol>(bag);
        }

        /// <summary>
        /// The order of steps matters: GetMethodScopeCode needs cs.Name to still hold the full
        /// signature, because the name's length marks where the body's '{' ends, so the name is
        /// replaced by the bare method name only at the end. Local variables whose line looks like
        /// a comment are skipped, and each kept name becomes a Field child positioned at the body
        /// offset plus cs.Start.
        /// </summary>
        static void GetMethodCodeSymbolFromMatch(CodeSymbol cs, string fullCode, ITextSnapshot snapshot, string additionType, bool ignoreArgs)
        {
            var headerName = GetMethodNameFromSignatureCode(cs.Name);
            //获取方法范围内的代码
            var methodCode = GetMethodScopeCode(cs, fullCode);
            //从方法体内获取变量符号
            var variablePattern = GetVariablesPattern(additionType, ignoreArgs);
            var variableMatches = Regex.Matches(methodCode, variablePattern, RegexOptions.ExplicitCapture);
            for (int i = 0; i < variableMatches.Count; i++)
            {
                var match = variableMatches[i];
                if (IsCommentLine(snapshot.GetLineFromPosition(cs.Start + match.Index).GetText()))
                    continue;
                var variablesName = GetVariablesNameInPatternMatch(match.Value);
                foreach (var name in variablesName)
                {
                    int start = match.Index + cs.Start;
                    var variableSymbol = new CodeSymbol(name, ShaderlabKindType.Field,
                        new Location()
                        {
                            Uri = cs.Location.Uri,
                            Span = GetTextSpanFromPosition(snapshot, start)
                        })
                    { Start = start };
                    cs.Children.Add(variableSymbol);
                }
            }
            // From here on cs.Name is just the method name, which GetPossibleCodeSymbols compares
            // against the word being looked up.
            cs.Name = headerName;
        }
        /// <summary>
        /// Matches variable declarations over the whole document, so locals and struct fields match
        /// too, and then keeps only names that no type or method already holds as a child. A child
        /// counts as the same variable when both the name and the span agree.
        /// GetTextSpanFromPosition makes spans whole lines, so this means the same name on the same
        /// line. A declaration like `float a, b;` yields one symbol per name.
        /// </summary>
        public static List<CodeSymbol> GetDocumentVariableCodeSymbols(string documentPath, string code, ITextSnapshot snapshot, string additionType, bool ignoreArgs, List<CodeSymbol> typeAndMethods)
        {
            var symbols = GetCodeSymbolMatchResults(code, documentPath, (source) =>
            {
                var variablePattern = GetVariablesPattern(additionType, ignoreArgs);
                return Regex.Matches(source, variablePattern, RegexOptions.ExplicitCapture);
            }, snapshot, ShaderlabKindType.Variables);

            var globalSymbols = new List<CodeSymbol>();
            symbols.ForEach(s =>
            {
                var variableHeaders = GetVariablesNameInPatternMatch(s.Name);
                foreach (var name in variableHeaders)
                {
                    if (!string.IsNullOrEmpty(name))
                    {
                        // s.Name is overwritten with each name in turn; a fresh CodeSymbol is
                        // created for every kept name, so the earlier ones are not lost.
                        s.Name = name;
                        // Stays true unless some type or method lists this name on this line among
                        // its children, in which case the variable is not global and is left out.
                        bool isInContainer = true;
                        foreach (var parent in typeAndMethods)
                        {
                            if (parent.Children.Count == 0)
                                continue;
                            var inContainer = false;
                            foreach (var child in parent.Children)
                            {
                                if (child.Name == s.Name && TextSpanEquals(child.Location.Span, s.Location.Span))
                                {
                                    inContainer = true;
                                    break;
                                }
                            }
                            if (inContainer)
                            {
                                isInContainer = false;
                                break;
                            }
                        }

                        if (isInContainer)
                        {
                            var cs = new CodeSymbol(s.Name, s.Type, s.Location)
                            { Start = s.Start };
                            globalSymbols.Add(cs);
                        }

                    }
                }
            });
            return globalSymbols;
        }
        /// <summary>
        /// Resolves the definition behind the word at position and always assigns both out
        /// parameters. The routing goes: an entry in a subshader list of a document that
        /// BetterShadersServices recognises, then an #include line, then an ordinary identifier.
        /// For an identifier, any member chain such as `o.uv` first resolves the container type.
        /// Symbols of the current document are searched first and include files only if nothing
        /// matched, and document is set to whichever document holds the returned location.
        /// </summary>
        public static Location GetDefinitionLocation(int position, ITextSnapshot snapshot, ITextBufferFactoryService textBufferFactoryService, ITextDocumentFactoryService textDocumentFactoryService, ITextStructureNavigatorSelectorService textNavigatorService, out string searchWord, out ITextDocument document)
        {
            var lineSnapshot = snapshot.GetLineFromPosition(position);
            var lineText = lineSnapshot.GetText();
            var documentPath = GetDocumentPath(snapshot.TextBuffer, textDocumentFactoryService);
            //better shaders
            if (BetterShadersServices.IsBetterShaders(documentPath))
            {
                searchWord = "";
                document = null;
                // 16 and 14 are the lengths of `BEGIN_SUBSHADERS` and `END_SUBSHADERS`, so the
                // test below holds only when the caret lies strictly between the two markers.
                Regex regex = new Regex(@"BEGIN_SUBSHADERS[\s\S]+?END_SUBSHADERS");
                var match = regex.Match(snapshot.GetText());
                if (match == null)
                    return null;
                if (match.Index + 16 < position && position < match.Index + match.Value.Length - 14)
                {
                    //text
                    var filename = lineText.Trim().Replace("\"", "");
                    var path = PathManager.GetPath(documentPath, filename);
                    if (string.IsNullOrEmpty(path))
                        return null;
                    return new Location()
                    {
                        Uri = new Uri(path),
                        Span = new Microsoft.VisualStudio.TextManager.Interop.TextSpan()
                        {
                            iStartLine = 0,
                            iStartIndex = 0,
                            iEndLine = 0,
                            iEndIndex = 0
                        }
                    };
                }
            }


            // Passing the caret position restricts include scanning to the program block under the
            // caret plus shared INCLUDE blocks; the first resolved file wins and the location is
            // its start.
            if (IsInIncludeLine(lineText))
            {
                var files = GetIncludeFilesContent(lineText, documentPath, false, position);
                if (files.Count == 0)
                {
                    // searchWord carries a message instead of a word when no included file
                    // resolves.
                    searchWord = "Included file is not exists";
                    document = null;
                    return null;
                }
                foreach (var f in files)
                {
                    if (f != null)
                    {
                        var fileLocation = new Location()
                        {
                            Uri = new Uri(f.Path)
                        };
                        fileLocation.Span = new Microsoft.VisualStudio.TextManager.Interop.TextSpan()
                        {
                            iStartLine = 0,
                            iStartIndex = 0,
                            iEndLine = 0,
                            iEndIndex = 0
                        };
                        document = null;
                        searchWord = "";
                        return fileLocation;
                    }
                }
                searchWord = "";
                document = null;
                return null;
            }
            var fullCode = snapshot.GetText();
            var snapPoint = new Microsoft.VisualStudio.Text.SnapshotPoint(snapshot, position);
            var range = textNavigatorService.GetTextStructureNavigator(snapshot.TextBuffer).GetExtentOfWord(snapPoint);

            // wordEnd is one past the word's last character, clamped to the code length: with 100
            // characters and a word ending at index 99, the position 100 exceeds 99 and becomes
            // 100, keeping the Substring below within range.
            var wordEnd = range.Span.End.Position + 1;
            wordEnd = wordEnd > fullCode.Length - 1 ? fullCode.Length : wordEnd;
            // The substring ends one character after the word, and the -1 offset starts the
            // backward walk on the word's last character; more than one item means the word sits
            // in a member chain like `i.uv`.
            var variablesHierarchy = GetVariablesHierachy(fullCode.Substring(0, wordEnd), -1);

            //quick search for getting definition with word search string
            searchWord = range.Span.GetText();
            var typeName = string.Empty;
            if (variablesHierarchy.Count > 1)
            {
                //type information
                var types = ShaderlabService.GetAllTypesInDocument(fullCode, documentPath);
                // The container type is looked up at the word's start, so for `i.uv` it is the
                // type of `i` that is resolved.
                typeName = ShaderlabService.GetVariablesTypeName(fullCode, documentPath, range.Span.Start.Position, types);
            }

            bool hasTypeInHierachy = variablesHierarchy.Count > 1;
            // The current document is parsed fresh with ignoreArgs false, so parameters and
            // semantic-annotated fields are candidates there, while include files go through the
            // cache with ignoreArgs true.
            var possibleSymbols = ShaderlabService.GetPossibleCodeSymbols(ShaderlabService.GetDocumentSymbols(documentPath, snapshot, false), searchWord, typeName, hasTypeInHierachy, false);
            var contentType = snapshot.TextBuffer.ContentType;
            if (possibleSymbols.Count == 0)
            {
                // Include files are tried in GetIncludeFilesContent order; the first one yielding
                // a location returns it, with document already pointing to that include's text
                // document.
                var includeFiles = ShaderlabService.GetIncludeFilesContent(fullCode, documentPath, true, position);
                foreach (var file in includeFiles)
                {
                    if (System.IO.File.Exists(file.Path))
                    {
                        document = ShaderlabCaching.GetTextDocument(file, contentType, textDocumentFactoryService, textBufferFactoryService);
                        var includeSymbols = ShaderlabService.GetPossibleCodeSymbols(ShaderlabService.GetDocumentSymbolsFromCache(file, document, true), searchWord, typeName, hasTypeInHierachy, true);
                        if (includeSymbols.Count > 0)
                        {
                            var location = ShaderlabService.GetLocationInPossibleCodeSymbols(includeSymbols, wordEnd, true);
                            if (location != null)
                                return location;
                        }
                    }
                }
            }
            var nearestLocation = ShaderlabService.GetLocationInPossibleCodeSymbols(possibleSymbols, wordEnd);
            // Reached when the current document had candidates or no include produced a location;
            // document is reset to the current buffer's document either way.
            textDocumentFactoryService.TryGetTextDocument(snapshot.TextBuffer, out document);
            return nearestLocation;
        }
        /// <summary>
        /// Returns the candidate whose Start is closest to startOffset, keeping the first on ties.
        /// Example: candidates at 40 and 300 with offset 250 have distances 210 and 50, so the one
        /// at 300 wins. In include files a single candidate is returned directly, since offsets
        /// there are not comparable with the caret.
        /// </summary>
        static Location GetLocationInPossibleCodeSymbols(List<CodeSymbol> possibleSymbols, int startOffset, bool isInInclude = false)
        {
            if (possibleSymbols == null)
                return null;
            if (possibleSymbols.Count == 0)
                return null;
            if (isInInclude && possibleSymbols.Count == 1)
                return possibleSymbols[0].Location;
            int minDistance = int.MaxValue;
            Location minLocation = null;
            possibleSymbols.ForEach(cs =>
            {
                var distance = Math.Abs(cs.Start - startOffset);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    minLocation = cs.Location;
                }
            });
            return minLocation;
        }
        /// <summary>
        /// With a container type, only symbols whose name IsTypeLike that type are searched, and
        /// only their children named searchName are collected. Without one, the current document
        /// contributes matching top-level symbols and matching children, while an include file
        /// contributes top-level symbols only. The `return` statements act as `continue` for the
        /// ForEach lambda.
        /// </summary>
        static List<CodeSymbol> GetPossibleCodeSymbols(List<CodeSymbol> codeSymbols, string searchName, string containerName, bool hasToMachContainer, bool isInclude)
        {
            var possibleSymbols = new List<CodeSymbol>();
            codeSymbols.ForEach(cs =>
            {
                if (hasToMachContainer)
                {
                    if (IsTypeLike(containerName, cs.Name))
                    {
                        cs.Children.ForEach(childCS =>
                        {
                            if (childCS.Name == searchName)
                                possibleSymbols.Add(childCS);
                        });
                        //find it, could break to quit
                        return;
                    }
                    return;
                }
                else
                {
                    //if current document, we find in all children recursivly
                    if (!isInclude)
                        cs.Children.ForEach(childCS =>
                        {
                            if (childCS.Name == searchName)
                                possibleSymbols.Add(childCS);
                        });
                    //if include document, we only find in first level
                    if (cs.Name == searchName)
                        possibleSymbols.Add(cs);
                }

            });
            return possibleSymbols;
        }
        /// <summary>
        /// The path comes from the text document that the factory service associates with the
        /// buffer.
        /// </summary>
        public static string GetDocumentPath(ITextBuffer textBuffer, ITextDocumentFactoryService textDocumentFactoryService)
        {
            ITextDocument textDoc;
            textDocumentFactoryService.TryGetTextDocument(textBuffer, out textDoc);
            return textDoc.FilePath;
        }
        /// <summary>
        /// Counts occurrences of one character; IsTypeLike uses it to compare the shape of generic
        /// type names.
        /// </summary>
        static int GetCount(string src, char c)
        {
            int count = 0;
            for (int i = 0; i < src.Length; i++)
            {
                if (src[i] == c)
                    count++;
            }
            return count;
        }
        /// <summary>
        /// Equal strings match directly. Otherwise, after spaces are removed, both names must
        /// contain '&lt;' and '&gt;', have equal counts of '&lt;', '&gt;' and ',', and agree
        /// character by character up to and including the first '&lt;'. Example:
        /// `RWStructuredBuffer&lt;float&gt;` and `RWStructuredBuffer&lt;int&gt;` match, while
        /// `float` and `half` do not.
        /// </summary>
        public static bool IsTypeLike(string src, string compare)
        {
            if (src == compare)
                return true;
            var s1 = src.Replace(" ", "");
            var s2 = compare.Replace(" ", "");
            if (s1.IndexOf("<") != -1 && s1.IndexOf(">") != -1 && s2.IndexOf("<") != -1 && s2.IndexOf(">") != -1)
            {
                if (GetCount(s1, '<') == GetCount(s2, '<') && GetCount(s1, '>') == GetCount(s2, '>') && GetCount(s1, ',') == GetCount(s2, ','))
                {
                    for (int i = 0; i < s1.Length; i++)
                    {
                        var c1 = s1[i];
                        var c2 = s2[i];
                        if (c1 == c2)
                        {
                            if (c1 == '<')
                                break;
                        }
                        else
                            return false;
                    }
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the `///` comment lines directly above the resolved definition, in top-to-bottom
        /// order. The lookup goes through GetDefinitionLocation; a null location or document
        /// returns an empty list. If the definition line looks like a method declaration but the
        /// word appears after its '(', the word is a parameter and no documentation is returned.
        /// </summary>
        public static List<string> TryGetDefinitionCommentLines(int Position,
                                                                ITextSnapshot snapshot, 
                                                                ITextBufferFactoryService textBufferFactoryService, 
                                                                ITextDocumentFactoryService textDocumentFactoryService,
                                                                ITextStructureNavigatorSelectorService textNavigatorService)
        {
            var documentation = new List<string>();

            string searchWord;
            ITextDocument document;
            var location = GetDefinitionLocation(Position, snapshot, textBufferFactoryService, textDocumentFactoryService, textNavigatorService, out searchWord, out document);
            if (location == null || document == null)
                return documentation;
            var documentSnapshot = document.TextBuffer.CurrentSnapshot;
            var lineNumber = location.Span.iStartLine;
            var lineText = documentSnapshot.GetLineFromLineNumber(lineNumber).GetText();
            if (MethodDeclarationPattern.IsMatch(lineText))
            {
                var indexOfMethodName = lineText.IndexOf(" " + searchWord);
                var indexOfBracket = lineText.IndexOf("(");
                if (indexOfMethodName > indexOfBracket)
                {
                    return documentation;
                }
            }
            // At most 128 lines above the definition are scanned, ending at the start of the
            // definition line, so text of the definition itself is not included.
            var searchMinLine = Math.Max(lineNumber - 128, 0);
            var start = documentSnapshot.GetLineFromLineNumber(searchMinLine).Start.Position;
            var end = documentSnapshot.GetLineFromLineNumber(lineNumber).Start.Position;
            var span = new Span(start, end - start);
            var text = documentSnapshot.GetText(span);
            var codeSegments = GetCodeSegments(text);
            // Segments are walked backwards from the definition. Any code, a blank line
            // (whitespace with a line break), a block comment or a `//` comment without the third
            // slash ends the run. Whitespace without a line break, such as indentation, is
            // skipped. Example: `/// Adds.\n/// Returns sum.\nfloat add(...)` yields `Adds.` and
            // `Returns sum.` once reversed.
            for (int i = codeSegments.Count - 1; i >= 0; i--)
            {
                var segment = codeSegments[i];
                var code = segment.Code.Trim();
                if (segment.Type != CodeSegmentType.Comment && !string.IsNullOrEmpty(code))
                {
                    break;
                }
                else
                {
                    if (string.IsNullOrEmpty(code))
                    {
                        if (segment.Code.IndexOf("\n") != -1)
                            break;
                        else if (segment.Code.IndexOf("\r") != -1)
                            break;
                        else
                            continue;
                    }
                    if (!segment.Code.StartsWith("///"))
                    {
                        break;
                    }

                    // Drops the `///`, trailing whitespace and the line break kept in line-comment
                    // segments, then a single leading space, so deeper indentation inside the
                    // comment survives.
                    string commentText = segment.Code.Substring(3).TrimEnd();
                    if (commentText.Length > 0 && commentText[0] == ' ')
                        commentText = commentText.Substring(1);
                    documentation.Add(commentText);
                }
            }
            documentation.Reverse();
            return documentation;
        }
        /// <summary>
        /// Keeps Code and String segments in their original order, so string literals stay intact
        /// while both comment kinds are dropped.
        /// </summary>
        public static string RemoveComments(string code)
        {
            var results = GetCodeSegments(code);
            StringBuilder codeText = new StringBuilder();
            results.ForEach(element =>
            {
                if (element.Type != CodeSegmentType.Comment)
                {
                    codeText.Append(element.Code);
                }
            });
            return codeText.ToString();
        }
        public static List<CodeSegment> GetCodeSegments(string codeText)
        {
            bool isBlockComment = false;
            bool isStringText = false;
            int commentStart = -1;
            int codeStart = 0;
            var segements = new List<CodeSegment>();
            int stringStart = -1;
            for (int i = 0; i < codeText.Length; i++)
            {
                var ch = codeText[i];
                if (ch == '/' && commentStart == -1)
                {
                    if (i + 1 < codeText.Length)
                    {
                        var headSymbol = codeText[i + 1];
                        if (headSymbol == '/')
                        {
                            commentStart = i;
                            isBlockComment = false;
                            i++;
                        }
                        else if (headSymbol == '*')
                        {
                            commentStart = i;
                            isBlockComment = true;
                            i++;
                        }
                    }
                }
                else
                {
                    // A line comment keeps its '\n': for `a // b\nc` the segments are Code `a `,
                    // Comment `// b\n`, then Code `c` from the trailing step.
                    if (ch == '\n' || i == codeText.Length - 1)
                    {
                        if (commentStart > -1 && !isBlockComment)
                        {
                            var codeStr = codeText.Substring(codeStart, commentStart - codeStart);
                            var commentStr = codeText.Substring(commentStart, i == codeText.Length - 1 ? (codeText.Length - commentStart) : (i - commentStart + 1));
                            if (!string.IsNullOrEmpty(codeStr))
                            {
                                var segment = new CodeSegment(codeStr, CodeSegmentType.Code);
                                segements.Add(segment);
                            }
                            var commentSegment = new CodeSegment(commentStr, CodeSegmentType.Comment);
                            segements.Add(commentSegment);
                            commentStart = -1;
                            codeStart = i + 1;
                            continue;
                        }
                    }
                    if (ch == '*' & isBlockComment)
                    {
                        if (i + 1 < codeText.Length)
                        {
                            if (codeText[i + 1] == '/')
                            {
                                var codeStr = codeText.Substring(codeStart, commentStart - codeStart);
                                var commentStr = codeText.Substring(commentStart, i + 2 - commentStart);
                                if (!string.IsNullOrEmpty(codeStr))
                                {
                                    var segment = new CodeSegment(codeStr, CodeSegmentType.Code);
                                    segements.Add(segment);
                                }
                                var commentSegment = new CodeSegment(commentStr, CodeSegmentType.Comment);
                                segements.Add(commentSegment);
                                commentStart = -1;
                                codeStart = i + 2;
                                isBlockComment = false;
                                i++;
                            }
                        }
                    }
                    else if (ch == '"' && !isStringText && commentStart == -1)
                    {
                        isStringText = true;
                        stringStart = i;
                    }
                    else if (ch == '"' & isStringText && commentStart == -1)
                    {
                        var codeStr = codeText.Substring(codeStart, stringStart - codeStart);
                        var stringStr = codeText.Substring(stringStart, i + 1 - stringStart);
                        if (!string.IsNullOrEmpty(codeStr))
                        {
                            var segment = new CodeSegment(codeStr, CodeSegmentType.Code);
                            segements.Add(segment);
                        }
                        var stringSegment = new CodeSegment(stringStr, CodeSegmentType.String);
                        segements.Add(stringSegment);
                        stringStart = -1;
                        isStringText = false;
                        codeStart = i + 1;
                    }
                }
            }
            // Anything after the last emitted segment, including an unclosed block comment or
            // string, becomes the final Code segment.
            if (codeStart < codeText.Length)
            {
                var codeStr = codeText.Substring(codeStart, codeText.Length - codeStart);
                segements.Add(new CodeSegment(codeStr, CodeSegmentType.Code));
            }
            return segements;
        }
        /// <summary>
        /// cs.Name at this point is the full signature ending in '{', so the scan starts just
        /// inside the body at depth 1 and returns the text from the signature's start up to, but
        /// not including, the matching '}'. If the braces never balance, only the signature text is
        /// returned.
        /// </summary>
        static string GetMethodScopeCode(CodeSymbol cs, string fullCode)
        {
            int indent = 1;
            for (int i = cs.Start + cs.Name.Length; i < fullCode.Length; i++)
            {
                var ch = fullCode[i];
                if (ch == '{')
                    indent++;
                else if (ch == '}')
                    indent--;
                if (indent == 0)
                {
                    return fullCode.Substring(cs.Start, i - cs.Start);
                }
            }
            return cs.Name;
        }
        /// <summary>
        /// Field-by-field comparison of two spans; with line-wide spans from
        /// GetTextSpanFromPosition, equality effectively means the same line.
        /// </summary>
        static bool TextSpanEquals(Microsoft.VisualStudio.TextManager.Interop.TextSpan span1, Microsoft.VisualStudio.TextManager.Interop.TextSpan span2)
        {
            return span1.iStartIndex == span2.iStartIndex && span1.iStartLine == span2.iStartLine && span1.iEndIndex == span2.iEndIndex && span1.iEndLine == span2.iEndLine;
        }
        /// <summary>
        /// Turns every match into a symbol whose Name is the raw matched text and whose Start is
        /// the match index; callers rewrite the names afterwards. With SkipCommentLine, a match is
        /// dropped when the line holding its first character looks like a comment. Symbols are
        /// created in parallel, so the list order varies.
        /// </summary>
        static List<CodeSymbol> GetCodeSymbolMatchResults(string code, string documentPath, Func<string, MatchCollection> getMatches, ITextSnapshot snapshot, ShaderlabKindType type, bool SkipCommentLine = true)
        {
            var symbols = new ConcurrentBag<CodeSymbol>();
            var matches = getMatches(code);
            Parallel.For(0, matches.Count, i =>
            {
                var match = matches[i];
                if (SkipCommentLine && IsCommentLine(snapshot.GetLineFromPosition(match.Index).GetText()))
                    return;
                var value = match.Value;
                var cs = new CodeSymbol(value, type,
                    new Location()
                    {
                        Uri = new Uri(documentPath),
                        Span = GetTextSpanFromPosition(snapshot, match.Index)
                    })
                { Start = match.Index };
                symbols.Add(cs);
            });
            return symbols.ToList();
        }
        static bool IsCommentLine(string lineText)
        {
            lineText = lineText.Trim();
            if (lineText.StartsWith("//") || lineText.StartsWith("/*") || lineText.EndsWith("*/"))
                return true;
            return false;
        }
        /// <summary>
        /// Splits a declaration match on whitespace and punctuation. If the text contains a comma,
        /// every token after the type is a name: `float a, b;` yields `a` and `b`. Otherwise the
        /// second token is the name, so `float4 pos :` yields `pos`. A single token is returned as
        /// is.
        /// </summary>
        static List<string> GetVariablesNameInPatternMatch(string matchValue)
        {
            if (string.IsNullOrEmpty(matchValue))
                return new List<string>();
            var headers = matchValue.Split(new char[] { ' ', '\t', '\r', '\n', ';', ',', ':', '=', ')', '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
            var vs = new List<string>();
            if (matchValue.IndexOf(",") != -1)
            {
                //multiple parameters
                for (int i = 1; i < headers.Length; i++)
                {
                    vs.Add(headers[i]);
                }
            }
            else if (headers.Length > 1)
            {
                vs.Add(headers[1]);
            }
            else
                vs.Add(headers[0]);
            return vs;
        }

        /// <summary>
        /// The span covers the whole line containing position, not the symbol itself: the start
        /// index is the line start minus the same line's start, so it is always 0, and the end
        /// index is the line length.
        /// </summary>
        static Microsoft.VisualStudio.TextManager.Interop.TextSpan GetTextSpanFromPosition(ITextSnapshot snapshot, int position)
        {
            var line = snapshot.GetLineFromPosition(position);
            var span = new Microsoft.VisualStudio.TextManager.Interop.TextSpan();
            span.iStartIndex = line.Start.Position - (int)line.Start.GetContainingLine().Start;
            span.iStartLine = line.LineNumber;
            span.iEndLine = line.LineNumber;
            span.iEndIndex = span.iStartIndex + (int)line.End - (int)line.Start;
            return span;
        }
        /// <summary>
        /// Removes a leading `static` plus one character, turns '(' into spaces and returns the
        /// second non-empty space-separated token: `float4 frag(v2f i) : SV_Target {` yields
        /// `frag`. Only spaces separate tokens, and fewer than two tokens give an empty string.
        /// </summary>
        public static string GetMethodNameFromSignatureCode(string code)
        {
            string signature = code.StartsWith("static") ? code.Substring(7) : code;

            var results = signature.Replace("(", " ").Split(new char[] { ' ' });
            int index = 0;
            for (int i = 0; i < results.Length; i++)
            {
                if (!string.IsNullOrEmpty(results[i]))
                {
                    if (index < 1)
                    {
                        index++;
                    }
                    else if (index == 1)
                    {
                        return results[i].Trim();
                    }
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Returns the distinct lowercased paths from `#include "..."` lines. With a positive
        /// offset, scanning is limited to every CGINCLUDE or HLSLINCLUDE block plus the first other
        /// program block that contains offset. When no program block matches at all, the whole code
        /// is scanned.
        /// </summary>
        internal static string[] GetIncludeFiles(string code, int offset = 0)
        {
            var programCode = code;
            if (offset > 0)
            {
                var programMatches = ProgramBlockPattern.Matches(programCode);
                if (programMatches.Count != 0)
                {
                    StringBuilder sb = new StringBuilder();
                    var hasFoundPrograme = false;
                    foreach (Match match in programMatches)
                    {
                        var headStr = match.Value;
                        // Shared include blocks apply to every program in the shader, so they are
                        // always kept regardless of where the offset lies.
                        if (headStr.StartsWith("CGINCLUDE") || headStr.StartsWith("HLSLINCLUDE"))
                        {
                            sb.AppendLine(headStr);
                        }
                        else
                        {
                            if (!hasFoundPrograme && offset >= match.Index && offset <= match.Index + headStr.Length)
                            {
                                sb.AppendLine(headStr);
                                hasFoundPrograme = true;
                            }
                        }
                    }
                    programCode = sb.ToString();
                }
            }

            HashSet<string> files = new HashSet<string>();
            var targetMatches = IncludeDefinitionPattern.Matches(programCode);
            foreach (var match in targetMatches)
            {
                // Splitting on quotes turns `#include "a.cginc"` into `#include `, `a.cginc` and
                // an empty tail, so part 1 is the path.
                var strs = match.ToString().Split(new char[] { '\"' });
                if (strs.Length > 2)
                {
                    files.Add(strs[1].ToLower());
                }
            }
            return files.ToArray();
        }
        public static bool IsInIncludeLine(string lineText)
        {
            return IncludeDefinitionPattern.Match(lineText).Success;
        }
        /// <summary>
        /// Collects the document's include files transitively in depth-first order using an
        /// explicit stack. Built-in library files are pushed first, so they are popped after the
        /// document's own includes. Direct includes resolve against the document path and nested
        /// ones against the including file's path. A visited set seeded with the document's own
        /// lowercased path stops cycles and self-includes, and paths that do not resolve are
        /// skipped.
        /// </summary>
        public static List<IncludeFile> GetIncludeFilesContent(string code, string documentPath, bool includeBuiltInLibrary, int offset = 0)
        {
            Stack<IncludeFile> stackcodes = new Stack<IncludeFile>();
            List<IncludeFile> codes = new List<IncludeFile>();

            if (includeBuiltInLibrary)
            {
                foreach (var f in BuiltInShaderLibrary)
                {
                    var path = PathManager.GetPath(documentPath, f);
                    if (!string.IsNullOrEmpty(path))
                    {
                        // Built-in library paths are lowercased before GetFullPath; the other
                        // include paths keep their resolved casing, and all comparisons below use
                        // lowercase.
                        path = path.ToLower();
                        var file = new IncludeFile();
                        file.Path = Path.GetFullPath(path);
                        // Content is fetched through ShaderlabCaching keyed by full path and file
                        // timestamp, so unchanged files are not reread.
                        file.Timestamp = FileExtensions.GetFileTimestamp(path);
                        file.Content = ShaderlabCaching.GetFileContent(file.Path, file.Timestamp);
                        stackcodes.Push(file);
                    }
                }
            }

            var stackHash = new HashSet<string>();
            stackHash.Add(documentPath.ToLower());

            foreach (var f in GetIncludeFiles(code, offset))
            {
                var path = PathManager.GetPath(documentPath, f);
                if (!string.IsNullOrEmpty(path))
                {
                    var file = new IncludeFile();
                    file.Path = Path.GetFullPath(path);
                    file.Timestamp = FileExtensions.GetFileTimestamp(path);
                    file.Content = ShaderlabCaching.GetFileContent(file.Path, file.Timestamp);
                    stackcodes.Push(file);
                }
            }
            while (stackcodes.Count > 0)
            {
                var includeFile = stackcodes.Pop();
                if (includeFile == null)
                    continue;
                // Checked on pop rather than on push, so a file reachable from several includes is
                // pushed more than once but expanded only the first time.
                if (stackHash.Contains(includeFile.Path.ToLower()))
                    continue;
                stackHash.Add(includeFile.Path.ToLower());
                codes.Add(includeFile);
                // Offset 0 scans the entire included file, since block restriction applies only to
                // the document under the caret.
                var files = GetIncludeFiles(includeFile.Content, 0);
                foreach (var f in files)
                {
                    var path = PathManager.GetPath(includeFile.Path, f);

                    if (!string.IsNullOrEmpty(path))
                    {
                        var file = new IncludeFile();
                        file.Path = Path.GetFullPath(path);
                        file.Timestamp = FileExtensions.GetFileTimestamp(path);
                        file.Content = ShaderlabCaching.GetFileContent(file.Path, file.Timestamp);
                        stackcodes.Push(file);
                    }
                }
            }

            // A second pass by lowercased path keeps the first occurrence of each file in
            // traversal order.
            var resultCodes = new List<IncludeFile>();
            var resultPaths = new HashSet<string>();
            foreach (var includeFile in codes)
            {
                if (resultPaths.Contains(includeFile.Path.ToLower()))
                    continue;
                resultCodes.Add(includeFile);
                resultPaths.Add(includeFile.Path.ToLower());
            }
            return resultCodes;
        }
        /// <summary>
        /// Builds TypeInformation for each struct: the label from the header, fields from the body
        /// and member methods from GetMethodsCompletions. The body is split on ';' and line breaks.
        /// foundStructure marks pieces inside a nested brace block or a method, and those pieces
        /// are not read as fields. Structs run in parallel, so the returned order varies.
        /// </summary>
        public static List<TypeInformation> GetTypesAndItsChildren(string code)
        {
            var concurrentTypeInfos = new ConcurrentBag<TypeInformation>();
            /*
             * parses struct time.
             * 1,struct info starts with '{' symbol
             * 2, it ends with '}' symobol
             */
            var matchesAsList = GetTypeDefinitionFullCode(code);
            Parallel.For(0, matchesAsList.Count, (i) =>
            {
                var matchValue = matchesAsList[i];
                // Every struct text starts with the six letters of `struct`, which Substring(6)
                // drops; comments are removed first so a brace or semicolon inside a comment does
                // not shift the label or fields.
                var strs = RemoveComments(matchValue).Substring(6).Split(new char[] { '{' }, 2);
                if (strs.Length == 2)
                {
                    var typeInfo = new TypeInformation();
                    typeInfo.Label = strs[0].Trim();
                    if (string.IsNullOrEmpty(typeInfo.Label))
                        return;
                    var contents = strs[1].Trim().Split(new char[] { ';', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    var foundStructure = false;
                    foreach (var s in contents)
                    {
                        var s2 = s;
                        // The greedy pattern deletes everything up to the piece's last ')', so a
                        // one-line member `float f(float x)` becomes empty, while `float f(float
                        // x) { return x` keeps ` { return x`, which opens a nested block.
                        s2 = s2.RegexReplaceIngoreCase(@"[\s\S]+\)", "");
                        if (s2.IndexOf('{') != -1 || s2.IndexOf('(') != -1)
                        {
                            foundStructure = true;
                        }
                        // The piece holding the closing brace ends the nested block; that piece is
                        // then examined like any other, and a bare `}` yields no field.
                        if (foundStructure && s2.IndexOf('}') != -1)
                        {
                            foundStructure = false;
                        }

                        if (!foundStructure && !s2.Trim().StartsWith("{"))
                        {
                            var field = ShaderlabService.GetTypeFieldInformation(s2);
                            if (field != null)
                            {
                                if (field.Name.IndexOf(",") != -1)
                                {
                                    // A declaration such as `float a, b` becomes separate fields
                                    // `a` and `b` sharing the same type and documentation text.
                                    var names = field.Name.Split(new char[] { ',' });
                                    for (int j = 0; j < names.Length; j++)
                                    {
                                        var splitField = new TypeFieldInformation();
                                        splitField.Name = names[j].Trim();
                                        splitField.Documentation = field.Documentation;
                                        splitField.Type = field.Type;
                                        typeInfo.Fields.Add(splitField);
                                    }
                                }
                                else
                                    typeInfo.Fields.Add(field);
                            }
                        }
                    }

                    // Methods come from the raw struct text, comments included, because
                    // MethodPattern needs the original signature and braces.
                    typeInfo.Methods = GetMethodsCompletions(matchValue);

                    concurrentTypeInfos.Add(typeInfo);
                }
            });
            return concurrentTypeInfos.ToList();
        }
        /// <summary>
        /// Reads a type and name from one declaration piece, keeping the trimmed original text as
        /// documentation. Text from the first ':' on, such as a semantic, is cut away. With commas,
        /// the type is the second-to-last space-separated token of the first part and the names are
        /// re-joined with commas. Otherwise the last token is the name, with any array suffix
        /// removed, and the one before it is the type. Fewer than two tokens give null.
        /// </summary>
        public static TypeFieldInformation GetTypeFieldInformation(string code)
        {
            //filter end comments
            var declaration = code.Trim();
            var indexOfComment = declaration.IndexOf("//");
            if (indexOfComment != -1)
                declaration = declaration.Substring(0, indexOfComment + 1);

            //filter out the annotation parts, like Tex2D(textureNam, "Texture288", "")
            indexOfComment = declaration.IndexOf(":");
            if (indexOfComment != -1)
                declaration = declaration.Split(new char[] { ':' }, 2)[0];

            //multiple variables on single line
            if (declaration.IndexOf(",") != -1)
            {
                if (declaration.EndsWith(";"))
                    declaration = declaration.Substring(0, declaration.Length - 1);
                var strs = declaration.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                var field = new TypeFieldInformation();
                var heads = strs[0].Split(new char[] { ' ' });
                if (heads.Length >= 2)
                {
                    // With a single token before the first comma, no type can be read and Type
                    // stays unset while the names are still returned.
                    field.Type = heads[heads.Length - 2].Trim();
                }
                strs[0] = heads[heads.Length - 1].Trim();
                field.Name = string.Join(",", strs);
                field.Documentation = code.Trim();
                return field;
            }

            //one variable on single line
            var strings = declaration.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (strings.Length >= 2)
            {
                var field = new TypeFieldInformation();
                field.Name = strings[strings.Length - 1].Trim();
                if (field.Name.IndexOf("[") != -1)
                    field.Name = field.Name.Split(new char[] { '[' })[0];
                field.Type = strings[strings.Length - 2].Trim();
                field.Documentation = code.Trim();
                return field;
            }

            return null;
        }
        /// <summary>
        /// Resolves the type that holds the member at pos, where pos is the start of a member word
        /// in a chain. The walked-back chain is reversed to run outermost first. The first item's
        /// type comes from a method's return type or from a variable declaration; each chain item
        /// then replaces the type with the matching field's type. Example: for `o.pos.x` with pos
        /// at `x`, the chain is `o`, `pos`; if `o` is a `v2f` whose field `pos` is `float4`, the
        /// result is `float4`.
        /// </summary>
        public static string GetVariablesTypeName(string code, string documentPath, int pos, List<TypeInformation> types)
        {
            string typeName = string.Empty;
            var searchText = code.Substring(0, pos);
            var endText = code.Substring(pos);
            var startChar = code[pos - 1];
            var variablesHierachy = GetVariablesHierachy(searchText, -1);
            variablesHierachy.Reverse();
            if (variablesHierachy.Count == 0)
                return string.Empty;
            string tmpTypeName = string.Empty;
            var first = variablesHierachy[0];
            if (first.IsMethod)
            {
                string methodName = first.Name;
                if (!string.IsNullOrEmpty(methodName))
                {
                    //get from document
                    var item = ShaderlabService.GetAllMethodInfo(code, documentPath).FirstOrDefault(m => m.DisplayText == methodName);
                    // The method's description is its signature text, so its first token is the
                    // return type.
                    if (item != null && !string.IsNullOrEmpty(item.Documentaion))
                    {
                        var defHeaders = item.Documentaion.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        if (defHeaders.Length != 0)
                        {
                            tmpTypeName = defHeaders[0].Trim();
                        }
                    }
                }
            }
            else
            {
                string variableName = first.Name;
                string typeCategory = string.Join("|", types.Where(t => !string.IsNullOrEmpty(t.Label)).Select(t => t.Label).ToArray());
                // Declarations before pos are searched first, then those after it; types are
                // passed as the extra declaration alternation so struct-typed variables are found.
                var variable = ShaderlabService.GetVariablesCompletions(searchText, typeCategory).FirstOrDefault(v => v.DisplayText == variableName);
                if (variable != null)
                    tmpTypeName = variable.Description;

                if (string.IsNullOrEmpty(tmpTypeName))
                {
                    variable = ShaderlabService.GetVariablesCompletions(endText, typeCategory).FirstOrDefault(v => v.DisplayText == variableName);
                    if (variable != null)
                        tmpTypeName = variable.Description;
                }
                // A name declared nowhere in the code takes its type from its entry in the value data.
                if (string.IsNullOrEmpty(tmpTypeName) && DataManager.Instance.Values.Items.ContainsKey(variableName))
                {
                    tmpTypeName = DataManager.Instance.Values.Items[variableName].type;
                }
            }
            if (!string.IsNullOrEmpty(tmpTypeName))
            {
                typeName = tmpTypeName;
                // Every chain item, including the first, is checked as a field of the current
                // type; a name that is not a field leaves the type unchanged, and a type with no
                // TypeInformation stops further narrowing.
                for (int i = 0; i < variablesHierachy.Count; i++)
                {
                    var typeInfo = types.FirstOrDefault(t => t.Label == typeName);
                    if (typeInfo != null)
                    {
                        var fieldInfo = typeInfo.Fields.FirstOrDefault(f => f.Name == variablesHierachy[i].Name);
                        if (fieldInfo != null)
                            typeName = fieldInfo.Type;
                    }
                }
            }
            return typeName;
        }

        /// <summary>
        /// Given the index just before a ')', walks back with depth 1, skipping whitespace, until
        /// the matching '(' is found. It then returns the word directly before that '(', delimited
        /// by whitespace, '=', '(', ',' or ';'. Example: in `a = tex2D(s, uv)` starting at `v`, the
        /// '(' is found and `tex2D` is returned. An out-of-range start, an unmatched parenthesis or
        /// a name with no delimiter before it gives an empty string.
        /// </summary>
        static string GetMethodNameIfInMethodRange(string searchText, int startPos)
        {
            if (string.IsNullOrEmpty(searchText) || startPos < 0 || startPos > searchText.Length - 1)
                return string.Empty;
            int indent = 1;
            int end = -1;
            for (int i = startPos; i >= 0; i--)
            {
                var c = searchText[i];
                if (Char.IsWhiteSpace(c))
                    continue;
                if (c == ')')
                    indent++;
                else if (c == '(')
                    indent--;
                if (indent == 0)
                {
                    end = i;
                    break;
                }
            }

            if (end == -1)
                return string.Empty;
            var left = searchText.Substring(0, end).Trim();
            var pos = -1;
            for (int i = left.Length - 1; i >= 0; i--)
            {
                var c = left[i];
                //method name is always start with split charator
                if (Char.IsWhiteSpace(c) || c == '=' || c == '(' || c == ',' || c == ';')
                {
                    pos = i;
                    break;
                }
            }
            if (pos == -1)
                return string.Empty;
            return left.Substring(pos + 1, left.Length - pos - 1);
        }
        /// <summary>
        /// Walks back from the character at Length - 1 + offset and collects the names of a member
        /// chain, innermost first. Each '.' closes one name. A container character such as a space,
        /// '(' or operator ends the chain with the last name. A ')' preceded by a call adds that
        /// method as the final item, marked as a method. Example: `x = o.pos.` with offset -1
        /// yields `pos`, then `o`.
        /// </summary>
        public static List<VariableHierarchyItem> GetVariablesHierachy(string code, int offset)
        {
            var variableHiearachy = new List<VariableHierarchyItem>();
            const string containers = " ,{([\t;+-*/\n\r:=";
            var start = code.Length - 1;
            for (int i = code.Length - 1 + offset; i >= 0; i--)
            {
                var c = code[i];
                if (c == ')')
                {
                    var methodName = GetMethodNameIfInMethodRange(code, i - 1);
                    if (!string.IsNullOrEmpty(methodName))
                    {
                        variableHiearachy.Add(new VariableHierarchyItem(methodName, true));
                        break;
                    }
                }
                if (containers.IndexOf(c) != -1)
                {
                    // start holds the index of the most recent '.' or the text end, so the name is
                    // the text strictly between the delimiter at i and start.
                    var name = code.Substring(i + 1, start - i - 1);
                    variableHiearachy.Add(new VariableHierarchyItem(name));
                    break;
                }
                if (c == '.')
                {
                    var name = code.Substring(i + 1, start - i - 1);
                    variableHiearachy.Add(new VariableHierarchyItem(name));
                    start = i;
                }
            }
            return variableHiearachy;
        }
        /// <summary>
        /// Gathers struct types from the document, from the built-in type source in
        /// ShaderlabVSDefinition, from shared structs in the blackboard code when
        /// BetterShadersServices recognises the path, and from every include file. Include types
        /// are reparsed only when ShaderlabCaching reports the file modified for type caching, and
        /// are otherwise read from the cache. The document's own types come first in the list.
        /// </summary>
        public static List<TypeInformation> GetAllTypesInDocument(string code, string documentPath)
        {
            var includeFiles = GetIncludeFilesContent(code, documentPath, true);
            var types = GetTypesAndItsChildren(code);
            types.AddRange(GetTypesAndItsChildren(ShaderlabVSDefinition.BuiltInTypes));
            if (BetterShadersServices.IsBetterShaders(documentPath))
            {
                var blackboardCode = BetterShadersServices.GetBlackboardFieldsCode(code);
                var sharedStructCode = BetterShadersServices.GetSharedStructsCode(blackboardCode);
                types.AddRange(ShaderlabService.GetTypesAndItsChildren(sharedStructCode));
            }

            var concurrentTypes = new ConcurrentBag<TypeInformation>();
            Parallel.ForEach(includeFiles, file =>
            {
                IEnumerable<TypeInformation> fileTypes;
                if (ShaderlabCaching.IsFileModified(file, CachingType.Types))
                {
                    fileTypes = ShaderlabService.GetTypesAndItsChildren(file.Content);
                    // Freshly parsed types are stored under the file's path and timestamp so the
                    // next lookup can skip parsing an unchanged file.
                    ShaderlabCaching.CacheDocumentTypes(file.Path, file.Timestamp, fileTypes);
                }
                else
                    fileTypes = ShaderlabCaching.GetDocumentTypes(file.Path);
                foreach (var item in fileTypes)
                {
                    concurrentTypes.Add(item);
                }
            });
            types.AddRange(concurrentTypes);
            return types;
        }
    }
}

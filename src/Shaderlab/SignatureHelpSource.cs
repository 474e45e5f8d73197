/*
 * Supplies the signatures shown when signature help opens in a Shaderlab buffer. For the word
 * before the trigger point it tries three sources in turn and stops at the first one that applies:
 * built-in functions from the data file, methods of the type of a member-access expression found
 * in include files, then methods and function-like macros from the document, its include files and
 * the BetterShaders tables. Include files are parsed only when the cache reports them modified.
 * Each signature's text is split on '(', ',', ')' and ';' into parameter spans, and a comment
 * above the definition, when found, replaces the given documentation.
 */
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Operations;
using ShaderlabVSPro.LanguageServices;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ShaderlabVSPro.Shaderlab
{
    internal class SignatureHelpSource : ISignatureHelpSource
    {
        /// <summary>
        /// Buffer this source was created for; signatures are built and tracked against its current
        /// snapshot.
        /// </summary>
        private ITextBuffer textBuffer;
        private ITextStructureNavigatorSelectorService navigationService;
        /// <summary>
        /// Replaced on every GetCustomMethods call and read only right after it in
        /// AddFunctionsFromData.
        /// </summary>
        List<ShaderlabCompletion> customMethods = null;
        /// Text document
        private ITextDocument textDocument;
        /// Text document factory service interface
        private ITextDocumentFactoryService textDocumentFactoryService = null;
        /// Text buffer factory service interface
        private ITextBufferFactoryService textBufferFactoryService;
        public SignatureHelpSource(ITextBuffer textBuffer,
        ITextStructureNavigatorSelectorService navigationService,
        ITextDocumentFactoryService textDocumentFactoryService,
        ITextBufferFactoryService textBufferFactoryService)
        {
            this.textBuffer = textBuffer;
            this.navigationService = navigationService;
            this.textBufferFactoryService = textBufferFactoryService;
            this.textDocumentFactoryService = textDocumentFactoryService;
            // Stays null when TryGetTextDocument finds no document for the buffer; otherwise
            // supplies the path for include resolution.
            textDocumentFactoryService.TryGetTextDocument(textBuffer, out this.textDocument);
        }
        /// Parses the methods from the given code.
        void GetCustomMethods(string code, string documentPath, int offset)
        {
            if (customMethods != null)
            {
                customMethods.Clear();
            }
            // The document's own methods are reparsed each time; only include files use the cache
            // below.
            customMethods = ShaderlabService.GetMethodsCompletions(code);

            //Get Define Macros as methods
            ShaderlabService.GetMacrosCompletions(code).ForEach(item =>
            {
                if (item.Type == ShaderlabKindType.Method)
                {
                    customMethods.Add(item);
                }
            });

            var includeMethods = new System.Collections.Concurrent.ConcurrentBag<ShaderlabCompletion>();

            // The trigger offset is passed so the include search can consider the position in the
            // document.
            Parallel.ForEach(ShaderlabService.GetIncludeFilesContent(code, documentPath, true, offset), file =>
            {
                IEnumerable<ShaderlabCompletion> methodsOrMacro;
                // Methods and macros are cached under separate caching types, so each is checked
                // and refreshed independently with the file's timestamp.
                if (ShaderlabCaching.IsFileModified(file, CachingType.MethodCompletion))
                {
                    methodsOrMacro = ShaderlabService.GetMethodsCompletions(file.Content);
                    ShaderlabCaching.CacheDocumentMethods(file.Path, file.Timestamp, methodsOrMacro);
                }
                else
                {
                    methodsOrMacro = ShaderlabCaching.GetDocumentMethods(file.Path);
                }

                foreach (ShaderlabCompletion item in methodsOrMacro)
                {
                    includeMethods.Add(item);
                }

                //Get Define Macros as methods
                if (ShaderlabCaching.IsFileModified(file, CachingType.Macro))
                {
                    methodsOrMacro = ShaderlabService.GetMacrosCompletions(file.Content);
                    ShaderlabCaching.CacheDocumentMacros(file.Path, file.Timestamp, methodsOrMacro);
                }
                else
                {
                    methodsOrMacro = ShaderlabCaching.GetDocumentMacros(file.Path);
                }

                foreach (ShaderlabCompletion item in methodsOrMacro)
                {
                    // Only macros classified as methods count as callable; other macros read from
                    // the cache are filtered out the same way.
                    if (item.Type == ShaderlabKindType.Method)
                    {
                        includeMethods.Add(item);
                    }
                }
            });

            //Check BetterShaders
            if (BetterShadersServices.IsBetterShaders(documentPath))
            {
                //Macro Functions
                customMethods.AddRange(ShaderlabCaching.BetterShadersMacroMethods);
                customMethods.AddRange(ShaderlabCaching.BetterShadersCommonFunctions);
            }

            // Include methods come last, after document methods, document macros and any
            // BetterShaders entries.
            customMethods.AddRange(includeMethods);
        }
        /// Augments the signature help session
        /// <param name="session">The session</param>
        /// <param name="signatures">The signatures</param>
        public void AugmentSignatureHelpSession(ISignatureHelpSession session, IList<ISignature> signatures)
        {
            var currentSnapshot = textBuffer.CurrentSnapshot;
            var triggerPoint = session.GetTriggerPoint(currentSnapshot);
            // Without a trigger point in the current snapshot no signatures are added.
            if (triggerPoint == null) return;

            // The typed '(' is not in the buffer yet, so the name ends before the trigger point.
            var point = triggerPoint.Value.Position > 0 ? triggerPoint.Value - 1 : triggerPoint.Value;
            while (point > 0 && char.IsWhiteSpace(point.GetChar()))
                point -= 1;

            // Get the previous word span
            var wordSpan = navigationService.GetTextStructureNavigator(textBuffer).GetExtentOfWord(point).Span;
            // This word is the key used against the data file, type members and custom methods
            // alike.
            var wordText = wordSpan.GetText();

            // EdgeInclusive lets the applicable span grow as the user types at its edges.
            var applicableToSpan = textBuffer.CurrentSnapshot.CreateTrackingSpan(wordSpan, SpanTrackingMode.EdgeInclusive);
            AddFunctionsFromData(wordText, signatures, applicableToSpan, triggerPoint.Value);
        }
        /// Adds the functions to the context from a data file containing details about each function.
        void AddFunctionsFromData(string word, IList<ISignature> signatures, ITrackingSpan span, int offset)
        {
            Dictionary<string, FunctionDocument> items = DataManager.Instance.Functions.Items;

            // A built-in name wins outright: its synopses become the signatures and no document
            // parsing is done.
            if (items.ContainsKey(word))
            {
                var method = items[word];

                // A function with several synopses yields one signature per overload, all sharing
                // the same documentation.
                method.Synopsis.ForEach(s => signatures.Add(CreateSignature(textBuffer, s, method.documentation, span)));
                return;
            }

            var text = textBuffer.CurrentSnapshot.GetText();
            var documentPath = textDocument.FilePath;
            var textBeforeOffset = text.Substring(0, offset);
            // Only when GetVariablesHierachy returns more than one entry for the text before the
            // trigger is the word resolved as a member of a type.
            var hierarchy = ShaderlabService.GetVariablesHierachy(textBeforeOffset, -1);
            string typeName = null;
            if (hierarchy.Count > 1)
            {
                var allTypesInDocument = ShaderlabService.GetAllTypesInDocument(text, documentPath);
                // Assumes the name ends right at the trigger; for "light.Evaluate(" with the
                // trigger at 20, Evaluate (length 8) starts at 12.
                var wordStartOffset = offset - word.Length;
                typeName = ShaderlabService.GetVariablesTypeName(text, documentPath, wordStartOffset, allTypesInDocument);
            }
            if (!string.IsNullOrEmpty(typeName))
            {
                var files = ShaderlabService.GetIncludeFilesContent(text, documentPath, true, offset);
                foreach (var file in files)
                {
                    var fileTypes = ShaderlabService.GetTypesAndItsChildren(file.Content);
                    foreach (var ft in fileTypes)
                    {
                        // IsTypeLike compares the resolved type name with each type's label from
                        // every include file, so several types can contribute matches.
                        if (ShaderlabService.IsTypeLike(typeName, ft.Label))
                        {
                            ft.Methods.ForEach(m =>
                            {
                                if (m.InsertText == word)
                                {
                                    // Member methods have no separate documentation, so the
                                    // description serves as both signature text and documentation.
                                    var signature = CreateSignature(textBuffer, m.Description, m.Description, span);
                                    signatures.Add(signature);
                                }
                            });
                        }
                    }
                }
                // Once a type name is resolved, the custom method lists are never consulted, even
                // if no member matched.
                return;
            }
            GetCustomMethods(text, documentPath, offset);

            customMethods.ForEach(item =>
            {
                // Every custom method whose DisplayText equals the word is added, so same-named
                // overloads from several files all appear.
                if (item.DisplayText == word)
                {
                    signatures.Add(CreateSignature(textBuffer, item.Description, item.Description, span));
                }
            });
        }
        /// Creates a signature instance.
        /// <param name="textBuffer">text buffer</param>
        /// <param name="sign">the sign</param>
        /// <param name="documentation">the documentation</param>
        /// <param name="span">span</param>
        /// <returns></returns>
        Signature CreateSignature(ITextBuffer textBuffer, string sign, string documentation, ITrackingSpan span)
        {
            #region Get Comment from top of function
            // Looks for comment lines above the definition of the word at the start of the
            // applicable span.
            var defComment = ShaderlabService.TryGetDefinitionCommentLines(span.GetStartPoint(this.textBuffer.CurrentSnapshot).Position,
                                                        textBuffer.CurrentSnapshot, textBufferFactoryService, textDocumentFactoryService, navigationService);
            string documentSignature = documentation;
            if (defComment.Count > 0)
            {
                // Multiple comment lines are joined into one line of documentation separated by
                // spaces.
                documentSignature = string.Join(" ", defComment);
            }
            #endregion

            var signature = new Signature(textBuffer, sign, documentSignature, null);
            // The signature subscribes to buffer changes so it can follow edits while the session
            // is open.
            textBuffer.Changed += signature.textBuffer_Changed;

            // Element 0 is the text before '(', the return type and name, which the loop skips by
            // starting at 1.
            string[] signatureParts = sign.Split(new[] { '(', ',', ')', ';' }, System.StringSplitOptions.RemoveEmptyEntries);

            var parameters = new List<IParameter>();
            // Parameters are looked for only after the '(', not in the return type or name.
            int searchOffset = sign.IndexOf('(') + 1;
            for (int i = 1; i < signatureParts.Length; ++i)
            {
                var s = signatureParts[i].Trim();

                if (!string.IsNullOrEmpty(s))
                {
                    // Searching from searchOffset keeps repeated text apart: in "float4
                    // tex2D(sampler2D s, float2 uv);" searchOffset starts at 13, "sampler2D s"
                    // gets (13,11), then the search resumes at 24 and "float2 uv" gets (26,9).
                    var parameterStart = sign.IndexOf(s, searchOffset);
                    if (parameterStart >= 0)
                    {
                        var locus = new Microsoft.VisualStudio.Text.Span(parameterStart, s.Length);
                        searchOffset = parameterStart + s.Length;

                        var param = new Parameter("", locus, s, signature);
                        parameters.Add(param);
                    }
                }
            }

            signature.Parameters = new System.Collections.ObjectModel.ReadOnlyCollection<IParameter>(parameters);
            signature.ApplicableToSpan = span;
            // Called last, once Parameters and ApplicableToSpan are in place, so the current
            // parameter is computed from complete data.
            signature.ComputeCurrentParameter();

            return signature;
        }
        /// Gets the best match for signature
        /// <param name="session">The session</param>
        /// <returns></returns>
        public ISignature GetBestMatch(ISignatureHelpSession session)
        {
            // No preference is expressed; null is returned for every session.
            return null;
        }
        #region IDisposable Support
        private bool isDisposed = false;

        public void Dispose()
        {
            // The flag makes repeated Dispose calls do nothing after the first.
            if (!isDisposed)
            {
                System.GC.SuppressFinalize(this);
                isDisposed = true;
            }
        }
        #endregion
    }
}

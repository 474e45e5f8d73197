#region Using Directives

using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using ShaderlabVSPro.LanguageServices;
using System.Text.RegularExpressions;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;

#endregion

namespace ShaderlabVSPro.Shaderlab
{
    #region Provider definition

    /// <summary>
    /// Classifier provider. Classifiers give Visual Studio a hint about the contents in
    /// a file, such as keyword, comment, etc.  Visual Studio will then place the
    /// appropriate formatters on the text, such as color and size (for outlining)
    /// </summary>
    [Export(typeof(IClassifierProvider))]
    [ContentType("Shaderlab")]
    internal sealed class ShaderlabClassifierProvider : IClassifierProvider
    {

        /// <summary>
        /// Defines the "Shaderlab" content type
        /// </summary>
        [Export]
        [Name("Shaderlab")]
        [BaseDefinition("code")]
        public static ContentTypeDefinition ShaderlabContentType = null;

        /// <summary>
        /// Each of these exports maps one file extension to the "Shaderlab" content type, so the
        /// classifier and smart indent below apply to those files. The fields stay null because MEF
        /// reads only their attributes.
        /// </summary>
        [Export]
        [FileExtension(".shader")]
        [ContentType("Shaderlab")]
        public static FileExtensionToContentTypeDefinition ShaderlabFileType = null;

        [Export]
        [FileExtension(".compute")]
        [ContentType("Shaderlab")]
        public static FileExtensionToContentTypeDefinition ComputeShaderFileType = null;

        [Export]
        [FileExtension(".cginc")]
        [ContentType("Shaderlab")]
        public static FileExtensionToContentTypeDefinition CgIncludeFileType = null;

        [Export]
        [FileExtension(".glslinc")]
        [ContentType("Shaderlab")]
        public static FileExtensionToContentTypeDefinition GLSLIncludeFileType = null;

        [Export]
        [FileExtension(".cg")]
        [ContentType("Shaderlab")]
        public static FileExtensionToContentTypeDefinition cgFileType = null;

        [Export]
        [FileExtension(".hlsl")]
        [ContentType("Shaderlab")]
        public static FileExtensionToContentTypeDefinition hlslFileType = null;

        [Export]
        [FileExtension(".vfxshader")]
        [ContentType("Shaderlab")]
        public static FileExtensionToContentTypeDefinition vfxShaderFileType = null;

        [Export]
        [FileExtension(".surfshader")]
        [ContentType("Shaderlab")]
        public static FileExtensionToContentTypeDefinition betterShadersType = null;

        /// <summary>
        /// Import the classification registry to be used for getting a reference
        /// to the custom classification type later.
        /// </summary>
        [Import]
        internal IClassificationTypeRegistryService classificationTypeRegistry = null;

        /// <summary>
        /// A new classifier is made per call, so the block comment and function caches belong to
        /// one instance and are never shared between buffers.
        /// </summary>
        public IClassifier GetClassifier(ITextBuffer textBuffer)
        {
            return new ShaderlabClassifier(textBuffer, classificationTypeRegistry);
        }
    }

    #endregion //provider def

    #region Shaderlab Classifier

    /// <summary>
    /// Classifier that classifies the parsed tokens, block comments and functions of a shader file
    /// </summary>
    sealed class ShaderlabClassifier : IClassifier
    {
        /// <summary>
        /// Maps a scope name to the classification type used for it. Several scopes share one type,
        /// so the keys are not the same as the registered type names.
        /// </summary>
        Dictionary<string, IClassificationType> classTypeDict;
        LanguageParser parser;
        /// <summary>
        /// This is the snapshot both span caches were built from. Only GetClassificationSpans
        /// updates it, after the helpers have run, so each helper rebuilds its cache once per new
        /// snapshot.
        /// </summary>
        ITextSnapshot lastSnapshot;
        List<ClassificationSpan> blockCommentSpans = new List<ClassificationSpan>();
        List<ClassificationSpan> BreakingLineFucntionsSpans = new List<ClassificationSpan>();
        /// <summary>
		/// Initializes a new instance of the <see cref="ShaderlabClassifier"/> class.
		/// </summary>
		/// <param name="buffer">Text buffer.</param>
		/// <param name="registerService">Register service.</param>
        public ShaderlabClassifier(ITextBuffer buffer, IClassificationTypeRegistryService registerService)
        {
            parser = LanguageReposity.Instance.GetParser(ShaderlabVSDefinition.ShaderlabVS.Id);

            classTypeDict = new Dictionary<string, IClassificationType>();

            lastSnapshot = null;

            // The first argument is the key the parser's scopes are looked up by, and typeName is
            // the registered type it resolves to. Here "ShaderlabLineComment" takes the
            // "ShaderlabComment" type, so line and block comments look alike.
            AddClassTypeIntoDict(registerService, "ShaderlabComment");
            AddClassTypeIntoDict(registerService, "ShaderlabLineComment", typeName: "ShaderlabComment");
           
            AddClassTypeIntoDict(registerService, "ShaderlabText");//category
            AddClassTypeIntoDict(registerService, "ShaderlabString");
            AddClassTypeIntoDict(registerService, "ShaderlabKeywordControl", typeName: "ShaderlabKeyword");
            AddClassTypeIntoDict(registerService, "ShaderlabKeyword");
            AddClassTypeIntoDict(registerService, "ShaderlabFunction");//function
            AddClassTypeIntoDict(registerService, "ShaderlabPragma");
            AddClassTypeIntoDict(registerService, "ShaderlabProperty", typeName: "ShaderlabPragma");
            
            AddClassTypeIntoDict(registerService, "ShaderlabType");
            AddClassTypeIntoDict(registerService, "ShaderlabDataType", typeName: "ShaderlabKeyword");

            AddClassTypeIntoDict(registerService, "ShaderlabNumber");
        }

        /// <summary>
        /// Adds class type into dictionary.
        /// </summary>
        /// <param name="registryService">Registery service.</param>
        /// <param name="scope">Scope.</param>
        /// <param name="typeName">Type name.</param>
        void AddClassTypeIntoDict(IClassificationTypeRegistryService registryService, string scope, string typeName = "")
        {
            // An empty typeName means the scope is itself the registered type name.
            if (string.IsNullOrEmpty(typeName))
            {
                AddClassType(scope, registryService.GetClassificationType(scope));
                return;
            }

            AddClassType(scope, registryService.GetClassificationType(typeName));
        }

        /// <summary>
        /// Adds the class type.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="type">Type.</param>
        void AddClassType(string key, IClassificationType type)
        {
            // Registering a key again overwrites it, so the later registration wins.
            if (classTypeDict.ContainsKey(key))
            {
                classTypeDict[key] = type;
            }
            else
            {
                classTypeDict.Add(key, type);
            }
        }

        /// <summary>
        /// Gets the class type.
        /// </summary>
        /// <returns>The class type.</returns>
        /// <param name="scope">Scope.</param>
        IClassificationType GetClassType(string scope)
        {
            // Any unknown scope falls back to the "ShaderlabText" type, which the constructor
            // always registers.
            if (classTypeDict.ContainsKey(scope))
            {
                return classTypeDict[scope];
            }

            return classTypeDict["ShaderlabText"];
        }

        /// <summary>
        /// An event that occurs when the classification of a span of text has changed.
        /// </summary>
        /// <remarks>
        /// This event gets raised if a non-text change would affect the classification in some way,
        /// for example typing /* would cause the classification to change in C# without directly
        /// affecting the span.
        /// </remarks>
        public event EventHandler<ClassificationChangedEventArgs> ClassificationChanged
        {
			// Handlers are discarded, so this classifier never raises the event.
			add { }
			remove { }
        }

        /// <summary>
		/// Gets the block comment spans if needs.
		/// </summary>
        void GetBlockCommentSpansIfNeeds(ITextSnapshot currentSnapshot)
        {
            // The regex runs over the whole snapshot text. Every span requested for the same
            // snapshot reuses one result, and the match offsets are already snapshot positions.
            if (lastSnapshot != currentSnapshot)
            {
                blockCommentSpans.Clear();

                string src = currentSnapshot.GetText();
                
                MatchCollection matches = ShaderlabService.BlockCommentRegex.Matches(src);

                IClassificationType classType;

                classType = GetClassType("ShaderlabComment");        

                foreach (Match m in matches)
                {
                    var span = new Span(m.Index, m.Length);
                    blockCommentSpans.Add(new ClassificationSpan(new SnapshotSpan(currentSnapshot, span), classType));
                }
            }
        }

        /// <summary>
		/// Highlightings the breaking line functions if needs.
		/// </summary>
		/// <param name="currentSnapshot">Current snapshot.</param>
        void HighlightingBreakingLineFunctionsIfNeeds(ITextSnapshot currentSnapshot)
        {
            if (lastSnapshot != currentSnapshot)
            {
                IClassificationType classType = GetClassType("ShaderlabFunction");

                BreakingLineFucntionsSpans.Clear();

                string text = currentSnapshot.GetText();

                var matches = ShaderlabService.BreakingLineFunctionsRegex.Matches(text);

                foreach (Match match in matches)
                {
                    // Group 1 holds the name. "if" and "for" are skipped so control keywords are
                    // not coloured as functions.
                    var group = match.Groups[1];
                    if (group.Value == "if" || group.Value == "for")
                    {
                        continue;
                    }
                                             
                    var classifySpan = new SnapshotSpan(currentSnapshot, new Span(group.Index, group.Length));
                    BreakingLineFucntionsSpans.Add(new ClassificationSpan(classifySpan, classType));
                }
            }
        }

        /// <summary>
        /// Gets all the <see cref="ClassificationSpan"/> objects that intersect with the given range of text.
        /// </summary>
        /// <remarks>
        /// This method parses the given SnapshotSpan and returns a ClassificationSpan for each token,
        /// together with the block comment and function spans of the snapshot.
        /// </remarks>
        /// <param name="span">The span currently being classified</param>
        /// <returns>A list of ClassificationSpans that represent spans identified to be of this classification</returns>
        public IList<ClassificationSpan> GetClassificationSpans(SnapshotSpan span)
        {          
            GetBlockCommentSpansIfNeeds(span.Snapshot);

            // If any block comment touches the requested span, only the comment spans are returned
            // and token parsing is skipped for that whole span. Text on those lines outside the
            // comment then gets no token colour.
            var isAnyConflictBlockCommentSpan = blockCommentSpans.Any(item => item.Span.IntersectsWith(span));
			if (isAnyConflictBlockCommentSpan)
            {
                // The function cache is rebuilt too before the snapshot is marked current.
                HighlightingBreakingLineFunctionsIfNeeds(span.Snapshot);
                lastSnapshot = span.Snapshot;
                return blockCommentSpans;
            }

            IClassificationType tempClassType;

            List<ClassificationSpan> resultSpans = new List<ClassificationSpan>();

            // All block comment spans of the snapshot are added, not only the ones that intersect
            // the span.
            resultSpans.AddRange(blockCommentSpans);
            string src = span.GetText();
            
            // The parser sees only the span's text, so each item.offset is relative to span.Start.
            foreach (var item in parser.Parse(src))
            {
                tempClassType = GetClassType(item.scope);

                // GetClassType never returns a missing key. This can be null only if the registry
                // gave null for the type.
                if (tempClassType != null)
                {
                    // For example, a span starting at 100 with a token at offset 4 and text "half"
                    // gives Span(104, 4).
                    var classifySpan = new SnapshotSpan(span.Snapshot, new Span(span.Start + item.offset, item.text.Length));
                    
                    var classSpan = new ClassificationSpan(classifySpan, tempClassType);
                    resultSpans.Add(classSpan);
                }
            }

            // This must run before lastSnapshot is updated below, or a new snapshot would look
            // already cached and stale function spans would be returned.
            HighlightingBreakingLineFunctionsIfNeeds(span.Snapshot);

            resultSpans.AddRange(BreakingLineFucntionsSpans);

            lastSnapshot = span.Snapshot;
            return resultSpans;
        }
    }

    #endregion //Shaderlab Classifier

    #region Classifier Type Definition - Text

    /// <summary>
    /// Text type. The text type is just a hint to Visual Studio that the text is "Text" - as 
    /// opposed to code, comments, etc.
    /// </summary>
    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "ShaderlabText")]
    [Name("ShaderlabText")]
    [UserVisible(true)] 
    [Order(Before = Priority.Default)] 
    internal sealed class ShaderlabTextFormat : ClassificationFormatDefinition
    {

        /// <summary>
        /// UserVisible lists this format in the editor's font and colour settings under
        /// DisplayName.
        /// </summary>
        public ShaderlabTextFormat()
        {
            this.DisplayName = "ShaderlabText";
        }
    }
    #endregion

	#region Classifier Type Definition - Strings

	/// <summary>
	/// Types for strings
	/// </summary>
	[Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "ShaderlabString")]
    [Name("ShaderlabString")]
    [UserVisible(true)] 
    [Order(Before = Priority.Default)] 
    internal sealed class ShaderlabStrings : ClassificationFormatDefinition
    {
		/// <summary>
		/// Initializes a new instance of the <see cref="ShaderlabStrings"/> class.
		/// </summary>
        public ShaderlabStrings()
        {
            this.DisplayName = "ShaderlabString"; 
            this.ForegroundColor =  System.Windows.Media.Colors.DarkRed;
        }
    }
    #endregion

	#region Classifier Type Definition - Function

	/// <summary>
	/// Types for functions
	/// </summary>
	[Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "ShaderlabFunction")]
    [Name("ShaderlabFunction")]
    [UserVisible(true)] 
    [Order(Before = Priority.Default)] 
    internal sealed class ShaderlabFunctionFormat : ClassificationFormatDefinition
    {
		/// <summary>
		/// Initializes a new instance of the <see cref="ShaderlabFunctionFormat"/> class.
		/// </summary>
        public ShaderlabFunctionFormat()
        {
            this.DisplayName = "ShaderlabFunction"; 
            this.ForegroundColor = System.Windows.Media.Colors.DarkMagenta;
        }
    }
    #endregion

	#region Classifier Type Definition - Comment

	/// <summary>
	/// Types for Comments
	/// </summary>
	[Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "ShaderlabComment")]
    [Name("ShaderlabComment")]
    [UserVisible(true)] 
    [Order(Before = Priority.Default)] 
    internal sealed class ShaderlabComment : ClassificationFormatDefinition
    {
		/// <summary>
		/// Initializes a new instance of the <see cref="ShaderlabComment"/> class.
		/// </summary>
        public ShaderlabComment()
        {
            this.DisplayName = "ShaderlabComment"; 
            this.ForegroundColor = System.Windows.Media.Colors.ForestGreen;
        }
    }
    #endregion

	#region Classifier Type Definition - Keyword

	/// <summary>
	/// Types for keywords
	/// </summary>
	[Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "ShaderlabKeyword")]
    [Name("ShaderlabKeyword")]
    [UserVisible(true)] 
    [Order(Before = Priority.Default)] 
    internal sealed class ShaderlabKeyword : ClassificationFormatDefinition
    {
		/// <summary>
		/// Initializes a new instance of the <see cref="ShaderlabKeyword"/> class.
		/// </summary>
        public ShaderlabKeyword()
        {
            this.DisplayName = "ShaderlabKeyword"; 
			this.ForegroundColor = System.Windows.Media.Colors.Blue;
        }
    }
    #endregion

    #region Classifier Type Definition - Pragma

	/// <summary>
	/// Types for pragmas
	/// </summary>
	[Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "ShaderlabPragma")]
    [Name("ShaderlabPragma")]
    [UserVisible(true)] 
    [Order(Before = Priority.Default)] 
    internal sealed class ShaderlabUnityKeywordsPara : ClassificationFormatDefinition
    {
		/// <summary>
		/// Initializes a new instance of the <see cref="ShaderlabUnityKeywordsPara"/> class.
		/// </summary>
        public ShaderlabUnityKeywordsPara()
        {
            this.DisplayName = "ShaderlabPragma"; 
            this.ForegroundColor = System.Windows.Media.Colors.DarkMagenta;
        }
    }
    #endregion

	#region Classifier Type Definition - Type

	/// <summary>
	/// Types for types
	/// </summary>
	[Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "ShaderlabType")]
    [Name("ShaderlabType")]
    [UserVisible(true)] 
    [Order(Before = Priority.Default)] 
    internal sealed class ShaderlabType : ClassificationFormatDefinition
    {
		/// <summary>
		/// Initializes a new instance of the <see cref="ShaderlabType"/> class.
		/// </summary>
        public ShaderlabType()
        {
            this.DisplayName = "ShaderlabType"; 
            this.ForegroundColor = System.Windows.Media.Colors.DarkCyan;
        }
    }
    #endregion

    #region Classifier Type Definition - Number

    /// <summary>
	/// number types
	/// </summary>
	[Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "ShaderlabNumber")]
    [Name("ShaderlabNumber")]
    [UserVisible(true)] //this should be visible to the end user
    [Order(Before = Priority.Default)] //set the priority to be before the default classifiers
    internal sealed class ShaderlabNumber : ClassificationFormatDefinition
    {
		/// <summary>
		/// Initializes a new instance of the <see cref="ShaderlabNumber"/> class.
		/// </summary>
        public ShaderlabNumber()
        {
            // No ForegroundColor is set, so numbers keep the default text colour unless the user
            // picks one.
            this.DisplayName = "ShaderlabNumber"; //human readable version of the name
        }
    }
    #endregion
}

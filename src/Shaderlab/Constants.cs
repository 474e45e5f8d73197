/*
 * Shared string constants: a version string, external link targets, command and handler names,
 * recognized shader file extensions, the editor content type name and a settings collection name.
 * The Shaderlab content type string is what editor components match against, such as the tagger
 * provider's ContentType attribute and CommentsHelper's buffer mapping. The package's
 * language-extension attributes write their extensions as literals, so editing an extension here
 * does not change which files Visual Studio associates with the package.
 */
namespace ShaderlabVSPro.Shaderlab
{
    /// <summary>
    /// Provides all constants
    /// </summary>
    public class Constants
    {
        // Version
        public const string VERSION = "1.4.0";

        public const string ASSETSTORE = "https://assetstore.unity.com/packages/slug/186176?aid=YOUR_AFFILIATE_ID";

        public const string MBD = "https://mianbaoduo.com/o/bread/PLACEHOLDER";
        public const string UpdateURL = "https://www.zalsafen.com/uas/v.json";

        // Command
        public const string ShaderlabBracesMarker = "ShaderlabBraceMarker";
        /// <summary>
        /// Command identifiers are plain strings, so a handler and whatever looks it up must use
        /// the same exact spelling.
        /// </summary>
        public const string ShaderlabCommentSelection = "ShaderlabCommentSelectionHandler";
        public const string ShaderlabUnCommentSelection = "ShaderlabUnCommentSelectionHandler";
        public const string ShaderlabToggleLineComment = "ShaderlabToggleLineComment";
        public const string ShaderlabFormatDocument = "ShaderlabFormatDocumentHandler";
        public const string ShaderlabFormatSelection = "ShaderlabFormatSelectionHandler";
        public const string ShaderlabFormatOnSave = "ShaderlabFormatOnSave";

        public const string ShaderlabGoToDefinition = "ShaderlabGoToDefinitionHandler";

        public const string ShaderlabSelectionHighlight = "ShaderlabSelectionHighlight";


        public const string ShaderlabUnDo = "ShaderlabUndo";

        public const string ShaderlabToggleCompletionMode = "ToggleCompletionModeCommand";
        public const string ToggleCompletionModeProperty = "ToggleCompletionMode";
        public const string ShowCompletionListMembers = "ShowCompletionListMemebers";
        public const string CompleteWord = "CompleteWord";

        // File Extension
        public const string ShaderFileNameExt = ".shader";
        /// <summary>
        /// The package registers a language extension for every extension listed here except
        /// ".vfxshader".
        /// </summary>
        public const string VFXShaderFileNameExt = ".vfxshader";
        public const string ComputeShaderFileNameExt = ".compute";
        public const string CGIncludeFileExt = ".cginc";
        public const string GLSLIncludeFileExt = ".glslinc";
        public const string CGFile = ".cg";
        public const string HLSLFile = ".hlsl";
        public const string BetterShadersExt = ".surfshader";

        // ContentType
        public const string ContentType = "Shaderlab";
        /// <summary>
        /// Used together with ContentType when content types are declared; its value is the name of
        /// an existing base type.
        /// </summary>
        public const string BaseDefination = "code";

        /// <summary>
        /// Also registered as a language extension by the package, alongside the shader extensions.
        /// </summary>
        public const string STDFileExt = ".std";

        /// <summary>
        /// A name for stored settings, distinct from the ContentType and package names.
        /// </summary>
        public const string SettingsCollection = "ShaderlabVS";
    }
}

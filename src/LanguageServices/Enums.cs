/*
 * Declares three internal enumerations with no behavior of their own; each member's meaning comes
 * only from the code that reads it.
 */
using ShaderlabVSPro.Shaderlab;

namespace ShaderlabVSPro.LanguageServices
{
    internal enum ShaderlabKindType
    {
        Type,
        Property,
        Event,
        Field,
        KeyWords,
        Method,
        Literal,
        Values,
        Constants,
        Variables,
        Folder,
        File,
        Snippet,
        Macros
    }
    /// <summary>
    /// Members take the default values 0 through 7 in declaration order, so reordering or inserting
    /// one changes the numbers of those after it.
    /// </summary>
    internal enum CachingType
    {
        Types,
        TypeCompletion,
        MethodCompletion,
        Macro,
        VariableCompletion,
        TextDoucment,
        FileContent,
        DocumentCodeSymbol,
    }
    internal enum MacroAlignmentMode
    {
        IndentationAndWithHierachy,
        IndentationButWihtouHierachy,
        NoIndentationAndWithHierachy,
        NoIndentationButWithoutHierachy,
    }
}

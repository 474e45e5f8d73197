/*
 * Gathers the Shaderlab classification scope names as string constants, so each name is spelled in
 * one place; the class holds no state.
 */
namespace ShaderlabVSPro.LanguageServices
{
    internal class ScopeName
    {
        public const string Text = "ShaderlabText";
        /// <summary>
        /// The values are not always the member name with a Shaderlab prefix: KeyWord maps to
        /// Keyword, BracesMarker to BraceMarker and PropertyName to Property, so compare by value.
        /// </summary>
        public const string KeyWord = "ShaderlabKeyword";
        public const string Operator = "ShaderlabOperator";
        public const string String = "ShaderlabString";
        public const string Comment = "ShaderlabComment";
        public const string Number = "ShaderlabNumber";
        public const string NumberHex = "ShaderlabNumberHex";
        public const string Symbol = "ShaderlabSymbol";
        public const string Type = "ShaderlabType";
        public const string LineComment = "ShaderlabLineComment";
        public const string Function = "ShaderlabFunction";
        public const string Pragma = "ShaderlabPragma";
        public const string KeywordControl = "ShaderlabKeywordControl";
        public const string BracesMarker = "ShaderlabBraceMarker";
        public const string DataType = "ShaderlabDataType";
        public const string PropertyName = "ShaderlabProperty";
    }
}

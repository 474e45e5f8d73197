using System.Collections.Generic;

namespace ShaderlabVSPro.LanguageServices
{
    /// <summary>
    /// A language the tokenizer knows: the file extensions it covers, the plain words coloured as
    /// keywords, the operators and the rules that ProcessedLanguage joins into one regex.
    /// </summary>
    public class Language
    {
        public string Id { get; set; }

        public List<string> Extensions { get; set; }

        public List<string> Keywords { get; set; }

        /// <summary>
        /// Listed longest first, because the first operator that fits wins.
        /// </summary>
        public List<string> Operators { get; set; }

        public List<TokenizerRule> Rules { get; set; }
    }

    /// <summary>
    /// One rule of the combined regex. scopeName names its group and must be unique; Regex is the
    /// rule's own pattern. With Captures, the numbered groups of Regex get the listed scopes.
    /// </summary>
    public class TokenizerRule
    {
        public string scopeName { get; set; }

        public string Regex { get; set; }

        public Capture[] Captures { get; set; }
    }

    /// <summary>
    /// Gives the numbered group Index of a rule the scope Scope.
    /// </summary>
    public class Capture
    {
        public int Index { get; set; }

        public string Scope { get; set; }
    }
}

/*
 * Compiles a Language definition into what LanguageParser reads. That is one combined regex whose
 * named branches are the rules, then a catch-all word group, then an operator group. It also
 * builds a keyword set, a map from each group name to its capture table (null for the word and
 * operator groups), and a separate regex for each rule that the parser uses to split that rule's
 * matches. Everything is built once, in the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ShaderlabVSPro.LanguageServices
{
    public class ProcessedLanguage
    {
        #region Fields

        private Language language;

        #endregion

        #region Properties

        // combined regex
        public Regex Regex { get; set; }

        public HashSet<string> Keywords { get; set; }

        public Dictionary<string, Capture[]> ScopeMaps { get; set; }

        public Dictionary<string, Regex> ScopeRegexes { get; set; }

        #endregion

        #region Constructor

        public ProcessedLanguage(Language language)
        {
            this.language = language;
            // to fast compare, we put it into an hashset
            Keywords = new HashSet<string>();

            ScopeMaps = new Dictionary<string, Capture[]>();
            ScopeRegexes = new Dictionary<string, Regex>();

            var regex = new StringBuilder();
            regex.AppendLine("(?x)");
            // Order matters: alternation tries the branches left to right, so a rule wins over a
            // bare word or operator at the same position. The first branch written has no leading
            // "|".
            BuildRules(regex, language);
            BuildKeywords(regex, language);
            BuildOperators(regex, language);

            // The (?x) at the start ignores whitespace, so the line breaks AppendLine puts between
            // branches are not matched; spaces inside rule patterns are ignored too unless
            // escaped. ECMAScript limits \w to ASCII letters, digits and underscore.
            Regex = new Regex(regex.ToString(), RegexOptions.ECMAScript | RegexOptions.CultureInvariant);
        }

        #endregion

        #region Method

        private void BuildKeywords(StringBuilder regex, Language language)
        {
            var scopeName = "ShaderlabText";
            // Without rules this is the first branch, which takes no leading "|".
            var builder = string.Format(@"{1}(?<{0}>\w+)", scopeName, ScopeMaps.Count == 0 ? string.Empty : "|");

            // A null capture table tells the parser to emit the group whole; for this group the
            // parser then decides between keyword and text.
            ScopeMaps.Add(scopeName, null);
            regex.AppendLine(builder);

            foreach (var keyword in language.Keywords)
            {
                // The set uses the default comparer, so the parser's keyword test is exact and
                // case-sensitive, and duplicate keywords collapse.
                this.Keywords.Add(keyword);
            }
        }

        private void BuildOperators(StringBuilder regex, Language language)
        {
            var scopeName = "ShaderlabOperator";
            // Operators are escaped so that characters like '+' and '*' match literally.
            // Alternation takes the first listed operator that fits: with "+" listed before "++",
            // the text "++" becomes two "+" tokens.
            var builder = string.Format(@"|(?<{1}>{0})",
                string.Join("|", language.Operators.Select(op => Regex.Escape(op))), scopeName);

            ScopeMaps.Add(scopeName, null);
            regex.AppendLine(builder);
        }

        private void BuildRules(StringBuilder regex, Language language)
        {
            if (language.Rules == null)
            {
                return;
            }

            bool first = true;
            foreach (TokenizerRule rule in language.Rules)
            {
                if (first)
                {
                    // The rule's pattern goes in as it is, so its own groups are numbered within
                    // the combined regex. This is why the parser re-runs ScopeRegexes to get the
                    // rule's own group numbers.
                    regex.AppendLine(@"(?<" + Regex.Escape(rule.scopeName) + ">" + rule.Regex + ")");
                    first = false;
                }
                else
                {
                    regex.AppendLine(@"|(?<" + Regex.Escape(rule.scopeName) + ">" + rule.Regex + ")");
                }

                // A second rule with the same scope name makes Dictionary.Add throw an
                // ArgumentException.
                ScopeMaps.Add(rule.scopeName, rule.Captures);
                ScopeRegexes.Add(rule.scopeName, new Regex(rule.Regex, RegexOptions.Compiled | RegexOptions.ECMAScript));
            }
        }

        #endregion
    }

    /// <summary>
    /// One piece of parsed text: its scope name, its start offset in the parsed string and the text
    /// itself. Because Token is a class, when the parser changes the text of the last token, the
    /// object already in the list changes.
    /// </summary>
    [System.Serializable]
    public class Token
    {

        public string scope;

        public int offset;

        public string text;
    }
}

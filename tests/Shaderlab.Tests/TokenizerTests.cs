/*
 * Checks the scopes the language parser gives tokens, first with the shader language from
 * LanguageReposity, then with hand-built Language definitions. ScopeOf parses a snippet and
 * returns the scope of the first token whose text equals the given string. The hand-built cases
 * cover a capture rule with an unmatched optional group and a language without rules.
 */
using System.Collections.Generic;
using System.Linq;
using ShaderlabVSPro.LanguageServices;
using Xunit;

namespace Shaderlab.Tests
{
    public class TokenizerTests
    {
        private static LanguageParser Parser => LanguageReposity.Instance.GetParser(ShaderlabVSDefinition.ShaderlabVS.Id);

        private static string ScopeOf(string code, string text)
        {
            // First throws when no token has exactly that text, so a wrong token split fails the
            // test instead of passing quietly.
            return Parser.Parse(code).First(t => t.text == text).scope;
        }

        [Fact]
        public void ShaderIsTokenizedIntoItsScopes()
        {
            const string code = "Shader \"Demo\" {\n" +
                                "    #pragma vertex vert // entry\n" +
                                "    float d = dot(a, b) * 2.5;\n" +
                                "}";

            Assert.Equal(ScopeName.KeyWord, ScopeOf(code, "Shader"));
            Assert.Equal(ScopeName.String, ScopeOf(code, "\"Demo\""));
            Assert.Equal(ScopeName.Pragma, ScopeOf(code, "#pragma"));
            Assert.Equal(ScopeName.LineComment, ScopeOf(code, "// entry"));
            Assert.Equal(ScopeName.DataType, ScopeOf(code, "float"));
            Assert.Equal(ScopeName.Function, ScopeOf(code, "dot"));
            Assert.Equal(ScopeName.Number, ScopeOf(code, "2.5"));
        }

        [Fact]
        public void EdgesOfCommentsStringsNumbersAndKeywords()
        {
            // The block comment across a line break comes back as one token, and the escaped
            // quotes stay inside one string token.
            Assert.Equal(ScopeName.Comment, ScopeOf("a /* one\ntwo */ b", "/* one\ntwo */"));
            Assert.Equal(ScopeName.String, ScopeOf("s = \"say \\\"hi\\\"\";", "\"say \\\"hi\\\"\""));

            // Single requires exactly one token with each text, so '1.5' must not be split around
            // its '.'.
            var tokens = Parser.Parse("x=1.5+y;");
            Assert.Equal(ScopeName.Number, tokens.Single(t => t.text == "1.5").scope);
            Assert.Equal(ScopeName.Operator, tokens.Single(t => t.text == "+").scope);

            Assert.Equal(ScopeName.KeywordControl, ScopeOf("if (a) return;", "if"));
            // '_Color' at the start of a property declaration takes the property-name scope.
            Assert.Equal(ScopeName.PropertyName, ScopeOf("_Color (\"Tint\", Color) = (1,1,1,1)", "_Color"));
        }

        [Fact]
        public void AStructRuleSplitsItsCaptures()
        {
            var tokens = Parser.Parse("struct v2f {");

            Assert.Equal(ScopeName.KeyWord, tokens.Single(t => t.text == "struct").scope);
            Assert.Equal(ScopeName.Type, tokens.Single(t => t.text == "v2f").scope);
        }

        [Fact]
        public void OptionalGroupsAndLanguagesWithoutRules()
        {
            // Group 2, '(b)?', has no capture entry and does not match in "ac;", so only groups 1
            // and 3 are scoped.
            var optional = new TokenizerRule
            {
                scopeName = "Pair",
                Regex = "(a)(b)?(c)",
                Captures = new[] { new Capture { Index = 1, Scope = "A" }, new Capture { Index = 3, Scope = "C" } }
            };
            var withRule = new LanguageParser(new ProcessedLanguage(new Language { Keywords = new List<string>(), Operators = new List<string> { ";" }, Rules = new List<TokenizerRule> { optional } }));
            var tokens = withRule.Parse("ac;");

            // Joining the token texts must rebuild the input. Empty tokens are left out before
            // offsets are compared: 0 for 'a', 1 for 'c', 2 for ';'.
            Assert.Equal("ac;", string.Concat(tokens.Select(t => t.text)));
            Assert.Equal(new[] { 0, 1, 2 }, tokens.Where(t => t.text.Length > 0).Select(t => t.offset));

            var noRules = new LanguageParser(new ProcessedLanguage(new Language { Keywords = new List<string> { "x" }, Operators = new List<string> { ";" } }));

            // Without a Rules list, 'x' still gets the keyword scope, written here as the literal
            // "ShaderlabKeyword", and ';' gets the operator scope.
            Assert.Equal(new[] { "ShaderlabKeyword", ScopeName.Operator }, noRules.Parse("x;").Select(t => t.scope));
        }
    }
}

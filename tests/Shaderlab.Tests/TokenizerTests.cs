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
    }
}

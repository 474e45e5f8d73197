using ShaderlabVSPro.LanguageServices;
using Xunit;

namespace Shaderlab.Tests
{
    public class FormatterTests
    {
        [Fact]
        public void FormatDocumentReindentsAShader()
        {
            const string code = "Shader \"Demo\"\n{\nSubShader\n{\nPass\n{\n}\n}\n}\n";

            string formatted = new ShaderlabFormatter(code, "    ", 4, true).FormatDocument();

            Assert.Equal("Shader \"Demo\"\r\n{\r\n    SubShader\r\n    {\r\n        Pass { }\r\n    }\r\n}", formatted);
        }
    }
}

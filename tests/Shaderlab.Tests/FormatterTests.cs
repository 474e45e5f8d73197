/*
 * Tests for ShaderlabFormatter that pass raw shader text through Format and compare the whole
 * result. Format builds a formatter with tab width 4 and the given tab string, spacing, brace
 * placement and macro-alignment mode, then strips '\r'. The cases cover reindenting, brace
 * placement, the four macro alignment modes, macro continuation lines, tabs, and property and tag
 * spacing.
 */
using System;
using System.Threading.Tasks;
using ShaderlabVSPro.LanguageServices;
using Xunit;

namespace Shaderlab.Tests
{
    public class FormatterTests
    {
        private static string Format(string code, string tab = "    ", bool insertSpaces = true, bool braceOnNewLine = true,
            MacroAlignmentMode mode = MacroAlignmentMode.IndentationAndWithHierachy)
        {
            // Removing '\r' lets every expected string be written with plain '\n' line ends.
            return new ShaderlabFormatter(code, tab, 4, insertSpaces, braceOnNewLine, mode).FormatDocument().Replace("\r", "");
        }

        [Fact]
        public void FormatDocumentReindentsAShader()
        {
            // The empty Pass block collapses to 'Pass { }', and the input's final newline is
            // dropped.
            Assert.Equal("Shader \"Demo\"\n{\n    SubShader\n    {\n        Pass { }\n    }\n}",
                Format("Shader \"Demo\"\n{\nSubShader\n{\nPass\n{\n}\n}\n}\n"));
        }

        [Fact]
        public void BracesGoOnANewLineOrStayOnTheLine()
        {
            const string code = "Pass\n{\nif(a){\nb=1;\n}\nelse\n{\nc=2;\n}\n}\n";

            Assert.Equal("Pass\n{\n    if (a)\n    {\n        b = 1;\n    }\n    else\n    {\n        c = 2;\n    }\n}", Format(code));
            // With braceOnNewLine false, each '{' joins its header line after a space, and 'else'
            // joins the if's closing brace as '} else {'.
            Assert.Equal("Pass {\n    if (a) {\n        b = 1;\n    } else {\n        c = 2;\n    }\n}", Format(code, braceOnNewLine: false));
        }

        [Theory]
        [InlineData(MacroAlignmentMode.IndentationAndWithHierachy,
            "    #if A\n        float a;\n        #if B\n            float b;\n        #endif\n    #else\n        float c;\n    #endif\n    void f()\n    {\n        #ifdef X\n            x = 1;\n        #endif\n    }\n")]
        [InlineData(MacroAlignmentMode.IndentationButWihtouHierachy,
            "#if A\n    float a;\n#if B\n    float b;\n#endif\n#else\n    float c;\n#endif\n    void f()\n    {\n    #ifdef X\n        x = 1;\n    #endif\n    }\n")]
        [InlineData(MacroAlignmentMode.NoIndentationAndWithHierachy,
            "#if A\n    float a;\n    #if B\n    float b;\n    #endif\n#else\n    float c;\n#endif\n    void f()\n    {\n#ifdef X\n        x = 1;\n#endif\n    }\n")]
        [InlineData(MacroAlignmentMode.NoIndentationButWithoutHierachy,
            "#if A\n    float a;\n#if B\n    float b;\n#endif\n#else\n    float c;\n#endif\n    void f()\n    {\n#ifdef X\n        x = 1;\n#endif\n    }\n")]
        public void MacrosAreAlignedByTheChosenMode(object mode, string directives)
        {
            // The input nests #if B inside #if A and puts #ifdef inside a function body. In
            // IndentationAndWithHierachy, for example, 'float b;' comes out at 12 spaces. In the
            // NoIndentation modes, '#ifdef X' inside f starts at column 0.
            const string code = "Pass\n{\nCGPROGRAM\n#if A\nfloat a;\n#if B\nfloat b;\n#endif\n#else\nfloat c;\n#endif\nvoid f(){\n#ifdef X\nx=1;\n#endif\n}\nENDCG\n}\n";

            Assert.Equal("Pass\n{\n    CGPROGRAM\n" + directives + "    ENDCG\n}", Format(code, mode: (MacroAlignmentMode)mode));
        }

        [Fact]
        public void MacroContinuationLinesKeepAllTheirCode()
        {
            // One line indented with tabs, one indented a column short of the level's 8.
            const string code = "Pass\n{\nSubShader\n{\n#define M(a) \\\n\t\t\t\tfoo(a); \\\n       bar(a)\n}\n}\n";

            // The #define line takes the level's 8 spaces. The four-tab line comes out as 16
            // spaces and the 7-space line as 11, and all text after each backslash is kept.
            Assert.Equal("Pass\n{\n    SubShader\n    {\n        #define M(a) \\\n                foo(a); \\\n           bar(a)\n    }\n}", Format(code));
        }

        [Fact]
        public void ACaseWithoutAColonIsFormattedAtOnce()
        {
            // Formatting runs on a task with a 10-second wait, so a formatter that never finishes
            // on this input fails the test instead of hanging the run.
            var format = Task.Run(() => Format("// case " + new string('a', 40) + "\n"));

            Assert.True(format.Wait(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void TabsAreKeptWhenSpacesAreNotInserted()
        {
            // With a tab string and insertSpaces false, the two-space indent becomes one tab for
            // the level.
            Assert.Equal("Pass\n{\n\tCull Off\n}", Format("Pass\n{\n  Cull Off\n}\n", "\t", false));
        }

        [Fact]
        public void PropertiesAndTagsAreSpacedOnTheirLines()
        {
            const string code = "Properties\n{\n_MainTex(\"Albedo\",2D)=\"white\"{}\n_Glossiness(\"Smoothness\",Range(0,1))=0.5\n}\n" +
                                "SubShader\n{\nTags{\"Queue\"=\"Geometry\" \"RenderType\"=\"Opaque\"}\n}\n";

            // Spaces go before a property's '(', after commas, around '=' and inside '{ }', while
            // 'Range(0, 1)' keeps its '(' attached.
            Assert.Equal("Properties\n{\n    _MainTex (\"Albedo\", 2D) = \"white\" { }\n    _Glossiness (\"Smoothness\", Range(0, 1)) = 0.5\n}\n" +
                         "SubShader\n{\n    Tags { \"Queue\" = \"Geometry\" \"RenderType\" = \"Opaque\" }\n}", Format(code));
        }
    }
}

/*
 * Edge-case tests that open an EditorHost on in-memory text and check folding, brace matching,
 * empty input and definition lookups that find nothing. FoldedLines turns outline tags into
 * zero-based start and end line pairs, so each expected region can be written as a tuple.
 */
using System.IO;
using System.Linq;
using ShaderlabHost;
using Xunit;

namespace Shaderlab.Tests
{
    public class EditorEdgeTests
    {
        private static EditorHost Open(string text, string name = "edge.shader") => new EditorHost(Path.Combine(Path.GetTempPath(), "edges", name), text);

        private static (int, int)[] FoldedLines(EditorHost host)
        {
            return host.Outline().Select(t => (t.Span.Start.GetContainingLine().LineNumber, t.Span.End.GetContainingLine().LineNumber)).ToArray();
        }

        [Fact]
        public void PreprocessorBranchesAndBlockPairsFold()
        {
            var host = Open("#if A\nfloat a;\n#else\nfloat b;\n#endif\nBEGIN_SUBSHADERS\n\"x.surfshader\"\nEND_SUBSHADERS\n");

            // A branch folds up to the line before the next branch or #endif.
            Assert.Equal(new[] { (0, 1), (2, 3), (5, 7) }, FoldedLines(host));
        }

        [Fact]
        public void ABraceInsideABlockCommentIsNotMatched()
        {
            var host = Open("{ /* } */ }");

            Assert.Equal(new[] { 0, 10 }, host.Braces(0).Select(s => s.Start.Position));
            Assert.Empty(host.Braces(6));
        }

        [Fact]
        public void AnEmptyDocumentGivesNothing()
        {
            var host = Open(string.Empty);

            Assert.Empty(host.Classify());
            Assert.Empty(host.Outline());
            Assert.Empty(host.Symbols(string.Empty));
            Assert.Equal(string.Empty, host.Format());
        }

        [Fact]
        public void DefinitionLookupsThatFindNothing()
        {
            var host = Open("#include \"missing.cginc\"\nfloat a = unknownThing;\n");

            // Column 12 falls inside the quoted include name. When the lookup returns null, the
            // out value holds the failure text for a missing include, and the word under the caret
            // for an unknown identifier.
            Assert.Null(host.Definition(host.Position(0, 12), out string message));
            Assert.Equal("Included file is not exists", message);

            Assert.Null(host.Definition(host.Position(1, 14), out string word));
            Assert.Equal("unknownThing", word);
        }
    }
}

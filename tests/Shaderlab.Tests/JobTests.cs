/*
 * Runs each editor feature once against a fixed sample shader through an EditorHost and asserts on
 * what that feature's export returns. Open builds a host on a temp-folder path with the given
 * text. At turns a buffer line and a substring into an absolute position, so positions are written
 * by content rather than by column. Tests that edit the buffer do so through ITextBuffer edits, so
 * the feature sees a new snapshot. Parallel runs are switched off for the whole assembly.
 */
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.Commanding;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Editor.Commanding.Commands;
using Shaderlab.Stubs;
using ShaderlabHost;
using Xunit;

// The jobs share the extension's static caches and post work to the thread pool; run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Shaderlab.Tests
{
    /// <summary>
    /// One test per job that runs here, each through the export Visual Studio would call, composed
    /// as the example host composes it.
    /// </summary>
    public class JobTests
    {
        private const string Shader =
            "Shader \"Demo\"\n" +                                          // 0
            "{\n" +                                                         // 1
            "    SubShader\n" +                                             // 2
            "    {\n" +                                                     // 3
            "        Pass\n" +                                              // 4
            "        {\n" +                                                 // 5
            "            CGPROGRAM\n" +                                     // 6
            "            struct v2f\n" +                                    // 7
            "            {\n" +                                             // 8
            "                float4 pos : SV_POSITION;\n" +                 // 9
            "            };\n" +                                            // 10
            "            float4 frag (v2f i) : SV_Target\n" +               // 11
            "            {\n" +                                             // 12
            "                float d = dot(i.pos, i.pos);\n" +              // 13
            "                return d * _Time.y;\n" +                       // 14
            "            }\n" +                                             // 15
            "            ENDCG\n" +                                         // 16
            "        }\n" +                                                 // 17
            "    }\n" +                                                     // 18
            "}\n";                                                          // 19

        private static EditorHost Open(string text = Shader) => new EditorHost(Path.Combine(Path.GetTempPath(), "jobs", "demo.shader"), text);

        /// <summary>
        /// IndexOf takes the first match on the line. If the text is absent, -1 is passed on as the
        /// column.
        /// </summary>
        private static int At(EditorHost host, int line, string text) => host.Position(line, host.Buffer.CurrentSnapshot.GetLineFromLineNumber(line).GetText().IndexOf(text));

        [Fact]
        public void ColouringMarksAFunctionCall()
        {
            var host = Open();
            var spans = host.Classify();

            // Classification type names are compared as strings.
            Assert.Contains(spans, s => s.Span.GetText() == "dot" && s.ClassificationType.Classification == "ShaderlabFunction");
            Assert.Contains(spans, s => s.Span.GetText() == "Shader" && s.ClassificationType.Classification == "ShaderlabKeyword");

            // A name with its '(' on the next line, after an edit whose first classified line is a
            // block comment.
            var edited = Open("/* c */\nfloat4 frag\n(float a)\n{\n}\n");
            // The classifier comes straight from the exported provider, so the same instance is
            // queried both before and after the edit.
            var classifier = EditorHost.Export<IClassifierProvider>().GetClassifier(edited.Buffer);
            classifier.GetClassificationSpans(edited.Buffer.CurrentSnapshot.GetLineFromLineNumber(1).Extent);
            using (var edit = edited.Buffer.CreateEdit())
            {
                edit.Insert(0, "\n");
                edit.Apply();
            }
            var snapshot = edited.Buffer.CurrentSnapshot;
            classifier.GetClassificationSpans(snapshot.GetLineFromLineNumber(1).Extent);
            var function = classifier.GetClassificationSpans(snapshot.GetLineFromLineNumber(2).Extent).Single(s => s.ClassificationType.Classification == "ShaderlabFunction");

            // The span must belong to the post-edit snapshot, not the one classified before the
            // insert.
            Assert.Same(snapshot, function.Span.Snapshot);
            Assert.Equal("frag", function.Span.GetText());
        }

        [Fact]
        public void FoldingFoldsAPassBlock()
        {
            var host = Open();
            var lines = host.Outline().Select(t => (t.Span.Start.GetContainingLine().LineNumber, t.Span.End.GetContainingLine().LineNumber)).ToList();

            // The brace on its own line folds from the end of "Pass" to its closing brace.
            Assert.Contains((4, 17), lines);
            Assert.Contains((6, 16), lines);
        }

        [Fact]
        public void BraceMatchingMarksBothBraces()
        {
            var host = Open();
            var spans = host.Braces(At(host, 5, "{"));

            Assert.Equal(new[] { At(host, 5, "{"), At(host, 17, "}") }, spans.Select(s => s.Start.Position));
        }

        [Fact]
        public void SmartIndentIndentsAfterAnOpeningBrace()
        {
            var host = Open("Pass {\n\n}");

            Assert.Equal(4, host.Indent(1));
            Assert.Equal(0, host.Indent(2));
        }

        [Fact]
        public void FormatDocumentReindents()
        {
            var host = Open("Shader \"Demo\"\n{\nSubShader\n{\nPass\n{\n}\n}\n}\n");

            // Through the host, the result uses '\r\n' line ends and drops the trailing newline.
            Assert.Equal("Shader \"Demo\"\r\n{\r\n    SubShader\r\n    {\r\n        Pass { }\r\n    }\r\n}", host.Format());
        }

        [Fact]
        public void FormatSelectionReindentsOnlyTheSelectedLines()
        {
            var host = Open("Pass\n{\nfloat a=1;\nfloat b=2;\n}\n");
            string formatted = host.FormatSelection(host.Position(2, 0), host.Position(2, 5));

            Assert.Equal("Pass\n{\n    float a = 1;\nfloat b=2;\n}\n", formatted);
        }

        [Fact]
        public void FormatOnSaveLetsTheSaveGoOn()
        {
            var host = Open();
            // The handler is looked up by export name and cast to the save-command interface. A
            // false result means the command is not handled here, so the save goes on with the
            // text unchanged.
            var handler = (ICommandHandler<SaveCommandArgs>)EditorHost.Export<ICommandHandler>("ShaderlabFormatOnSave");

            // No options page here, so format on save is off.
            Assert.False(handler.ExecuteCommand(new SaveCommandArgs(host.View, host.Buffer), new CommandExecutionContext(new UIThreadOperationContext())));
            Assert.Equal(Shader, host.Text);
        }

        [Fact]
        public void CommentingAddsAndRemovesLineComments()
        {
            var host = Open("a;\n    b;\n");

            // '//' goes at column 0, before any indentation. ToggleComment adds markers to plain
            // lines and removes them from commented ones.
            Assert.Equal("//a;\n//    b;\n", host.Comment(0, 1));
            Assert.Equal("a;\n    b;\n", host.Uncomment(0, 1));
            Assert.Equal("//a;\n//    b;\n", host.ToggleComment(0, 1));
            Assert.Equal("a;\n    b;\n", host.ToggleComment(0, 1));
        }

        [Fact]
        public void UndoAfterFormatPutsTheCaretBack()
        {
            var host = Open("Pass\n{\nfloat a=1;\nfloat b=2;\n}\n");
            int caret = host.Position(3, 0);

            var (formatted, undone) = host.UndoAfterFormat(caret);

            Assert.Equal("Pass\n{\nfloat a=1;\nfloat b=2;\n}\n", host.Text);
            Assert.NotEqual(caret, formatted);
            Assert.Equal(3, host.Buffer.CurrentSnapshot.GetLineNumberFromPosition(undone));
        }

        [Fact]
        public void QuickInfoShowsABuiltInValuesDocumentation()
        {
            var host = Open();

            // The position is one character into '_Time', not at its first character.
            Assert.StartsWith("Time since level load", host.QuickInfo(At(host, 14, "_Time") + 1));
        }

        [Fact]
        public void SignatureHelpFollowsTheCurrentParameter()
        {
            // Signature help is triggered as '(' is typed, before it reaches the buffer.
            var host = Open("float4 c = lerp\n");
            // The caret is at offset 15, just past 'lerp', where the '(' is about to go.
            int caret = "float4 c = lerp".Length;
            var signature = host.Signatures(caret).Single();

            Assert.Equal("float4 lerp(float4 x, float4 y, float s)", signature.Content);
            using (var edit = host.Buffer.CreateEdit())
            {
                // Once '(a, ' is in the buffer, one comma lies before the end, so the same
                // signature object moves its current parameter to the second one.
                edit.Insert(caret, "(a, ");
                edit.Apply();
            }
            Assert.Equal("float4 y", signature.CurrentParameter.Name);

            // '(' typed at the very end of the buffer, and right before a ';'.
            Assert.Single(Open("float4 c = lerp").Signatures(caret));
            // Both buffers give one signature at offset 15: in one the buffer ends there, in the
            // other a ';' sits at that offset.
            Assert.Single(Open("float4 c = lerp;").Signatures(caret));
        }

        [Fact]
        public void DefinitionOfAStructPointsAtItsDeclaration()
        {
            var host = Open();
            var location = host.Definition(At(host, 11, "v2f") + 3, out string word);

            Assert.Equal("v2f", word);
            Assert.Equal(7, location.Span.iStartLine);

            // A member of a call's result, with a space before the call's '('.
            var call = Open("struct v2f\n{\n    float4 pos : SV_POSITION;\n};\nv2f vert (float4 v)\n{\n    v2f o;\n    return o;\n}\nfloat4 p = vert (1).pos;\n");

            Assert.Equal(2, call.Definition(At(call, 9, ".pos") + 4, out word).Span.iStartLine);
        }

        [Fact]
        public void DocumentSymbolsAreFoundByName()
        {
            var host = Open();

            // The query "FRA" matches 'frag' despite the case difference, and nothing else in the
            // shader matches it.
            Assert.Equal(new[] { "frag" }, host.Symbols("FRA").Select(s => s.Name));
        }
    }
}

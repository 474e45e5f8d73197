/*
 * These tests call the static producers of ShaderlabService on one shared sample source and check
 * what each one extracts. The producers cover methods (including a signature split over two lines
 * and a top-level static function), struct fields and members, globals of built-in, template and
 * struct types, property lines, macros, tag values with their quoting, and the bundled function
 * and value data. Type resolution before a dot is checked by appending a trailing dot to the
 * sample and passing its length as the position. DocumentPath is only handed to the producers that
 * take a path.
 */
using System.IO;
using System.Linq;
using ShaderlabVSPro.LanguageServices;
using Xunit;

namespace Shaderlab.Tests
{
    /// <summary>
    /// The producers the completion source calls; the source itself needs WPF.
    /// </summary>
    public class CompletionProducerTests
    {
        /// <summary>
        /// The sample holds a struct with two fields declared on one line, a member method and a
        /// static member. It also has an object-like and a function-like macro, a template-typed
        /// global, a struct-typed global, a function returning the struct, a split signature and a
        /// static function.
        /// </summary>
        private const string Code =
            "struct Light\n" +
            "{\n" +
            "    float3 color;\n" +
            "    float intensity, range;\n" +
            "    float3 Shade(float3 n) { return color; }\n" +
            "    static Light Make() { Light l; return l; }\n" +
            "};\n" +
            "#define SCALE 2\n" +
            "#define MUL(a, b) ((a) * (b))\n" +
            "Texture2D<float4> _Albedo;\n" +
            "float4 _Tint;\n" +
            "Light mainLight;\n" +
            "Light GetLight()\n" +
            "{\n" +
            "    return mainLight;\n" +
            "}\n" +
            "float4 frag(v2f i,\n" +
            "            float2 uv : TEXCOORD1) : SV_Target\n" +
            "{\n" +
            "    return mainLight.color.xyzz;\n" +
            "}\n" +
            "static float helper(float x)\n" +
            "{\n" +
            "    return x;\n" +
            "}\n";

        /// <summary>
        /// This path is only passed as an argument; no test here writes to it.
        /// </summary>
        private static readonly string DocumentPath = Path.Combine(Path.GetTempPath(), "producers", "demo.shader");

        [Fact]
        public void MethodsIncludeSplitSignaturesAndStaticOnes()
        {
            var methods = ShaderlabService.GetMethodsCompletions(Code);

            // The semantic-tagged parameter sits on its own line, so this passes only if the
            // description joins the split signature.
            Assert.Contains("float2 uv : TEXCOORD1", methods.Single(m => m.DisplayText == "frag").Description);
            Assert.StartsWith("static float helper(float x)", methods.Single(m => m.DisplayText == "helper").Description);
        }

        [Fact]
        public void StructsGiveTheirFieldsAndMethods()
        {
            var light = ShaderlabService.GetTypesAndItsChildren(Code).Single(t => t.Label == "Light");

            Assert.Equal(new[] { "color:float3", "intensity:float", "range:float" }, light.Fields.Select(f => f.Name + ":" + f.Type));
            // The names are sorted before comparing, so the order in which the producer lists
            // methods is not tested.
            Assert.Equal(new[] { "Make", "Shade" }, light.Methods.Select(m => m.DisplayText).OrderBy(n => n));
            Assert.Contains(ShaderlabService.GetTypesCompletions(Code, DocumentPath), t => t.DisplayText == "Light" && t.Type == ShaderlabKindType.Type);
        }

        [Fact]
        public void VariablesOfBuiltInAndStructTypes()
        {
            var variables = ShaderlabService.GetVariablesCompletions(Code, "Light");

            Assert.Contains(variables, v => v.DisplayText == "_Tint" && v.Description == "float4");
            Assert.Contains(variables, v => v.DisplayText == "_Albedo" && v.Description == "Texture2D<float4>");
            Assert.Contains(variables, v => v.DisplayText == "mainLight" && v.Description == "Light");
        }

        [Fact]
        public void PropertiesAndMacros()
        {
            var property = ShaderlabService.GetPropertiesCompletions("_MainTex (\"Albedo\", 2D) = \"white\" {}").Single();
            // The name before the parenthesis becomes the display text and the type, 2D, becomes
            // the description. The label and default value are not checked.
            Assert.Equal(("_MainTex", "2D"), (property.DisplayText, property.Description));

            var macros = ShaderlabService.GetMacrosCompletions(Code);
            Assert.Equal(ShaderlabKindType.Macros, macros.Single(m => m.DisplayText == "SCALE").Type);
            var mul = macros.Single(m => m.DisplayText == "MUL");
            // A macro with parameters is offered as a method whose description is its name plus
            // the parameter list. A bare macro keeps the Macros kind.
            Assert.Equal((ShaderlabKindType.Method, "MUL(a, b)"), (mul.Type, mul.Description));
        }

        [Fact]
        public void TagValuesAndDataEntries()
        {
            // After a typed quote only the closing quote is inserted; otherwise the value is quoted.
            Assert.Contains(ShaderlabService.GetTagsValueCompletionsFromKey("Queue", '"'), v => v.InsertText == "Transparent\"");
            Assert.Contains(ShaderlabService.GetTagsValueCompletionsFromKey("Queue", '='), v => v.InsertText == "\"Transparent\"");
            // An unknown tag key yields an empty result rather than an exception.
            Assert.Empty(ShaderlabService.GetTagsValueCompletionsFromKey("NoSuchTag", '"'));

            Assert.Contains(ShaderlabService.GetCGFunctionsFromData(), f => f.DisplayText == "dot" && f.Documentaion == "float dot(float3 a, float3 b)");
            Assert.Contains(ShaderlabService.GetValuesFromData(), v => v.DisplayText == "_Time");
        }

        [Fact]
        public void TypeAfterADotFollowsVariablesFieldsAndCallResults()
        {
            var types = ShaderlabService.GetAllTypesInDocument(Code, DocumentPath);

            // Each call appends a dot, so code.Length is the offset right after it. Here mainLight
            // gives Light, mainLight.color gives float3 through the struct's field, and GetLight()
            // reaches Light through the function's return type.
            Assert.Equal("Light", TypeBefore(Code + "mainLight.", types));
            Assert.Equal("float3", TypeBefore(Code + "mainLight.color.", types));
            Assert.Equal("float3", TypeBefore(Code + "GetLight().color.", types));
        }

        private static string TypeBefore(string code, System.Collections.Generic.List<TypeInformation> types)
        {
            return ShaderlabService.GetVariablesTypeName(code, DocumentPath, code.Length, types);
        }
    }
}

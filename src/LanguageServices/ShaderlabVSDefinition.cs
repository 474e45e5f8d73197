using System.Collections.Generic;

namespace ShaderlabVSPro.LanguageServices
{
    /// <summary>
    /// The Shaderlab language for the tokenizer, and the built-in Unity structs that type lookups
    /// read as if they were declared in every document.
    /// </summary>
    public static class ShaderlabVSDefinition
    {
        /// <summary>
        /// The rules are joined in "(?x)" ECMAScript mode, so a rule holds no literal space and no
        /// bare '#'. Order matters: control keywords come before the function rule, so "if (" is
        /// not a function, and data types come before it, so "float4(" is not one either.
        /// </summary>
        public static readonly Language ShaderlabVS = new Language()
        {
            Id = "Shaderlab",
            Extensions = new List<string>() { ".shader", ".compute", ".cginc", ".glslinc", ".cg", ".hlsl", ".surfshader", ".vfxshader", ".std" },
            Rules = new List<TokenizerRule>()
            {
                new TokenizerRule() { scopeName = ScopeName.Comment, Regex = @"/\*[\s\S]*?\*/" },
                new TokenizerRule() { scopeName = ScopeName.LineComment, Regex = @"//[^\r\n]*" },
                new TokenizerRule() { scopeName = ScopeName.String, Regex = @"""(?:[^""\\\r\n]|\\.)*""" },
                new TokenizerRule() { scopeName = ScopeName.Pragma, Regex = @"\#[\x20\t]*[a-zA-Z_]+" },
                new TokenizerRule()
                {
                    scopeName = ScopeName.Type,
                    Regex = @"\b(struct)[\x20\t]+([a-zA-Z_]\w*)",
                    Captures = new Capture[]
                    {
                        new Capture() { Index = 1, Scope = ScopeName.KeyWord },
                        new Capture() { Index = 2, Scope = ScopeName.Type },
                    }
                },
                new TokenizerRule() { scopeName = ScopeName.Number, Regex = @"(?:\b0[xX][0-9a-fA-F]+|\b\d+(?:\.\d*)?|\.\d+)(?:[eE][+-]?\d+)?[fFhHuUlL]?(?![a-zA-Z_\d])" },
                new TokenizerRule() { scopeName = ScopeName.KeywordControl, Regex = @"\b(?:if|else|for|while|do|switch|case|default|break|continue|return|discard)\b" },
                new TokenizerRule()
                {
                    scopeName = ScopeName.DataType,
                    Regex = @"\b(?:(?:float|half|fixed|int|uint|bool|double|min16float|min10float|min16int|min12int|min16uint)(?:[1-4](?:x[1-4])?)?|void|matrix|vector|string|sampler|sampler1D|sampler2D|sampler3D|samplerCUBE|sampler2D_float|SamplerState|SamplerComparisonState|Texture1D|Texture1DArray|Texture2D|Texture2DArray|Texture2DMS|Texture3D|TextureCube|TextureCubeArray|RWTexture1D|RWTexture2D|RWTexture2DArray|RWTexture3D|Buffer|RWBuffer|StructuredBuffer|RWStructuredBuffer|AppendStructuredBuffer|ConsumeStructuredBuffer|ByteAddressBuffer|RWByteAddressBuffer)\b"
                },
                // A name followed by ("...", as in _MainTex ("Albedo", 2D), is a property.
                new TokenizerRule() { scopeName = ScopeName.PropertyName, Regex = @"\b[a-zA-Z_]\w*(?=[\x20\t]*\([\x20\t]*"")" },
                new TokenizerRule() { scopeName = ScopeName.Function, Regex = @"\b[a-zA-Z_]\w*(?=[\x20\t]*\()" },
            },
            Keywords = new List<string>()
            {
                "Shader", "Properties", "SubShader", "Pass", "UsePass", "GrabPass", "Tags", "Name", "LOD", "Fallback", "FallBack",
                "CustomEditor", "Category", "Dependency", "CGPROGRAM", "ENDCG", "CGINCLUDE", "HLSLPROGRAM", "ENDHLSL", "HLSLINCLUDE",
                "GLSLPROGRAM", "ENDGLSL", "GLSLINCLUDE", "Cull", "ZWrite", "ZTest", "ZClip", "Blend", "BlendOp", "AlphaToMask",
                "ColorMask", "Offset", "Stencil", "Ref", "ReadMask", "WriteMask", "Comp", "Fail", "ZFail", "Lighting",
                "SeparateSpecular", "AlphaTest", "Fog", "Mode", "Bind", "Material", "SetTexture", "Combine", "On", "Off", "Back",
                "Front", "Range", "Float", "Int", "Integer", "Color", "Vector", "2D", "3D", "Cube", "Any", "CBUFFER_START", "CBUFFER_END",
                "struct", "cbuffer", "tbuffer", "uniform", "static", "const", "extern", "in", "out", "inout", "inline", "register",
                "packoffset", "typedef", "true", "false", "nointerpolation", "linear", "centroid", "noperspective", "sample",
                "groupshared", "precise", "row_major", "column_major", "snorm", "unorm",
            },
            Operators = new List<string>()
            {
                "<<=", ">>=", "==", "!=", "<=", ">=", "&&", "||", "++", "--", "+=", "-=", "*=", "/=", "%=", "&=", "|=", "^=",
                "<<", ">>", "::", "+", "-", "*", "/", "%", "=", "<", ">", "!", "&", "|", "^", "~", "?", ":", ".", ",", ";",
                "(", ")", "[", "]", "{", "}",
            },
        };

        /// <summary>
        /// Unity's built-in structs, written "struct Name" with one space, which quick info relies
        /// on to tell them from the document's own types.
        /// </summary>
        public static readonly string BuiltInTypes = @"
struct appdata_base
{
    float4 vertex : POSITION;
    float3 normal : NORMAL;
    float4 texcoord : TEXCOORD0;
};
struct appdata_tan
{
    float4 vertex : POSITION;
    float4 tangent : TANGENT;
    float3 normal : NORMAL;
    float4 texcoord : TEXCOORD0;
};
struct appdata_full
{
    float4 vertex : POSITION;
    float4 tangent : TANGENT;
    float3 normal : NORMAL;
    float4 texcoord : TEXCOORD0;
    float4 texcoord1 : TEXCOORD1;
    float4 texcoord2 : TEXCOORD2;
    float4 texcoord3 : TEXCOORD3;
    fixed4 color : COLOR;
};
struct appdata_img
{
    float4 vertex : POSITION;
    half2 texcoord : TEXCOORD0;
};
struct v2f_img
{
    float4 pos : SV_POSITION;
    half2 uv : TEXCOORD0;
};
struct SurfaceOutput
{
    fixed3 Albedo;
    fixed3 Normal;
    fixed3 Emission;
    half Specular;
    fixed Gloss;
    fixed Alpha;
};
struct SurfaceOutputStandard
{
    fixed3 Albedo;
    float3 Normal;
    half3 Emission;
    half Metallic;
    half Smoothness;
    half Occlusion;
    fixed Alpha;
};
struct SurfaceOutputStandardSpecular
{
    fixed3 Albedo;
    fixed3 Specular;
    float3 Normal;
    half3 Emission;
    half Smoothness;
    half Occlusion;
    fixed Alpha;
};
struct UnityLight
{
    half3 color;
    half3 dir;
    half ndotl;
};
struct UnityIndirect
{
    half3 diffuse;
    half3 specular;
};
struct UnityGI
{
    UnityLight light;
    UnityIndirect indirect;
};
";
    }
}

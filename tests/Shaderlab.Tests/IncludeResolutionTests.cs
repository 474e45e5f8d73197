/*
 * Builds a throwaway project and install in a GUID-named temporary root, then checks how
 * ShaderlabService and PathManager resolve #include names and complete 'Packages/' paths. The
 * constructor writes every fixture file, and Dispose deletes the root. xUnit makes a new instance
 * for each test, so each test gets its own root.
 */
using System;
using System.IO;
using System.Linq;
using ShaderlabVSPro.LanguageServices;
using Xunit;

namespace Shaderlab.Tests
{
    /// <summary>
    /// A small Unity project and install in a temporary folder. Include names are lower-cased by
    /// the code, as Windows' file system allows, so the fixture files are named in lower case.
    /// </summary>
    public class IncludeResolutionTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without dashes, so the folder name is a single plain
        /// token.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "shaderlab-" + Guid.NewGuid().ToString("N"));

        private string Project => Path.Combine(root, "Proj");

        private string Document => Path.Combine(Project, "Assets", "Shaders", "demo.shader");

        public IncludeResolutionTests()
        {
            string unityData = Path.Combine(root, "Unity", "Data");
            Write(Path.Combine(Project, "Assets", "Shaders", "common.cginc"), "#include \"UnityCG.cginc\"\nfloat common;");
            Write(Path.Combine(unityData, "CGIncludes", "unitycg.cginc"), "float4 unityValue;");
            // The install path goes inside a JSON string, so each backslash is doubled to survive
            // JSON escaping.
            Write(Path.Combine(Project, "Library", "EditorInstance.json"), "{ \"app_contents_path\": \"" + unityData.Replace("\\", "\\\\") + "\" }");
            // The cache folder carries an '@1.2.3' suffix, while the include names
            // 'Packages/com.demo.pkg/Shaders/Lib.hlsl' without it and in mixed case.
            Write(Path.Combine(Project, "Library", "PackageCache", "com.demo.pkg@1.2.3", "shaders", "lib.hlsl"), "float lib;");
            Write(Path.Combine(Project, "Packages", "manifest.json"), "{ \"dependencies\": { \"com.local.tools\": \"file:../LocalTools\" } }");
        }

        private static void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        [Fact]
        public void IncludesResolveNextToTheFileInTheExtensionTheUnityInstallAndThePackageCache()
        {
            const string code = "#include \"Common.cginc\"\n#include \"Packages/com.demo.pkg/Shaders/Lib.hlsl\"\n" +
                                "#include \"inc/sm5.std\"\n#include \"missing.cginc\"\n";

            // Includes are followed transitively, and names are sorted because their order is not
            // asserted. No fixture writes 'inc/sm5.std', so it comes from outside the temp root,
            // and 'missing.cginc' drops out.
            var files = ShaderlabService.GetIncludeFilesContent(code, Document, false).Select(f => Path.GetFileName(f.Path)).OrderBy(n => n);

            // unitycg.cginc comes through common.cginc, from the install that EditorInstance.json names.
            Assert.Equal(new[] { "common.cginc", "lib.hlsl", "sm5.std", "unitycg.cginc" }, files);
            // An include that resolves nowhere gives an empty string.
            Assert.Equal(string.Empty, PathManager.GetPath(Document, "missing.cginc"));
        }

        [Fact]
        public void PackagesIncludeCompletesInstalledAndLocalPackages()
        {
            // The caret context is the text of an unfinished include ending in 'Packages/'.
            var items = ShaderlabService.GetIncludeFileCompletions(Document, "#include \"Packages/\"");

            Assert.Contains(items, i => i.DisplayText == "com.demo.pkg" && i.Type == ShaderlabKindType.Folder);
            // 'com.local.tools' exists only as a 'file:' entry in manifest.json, so it is listed
            // from the manifest, not from the cache.
            Assert.Contains(items, i => i.DisplayText == "com.local.tools" && i.Type == ShaderlabKindType.Folder);
            Assert.Contains(items, i => i.DisplayText == "manifest.json" && i.Type == ShaderlabKindType.File);
        }
    }
}

/*
 * Resolves file paths named in shader source, such as include targets, against a Unity project
 * layout. It tries the including document's folder, the extension's own folder, the Unity editor
 * install, the project's Packages and Library/PackageCache folders, and local "file:" packages
 * from Packages/manifest.json. The project root comes from a known folder name in the path, or
 * else from walking up to a folder that has both assets and library subfolders. One static
 * concurrent dictionary caches three kinds of result, told apart by key: a bare lower-case folder
 * for roots, "u_" plus the folder for the editor path, and "s_" plus the full path for resolved
 * includes. GetPath, with its cache, and TranslatePath are the entry points, and both rest on the
 * same root search.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace ShaderlabVSPro.LanguageServices
{
    internal class PathManager
    {
        #region Fileds

        /// <summary>
        /// Entries are only added or overwritten here, never removed. Empty roots and editor paths
        /// are cached too, so a failed lookup for the same folder is not repeated.
        /// </summary>
        private static ConcurrentDictionary<string, string> PathMap = new ConcurrentDictionary<string, string>();

        private static readonly Regex CleanFolderRegexPattern = new Regex(@"@[0-9a-zA-Z_\.-]+", RegexOptions.Compiled);

        private static string extensionFolderPath;

        #endregion

        #region Properties

        /// <summary>
        /// Computed on first use from the executing assembly's location and reused afterwards.
        /// </summary>
        public static string ExtensionFolderPath
        {
            get
            {
                if (string.IsNullOrEmpty(extensionFolderPath))
                {
                    extensionFolderPath = GetExtensionsFolder();
                }
                return extensionFolderPath;
            }
        }

        #endregion

        #region Methods: Package

        /// <summary>
        /// Keeps only manifest dependencies whose value starts with "file:" and cuts those five
        /// characters off, so "file:../MyPkg" gives Content "../MyPkg". A missing project folder or
        /// manifest gives an empty list.
        /// </summary>
        private static List<UnityPackage> GetLocalPackage(string projectPath)
        {
            var packages = new List<UnityPackage>();
            if (!Directory.Exists(projectPath))
            {
                return packages;
            }

            var mainfestFile = Path.Combine(projectPath, @"Packages", "manifest.json");
            if (!File.Exists(mainfestFile))
            {
                return packages;
            }

            var mainfest = JsonConvert.DeserializeObject<UnityPackageMainfest>(FileExtensions.ReadFile(mainfestFile));
            if (mainfest != null && mainfest.dependencies != null)
            {
                foreach (var dependence in mainfest.dependencies)
                {
                    if (dependence.Value.StartsWith("file:"))
                    {
                        var package = new UnityPackage();
                        package.PackageName = dependence.Key;
                        package.Content = dependence.Value.Substring(5);
                        packages.Add(package);
                    }
                }
            }

            return packages;
        }

        #endregion

        #region Method: Path

        /// <summary>
        /// Gets the project root folder.
        /// 
        /// Using cache to quickly get the path.
        /// </summary>
        /// <param name="documentPath">The document path.</param>
        /// <returns></returns>
        public static string GetProjectRootFolder(string documentPath)
        {
            if (string.IsNullOrEmpty(documentPath))
            {
                return string.Empty;
            }

            // Cache projectRoot to use by other functions immediately later for performance purposes.
            var documentFolder = Path.GetDirectoryName(documentPath).ToLower();
            // The key is the lower-cased document folder, so every document in one folder shares a
            // single lookup, including an empty result.
            if (PathMap.ContainsKey(documentFolder))
            {
                return PathMap[documentFolder];
            }

            var fullFilePath = Path.GetFullPath(documentPath);
            int rootPossibleIndex = GetPossibleRootIndex(fullFilePath);
            string projectRoot = string.Empty;
            if (rootPossibleIndex != -1)
            {
                // The root keeps the separator in front of the found folder. For
                // C:\Proj\Assets\S.shader, "\assets\" is found at 7, so the root is "C:\Proj\".
                projectRoot = fullFilePath.Substring(0, rootPossibleIndex + 1);
            }

            // Checking again before storing covers another thread having added the key in the
            // meantime. Either branch leaves projectRoot stored.
            if (PathMap.ContainsKey(documentFolder))
            {
                PathMap[documentFolder] = projectRoot;
            }
            else
            {
                PathMap.TryAdd(documentFolder, projectRoot);
            }

            return projectRoot;
        }

        /// <summary>
        /// check if path contains valid Unity project structure path.
        /// And get root index.
        /// </summary>
        /// <param name="path">the path to checks.</param>
        /// <returns></returns>
        private static int GetPossibleRootIndex(string path)
        {
            // The candidates are tried in array order, not by their position in the path. In
            // "\packages\x\assets\" the assets index wins even though it comes later. Matching is
            // done on the lower-cased path, so any letter case is found.
            var possibleFolders = new string[] {
                Path.DirectorySeparatorChar + "assets" + Path.DirectorySeparatorChar,
                Path.DirectorySeparatorChar + "library"
                            + Path.DirectorySeparatorChar + "packagecache"
                            + Path.DirectorySeparatorChar,
                Path.DirectorySeparatorChar + "packages" + Path.DirectorySeparatorChar
            };

            int rootIndex = -1;
            var lowerPath = path.ToLower();
            foreach (var possibleFolder in possibleFolders)
            {
                rootIndex = lowerPath.IndexOf(possibleFolder);
                if (rootIndex != -1)
                {
                    break;
                }
            }

            // With no known folder in the path, the search walks up from the file's directory one
            // level per loop. It stops at the first folder that has both assets and library
            // subfolders, or at the top of the tree.
            if (rootIndex == -1)
            {
                string folder = Path.GetDirectoryName(lowerPath);
                while (true)
                {
                    rootIndex = IsValidRoot(folder);
                    if (rootIndex != -1)
                    {
                        return rootIndex;
                    }
                    string parent = Path.GetDirectoryName(folder);
                    // GetDirectoryName gives null or an empty string at a root. The equality test
                    // also ends the loop if a parent ever equals its child.
                    if (string.IsNullOrEmpty(parent) || parent == folder)
                    {
                        break;
                    }
                    folder = parent;
                }
            }

            return rootIndex;
        }

        private static int IsValidRoot(string folder)
        {
            string testPath = Path.Combine(folder, "assets");
            string secondTestPath = Path.Combine(folder, "library");

            if (Directory.Exists(testPath) && Directory.Exists(secondTestPath))
            {
                // The folder's length is the index of the separator that follows it in the full
                // path, the same kind of index the IndexOf search above returns.
                return folder.Length;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns unity instance install path.
        /// </summary>
        /// <returns></returns>
        public static string GetUnityApplicationFolder(string documentPath)
        {
            // Here need the key to avoid getting  the other projct path that may be the u_
            var key = $@"u_{Path.GetDirectoryName(documentPath).ToLower()}";
            // The "u_" prefix keeps this entry apart from the root entry stored under the bare
            // folder name.
            if (PathMap.ContainsKey(key))
            {
                return PathMap[key];
            }

            string path = GetUnityApplicationFolderInternal(documentPath);

            if (PathMap.ContainsKey(key))
            {
                PathMap[key] = path;
            }
            else
            {
                PathMap.TryAdd(key, path);
            }

            return path;
        }

        private static string GetUnityApplicationFolderInternal(string documentPath)
        {
            string projectRootPath = GetProjectRootFolder(documentPath);
            if (string.IsNullOrEmpty(projectRootPath))
            {
                return string.Empty;
            }

            // try by project reference file first
            var projectFile = Path.Combine(projectRootPath, @"Assembly-CSharp.csproj");
            // The project file is tried first, and group 1 is whatever precedes "Managed" in the
            // UnityEngine.dll HintPath. If this file exists but has no such HintPath, the result
            // is an empty string and Library is not searched.
            if (File.Exists(projectFile))
            {
                var text = FileExtensions.ReadFile(projectFile);
                var regex = new Regex("<HintPath>(.+)Managed.(UnityEngine.)?UnityEngine.dll<\\/HintPath>", RegexOptions.Multiline);
                return regex.Match(text).Groups[1].Value;
            }

            // otherwise use library temp file path
            var libraryFolder = Path.Combine(projectRootPath, "Library");
            if (Directory.Exists(libraryFolder))
            {
                foreach (var file in Directory.GetFiles(libraryFolder))
                {
                    // Directory.GetFiles already returns rooted paths here, so Path.Combine
                    // returns the file path unchanged.
                    var path = Path.Combine(libraryFolder, file);

                    // Files are taken in the order GetFiles returns them, and the first one that
                    // yields a path wins. EditorInstance.json supplies app_contents_path directly.
                    if (file.IndexOf("EditorInstance.json") != -1)
                    {
                        EditorInstance instance = JsonConvert.DeserializeObject<EditorInstance>(FileExtensions.ReadFile(path));
                        if (instance != null && !string.IsNullOrEmpty(instance.app_contents_path))
                        {
                            return instance.app_contents_path;
                        }
                    }
                    else if (file.IndexOf("shadercompiler-") != -1)
                    {
                        // The compiler log is split on quotes and line breaks. "Base path:
                        // 'C:/U/Data'" gives "Base path: ", "C:/U/Data" and "", so the trimmed
                        // first piece equals the label and the second piece is returned. When
                        // there are no quotes, the path is taken from after the label on the same
                        // line.
                        var lines = FileExtensions.ReadFile(path).Split(new char[] { '\'', '\n', '\r' });
                        var pattern = "Base path:";
                        if (pattern.Equals(lines[0].Trim(), System.StringComparison.OrdinalIgnoreCase))
                        {
                            return lines[1];
                        }
                        else if (lines[0].ToLower().StartsWith(pattern.ToLower()))
                        {
                            return lines[0].Substring(pattern.Length).Trim();
                        }
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the package name in package manager file.
        /// </summary>
        /// <param name="projectRootFolder">The project root folder.</param>
        /// <returns></returns>
        public static string[] GetPackagesPath(string projectRootFolder)
        {
            // Returns folder names rather than full paths, from Packages first and then
            // Library/PackageCache. A name found in both places appears twice.
            var packages = new List<string>();
            var possibleFolders = new string[] { Path.Combine(projectRootFolder, "Packages"),
                Path.Combine(projectRootFolder, "Library", "PackageCache")
            };

            foreach (var possiblePath in possibleFolders)
            {
                if (Directory.Exists(possiblePath))
                {
                    packages.AddRange(Directory.GetDirectories(possiblePath).Select(d => Path.GetFileName(d)));
                }
            }

            return packages.ToArray();
        }
        /// <summary>
        /// Translates the path.
        /// </summary>
        /// <param name="documentPath">The document path.</param>
        /// <param name="filePathInCode">The file path in code.</param>
        /// <returns></returns>
        public static string[] TranslatePath(string documentPath, string filePathInCode)
        {
            // relative
            string defaultPath = Path.Combine(documentPath, @"..", filePathInCode);

            // The result is a list of candidate locations. Outside a Unity project, the only
            // candidate is the path next to the document, which is not normalised.
            string projectRootPath = GetProjectRootFolder(documentPath);
            if (string.IsNullOrEmpty(projectRootPath))
            {
                return new string[] { defaultPath };
            }

            var filePath = filePathInCode.ToLower();
            string[] result = null;

            // The test runs on the lower-cased path, so both "Packages/..." and "packages/..."
            // take this branch.
            if (filePath.StartsWith(@"packages"))
            {
                var packages = GetLocalPackage(projectRootPath);
                // special path
                if (filePath == "packages/")
                {
                    // The bare "packages/" lists the two package roots plus one "local:" entry for
                    // each file: package in the manifest.
                    var paths = new List<string>();
                    paths.Add(Path.Combine(projectRootPath, "Packages"));
                    paths.Add(Path.Combine(projectRootPath, "Library", "PackageCache"));
                    foreach (UnityPackage package in packages)
                    {
                        paths.Add($"local:{package.PackageName}");
                    }
                    return paths.ToArray();
                }

                // "Packages/com.a.b/Shaders/X.hlsl" gives the package name "com.a.b". The file
                // name is what remains after cutting "packages/" (9 characters), the name and one
                // separator: "Shaders/X.hlsl".
                var subPackageName = GetPackageNameInInclude(filePathInCode);

                if (string.IsNullOrEmpty(subPackageName))
                {
                    return new string[] { defaultPath };
                }

                var fileName = filePathInCode.Substring(@"packages/".Length + subPackageName.Length + 1);
                var folders = GetPackagesPath(projectRootPath);

                for (int i = 0; i < folders.Length; i++)
                {
                    var folderName = folders[i];
                    var searchString = GetCleanPackagePolderName(folderName);

                    // this may become complex, the follow way is mostly Unity Editor use, mostly used.
                    if (filePath.IndexOf(searchString.ToLower()) != -1)
                    {
                        var packageFilePath = Path.Combine(projectRootPath, @"Packages", folderName, filePathInCode.Substring(@"packages/".Length + subPackageName.Length + 1));
                        // The Packages location is preferred. Otherwise the PackageCache location
                        // is returned without checking that it exists.
                        if (!Directory.Exists(packageFilePath) && !File.Exists(packageFilePath))
                        {
                            packageFilePath = Path.Combine(projectRootPath, @"Library", "PackageCache", folderName, fileName);
                        }
                        return new string[] { packageFilePath };
                    }
                }

                // Local "file:" packages match on their exact name, ignoring case, and their
                // Content path is joined under the project's packages folder.
                foreach (var package in packages)
                {
                    if (package.PackageName.Equals(subPackageName, System.StringComparison.OrdinalIgnoreCase))
                    {
                        return new string[] { Path.Combine(projectRootPath, "packages", package.Content, fileName) };
                    }
                }

                return new string[] { defaultPath };
            }
            else if (filePath.StartsWith("assets"))
            {
                // Paths that start with "assets" are resolved from the project root rather than
                // from the document.
                result = new string[] { Path.Combine(projectRootPath, filePathInCode) };
            }
            else
            {
                result = new string[] { defaultPath };
            }

            return result;
        }

        private static string GetPackageNameInInclude(string includedFile)
        {
            // When countered the include's Packages, it is a sub package. in *.cginc we will see this kind of include code.
            // #include "Packages/com.unity.render-pipelines.high-definition/Runtime/Material/TerrainLit/TerrainLitData.hlsl"
            var firstPosIndex = includedFile.Substring(@"packages/".Length);
            // Backslashes are turned into '/' only to find where the name ends. A name with no
            // separator after it yields an empty string, which both callers treat as unresolvable.
            var index = firstPosIndex.Replace("\\", "/").IndexOf("/");
            var subFolder = string.Empty;

            if (index != -1)
            {
                subFolder = firstPosIndex.Substring(0, index);
            }
            return subFolder;
        }

        /// <summary>
        /// Gets the name of the package male used in include file.
        /// That is the file path with id. example Packages/com.unity.render-pipelines.universal@6.9.1-preview.16/Shader/Include.hlsl.
        /// The Content folder name is com.unity.render-pipelines.universal@6.9.1-preview.16.
        /// But mostly package folder name in the package contents is com.unity.render-pipelines.universal.
        /// This function will help remove the version and normaly it returns its package name.
        /// </summary>
        /// <param name="folderName">Name of the folder.</param>
        /// <returns></returns>
        public static string GetCleanPackagePolderName(string folderName)
        {
            return CleanFolderRegexPattern.Replace(folderName, @"");
        }

        /// <summary>
        /// Gets the path of the file with <paramref name="filePathInCode"/> at <paramref name="documentPath"/> project.
        /// Using cach to quickly resolve the filePathInCode.
        /// </summary>
        /// <param name="documentPath">The document file path.</param>
        /// <param name="filePathInCode">The file path defined in the document file.</param>
        /// <returns></returns>
        public static string GetPath(string documentPath, string filePathInCode)
        {
            // The key is the lower-cased full path the include would have next to the document,
            // with an "s_" prefix.
            string fullPath = Path.GetFullPath(Path.Combine(documentPath, @"..", filePathInCode));
            // here need the exact key.
            string pathMapKey = $@"s_{fullPath.ToLower()}";
            if (PathMap.ContainsKey(pathMapKey))
            {
                fullPath = PathMap[pathMapKey];
                // Caching may not remain in real electroincs path, check if it exists on the current machine.
                if (File.Exists(fullPath))
                {
                    return fullPath;
                }
            }

            // A fresh search runs on a cache miss, or when the cached path, including a cached
            // empty string, no longer exists. Its result replaces the entry whether it is empty or
            // not.
            fullPath = GetPathInternal(documentPath, filePathInCode);
            if (!string.IsNullOrEmpty(fullPath))
            {
                // Normalising removes ".." segments, so the same file always comes back as the
                // same string.
                fullPath = Path.GetFullPath(fullPath);
            }

            if (PathMap.ContainsKey(pathMapKey))
            {
                PathMap[pathMapKey] = fullPath;
            }
            else
            {
                PathMap.TryAdd(pathMapKey, fullPath);
            }

            return fullPath;
        }

        /// <summary>
        /// Gets the path of the file with <paramref name="filePathInCode"/> at <paramref name="documentOwnPath"/> project.
        /// </summary>
        /// <param name="documentOwnPath"></param>
        /// <param name="filePathInCode"></param>
        /// <returns></returns>
        private static string GetPathInternal(string documentOwnPath, string filePathInCode)
        {
            // 1) check relative
            string testPath = Path.GetFullPath(Path.Combine(documentOwnPath, @"..", filePathInCode));
            if (File.Exists(testPath))
            {
                return testPath;
            }

            // check in extension folder
            testPath = Path.GetFullPath(Path.Combine(ExtensionFolderPath, filePathInCode));
            if (File.Exists(testPath))
            {
                return testPath;
            }

            // check from unity install dir
            var applicationPath = GetUnityApplicationFolder(documentOwnPath);
            if (!string.IsNullOrEmpty(applicationPath))
            {
                // Built-in includes are looked up in the CGIncludes folder under the editor path
                // found above.
                testPath = Path.Combine(applicationPath, "CGIncludes", filePathInCode);
                if (File.Exists(testPath))
                {
                    return testPath;
                }
            }

            // Unlike GetProjectRootFolder, this takes the root index on the document path exactly
            // as given, not on its full path, and does not cache it.
            var possiRootIndex = GetPossibleRootIndex(documentOwnPath);
            if (possiRootIndex != -1)
            {
                var lowerFilePath = filePathInCode.ToLower();
                string projectRootPath = documentOwnPath.Substring(0, possiRootIndex + 1);

                if (lowerFilePath.StartsWith("packages"))
                {
                    var subPackageName = GetPackageNameInInclude(filePathInCode);
                    if (string.IsNullOrEmpty(subPackageName))
                    {
                        return string.Empty;
                    }

                    var fileName = filePathInCode.Substring(@"packages/".Length + subPackageName.Length + 1);
                    var folders = GetPackagesPath(projectRootPath);

                    foreach (var folderName in folders)
                    {
                        var cleanedPackageFolderName = GetCleanPackagePolderName(folderName).ToLower();
                        // this may become complex, the follow way is mostly Unity Editor use, mostly used.
                        if (lowerFilePath.IndexOf(cleanedPackageFolderName) != -1)
                        {
                            testPath = Path.Combine(projectRootPath, @"Packages", folderName, fileName);
                            // Unlike TranslatePath, both locations are checked here, and the loop
                            // moves on to the next matching folder when neither exists.
                            if (!File.Exists(testPath))
                            {
                                testPath = Path.Combine(projectRootPath, "Library", "PackageCache", folderName, fileName);
                            }

                            if (File.Exists(testPath))
                            {
                                return testPath;
                            }
                        }
                    }

                    var packages = GetLocalPackage(projectRootPath);
                    foreach (var package in packages)
                    {
                        if (package.PackageName.Equals(subPackageName, System.StringComparison.OrdinalIgnoreCase))
                        {
                            // A matching local package is returned without checking that the file
                            // exists.
                            return Path.GetFullPath(Path.Combine(projectRootPath, "packages", package.Content, fileName));
                        }
                    }
                }
                else
                {
                    // Other includes are tried from the project root, using the lower-cased
                    // include path.
                    testPath = Path.GetFullPath(Path.Combine(projectRootPath, lowerFilePath));
                }

                if (File.Exists(testPath))
                {
                    return testPath;
                }
            }

            return string.Empty;
        }

        private static string GetExtensionsFolder()
        {
            // CodeBase is a file URI, and Uri.LocalPath turns it into a file system path whose
            // directory is the extension folder.
            string path = new System.Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
            var info = new FileInfo(path);
            return info.DirectoryName;
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Target type for deserialising Library/EditorInstance.json, with field names that follow
        /// its JSON keys. Only app_contents_path is read in this file.
        /// </summary>
        public class EditorInstance
        {
            public int process_id;

            public string version;

            public string app_path;

            public string app_contents_path;
        }

        #endregion
    }
}

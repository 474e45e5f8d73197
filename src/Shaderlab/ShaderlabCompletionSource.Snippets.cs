using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.VisualStudio.Language.Intellisense;
using ShaderlabVSPro.LanguageServices;

namespace ShaderlabVSPro.Shaderlab
{
    internal partial class ShaderlabCompletionSource
    {
        /// <summary>
        /// Property keys under which a snippet completion keeps what
        /// ShaderlabSnippetClient.InsertNamedSnippet needs.
        /// </summary>
        internal const string SnippetPathProperty = "ShaderlabSnippetPath";
        internal const string SnippetTitleProperty = "ShaderlabSnippetTitle";

        /// <summary>
        /// One completion per *.snippet file under the extension's Snippets/1033 folder. The
        /// shortcut is shown and inserted; the title and path are kept for the expansion.
        /// </summary>
        private List<Completion> GetSnippets()
        {
            var completions = new List<Completion>();
            var folder = Path.Combine(PathManager.ExtensionFolderPath, "Snippets", "1033");
            if (!Directory.Exists(folder))
            {
                return completions;
            }

            foreach (var file in Directory.GetFiles(folder, "*.snippet"))
            {
                var header = XDocument.Load(file).Descendants().First(e => e.Name.LocalName == "Header");
                string title = header.Elements().First(e => e.Name.LocalName == "Title").Value;
                string shortcut = header.Elements().FirstOrDefault(e => e.Name.LocalName == "Shortcut")?.Value ?? title;
                string description = header.Elements().FirstOrDefault(e => e.Name.LocalName == "Description")?.Value ?? title;

                var completion = ToCompletion(new ShaderlabCompletion(shortcut, shortcut, description, ShaderlabKindType.Snippet, ""));
                completion.Properties.AddProperty(SnippetPathProperty, file);
                completion.Properties.AddProperty(SnippetTitleProperty, title);
                completions.Add(completion);
            }

            return completions;
        }
    }
}

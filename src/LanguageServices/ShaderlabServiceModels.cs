/*
 * Plain data holders for the Shaderlab language services: include files with content and
 * timestamp, type descriptions with fields and methods, completion entries, named items flagged as
 * method or not, symbol locations and symbol trees, typed code segments and Unity package data.
 * They keep state only in settable properties or fields and have no logic beyond constructors that
 * fill in defaults. TypeInformation and CodeSymbol create their lists empty, so those start
 * non-null.
 */
using Microsoft.VisualStudio.Text;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using Task = System.Threading.Tasks.Task;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio;

namespace ShaderlabVSPro.LanguageServices
{
    class IncludeFile
    {
        public string Path { get; set; }
        public string Content { get; set; }
        public long Timestamp { get; set; }
    }

    class TypeInformation
    {
        public string Label { get; set; }
        public List<TypeFieldInformation> Fields { get; set; }
        public List<ShaderlabCompletion> Methods { get; set; }

        /// <summary>
        /// Starts with an empty label and empty lists so callers can append fields and methods
        /// without null checks.
        /// </summary>
        public TypeInformation()
        {
            Label = string.Empty;
            Fields = new List<TypeFieldInformation>();
            Methods = new List<ShaderlabCompletion>();
        }
    }

    class TypeFieldInformation
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string Documentation { get; set; }
    }

    class ShaderlabCompletion
    {
        public ShaderlabKindType Type { get; set; }
        public string DisplayText { get; set; }
        public string InsertText { get; set; }
        public string Description { get; set; }
        public string Documentaion { get; set; }

        /// <summary>
        /// Display and insert text are kept apart so an entry can show one string and insert
        /// another; documentation falls back to an empty string when omitted.
        /// </summary>
        public ShaderlabCompletion(string displayText, string insertText, string description, ShaderlabKindType type, string documentation = "")
        {
            DisplayText = displayText;
            InsertText = insertText;
            Description = description;
            Type = type;
            Documentaion = documentation;
        }
    }

    class VariableHierarchyItem
    {
        public string Name { get; set; }
        public bool IsMethod { get; set; }

        /// <summary>
        /// isMethod defaults to false, so an item counts as a non-method unless the caller passes
        /// true.
        /// </summary>
        public VariableHierarchyItem(string name, bool isMethod = false)
        {
            Name = name;
            IsMethod = isMethod;
        }
    }

    class Location
    {
        public Uri Uri { get; set; }
        /// <summary>
        /// This is the Visual Studio text manager TextSpan, holding start and end line and column
        /// indices rather than character offsets.
        /// </summary>
        public Microsoft.VisualStudio.TextManager.Interop.TextSpan Span { get; set; }
    }

    class CodeSymbol
    {
        public Location Location { get; set; }
        public string Name { get; set; }
        public int Start { get; set; }
        public ShaderlabKindType Type { get; set; }
        public List<CodeSymbol> Children { get; set; }

        /// <summary>
        /// Start is -1 so a symbol whose offset was never set can be told apart from one at offset
        /// 0; Children starts empty so nested symbols can be added to form a tree.
        /// </summary>
        public CodeSymbol(string name, ShaderlabKindType type, Location location)
        {
            Name = name;
            Type = type;
            Location = location;
            Start = -1;
            Children = new List<CodeSymbol>();
        }
    }

    class CodeSegment
    {
        public string Code { get; set; }
        public CodeSegmentType Type { get; set; }

        public CodeSegment(string code, CodeSegmentType type)
        {
            Code = code;
            Type = type;
        }
    }


    class UnityPackage
    {
        public string PackageName { get; set; }
        public string Content { get; set; }
    }

    class UnityPackageMainfest
    {
        /// <summary>
        /// A public field rather than a property, and unlike the lists in the other classes it
        /// stays null until something assigns it.
        /// </summary>
        public Dictionary<string, string> dependencies;
    }
}

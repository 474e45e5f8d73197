/*
 * Declares two enums and a set of MEF-exported classification type definitions for Shaderlab text.
 * Each field is exported under a Name attribute, and that string, not the field name, is the
 * identity that other code uses to look up or format the classification type. The fields are never
 * assigned here.
 */
using Microsoft.VisualStudio.Language.NavigateTo.Interfaces;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Outlining;
using Microsoft.VisualStudio.Utilities;
using ShaderlabVSPro.LanguageServices;
using System.ComponentModel.Composition;

namespace ShaderlabVSPro.Shaderlab
{
    /// <summary>
    /// Members take the values 0 through 3 in declaration order.
    /// </summary>
    internal enum BufferMapDirection
    {
        Identity,
        Down,
        Up,
        Unrelated,
    }
    /// <summary>
    /// Members take the values 0 through 2 in declaration order.
    /// </summary>
    internal enum RegionType
    {
        Pair,
        Block,
        Macros
    }
    static class ShaderlabVSClassificationDefinition
    {
        #region Classification type definitions

        /// <summary>
        /// Exported as "ShaderlabText" although the field is ShaderlabTextType; renaming the field
        /// changes nothing, but changing the Name string breaks every lookup that uses it.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("ShaderlabText")]
        internal static ClassificationTypeDefinition ShaderlabTextType;

        [Export(typeof(ClassificationTypeDefinition))]
        [Name("ShaderlabString")]
        internal static ClassificationTypeDefinition ShaderlabStrings;

        [Export(typeof(ClassificationTypeDefinition))]
        [Name("ShaderlabFunction")]
        internal static ClassificationTypeDefinition ShaderlabFuctions;

        [Export(typeof(ClassificationTypeDefinition))]
        [Name("ShaderlabComment")]
        internal static ClassificationTypeDefinition ShaderlabComments;

        [Export(typeof(ClassificationTypeDefinition))]
        [Name("ShaderlabKeyword")]
        internal static ClassificationTypeDefinition ShaderlabKeywords;

        [Export(typeof(ClassificationTypeDefinition))]
        [Name("ShaderlabPragma")]
        internal static ClassificationTypeDefinition ShaderlabPragma;

        [Export(typeof(ClassificationTypeDefinition))]
        [Name("ShaderlabType")]
        internal static ClassificationTypeDefinition ShaderlabType;

        [Export(typeof(ClassificationTypeDefinition))]
        [Name("ShaderlabNumber")]
        internal static ClassificationTypeDefinition ShaderlabNumber;

        /// <summary>
        /// The exported name is "ShaderlabBraceMarker", which differs from the field's name.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("ShaderlabBraceMarker")]
        internal static ClassificationTypeDefinition ShaderlabBracesMarker;

        /// <summary>
        /// Unlike the other names, this one has no token-like suffix; it is matched as the exact
        /// string "ShaderlabSelectionHighlight".
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("ShaderlabSelectionHighlight")]
        internal static ClassificationTypeDefinition SelectionHighlight;

        #endregion
    }
}

#region Using Directives

using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Media;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Operations;
using Microsoft.VisualStudio.Text.Outlining;
using ShaderlabVSPro.LanguageServices;

#endregion

namespace ShaderlabVSPro.Shaderlab
{
	/// <summary>
	/// Brace definition.
	/// </summary>
	#region BraceMarker Definition
    [Export(typeof(EditorFormatDefinition))]
	[Name("ShaderlabBraceMarker")] 
	[UserVisible(true)] //this should be visible to the end user
	[Order(Before = Priority.Default)] //set the priority to be before the default classifiers
	internal sealed class BraceMarkerDefination : MarkerFormatDefinition
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="T:ShaderlabVSPro.Shaderlab.BraceMarkerDefination"/> class.
		/// </summary>
		public BraceMarkerDefination()
		{
			// Marker formats are looked up by the Name attribute, so tags must use
			// "ShaderlabBraceMarker" exactly. Only the background is set, so the text colour stays
			// as it is.
			this.DisplayName = "ShaderlabBraceMarker";
			this.BackgroundColor = System.Windows.Media.Colors.LightGray;
		}
	}

	#endregion

	/// <summary>
	/// Definition of selected text highlight.
	/// </summary>
	#region SelectedHighlight Definition
    [Export(typeof(EditorFormatDefinition))]
	[Name("ShaderlabSelectionHighlight")] //this must be unique name
	[UserVisible(true)] //this should be visible to the end user
	[Order(Before = Priority.Default)] //set the priority to be before the default classifiers
	internal sealed class SelectedHighlight : MarkerFormatDefinition
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="T:ShaderlabVSPro.Shaderlab.SelectedHighlight"/> class.
		/// </summary>
		public SelectedHighlight()
		{
			// This uses the same grey as the brace marker, so both highlights look alike until the
			// user changes one.
			this.DisplayName = "ShaderlabSelectionHighlight"; 
			this.BackgroundColor = System.Windows.Media.Colors.LightGray;
		}
	}
	#endregion

}

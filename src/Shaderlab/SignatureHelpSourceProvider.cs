using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Operations;
using Microsoft.VisualStudio.Utilities;
using System.ComponentModel.Composition;

namespace ShaderlabVSPro.Shaderlab
{
	/// <summary>
	/// The sources provider for the signature help
	/// </summary>
	[Export(typeof(ISignatureHelpSourceProvider))]
	[Name("SignatureHelpSourceProvider")]
	[Order(Before = "default")]
	[ContentType("Shaderlab")]
	internal class SignatureHelpSourceProvider : ISignatureHelpSourceProvider
	{
		/// <summary>
		/// Navigation service import
		/// </summary>
		[Import]
		public ITextStructureNavigatorSelectorService NagivatorService { get; set; }

		/// <summary>
		/// Tracks the document
		/// </summary>
		[Import]
		public ITextDocumentFactoryService textDocumentFactoryService { get; set; }
		/// Text buffer factory service interface
		[Import]
		public ITextBufferFactoryService textBufferFactoryService { get; set; }


		/// <summary>
		/// Creates the signature help source
		/// </summary>
		/// <param name="textBuffer">The textbuffer</param>
		/// <returns></returns>
		public ISignatureHelpSource TryCreateSignatureHelpSource(ITextBuffer textBuffer)
		{
			// Creates a new source for each buffer. It is registered before the default providers
			// and only for "Shaderlab" content. The imported services are filled in before this is
			// called.
			return new SignatureHelpSource(textBuffer, this.NagivatorService, textDocumentFactoryService, textBufferFactoryService);
		}

	}


}

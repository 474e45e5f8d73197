// Stand-in for the Visual Studio editor: text documents and the two factory services the
// extension opens files through. Members the extension does not call throw NotImplementedException.
using System;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;

namespace Shaderlab.Stubs
{
    public class TextDocument : ITextDocument
    {
        internal TextDocument(ITextBuffer textBuffer, string filePath)
        {
            TextBuffer = textBuffer;
            FilePath = filePath;
        }

        public string FilePath { get; }

        public ITextBuffer TextBuffer { get; }

        void ITextDocument.SetEncoderFallback(System.Text.EncoderFallback fallback) => throw new NotImplementedException();
        void ITextDocument.Rename(string newFilePath) => throw new NotImplementedException();
        ReloadResult ITextDocument.Reload() => throw new NotImplementedException();
        ReloadResult ITextDocument.Reload(EditOptions options) => throw new NotImplementedException();
        void ITextDocument.Save() => throw new NotImplementedException();
        void ITextDocument.SaveAs(string filePath, bool overwrite) => throw new NotImplementedException();
        void ITextDocument.SaveAs(string filePath, bool overwrite, bool createFolder) => throw new NotImplementedException();
        void ITextDocument.SaveAs(string filePath, bool overwrite, IContentType newContentType) => throw new NotImplementedException();
        void ITextDocument.SaveAs(string filePath, bool overwrite, bool createFolder, IContentType newContentType) => throw new NotImplementedException();
        void ITextDocument.SaveCopy(string filePath, bool overwrite) => throw new NotImplementedException();
        void ITextDocument.SaveCopy(string filePath, bool overwrite, bool createFolder) => throw new NotImplementedException();
        void ITextDocument.UpdateDirtyState(bool isDirty, DateTime lastContentModifiedTime) => throw new NotImplementedException();
        bool ITextDocument.IsDirty => throw new NotImplementedException();
        DateTime ITextDocument.LastSavedTime => throw new NotImplementedException();
        DateTime ITextDocument.LastContentModifiedTime => throw new NotImplementedException();
        System.Text.Encoding ITextDocument.Encoding { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        bool ITextDocument.IsReloading => throw new NotImplementedException();
        event EventHandler<EncodingChangedEventArgs> ITextDocument.EncodingChanged { add => throw new NotImplementedException(); remove => throw new NotImplementedException(); }
        event EventHandler<TextDocumentFileActionEventArgs> ITextDocument.FileActionOccurred { add => throw new NotImplementedException(); remove => throw new NotImplementedException(); }
        event EventHandler ITextDocument.DirtyStateChanged { add => throw new NotImplementedException(); remove => throw new NotImplementedException(); }
        /// <summary>
        /// Dispose throws here, whereas the editor's document can be disposed; a caller that
        /// disposes a document fails with this stub.
        /// </summary>
        void IDisposable.Dispose() => throw new NotImplementedException();
    }

    /// <summary>
    /// A buffer's document is kept in the buffer's properties, as the editor does.
    /// </summary>
    [Export(typeof(ITextDocumentFactoryService))]
    public class TextDocumentFactoryService : ITextDocumentFactoryService
    {
        public ITextDocument CreateTextDocument(ITextBuffer textBuffer, string filePath)
        {
            var document = new TextDocument(textBuffer, filePath);
            // Unlike the editor's service, this raises no TextDocumentCreated event, and a second
            // call for the same buffer overwrites the stored document.
            textBuffer.Properties[typeof(ITextDocument)] = document;
            return document;
        }

        public bool TryGetTextDocument(ITextBuffer textBuffer, out ITextDocument textDocument)
        {
            return textBuffer.Properties.TryGetProperty(typeof(ITextDocument), out textDocument);
        }

        ITextDocument ITextDocumentFactoryService.CreateAndLoadTextDocument(string filePath, IContentType contentType) => throw new NotImplementedException();
        ITextDocument ITextDocumentFactoryService.CreateAndLoadTextDocument(string filePath, IContentType contentType, System.Text.Encoding encoding, out bool characterSubstitutionsOccurred) => throw new NotImplementedException();
        ITextDocument ITextDocumentFactoryService.CreateAndLoadTextDocument(string filePath, IContentType contentType, bool attemptUtf8Detection, out bool characterSubstitutionsOccurred) => throw new NotImplementedException();
        /// <summary>
        /// Subscribing throws here, whereas in the editor these events can be subscribed and fire
        /// as documents are created and disposed.
        /// </summary>
        event EventHandler<TextDocumentEventArgs> ITextDocumentFactoryService.TextDocumentCreated { add => throw new NotImplementedException(); remove => throw new NotImplementedException(); }
        event EventHandler<TextDocumentEventArgs> ITextDocumentFactoryService.TextDocumentDisposed { add => throw new NotImplementedException(); remove => throw new NotImplementedException(); }
    }

    [Export(typeof(ITextBufferFactoryService))]
    public class TextBufferFactoryService : ITextBufferFactoryService
    {
        public ITextBuffer CreateTextBuffer(string text, IContentType contentType) => new TextBuffer(text, contentType);

        ITextBuffer ITextBufferFactoryService.CreateTextBuffer() => throw new NotImplementedException();
        ITextBuffer ITextBufferFactoryService.CreateTextBuffer(IContentType contentType) => throw new NotImplementedException();
        ITextBuffer ITextBufferFactoryService.CreateTextBuffer(System.IO.TextReader reader, IContentType contentType) => throw new NotImplementedException();
        /// <summary>
        /// These throw here, whereas the editor's service returns its text, plaintext and inert
        /// content types.
        /// </summary>
        IContentType ITextBufferFactoryService.TextContentType => throw new NotImplementedException();
        IContentType ITextBufferFactoryService.PlaintextContentType => throw new NotImplementedException();
        IContentType ITextBufferFactoryService.InertContentType => throw new NotImplementedException();
        event EventHandler<TextBufferCreatedEventArgs> ITextBufferFactoryService.TextBufferCreated { add => throw new NotImplementedException(); remove => throw new NotImplementedException(); }
    }
}

/*
 * Holds one parameter of a signature-help signature as an IParameter, with read-only values set
 * once in the constructor. Locus is the parameter's span within its signature text.
 */
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;

namespace ShaderlabVSPro.Shaderlab
{
    internal class Parameter : IParameter
    {
        public Parameter(string documentation, Span locus, string name, ISignature signature)
        {
            this.Documentation = documentation;
            this.Locus = locus;
            this.Name = name;
            this.Signature = signature;
        }

        public string Documentation
        {
            get;
            private set;
        }

        public Span Locus
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Not set in the constructor, so it keeps the default empty span.
        /// </summary>
        public Span PrettyPrintedLocus
        {
            get;
            private set;
        }

        public ISignature Signature
        {
            get;
            private set;
        }
    }
}

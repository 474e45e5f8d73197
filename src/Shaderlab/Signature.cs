/*
 * Holds one signature's display text, documentation and parameters for signature help.
 * ComputeCurrentParameter reads the applicable span from the buffer's current snapshot, counts its
 * commas and sets CurrentParameter. The CurrentParameter setter raises CurrentParameterChanged
 * only when the parameter actually changes. textBuffer_Changed reruns the computation when
 * subscribed to buffer changes. ApplicableToSpan must be set before either runs while parameters
 * are present.
 */
using System;
using System.Collections.ObjectModel;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;

namespace ShaderlabVSPro.Shaderlab
{
    /// <summary>
    /// One signature shown by signature help. The current parameter follows the number of commas
    /// typed in the applicable span.
    /// </summary>
    internal class Signature : ISignature
    {
        /// <summary>
        /// The span is read against this buffer's current snapshot, so the comma count follows
        /// edits.
        /// </summary>
        private ITextBuffer subjectBuffer;
        private IParameter currentParameter;

        public Signature(ITextBuffer subjectBuffer, string content, string documentation, ReadOnlyCollection<IParameter> parameters)
        {
            this.subjectBuffer = subjectBuffer;
            this.Content = content;
            this.Documentation = documentation;
            this.Parameters = parameters;
        }

        public event EventHandler<CurrentParameterChangedEventArgs> CurrentParameterChanged;

        public IParameter CurrentParameter
        {
            get { return currentParameter; }
            internal set
            {
                // IParameter is an interface, so this is a reference comparison; assigning the
                // same parameter again raises no event.
                if (currentParameter != value)
                {
                    IParameter previous = currentParameter;
                    currentParameter = value;
                    CurrentParameterChanged?.Invoke(this, new CurrentParameterChangedEventArgs(previous, currentParameter));
                }
            }
        }

        public ITrackingSpan ApplicableToSpan { get; set; }

        public string Content { get; internal set; }

        /// <summary>
        /// The constructor does not set this, so it stays null unless assigned.
        /// </summary>
        public string PrettyPrintedContent { get; internal set; }

        public string Documentation { get; internal set; }

        public ReadOnlyCollection<IParameter> Parameters { get; set; }

        /// <summary>
        /// "lerp(a, " holds one comma, so the second parameter is current. Past the last
        /// parameter, the last one stays current.
        /// </summary>
        internal void ComputeCurrentParameter()
        {
            if (Parameters == null || Parameters.Count == 0)
            {
                CurrentParameter = null;
                return;
            }

            // Commas are counted without regard to nesting or strings. So "lerp(a, f(b, c), "
            // counts three and, with lerp's three parameters, selects the last.
            string text = ApplicableToSpan.GetText(subjectBuffer.CurrentSnapshot);
            int commaCount = 0;
            foreach (char c in text)
            {
                if (c == ',')
                {
                    commaCount++;
                }
            }

            // Math.Min keeps the index in range. With three parameters and five commas, index 2 is
            // used.
            CurrentParameter = Parameters[Math.Min(commaCount, Parameters.Count - 1)];
        }

        internal void textBuffer_Changed(object sender, TextContentChangedEventArgs e)
        {
            ComputeCurrentParameter();
        }
    }
}

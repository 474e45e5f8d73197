/*
 * Reads a shader file, wraps its text in an EditorHost, hands the job name to Run and prints what
 * the matching host method returns. Run returns 0 after any known job. Every failure goes through
 * Fail, which writes to standard error and returns 2. A position argument is only parsed inside
 * Run, by Line and Point. Bad input there throws FormatException or ArgumentOutOfRangeException,
 * and Main turns these into messages.
 */
using System;
using System.IO;
using System.Linq;

namespace ShaderlabHost
{
    /// <summary>
    /// ShaderlabHost JOB FILE [POSITION]: runs one job of the extension on a shader file and prints
    /// the result. Lines and columns are counted from 1.
    /// </summary>
    public static class Program
    {
        private const string Usage =
            "usage: ShaderlabHost JOB FILE [POSITION]\n" +
            "  classify | outline | format | symbols [TEXT]\n" +
            "  braces L:C | indent LINE | format-selection L:C-L:C | comment L-L | uncomment L-L | toggle-comment L-L\n" +
            "  undo-after-format L:C | quickinfo L:C | signature L:C | definition L:C";

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                return Fail(Usage);
            }

            string job = args[0];
            string file = args[1];
            // The position is optional here; jobs that need one pass it through Require, so a
            // missing position becomes a FormatException and is reported as a bad position along
            // with the usage text.
            string position = args.Length > 2 ? args[2] : null;
            if (!File.Exists(file))
            {
                return Fail($"no such file: {file}");
            }

            // Building the host already composes the shared MEF container, because its constructor
            // asks for the text document factory service.
            var host = new EditorHost(file, File.ReadAllText(file));
            try
            {
                return Run(host, job, position);
            }
            catch (FormatException)
            {
                return Fail($"bad position '{position}' for {job}\n{Usage}");
            }
            catch (ArgumentOutOfRangeException)
            {
                return Fail($"position '{position}' is outside the file");
            }
        }

        private static int Run(EditorHost host, string job, string position)
        {
            switch (job)
            {
                case "classify":
                    foreach (var span in host.Classify())
                    {
                        // Positions print as 1-based line:column, and the span text is quoted with
                        // CR and LF escaped, so each span stays on one output line.
                        Console.WriteLine($"{Where(host, span.Span.Start)}-{Where(host, span.Span.End)} {span.ClassificationType.Classification} {Quote(span.Span.GetText())}");
                    }
                    return 0;
                case "outline":
                    foreach (var tag in host.Outline())
                    {
                        Console.WriteLine($"lines {tag.Span.Start.GetContainingLine().LineNumber + 1}-{tag.Span.End.GetContainingLine().LineNumber + 1} collapsed to {Quote(tag.Tag.CollapsedForm.ToString())}");
                    }
                    return 0;
                case "braces":
                    foreach (var span in host.Braces(Point(host, position)))
                    {
                        Console.WriteLine($"{Where(host, span.Start)} {span.GetText()}");
                    }
                    return 0;
                case "indent":
                    Console.WriteLine(host.Indent(Line(host, position))?.ToString() ?? "none");
                    return 0;
                case "format":
                    Console.Write(host.Format());
                    return 0;
                case "format-selection":
                    // "3:1-5:10" splits into "3:1" and "5:10", and each is turned into a buffer
                    // offset by Point.
                    var ends = Require(position).Split('-');
                    Console.Write(host.FormatSelection(Point(host, ends[0]), Point(host, ends[1])));
                    return 0;
                case "comment":
                case "uncomment":
                case "toggle-comment":
                    // "2-4" gives first 1 and last 3, counted from 0. A bare "3" also works: the
                    // first and the last element are then both "3", so a single line is selected.
                    var lines = Require(position).Split('-');
                    int first = Line(host, lines[0]), last = Line(host, lines[lines.Length - 1]);
                    Console.Write(job == "comment" ? host.Comment(first, last) : job == "uncomment" ? host.Uncomment(first, last) : host.ToggleComment(first, last));
                    return 0;
                case "undo-after-format":
                    int caret = Point(host, position);
                    var (formatted, undone) = host.UndoAfterFormat(caret);
                    // After the undo the buffer holds the original text again, so Where can only
                    // map positions in that text; the formatted offset belongs to text that no
                    // longer exists, so it is printed raw.
                    Console.WriteLine($"caret before format {Where(host, caret)}, after format at offset {formatted}, after undo {Where(host, undone)}");
                    return 0;
                case "quickinfo":
                    Console.WriteLine(host.QuickInfo(Point(host, position)) ?? "no quick info");
                    return 0;
                case "signature":
                    var signatures = host.Signatures(Point(host, position));
                    if (signatures.Count == 0)
                    {
                        Console.WriteLine("no signature");
                    }
                    foreach (var signature in signatures)
                    {
                        Console.WriteLine($"{signature.Content}  (current parameter: {signature.CurrentParameter?.Name ?? "none"})");
                    }
                    return 0;
                case "definition":
                    var location = host.Definition(Point(host, position), out string word);
                    // When no location is found, word holds either the searched word or a message
                    // starting "Included file is not", which is printed unchanged; location lines
                    // and indexes count from 0.
                    Console.WriteLine(location == null
                        ? (word.StartsWith("Included file is not") ? word : $"No definition found for '{word}'")
                        : $"{location.Uri.LocalPath}:{location.Span.iStartLine + 1}:{location.Span.iStartIndex + 1}");
                    return 0;
                case "symbols":
                    // With no text given, the empty string is contained in every name, so every
                    // symbol is listed.
                    foreach (var symbol in host.Symbols(position ?? string.Empty))
                    {
                        Console.WriteLine($"{symbol.Type} {symbol.Name} line {symbol.Location.Span.iStartLine + 1}");
                    }
                    return 0;
                default:
                    return Fail($"unknown job '{job}'\n{Usage}");
            }
        }

        private static string Require(string position) => position ?? throw new FormatException();

        private static int Line(EditorHost host, string text)
        {
            int line = int.Parse(Require(text)) - 1;
            if (line < 0 || line >= host.Buffer.CurrentSnapshot.LineCount)
            {
                throw new ArgumentOutOfRangeException(nameof(text));
            }
            return line;
        }

        /// <summary>
        /// "L:C" to a buffer position; the column may stand just past the end of its line.
        /// </summary>
        private static int Point(EditorHost host, string text)
        {
            var parts = Require(text).Split(':');
            if (parts.Length != 2)
            {
                throw new FormatException();
            }
            var line = host.Buffer.CurrentSnapshot.GetLineFromLineNumber(Line(host, parts[0]));
            // Line.Length does not count the line break, so on the line "abc" the text "L:4" gives
            // column 3, just after 'c', while "L:5" is rejected.
            int column = int.Parse(parts[1]) - 1;
            if (column < 0 || column > line.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(text));
            }
            return line.Start.Position + column;
        }

        private static string Where(EditorHost host, int position)
        {
            var line = host.Buffer.CurrentSnapshot.GetLineFromPosition(position);
            // Turns an offset back into 1-based "line:column"; offset 10 on a line that starts at
            // offset 8 prints column 3.
            return $"{line.LineNumber + 1}:{position - line.Start.Position + 1}";
        }

        private static string Quote(string text) => "\"" + text.Replace("\r", "\\r").Replace("\n", "\\n") + "\"";

        private static int Fail(string message)
        {
            Console.Error.WriteLine(message);
            return 2;
        }
    }
}

// Stand-in for Telerik Document Processing (not served here): the PDF writer under both exports.
// Pages of text in the standard Type1 fonts Helvetica and Helvetica-Bold (WinAnsiEncoding, so æ/ø/å show),
// lines and filled rectangles. Content streams are left uncompressed. Font widths come from the Adobe
// font metrics that the PdfPig package ships.
using System.Globalization;
using System.Text;
using WinAnsiEncoding = UglyToad.PdfPig.Fonts.Encodings.WinAnsiEncoding;
using UglyToad.PdfPig.Fonts.Standard14Fonts;

namespace Telerik.Documents.Pdf
{
    /// <summary>Text widths and heights of Helvetica and Helvetica-Bold.</summary>
    internal static class FontMetrics
    {
        private static readonly UglyToad.PdfPig.Fonts.AdobeFontMetrics.AdobeFontMetrics Regular = Standard14.GetAdobeFontMetrics(Standard14Font.Helvetica);
        private static readonly UglyToad.PdfPig.Fonts.AdobeFontMetrics.AdobeFontMetrics Bold = Standard14.GetAdobeFontMetrics(Standard14Font.HelveticaBold);

        static FontMetrics()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>Windows-1252 (WinAnsi) bytes of the text; characters it lacks become '?'.</summary>
        public static byte[] Encode(string text)
        {
            return Encoding.GetEncoding(1252, EncoderFallback.ReplacementFallback, DecoderFallback.ReplacementFallback).GetBytes(text ?? "");
        }

        /// <summary>Width of the text at the font size, in the unit of the font size.</summary>
        public static double Width(string text, bool bold, double fontSize)
        {
            var metrics = bold ? Bold : Regular;
            double width = 0;
            foreach (byte code in Encode(text))
            {
                string name = WinAnsiEncoding.Instance.GetName(code);
                width += name != null && metrics.CharacterMetrics.TryGetValue(name, out var glyph) ? glyph.Width.X : 556;
            }
            return width * fontSize / 1000.0;
        }

        /// <summary>Height of a line of text (ascender to descender, with some leading).</summary>
        public static double LineHeight(double fontSize)
        {
            return fontSize * 1.15;
        }

        /// <summary>From the top of a line to its baseline.</summary>
        public static double Ascent(double fontSize)
        {
            return fontSize * (0.718 + 0.075);
        }
    }

    /// <summary>Writes pages drawn in DIP (96 to the inch) from the top-left corner, as PDF points from the bottom-left.</summary>
    internal sealed class PdfWriter
    {
        private sealed class Page
        {
            public double Width;
            public double Height;
            public readonly StringBuilder Content = new StringBuilder();
        }

        private readonly List<Page> pages = new List<Page>();
        private Page current;

        public string Title { get; set; }

        public string Author { get; set; }

        public string Subject { get; set; }

        public void AddPage(double widthDip, double heightDip)
        {
            current = new Page { Width = Pt(widthDip), Height = Pt(heightDip) };
            pages.Add(current);
        }

        /// <summary>Text whose line top is at (x, y).</summary>
        public void Text(double x, double y, string text, bool bold, double fontSizeDip)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            double size = Pt(fontSizeDip);
            double baseline = current.Height - Pt(y) - Pt(FontMetrics.Ascent(fontSizeDip));
            current.Content.Append("BT /").Append(bold ? "F2 " : "F1 ").Append(N(size)).Append(" Tf ")
                .Append(N(Pt(x))).Append(' ').Append(N(baseline)).Append(" Td (");
            foreach (byte b in FontMetrics.Encode(text))
            {
                if (b == '(' || b == ')' || b == '\\')
                {
                    current.Content.Append('\\');
                }
                current.Content.Append((char)b);
            }
            current.Content.Append(") Tj ET\n");
        }

        public void Line(double x1, double y1, double x2, double y2, double thicknessDip, byte r, byte g, byte b)
        {
            current.Content.Append(N(r / 255.0)).Append(' ').Append(N(g / 255.0)).Append(' ').Append(N(b / 255.0)).Append(" RG ")
                .Append(N(Pt(thicknessDip))).Append(" w ")
                .Append(N(Pt(x1))).Append(' ').Append(N(current.Height - Pt(y1))).Append(" m ")
                .Append(N(Pt(x2))).Append(' ').Append(N(current.Height - Pt(y2))).Append(" l S\n");
        }

        public void FillRectangle(double x, double y, double width, double height, byte r, byte g, byte b)
        {
            current.Content.Append(N(r / 255.0)).Append(' ').Append(N(g / 255.0)).Append(' ').Append(N(b / 255.0)).Append(" rg ")
                .Append(N(Pt(x))).Append(' ').Append(N(current.Height - Pt(y + height))).Append(' ')
                .Append(N(Pt(width))).Append(' ').Append(N(Pt(height))).Append(" re f 0 g\n");
        }

        /// <summary>The whole file: catalog, page tree, the two fonts, pages with their content, information, cross references.</summary>
        public byte[] ToArray()
        {
            if (pages.Count == 0)
            {
                AddPage(793.7, 1122.5);
            }
            var output = new MemoryStream();
            var offsets = new List<long>();
            void Write(string s)
            {
                byte[] bytes = Encoding.Latin1.GetBytes(s);
                output.Write(bytes, 0, bytes.Length);
            }
            void Object(string body)
            {
                offsets.Add(output.Position);
                Write(offsets.Count + " 0 obj\n" + body + "\nendobj\n");
            }

            Write("%PDF-1.4\n%\u00e2\u00e3\u00cf\u00d3\n");
            int firstPage = 6;
            var kids = string.Join(" ", pages.Select((p, i) => (firstPage + 2 * i) + " 0 R"));
            Object("<< /Type /Catalog /Pages 2 0 R >>");
            Object("<< /Type /Pages /Kids [" + kids + "] /Count " + pages.Count + " >>");
            // This stub writes only these two standard fonts and never embeds them, so every run
            // comes out in Helvetica or Helvetica-Bold. Telerik's export writes the fonts the
            // document uses.
            Object("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>");
            Object("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica-Bold /Encoding /WinAnsiEncoding >>");
            Object("<< /Title " + InfoString(Title) + " /Author " + InfoString(Author) + " /Subject " + InfoString(Subject) + " /Producer (Telerik.Documents stand-in) >>");
            foreach (var page in pages)
            {
                int contentObject = offsets.Count + 2;
                Object("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + N(page.Width) + " " + N(page.Height) + "] /Resources << /Font << /F1 3 0 R /F2 4 0 R >> >> /Contents " + contentObject + " 0 R >>");
                string content = page.Content.ToString();
                Object("<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream");
            }
            long xref = output.Position;
            var table = new StringBuilder("xref\n0 " + (offsets.Count + 1) + "\n0000000000 65535 f \n");
            foreach (long offset in offsets)
            {
                table.Append(offset.ToString("D10")).Append(" 00000 n \n");
            }
            table.Append("trailer\n<< /Size " + (offsets.Count + 1) + " /Root 1 0 R /Info 5 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            Write(table.ToString());
            return output.ToArray();
        }

        private static string InfoString(string text)
        {
            var s = new StringBuilder("(");
            foreach (byte b in FontMetrics.Encode(text))
            {
                if (b == '(' || b == ')' || b == '\\')
                {
                    s.Append('\\');
                }
                s.Append((char)b);
            }
            return s.Append(')').ToString();
        }

        private static double Pt(double dip)
        {
            return dip * 72.0 / 96.0;
        }

        private static string N(double value)
        {
            return Math.Round(value, 3).ToString("0.###", CultureInfo.InvariantCulture);
        }
    }
}

namespace Telerik.Documents.Pdf
{
    /// <summary>A run of text in one font; Text null is a line break.</summary>
    internal sealed class TextRun
    {
        public string Text;
        public bool Bold;
        public double FontSize;
    }

    /// <summary>One laid-out line: pieces of text of one font each, at X from the line's start.</summary>
    internal sealed class TextLine
    {
        public readonly List<(string Text, bool Bold, double FontSize, double X, double Width)> Pieces = new();
        public double Width;
        public double Height;
    }

    /// <summary>Breaks runs of text into lines no wider than a width, at spaces (inside a word only where the word alone is wider).</summary>
    internal static class TextLayout
    {
        private static readonly System.Text.RegularExpressions.Regex Tokens = new System.Text.RegularExpressions.Regex(@"\S+|\s+");

        public static List<TextLine> Wrap(IEnumerable<TextRun> runs, double maxWidth)
        {
            var lines = new List<TextLine>();
            var line = new TextLine();
            double lastSize = 0;
            void EndLine(double size)
            {
                while (line.Pieces.Count > 0 && string.IsNullOrWhiteSpace(line.Pieces[^1].Text))
                {
                    line.Pieces.RemoveAt(line.Pieces.Count - 1);
                }
                if (line.Pieces.Count > 0 && line.Pieces[^1].Text.EndsWith(' '))
                {
                    var last = line.Pieces[^1];
                    string trimmed = last.Text.TrimEnd(' ');
                    line.Pieces[^1] = (trimmed, last.Bold, last.FontSize, last.X, FontMetrics.Width(trimmed, last.Bold, last.FontSize));
                }
                line.Width = line.Pieces.Count == 0 ? 0 : line.Pieces[^1].X + line.Pieces[^1].Width;
                line.Height = line.Pieces.Count == 0 ? FontMetrics.LineHeight(size) : line.Pieces.Max(p => FontMetrics.LineHeight(p.FontSize));
                lines.Add(line);
                line = new TextLine();
            }
            void Add(string text, TextRun run, double width)
            {
                double x = line.Pieces.Count == 0 ? 0 : line.Pieces[^1].X + line.Pieces[^1].Width;
                if (line.Pieces.Count > 0 && line.Pieces[^1].Bold == run.Bold && line.Pieces[^1].FontSize == run.FontSize)
                {
                    var last = line.Pieces[^1];
                    line.Pieces[^1] = (last.Text + text, last.Bold, last.FontSize, last.X, last.Width + width);
                }
                else
                {
                    line.Pieces.Add((text, run.Bold, run.FontSize, x, width));
                }
            }
            foreach (var run in runs)
            {
                lastSize = run.FontSize;
                if (run.Text == null)
                {
                    EndLine(run.FontSize);
                    continue;
                }
                foreach (System.Text.RegularExpressions.Match token in Tokens.Matches(run.Text))
                {
                    double x = line.Pieces.Count == 0 ? 0 : line.Pieces[^1].X + line.Pieces[^1].Width;
                    if (string.IsNullOrWhiteSpace(token.Value))
                    {
                        if (line.Pieces.Count > 0)
                        {
                            Add(" ", run, FontMetrics.Width(" ", run.Bold, run.FontSize));
                        }
                        continue;
                    }
                    string word = token.Value;
                    double width = FontMetrics.Width(word, run.Bold, run.FontSize);
                    if (x + width > maxWidth && line.Pieces.Any(p => !string.IsNullOrWhiteSpace(p.Text)))
                    {
                        EndLine(run.FontSize);
                        x = 0;
                    }
                    while (width > maxWidth && word.Length > 1)
                    {
                        int fits = 1;
                        while (fits < word.Length - 1 && FontMetrics.Width(word.Substring(0, fits + 1), run.Bold, run.FontSize) <= maxWidth - x)
                        {
                            fits++;
                        }
                        Add(word.Substring(0, fits), run, FontMetrics.Width(word.Substring(0, fits), run.Bold, run.FontSize));
                        EndLine(run.FontSize);
                        x = 0;
                        word = word.Substring(fits);
                        width = FontMetrics.Width(word, run.Bold, run.FontSize);
                    }
                    Add(word, run, width);
                }
            }
            if (line.Pieces.Count > 0 || lines.Count == 0)
            {
                EndLine(lastSize);
            }
            return lines;
        }
    }
}

// Stand-in for Telerik Document Processing (not served here): a fixed document (pages on which text
// blocks, tables and lines are drawn at given positions) and its PDF export. The drawing calls record
// what is drawn where; the export lays the text out in Helvetica (PdfWriter.cs) and writes the pages.
using Telerik.Documents.Core.Fonts;
using Telerik.Documents.Fixed.Model.ColorSpaces;
using Telerik.Documents.Fixed.Model.Data;
using Telerik.Documents.Fixed.Model.Editing;
using Telerik.Documents.Fixed.Model.Editing.Flow;
using Telerik.Documents.Fixed.Model.Editing.Tables;
using Telerik.Documents.Fixed.Model.Fonts;
using Telerik.Documents.Fixed.Model.Graphic;
using Telerik.Documents.Fixed.Model.Text;
using Telerik.Documents.Primitives;

namespace Telerik.Documents.Fixed.Model
{
    public class RadFixedDocument
    {
        /// <param name="flag">The callers pass false; this stand-in has no option it selects.</param>
        public RadFixedDocument(bool flag)
        {
        }

        public DocumentInfo DocumentInfo { get; } = new DocumentInfo();

        public PageCollection Pages { get; } = new PageCollection();
    }

    public class PageCollection : IEnumerable<RadFixedPage>
    {
        private readonly List<RadFixedPage> pages = new List<RadFixedPage>();

        /// <summary>Adds an A4 portrait page at the end.</summary>
        public RadFixedPage AddPage()
        {
            var page = new RadFixedPage { Size = Telerik.Documents.Model.PaperTypeConverter.ToSize(Telerik.Documents.Model.PaperTypes.A4) };
            pages.Add(page);
            return page;
        }

        public IEnumerator<RadFixedPage> GetEnumerator() => pages.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class RadFixedPage
    {
        public Size Size { get; set; }

        /// <summary>What was drawn on the page, in drawing order.</summary>
        internal List<DrawnElement> Content { get; } = new List<DrawnElement>();
    }

    /// <summary>One block, table or line drawn at a position (top-left origin, DIP).</summary>
    internal sealed class DrawnElement
    {
        public double X;
        public double Y;
        public Block Block;
        public Table Table;
        public Size AvailableSize;
        public Point LineStart;
        public Point LineEnd;
        public RgbColor StrokeColor;
        public double StrokeThickness;
    }
}

namespace Telerik.Documents.Fixed.Model.Data
{
    public class DocumentInfo
    {
        public string Author { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }
    }
}

namespace Telerik.Documents.Fixed.Model.ColorSpaces
{
    public class RgbColor
    {
        public RgbColor(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }

        public byte R { get; }

        public byte G { get; }

        public byte B { get; }
    }

    public static class RgbColors
    {
        public static RgbColor Black { get; } = new RgbColor(0, 0, 0);
    }
}

namespace Telerik.Documents.Fixed.Model.Fonts
{
    public readonly record struct FontStyle(string Name);

    public static class FontStyles
    {
        public static FontStyle Normal { get; } = new FontStyle("Normal");
    }

    /// <summary>Weight on the 100-900 scale.</summary>
    public readonly record struct FontWeight(int Weight);

    public static class FontWeights
    {
        public static FontWeight Heavy { get; } = new FontWeight(900);
    }
}

namespace Telerik.Documents.Fixed.Model.Text
{
    public class TextProperties
    {
        /// <summary>Font size in DIP for the text inserted after it is set.</summary>
        public double FontSize { get; set; } = Telerik.Documents.Media.Unit.PointToDip(10);
    }
}

namespace Telerik.Documents.Fixed.Model.Graphic
{
    public class GraphicProperties
    {
        public RgbColor StrokeColor { get; set; } = RgbColors.Black;

        public double StrokeThickness { get; set; } = 1;
    }
}

namespace Telerik.Documents.Fixed.Model.Editing.Flow
{
    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right
    }

    public enum VerticalAlignment
    {
        Top
    }
}

namespace Telerik.Documents.Fixed.Model.Editing
{
    /// <summary>The drawing origin on the page.</summary>
    public class Position
    {
        public double X { get; private set; }

        public double Y { get; private set; }

        /// <summary>Moves the origin of what is drawn next to (x, y) from the page's top-left corner.</summary>
        public void Translate(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>Draws blocks, tables and lines on one page at the current position.</summary>
    public class FixedContentEditor
    {
        private readonly Telerik.Documents.Fixed.Model.RadFixedPage page;

        /// <param name="flag">The callers pass false; this stand-in has no option it selects.</param>
        public FixedContentEditor(Telerik.Documents.Fixed.Model.RadFixedPage page, bool flag)
        {
            this.page = page;
        }

        public Position Position { get; } = new Position();

        public GraphicProperties GraphicProperties { get; } = new GraphicProperties();

        public void DrawBlock(Block block)
        {
            if (!block.IsMeasured)
            {
                block.Measure(new Size(page.Size.Width - Position.X, double.PositiveInfinity), CancellationToken.None);
            }
            page.Content.Add(new Telerik.Documents.Fixed.Model.DrawnElement { X = Position.X, Y = Position.Y, Block = block });
        }

        public void DrawTable(Table table, Size availableSize)
        {
            page.Content.Add(new Telerik.Documents.Fixed.Model.DrawnElement { X = Position.X, Y = Position.Y, Table = table, AvailableSize = availableSize });
        }

        /// <summary>A line between two points given relative to the current position, in the current stroke.</summary>
        public void DrawLine(Point start, Point end)
        {
            page.Content.Add(new Telerik.Documents.Fixed.Model.DrawnElement
            {
                X = Position.X,
                Y = Position.Y,
                LineStart = start,
                LineEnd = end,
                StrokeColor = GraphicProperties.StrokeColor,
                StrokeThickness = GraphicProperties.StrokeThickness
            });
        }
    }

    /// <summary>Text of one font each run, with line breaks, laid out within a width.</summary>
    public class Block
    {
        /// <summary>A run of text (Text null for a line break) and the font it is written in.</summary>
        internal sealed class Run
        {
            public string Text;
            public FontFamily FontFamily;
            public FontStyle FontStyle;
            public FontWeight FontWeight;
            public double FontSize;
        }

        internal List<Run> Runs { get; } = new List<Run>();

        internal bool IsMeasured { get; private set; }

        public TextProperties TextProperties { get; } = new TextProperties();

        public HorizontalAlignment HorizontalAlignment { get; set; }

        public VerticalAlignment VerticalAlignment { get; set; }

        public double LeftIndent { get; set; }

        public double RightIndent { get; set; }

        /// <summary>Size the block took when it was last measured.</summary>
        public Size ActualSize { get; private set; }

        public void InsertText(string text)
        {
            InsertText(new FontFamily("Helvetica"), FontStyles.Normal, new FontWeight(400), text);
        }

        public void InsertText(FontFamily fontFamily, FontStyle fontStyle, FontWeight fontWeight, string text)
        {
            Runs.Add(new Run { Text = text ?? "", FontFamily = fontFamily, FontStyle = fontStyle, FontWeight = fontWeight, FontSize = TextProperties.FontSize });
        }

        public void InsertLineBreak()
        {
            Runs.Add(new Run { FontSize = TextProperties.FontSize });
        }

        /// <summary>Lays the text out within availableSize and gives the size it takes (also kept in ActualSize).</summary>
        public Size Measure(Size availableSize, CancellationToken cancellationToken)
        {
            lines = Telerik.Documents.Pdf.TextLayout.Wrap(Runs.Select(r => new Telerik.Documents.Pdf.TextRun { Text = r.Text, Bold = r.FontWeight.Weight >= 600, FontSize = r.FontSize }),
                availableSize.Width - LeftIndent - RightIndent);
            IsMeasured = true;
            ActualSize = new Size(lines.Max(l => l.Width) + LeftIndent + RightIndent, lines.Sum(l => l.Height));
            return ActualSize;
        }

        private List<Telerik.Documents.Pdf.TextLine> lines;

        /// <summary>Writes the measured lines from (x, y), aligned within the width given.</summary>
        internal void Draw(Telerik.Documents.Pdf.PdfWriter writer, double x, double y, double width)
        {
            foreach (var line in lines)
            {
                double free = width - LeftIndent - RightIndent - line.Width;
                double start = x + LeftIndent + (HorizontalAlignment == HorizontalAlignment.Center ? free / 2 : HorizontalAlignment == HorizontalAlignment.Right ? free : 0);
                foreach (var piece in line.Pieces)
                {
                    writer.Text(start + piece.X, y, piece.Text, piece.Bold, piece.FontSize);
                }
                y += line.Height;
            }
        }
    }
}

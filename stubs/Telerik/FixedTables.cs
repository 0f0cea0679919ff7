// Stand-in for Telerik Document Processing (not served here): tables drawn on a fixed document page:
// rows of cells holding text blocks, with borders, padding and backgrounds.
using Telerik.Documents.Fixed.Model.ColorSpaces;
using Telerik.Documents.Fixed.Model.Editing;
using Telerik.Documents.Primitives;

namespace Telerik.Documents.Fixed.Model.Editing.Tables
{
    /// <summary>
    /// Imitates the table part of Telerik's fixed-document model: a table holds rows of cells, each
    /// with text blocks, and the table's default cell properties give the padding and borders of
    /// every cell. When the PDF is exported, TableLayout measures the blocks to choose column
    /// widths and row heights within the available width. It then draws each row's backgrounds,
    /// text and borders, followed by the outline of the table.
    /// </summary>
    public enum BorderCollapse
    {
        Collapse
    }

    public enum TableLayoutType
    {
        AutoFit
    }

    public class Border
    {
        public Border(double thickness, RgbColor color)
        {
            Thickness = thickness;
            Color = color;
        }

        public double Thickness { get; }

        public RgbColor Color { get; }
    }

    /// <summary>The border around the whole table.</summary>
    public class TableBorders
    {
        public TableBorders(Border all)
        {
            All = all;
        }

        public Border All { get; }
    }

    public class TableCellBorders
    {
        public TableCellBorders(Border left, Border top, Border right, Border bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public Border Left { get; }

        public Border Top { get; }

        public Border Right { get; }

        public Border Bottom { get; }
    }

    /// <summary>What every cell of a table has unless the cell says otherwise.</summary>
    public class TableCellProperties
    {
        public TableCellBorders Borders { get; set; }

        public Thickness Padding { get; set; }
    }

    public class Table
    {
        public TableBorders Borders { get; set; }

        public TableCellProperties DefaultCellProperties { get; } = new TableCellProperties();

        public double BorderSpacing { get; set; }

        public BorderCollapse BorderCollapse { get; set; }

        public TableLayoutType LayoutType { get; set; }

        public TableRowCollection Rows { get; } = new TableRowCollection();
    }

    public class TableRowCollection : IEnumerable<TableRow>
    {
        private readonly List<TableRow> rows = new List<TableRow>();

        public TableRow AddTableRow()
        {
            var row = new TableRow();
            rows.Add(row);
            return row;
        }

        public IEnumerator<TableRow> GetEnumerator() => rows.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class TableRow
    {
        public TableCellCollection Cells { get; } = new TableCellCollection();
    }

    public class TableCellCollection : IEnumerable<TableCell>
    {
        private readonly List<TableCell> cells = new List<TableCell>();

        public TableCell AddTableCell()
        {
            var cell = new TableCell();
            cells.Add(cell);
            return cell;
        }

        public IEnumerator<TableCell> GetEnumerator() => cells.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class TableCell
    {
        /// <summary>Wished width in DIP; null lets the layout choose.</summary>
        public double? PreferredWidth { get; set; }

        public RgbColor Background { get; set; }

        /// <summary>Columns the cell spans (HTML colspan).</summary>
        internal int ColumnSpan { get; set; } = 1;

        public BlockCollection Blocks { get; } = new BlockCollection();
    }

    /// <summary>
    /// Column widths and row heights of a table within a width: a column takes its preferred width or its text's
    /// width unbroken, never less than its longest word; when that is too wide, the columns without a preferred
    /// width give way down to their longest word.
    /// </summary>
    internal sealed class TableLayout
    {
        private readonly Table table;
        private readonly List<TableRow> rows;

        public TableLayout(Table table, double availableWidth)
        {
            this.table = table;
            rows = table.Rows.ToList();
            Thickness padding = table.DefaultCellProperties.Padding;
            int columns = rows.Count == 0 ? 0 : rows.Max(r => r.Cells.Sum(c => c.ColumnSpan));
            Widths = new double[columns];
            var least = new double[columns];
            var preferred = new double?[columns];
            foreach (var row in rows)
            {
                int column = 0;
                foreach (var cell in row.Cells)
                {
                    if (cell.ColumnSpan > 1)
                    {
                        column += cell.ColumnSpan;
                        continue;
                    }
                    preferred[column] ??= cell.PreferredWidth;
                    foreach (var block in cell.Blocks)
                    {
                        Widths[column] = Math.Max(Widths[column], block.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity), CancellationToken.None).Width + padding.Left + padding.Right);
                        least[column] = Math.Max(least[column], block.Runs.Where(r => r.Text != null).SelectMany(r => r.Text.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(w => Telerik.Documents.Pdf.FontMetrics.Width(w, r.FontWeight.Weight >= 600, r.FontSize)))
                            .DefaultIfEmpty(0).Max() + block.LeftIndent + block.RightIndent + padding.Left + padding.Right);
                    }
                    column++;
                }
            }
            for (int column = 0; column < columns; column++)
            {
                Widths[column] = Math.Max(preferred[column] ?? Widths[column], least[column]);
            }
            double autoWidth = Enumerable.Range(0, columns).Where(c => preferred[c] == null).Sum(c => Widths[c]);
            double over = Widths.Sum() - availableWidth;
            if (over > 0 && autoWidth > 0)
            {
                double give = Enumerable.Range(0, columns).Where(c => preferred[c] == null).Sum(c => Widths[c] - least[c]);
                for (int column = 0; column < columns; column++)
                {
                    if (preferred[column] == null && give > 0)
                    {
                        Widths[column] -= Math.Min(over, give) * (Widths[column] - least[column]) / give;
                    }
                }
            }
            Heights = rows.Select(row => CellWidths(row).Select((width, column) => row.Cells.ElementAt(column).Blocks.Sum(b => b.Measure(new Size(width - padding.Left - padding.Right, double.PositiveInfinity), CancellationToken.None).Height))
                .DefaultIfEmpty(0).Max() + padding.Top + padding.Bottom).ToArray();
        }

        /// <summary>The width of each cell of the row: the columns it spans.</summary>
        private IEnumerable<double> CellWidths(TableRow row)
        {
            int column = 0;
            foreach (var cell in row.Cells)
            {
                yield return Widths.Skip(column).Take(cell.ColumnSpan).Sum();
                column += cell.ColumnSpan;
            }
        }

        public double[] Widths { get; }

        public double[] Heights { get; }

        /// <summary>Backgrounds, text and cell borders of one row whose top-left corner is (x, y).</summary>
        public void DrawRow(Telerik.Documents.Pdf.PdfWriter writer, int row, double x, double y)
        {
            Thickness padding = table.DefaultCellProperties.Padding;
            // Every cell takes its padding and borders from the table's defaults, because cells
            // here have no properties of their own for these, unlike Telerik's TableCell.
            TableCellBorders borders = table.DefaultCellProperties.Borders;
            double height = Heights[row];
            var widths = CellWidths(rows[row]).ToList();
            int column = 0;
            foreach (var cell in rows[row].Cells)
            {
                double width = widths[column];
                if (cell.Background != null)
                {
                    writer.FillRectangle(x, y, width, height, cell.Background.R, cell.Background.G, cell.Background.B);
                }
                double top = y + padding.Top;
                foreach (var block in cell.Blocks)
                {
                    block.Draw(writer, x + padding.Left, top, width - padding.Left - padding.Right);
                    top += block.ActualSize.Height;
                }
                if (borders != null)
                {
                    Line(writer, borders.Left, x, y, x, y + height);
                    Line(writer, borders.Top, x, y, x + width, y);
                    Line(writer, borders.Right, x + width, y, x + width, y + height);
                    Line(writer, borders.Bottom, x, y + height, x + width, y + height);
                }
                x += width;
                column++;
            }
        }

        /// <summary>The border around the table from top to bottom.</summary>
        public void DrawOutline(Telerik.Documents.Pdf.PdfWriter writer, double x, double top, double bottom)
        {
            Border border = table.Borders?.All;
            double right = x + Widths.Sum();
            Line(writer, border, x, top, right, top);
            Line(writer, border, right, top, right, bottom);
            Line(writer, border, right, bottom, x, bottom);
            Line(writer, border, x, bottom, x, top);
        }

        private static void Line(Telerik.Documents.Pdf.PdfWriter writer, Border border, double x1, double y1, double x2, double y2)
        {
            if (border != null && border.Thickness > 0)
            {
                writer.Line(x1, y1, x2, y2, border.Thickness, border.Color.R, border.Color.G, border.Color.B);
            }
        }
    }

    public class BlockCollection : IEnumerable<Block>
    {
        private readonly List<Block> blocks = new List<Block>();

        public Block AddBlock()
        {
            var block = new Block();
            blocks.Add(block);
            return block;
        }

        public IEnumerator<Block> GetEnumerator() => blocks.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Telerik.Documents.Fixed.FormatProviders.Pdf
{
    public class PdfFormatProvider
    {
        /// <summary>Writes the document as PDF to the stream.</summary>
        public void Export(Telerik.Documents.Fixed.Model.RadFixedDocument document, Stream output, TimeSpan timeout)
        {
            // The timeout argument is ignored here, whereas Telerik's export is cancelled once the
            // timeout passes.
            var writer = new Telerik.Documents.Pdf.PdfWriter { Title = document.DocumentInfo.Title, Author = document.DocumentInfo.Author, Subject = document.DocumentInfo.Description };
            foreach (var page in document.Pages)
            {
                writer.AddPage(page.Size.Width, page.Size.Height);
                foreach (var element in page.Content)
                {
                    if (element.Block != null)
                    {
                        element.Block.Draw(writer, element.X, element.Y, element.Block.ActualSize.Width);
                    }
                    else if (element.Table != null)
                    {
                        var layout = new Telerik.Documents.Fixed.Model.Editing.Tables.TableLayout(element.Table, element.AvailableSize.Width);
                        double y = element.Y;
                        for (int row = 0; row < layout.Heights.Length; row++)
                        {
                            layout.DrawRow(writer, row, element.X, y);
                            y += layout.Heights[row];
                        }
                        layout.DrawOutline(writer, element.X, element.Y, y);
                    }
                    else
                    {
                        writer.Line(element.X + element.LineStart.X, element.Y + element.LineStart.Y, element.X + element.LineEnd.X, element.Y + element.LineEnd.Y,
                            element.StrokeThickness, element.StrokeColor.R, element.StrokeColor.G, element.StrokeColor.B);
                    }
                }
            }
            byte[] pdf = writer.ToArray();
            output.Write(pdf, 0, pdf.Length);
        }
    }
}

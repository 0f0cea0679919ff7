// Stand-in for Telerik Document Processing (not served here): tables drawn on a fixed document page:
// rows of cells holding text blocks, with borders, padding and backgrounds.
using Telerik.Documents.Fixed.Model.ColorSpaces;
using Telerik.Documents.Fixed.Model.Editing;
using Telerik.Documents.Primitives;

namespace Telerik.Documents.Fixed.Model.Editing.Tables
{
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

        public BlockCollection Blocks { get; } = new BlockCollection();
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
            throw new NotImplementedException("Writing PDF comes with the PDF rendering.");
        }
    }
}

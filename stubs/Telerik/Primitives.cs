// Stand-in for Telerik Document Processing (not served here): sizes, points, margins, units, fonts
// and paper sizes shared by the fixed (PDF drawing) and flow (HTML import) documents.
// Lengths are device-independent pixels (DIP), 96 to the inch.
namespace Telerik.Documents.Primitives
{
    public struct Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }

        public double Height { get; set; }
    }

    public struct Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }

    /// <summary>Page margins.</summary>
    public struct Padding
    {
        public Padding(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; }

        public double Top { get; }

        public double Right { get; }

        public double Bottom { get; }
    }

    /// <summary>The same space on all four sides (cell padding).</summary>
    public struct Thickness
    {
        public Thickness(double uniformLength)
        {
            Left = Top = Right = Bottom = uniformLength;
        }

        public double Left { get; }

        public double Top { get; }

        public double Right { get; }

        public double Bottom { get; }
    }
}

namespace Telerik.Documents.Media
{
    public static class Unit
    {
        /// <summary>Typographic points (72 to the inch) to DIP (96 to the inch).</summary>
        public static double PointToDip(double points)
        {
            return points * 96.0 / 72.0;
        }
    }
}

namespace Telerik.Documents.Core.Fonts
{
    public class FontFamily
    {
        public FontFamily(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace Telerik.Documents.Model
{
    public enum PageOrientation
    {
        Portrait,
        Landscape
    }

    public enum PaperTypes
    {
        A4
    }

    public static class PaperTypeConverter
    {
        /// <summary>Portrait size of a paper type in DIP.</summary>
        public static Telerik.Documents.Primitives.Size ToSize(PaperTypes paperType)
        {
            switch (paperType)
            {
                case PaperTypes.A4:
                    return new Telerik.Documents.Primitives.Size(MillimetersToDip(210), MillimetersToDip(297));
                default:
                    throw new ArgumentOutOfRangeException(nameof(paperType));
            }
        }

        private static double MillimetersToDip(double millimeters)
        {
            return millimeters / 25.4 * 96.0;
        }
    }
}

// Stand-in for Telerik Document Processing (not served here): the flow layout behind the HTML-to-PDF export.
// The imported HTML is read into elements; headings, paragraphs, divisions, list items and line breaks become
// text blocks and tables become tables of the fixed model (FixedTables.cs), which flow down the section's pages
// (a table row that does not fit starts a new page, repeating the table's header rows). Of the style sheets
// (<style> and linked ones) only font-size and font-weight of plain element selectors, and inline
// font-size, font-weight, background-color and display:none are read.
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using Telerik.Documents.Core.Fonts;
using Telerik.Documents.Fixed.Model.ColorSpaces;
using Telerik.Documents.Fixed.Model.Editing;
using Telerik.Documents.Fixed.Model.Editing.Tables;
using Telerik.Documents.Fixed.Model.Fonts;
using Telerik.Documents.Flow.Model;
using Telerik.Documents.Pdf;
using Telerik.Documents.Primitives;

namespace Telerik.Documents.Flow.Layout
{
    internal static class HtmlLayout
    {
        private sealed class Element
        {
            public string Name;
            public string Attributes = "";
            public Element Parent;
            public readonly List<object> Children = new List<object>();
        }

        /// <summary>Font of an element: size in DIP (CSS px) and weight.</summary>
        private readonly record struct Font(double Size, bool Bold);

        private static readonly Regex Token = new Regex(@"<!--.*?-->|<!\w[^>]*>|<(/?)([a-zA-Z][a-zA-Z0-9]*)((?:[^>""']|""[^""]*""|'[^']*')*)>|[^<]+|<", RegexOptions.Singleline);
        private static readonly Regex RawText = new Regex(@"<(style|script|title)\b[^>]*>(.*?)</\1\s*>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        private static readonly Regex CssRule = new Regex(@"([^{}]+)\{([^{}]*)\}");
        private static readonly HashSet<string> Void = new HashSet<string> { "br", "img", "meta", "link", "input", "hr", "col", "source", "wbr", "area", "base" };
        /// <summary>
        /// Images are dropped in this stub, so an img leaves neither a picture nor any space.
        /// Telerik's HTML import reads images into the document.
        /// </summary>
        private static readonly HashSet<string> Skipped = new HashSet<string> { "head", "script", "style", "title", "meta", "link", "img", "input", "select", "button", "textarea", "svg", "canvas" };
        private static readonly HashSet<string> BlockLevel = new HashSet<string> { "p", "div", "h1", "h2", "h3", "h4", "h5", "h6", "ul", "ol", "li", "section", "header", "footer", "article", "form", "center", "nav", "main", "hr", "dl", "dt", "dd", "blockquote", "pre", "caption", "fieldset", "legend", "address", "aside" };
        private static readonly Dictionary<string, double> HeadingSizes = new Dictionary<string, double> { ["h1"] = 2, ["h2"] = 1.5, ["h3"] = 1.17, ["h4"] = 1, ["h5"] = 0.83, ["h6"] = 0.67 };
        private static readonly Border CellBorder = new Border(0.75, new RgbColor(150, 150, 150));

        /// <summary>Lays the document's HTML out on the first section's pages and gives the PDF.</summary>
        public static byte[] Render(RadFlowDocument document)
        {
            Section section = document.Sections.FirstOrDefault() ?? new Section { PageSize = Telerik.Documents.Model.PaperTypeConverter.ToSize(Telerik.Documents.Model.PaperTypes.A4), PageMargins = new Padding(96, 96, 96, 96) };
            var styles = new List<string>(document.StyleSheets);
            styles.AddRange(RawText.Matches(document.Html).Where(m => m.Groups[1].Value.Equals("style", StringComparison.OrdinalIgnoreCase)).Select(m => m.Groups[2].Value));
            var rules = ReadStyleSheets(styles);
            Element root = Parse(RawText.Replace(document.Html, ""));

            var layout = new Builder(rules);
            layout.Walk(root, new Font(16, false));
            layout.EndBlock(0);

            var writer = new PdfWriter();
            double width = section.PageSize.Width - section.PageMargins.Left - section.PageMargins.Right;
            double bottom = section.PageSize.Height - section.PageMargins.Bottom;
            double y = section.PageMargins.Top;
            writer.AddPage(section.PageSize.Width, section.PageSize.Height);
            void NewPage()
            {
                writer.AddPage(section.PageSize.Width, section.PageSize.Height);
                y = section.PageMargins.Top;
            }
            foreach (var (item, spaceAfter, headerRows) in layout.Items)
            {
                if (item is Block block)
                {
                    block.Measure(new Size(width, double.PositiveInfinity), CancellationToken.None);
                    if (y + block.ActualSize.Height > bottom && y > section.PageMargins.Top)
                    {
                        NewPage();
                    }
                    block.Draw(writer, section.PageMargins.Left, y, width);
                    y += block.ActualSize.Height + spaceAfter;
                }
                else if (item is Table table)
                {
                    var tableLayout = new TableLayout(table, width);
                    double top = y;
                    for (int row = 0; row < tableLayout.Heights.Length; row++)
                    {
                        if (y + tableLayout.Heights[row] > bottom && y > section.PageMargins.Top && row > headerRows)
                        {
                            tableLayout.DrawOutline(writer, section.PageMargins.Left, top, y);
                            NewPage();
                            top = y;
                            for (int header = 0; header < headerRows; header++)
                            {
                                tableLayout.DrawRow(writer, header, section.PageMargins.Left, y);
                                y += tableLayout.Heights[header];
                            }
                        }
                        tableLayout.DrawRow(writer, row, section.PageMargins.Left, y);
                        y += tableLayout.Heights[row];
                    }
                    tableLayout.DrawOutline(writer, section.PageMargins.Left, top, y);
                    y += spaceAfter;
                }
            }
            return writer.ToArray();
        }

        /// <summary>Turns elements into blocks and tables, one block for each run of inline content.</summary>
        private sealed class Builder
        {
            private readonly Dictionary<string, Dictionary<string, string>> rules;
            private Block block;

            public Builder(Dictionary<string, Dictionary<string, string>> rules)
            {
                this.rules = rules;
            }

            public List<(object Item, double SpaceAfter, int HeaderRows)> Items { get; } = new List<(object, double, int)>();

            public void EndBlock(double spaceAfter)
            {
                if (block != null && block.Runs.Any(r => r.Text == null || r.Text.Trim().Length > 0))
                {
                    Items.Add((block, spaceAfter, 0));
                }
                else if (Items.Count > 0 && spaceAfter > 0)
                {
                    Items[^1] = (Items[^1].Item, Math.Max(Items[^1].SpaceAfter, spaceAfter), Items[^1].HeaderRows);
                }
                block = null;
            }

            public void Walk(Element element, Font font)
            {
                foreach (object child in element.Children)
                {
                    if (child is string text)
                    {
                        text = Regex.Replace(WebUtility.HtmlDecode(text), @"\s+", " ");
                        if (text.Length > 0 && (block != null || text.Trim().Length > 0))
                        {
                            Insert(text, font);
                        }
                        continue;
                    }
                    var e = (Element)child;
                    var style = StyleOf(e);
                    if (Skipped.Contains(e.Name) || (style.TryGetValue("display", out var display) && display == "none"))
                    {
                        continue;
                    }
                    Font inner = FontOf(e, style, font);
                    if (e.Name == "br")
                    {
                        block ??= new Block();
                        block.TextProperties.FontSize = font.Size;
                        block.InsertLineBreak();
                    }
                    else if (e.Name == "table")
                    {
                        EndBlock(0);
                        Table(e, inner);
                    }
                    else if (BlockLevel.Contains(e.Name))
                    {
                        EndBlock(0);
                        if (e.Name == "li")
                        {
                            // Every list item gets a bullet, also inside ol. Telerik imports
                            // ordered lists as numbered lists.
                            Insert("\u2022 ", inner);
                        }
                        Walk(e, inner);
                        EndBlock(e.Name == "p" || e.Name.Length == 2 && e.Name[0] == 'h' && char.IsDigit(e.Name[1]) ? inner.Size * 0.6 : 0);
                    }
                    else
                    {
                        Walk(e, inner);
                    }
                }
            }

            private void Insert(string text, Font font)
            {
                block ??= new Block();
                block.TextProperties.FontSize = font.Size;
                // Text is always upright Helvetica in this stub, because font-family, font-style
                // and the italics of em and i are not read. Telerik applies them.
                block.InsertText(new FontFamily("Helvetica"), FontStyles.Normal, new FontWeight(font.Bold ? 700 : 400), text);
            }

            /// <summary>Rows (thead, tbody, tfoot or direct) of cells (th, td); each cell's content in blocks.</summary>
            private void Table(Element element, Font font)
            {
                var table = new Table();
                table.Borders = new TableBorders(CellBorder);
                table.DefaultCellProperties.Borders = new TableCellBorders(CellBorder, CellBorder, CellBorder, CellBorder);
                table.DefaultCellProperties.Padding = new Thickness(2);
                int headerRows = 0;
                bool inHeader = true;
                foreach (var (row, rowFont, isHead) in Rows(element, font, false))
                {
                    var cells = row.Children.OfType<Element>().Where(c => c.Name == "td" || c.Name == "th").ToList();
                    if (cells.Count == 0)
                    {
                        continue;
                    }
                    inHeader &= isHead || cells.All(c => c.Name == "th");
                    headerRows += inHeader ? 1 : 0;
                    TableRow tableRow = table.Rows.AddTableRow();
                    var rowStyle = StyleOf(row);
                    foreach (var cell in cells)
                    {
                        var cellStyle = StyleOf(cell);
                        TableCell tableCell = tableRow.Cells.AddTableCell();
                        // Only colspan is read here and rowspan is ignored, while Telerik merges a
                        // cell down over the rows it spans.
                        tableCell.ColumnSpan = int.TryParse(Attribute(cell, "colspan"), out int span) && span > 1 ? span : 1;
                        tableCell.Background = Color(cellStyle) ?? Color(rowStyle);
                        var content = new Builder(rules);
                        content.Walk(cell, FontOf(cell, cellStyle, rowFont));
                        content.EndBlock(0);
                        foreach (var item in content.Items)
                        {
                            if (item.Item is Block b)
                            {
                                Block added = tableCell.Blocks.AddBlock();
                                added.Runs.AddRange(b.Runs);
                            }
                        }
                        if (!tableCell.Blocks.Any())
                        {
                            tableCell.Blocks.AddBlock();
                        }
                    }
                }
                if (table.Rows.Any())
                {
                    Items.Add((table, font.Size * 0.6, headerRows == table.Rows.Count() ? 0 : headerRows));
                }
            }

            private IEnumerable<(Element Row, Font Font, bool Head)> Rows(Element element, Font font, bool head)
            {
                foreach (var child in element.Children.OfType<Element>())
                {
                    var style = StyleOf(child);
                    if (style.TryGetValue("display", out var display) && display == "none")
                    {
                        continue;
                    }
                    if (child.Name == "tr")
                    {
                        yield return (child, FontOf(child, style, font), head);
                    }
                    else if (child.Name == "thead" || child.Name == "tbody" || child.Name == "tfoot")
                    {
                        foreach (var row in Rows(child, FontOf(child, style, font), child.Name == "thead"))
                        {
                            yield return row;
                        }
                    }
                }
            }

            /// <summary>The element's declarations: its element selector's, then its style attribute's.</summary>
            private Dictionary<string, string> StyleOf(Element element)
            {
                var style = rules.TryGetValue(element.Name, out var byName) ? new Dictionary<string, string>(byName) : new Dictionary<string, string>();
                foreach (var (name, value) in Declarations(Attribute(element, "style")))
                {
                    style[name] = value;
                }
                return style;
            }

            private static Font FontOf(Element element, Dictionary<string, string> style, Font parent)
            {
                double size = HeadingSizes.TryGetValue(element.Name, out var factor) ? parent.Size * factor : element.Name == "small" ? parent.Size * 0.83 : parent.Size;
                bool bold = parent.Bold || HeadingSizes.ContainsKey(element.Name) || element.Name is "b" or "strong" or "th";
                if (style.TryGetValue("font-size", out var fontSize))
                {
                    var m = Regex.Match(fontSize, @"^([0-9.]+)\s*(px|pt|em|rem|%)$");
                    if (m.Success)
                    {
                        double value = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
                        size = m.Groups[2].Value switch { "px" => value, "pt" => value * 96 / 72, "em" => parent.Size * value, "rem" => 16 * value, _ => parent.Size * value / 100 };
                    }
                }
                if (style.TryGetValue("font-weight", out var weight))
                {
                    bold = weight == "bold" || weight == "bolder" || (int.TryParse(weight, out int w) && w >= 600);
                }
                return new Font(size, bold);
            }

            private static RgbColor Color(Dictionary<string, string> style)
            {
                if (!style.TryGetValue("background-color", out var value) && !style.TryGetValue("background", out value))
                {
                    return null;
                }
                // Only #rgb and #rrggbb values give a background in this stub, so named colors and
                // rgb() give none. Telerik's style reading understands them.
                var m = Regex.Match(value, @"#([0-9a-fA-F]{6}|[0-9a-fA-F]{3})\b");
                if (!m.Success)
                {
                    return null;
                }
                string hex = m.Groups[1].Value.Length == 3 ? string.Concat(m.Groups[1].Value.Select(c => new string(c, 2))) : m.Groups[1].Value;
                return new RgbColor(Convert.ToByte(hex.Substring(0, 2), 16), Convert.ToByte(hex.Substring(2, 2), 16), Convert.ToByte(hex.Substring(4, 2), 16));
            }
        }

        /// <summary>Declarations of plain element selectors (h1, th, body…), later ones overriding earlier ones.</summary>
        private static Dictionary<string, Dictionary<string, string>> ReadStyleSheets(IEnumerable<string> styleSheets)
        {
            var rules = new Dictionary<string, Dictionary<string, string>>();
            foreach (string sheet in styleSheets)
            {
                foreach (Match rule in CssRule.Matches(Regex.Replace(sheet, @"/\*.*?\*/|@[^{;]*;", "", RegexOptions.Singleline)))
                {
                    foreach (string selector in rule.Groups[1].Value.Split(',').Select(x => x.Trim().ToLowerInvariant()).Where(x => Regex.IsMatch(x, "^[a-z][a-z0-9]*$")))
                    {
                        if (!rules.TryGetValue(selector, out var declarations))
                        {
                            rules[selector] = declarations = new Dictionary<string, string>();
                        }
                        foreach (var (name, value) in Declarations(rule.Groups[2].Value))
                        {
                            declarations[name] = value;
                        }
                    }
                }
            }
            return rules;
        }

        private static IEnumerable<(string Name, string Value)> Declarations(string text)
        {
            foreach (string declaration in (text ?? "").Split(';'))
            {
                int colon = declaration.IndexOf(':');
                if (colon > 0)
                {
                    yield return (declaration.Substring(0, colon).Trim().ToLowerInvariant(), declaration.Substring(colon + 1).Replace("!important", "").Trim().ToLowerInvariant());
                }
            }
        }

        private static string Attribute(Element element, string name)
        {
            var m = Regex.Match(element.Attributes, @"\b" + name + @"\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))", RegexOptions.IgnoreCase);
            return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value) : null;
        }

        /// <summary>Reads the markup into elements, closing what is left open as a browser would (most of it).</summary>
        private static Element Parse(string html)
        {
            var root = new Element { Name = "#root" };
            Element current = root;
            foreach (Match token in Token.Matches(html))
            {
                if (!token.Groups[2].Success)
                {
                    if (!token.Value.StartsWith("<!"))
                    {
                        current.Children.Add(token.Value);
                    }
                    continue;
                }
                string name = token.Groups[2].Value.ToLowerInvariant();
                if (token.Groups[1].Value == "/")
                {
                    for (Element open = current; open != null; open = open.Parent)
                    {
                        if (open.Name == name)
                        {
                            current = open.Parent ?? root;
                            break;
                        }
                    }
                    continue;
                }
                // A new cell, row or item closes the one still open.
                string[] closes = name switch { "td" or "th" => new[] { "td", "th" }, "tr" => new[] { "tr", "td", "th" }, "li" => new[] { "li" }, "p" => new[] { "p" }, _ => Array.Empty<string>() };
                while (closes.Contains(current.Name))
                {
                    current = current.Parent;
                }
                var element = new Element { Name = name, Attributes = token.Groups[3].Value, Parent = current };
                current.Children.Add(element);
                if (!Void.Contains(name) && !token.Groups[3].Value.TrimEnd().EndsWith("/"))
                {
                    current = element;
                }
            }
            return root;
        }
    }
}

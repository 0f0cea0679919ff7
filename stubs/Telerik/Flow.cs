// Stand-in for Telerik Document Processing (not served here): HTML imported into a flow document
// (sections with page size, orientation and margins; linked style sheets fetched through the
// LoadStyleSheetFromUri event) and its PDF export: the HTML's headings, paragraphs, line breaks, lists and
// tables flow onto the section's pages (HtmlLayout.cs), written by PdfWriter.cs.
using System.Text.RegularExpressions;
using Telerik.Documents.Flow.Model;
using Telerik.Documents.Model;
using Telerik.Documents.Primitives;

namespace Telerik.Documents.Flow.Model
{
    public class RadFlowDocument
    {
        public List<Section> Sections { get; } = new List<Section>();

        /// <summary>The imported HTML markup.</summary>
        internal string Html { get; set; }

        /// <summary>Style sheets the linked ones were resolved to, in link order.</summary>
        internal List<string> StyleSheets { get; } = new List<string>();
    }

    public class Section
    {
        public PageOrientation PageOrientation { get; set; }

        public Padding PageMargins { get; set; }

        public Size PageSize { get; set; }
    }
}

namespace Telerik.Documents.Flow.FormatProviders.Html
{
    public class LoadStyleSheetFromUriEventArgs : EventArgs
    {
        public LoadStyleSheetFromUriEventArgs(string uri)
        {
            Uri = uri;
        }

        /// <summary>The href of the linked style sheet.</summary>
        public string Uri { get; }

        internal string StyleSheetContent { get; private set; }

        public void SetStyleSheetContent(string styleSheetContent)
        {
            StyleSheetContent = styleSheetContent;
        }
    }

    public class HtmlImportSettings
    {
        /// <summary>Raised for each linked style sheet; the handler gives its text with SetStyleSheetContent.</summary>
        public event EventHandler<LoadStyleSheetFromUriEventArgs> LoadStyleSheetFromUri;

        internal string LoadStyleSheet(object sender, string uri)
        {
            var args = new LoadStyleSheetFromUriEventArgs(uri);
            LoadStyleSheetFromUri?.Invoke(sender, args);
            return args.StyleSheetContent;
        }
    }

    public class HtmlFormatProvider
    {
        private static readonly Regex LinkTag = new Regex("<link\\b[^>]*>", RegexOptions.IgnoreCase);
        private static readonly Regex Href = new Regex("href\\s*=\\s*[\"']([^\"']*)[\"']", RegexOptions.IgnoreCase);
        private static readonly Regex StyleSheetRel = new Regex("rel\\s*=\\s*[\"']?stylesheet", RegexOptions.IgnoreCase);

        public HtmlImportSettings ImportSettings { get; } = new HtmlImportSettings();

        /// <summary>
        /// Reads the HTML into a document of one A4 portrait section (margins 1 inch), asking for the
        /// text of each linked style sheet. Nothing here is slow, so the timeout is not checked.
        /// </summary>
        public RadFlowDocument Import(string html, TimeSpan timeout)
        {
            var document = new RadFlowDocument { Html = html ?? "" };
            foreach (Match link in LinkTag.Matches(document.Html))
            {
                Match href = Href.Match(link.Value);
                if (href.Success && StyleSheetRel.IsMatch(link.Value))
                {
                    string styles = ImportSettings.LoadStyleSheet(this, href.Groups[1].Value);
                    if (styles != null)
                    {
                        document.StyleSheets.Add(styles);
                    }
                }
            }
            document.Sections.Add(new Section
            {
                PageOrientation = PageOrientation.Portrait,
                PageMargins = new Padding(96, 96, 96, 96),
                PageSize = PaperTypeConverter.ToSize(PaperTypes.A4)
            });
            return document;
        }
    }
}

namespace Telerik.Documents.Flow.FormatProviders.Pdf
{
    public class PdfFormatProvider
    {
        /// <summary>Lays the document out on its sections' pages and gives the PDF bytes.</summary>
        public byte[] Export(RadFlowDocument document, TimeSpan timeout)
        {
            return Telerik.Documents.Flow.Layout.HtmlLayout.Render(document);
        }
    }
}

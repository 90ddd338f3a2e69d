// Stand-in for Microsoft.ReportViewer.WebForms (not served by any registry here): the report viewer shows
// the table of the loaded RDLC definition (header captions over the data source's rows for its fields) as
// HTML and renders it as a minimal PDF, an Excel 2003 XML sheet or PNG page images.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;

namespace Microsoft.Reporting.WebForms
{
    public delegate Stream CreateStreamCallback(string name, string extension, Encoding encoding, string mimeType, bool willSeek);

    public class Warning
    {
        public string Message { get; set; }
    }

    public class ReportDataSource
    {
        public ReportDataSource(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class ReportDataSourceCollection : Collection<ReportDataSource>
    {
    }

    public class LocalReport
    {
        private string definition;

        public LocalReport()
        {
            DataSources = new ReportDataSourceCollection();
        }

        public ReportDataSourceCollection DataSources { get; private set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// Stored but never read in this stub, unlike the library, where external images in a
        /// report show only when this is true.
        /// </summary>
        public bool EnableExternalImages { get; set; }

        public void LoadReportDefinition(Stream stream)
        {
            definition = new StreamReader(stream).ReadToEnd();
        }

        /// <summary>
        /// Does nothing in this stub, unlike the library's Refresh, which re-runs the report; here
        /// GetLines reads the data sources again at every render.
        /// </summary>
        public void Refresh()
        {
        }

        // The table of the report: its captions, then a row of text for each data row.
        internal List<string[]> GetLines()
        {
            List<string[]> lines = new List<string[]>();
            if (definition == null)
                return lines;
            XDocument doc = XDocument.Parse(definition);
            string[] header = Values(doc, "Header");
            string[] fields = Values(doc, "Details").Select(v => v.StartsWith("=Fields!") ? v.Substring(8, v.Length - 14) : v).ToArray();
            lines.Add(header);
            DataTable data = DataSources.Select(d => d.Value).OfType<DataTable>().FirstOrDefault();
            if (data != null)
                foreach (DataRow row in data.Rows)
                    lines.Add(fields.Select(f => data.Columns.Contains(f) ? Convert.ToString(row[f], CultureInfo.CurrentCulture) : "").ToArray());
            return lines;
        }

        private static string[] Values(XDocument doc, string section)
        {
            XElement element = doc.Descendants().FirstOrDefault(e => e.Name.LocalName == section);
            if (element == null)
                return new string[0];
            return element.Descendants().Where(e => e.Name.LocalName == "Value").Select(e => e.Value).ToArray();
        }

        /// <summary>
        /// deviceInfo is ignored in this stub, so a PageWidth passed by ReportPrintHelper has no
        /// effect, unlike the library, which lays out its pages by it.
        /// </summary>
        public byte[] Render(string format, string deviceInfo, out string mimeType, out string encoding, out string fileNameExtension, out string[] streams, out Warning[] warnings)
        {
            encoding = null;
            streams = new string[0];
            warnings = new Warning[0];
            switch (format.ToUpperInvariant())
            {
                case "PDF":
                    mimeType = "application/pdf";
                    fileNameExtension = "pdf";
                    return Pdf(GetLines());
                case "EXCEL":
                    mimeType = "application/vnd.ms-excel";
                    fileNameExtension = "xls";
                    return Excel(GetLines());
                case "IMAGE":
                    mimeType = "image/png";
                    fileNameExtension = "png";
                    // Returns only the first page, as PNG, in this stub; the library's IMAGE
                    // format gives a TIFF of all pages by default.
                    return Pages(GetLines())[0];
                default:
                    throw new NotSupportedException("Rendering format " + format);
            }
        }

        /// <summary>
        /// deviceInfo is ignored in this stub and every page is written as PNG, one stream per
        /// page.
        /// </summary>
        public void Render(string format, string deviceInfo, CreateStreamCallback createStream, out Warning[] warnings)
        {
            warnings = new Warning[0];
            int page = 0;
            foreach (byte[] image in Pages(GetLines()))
            {
                Stream stream = createStream("page" + page++, "png", null, "image/png", true);
                stream.Write(image, 0, image.Length);
            }
        }

        private const int LinesPerPage = 50;

        private static byte[] Pdf(List<string[]> lines)
        {
            List<string> objects = new List<string>();
            List<int> pageIds = new List<int>();
            int pageCount = Math.Max(1, (lines.Count + LinesPerPage - 1) / LinesPerPage);
            objects.Add("<< /Type /Catalog /Pages 2 0 R >>");
            objects.Add(null);
            objects.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>");
            for (int p = 0; p < pageCount; p++)
            {
                StringBuilder content = new StringBuilder("BT /F1 9 Tf 36 806 Td 12 TL\n");
                foreach (string[] line in lines.Skip(p * LinesPerPage).Take(LinesPerPage))
                {
                    string text = string.Join("    ", line).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
                    content.Append("(" + text + ") Tj T*\n");
                }
                content.Append("ET");
                objects.Add("<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream");
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + objects.Count + " 0 R >>");
                pageIds.Add(objects.Count);
            }
            objects[1] = "<< /Type /Pages /Kids [" + string.Join(" ", pageIds.Select(i => i + " 0 R")) + "] /Count " + pageCount + " >>";
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append(offset.ToString("D10") + " 00000 n \n");
            pdf.Append("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            return Encoding.GetEncoding("iso-8859-1").GetBytes(pdf.ToString());
        }

        private static byte[] Excel(List<string[]> lines)
        {
            StringBuilder xml = new StringBuilder("<?xml version=\"1.0\"?>\n<?mso-application progid=\"Excel.Sheet\"?>\n");
            xml.Append("<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\">\n<Worksheet ss:Name=\"Report\"><Table>\n");
            foreach (string[] line in lines)
                xml.Append("<Row>" + string.Concat(line.Select(v => "<Cell><Data ss:Type=\"String\">" + SecurityElement.Escape(v) + "</Data></Cell>")) + "</Row>\n");
            xml.Append("</Table></Worksheet></Workbook>\n");
            return Encoding.UTF8.GetBytes(xml.ToString());
        }

        private static List<byte[]> Pages(List<string[]> lines)
        {
            List<byte[]> pages = new List<byte[]>();
            for (int p = 0; p == 0 || p * LinesPerPage < lines.Count; p++)
            {
                using (Bitmap bitmap = new Bitmap(827, 1169))
                using (Graphics g = Graphics.FromImage(bitmap))
                using (Font font = new Font(FontFamily.GenericSansSerif, 9))
                {
                    g.Clear(Color.White);
                    int y = 30;
                    foreach (string[] line in lines.Skip(p * LinesPerPage).Take(LinesPerPage))
                    {
                        g.DrawString(string.Join("    ", line), font, Brushes.Black, 30, y);
                        y += 20;
                    }
                    MemoryStream ms = new MemoryStream();
                    bitmap.Save(ms, ImageFormat.Png);
                    pages.Add(ms.ToArray());
                }
            }
            return pages;
        }
    }

    // The viewer keeps its report in the session across postbacks, as the real control does.
    public class ReportViewer : WebControl
    {
        private LocalReport localReport;

        private string Key
        {
            get { return "ReportViewer:" + UniqueID; }
        }

        public LocalReport LocalReport
        {
            get
            {
                if (localReport == null)
                {
                    if (Page != null && Page.IsPostBack)
                        localReport = Page.Session[Key] as LocalReport;
                    if (localReport == null)
                        Reset();
                }
                return localReport;
            }
        }

        public void Reset()
        {
            localReport = new LocalReport();
            if (Page != null)
                Page.Session[Key] = localReport;
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            List<string[]> lines = LocalReport.GetLines();
            if (lines.Count == 0)
                return;
            writer.Write("<table class=\"Report\" border=\"1\" cellspacing=\"0\" cellpadding=\"3\">");
            for (int i = 0; i < lines.Count; i++)
            {
                string cell = i == 0 ? "th" : "td";
                writer.Write("<tr>" + string.Concat(lines[i].Select(v => "<" + cell + ">" + HttpUtility.HtmlEncode(v) + "</" + cell + ">")) + "</tr>");
            }
            writer.Write("</table>");
        }
    }
}

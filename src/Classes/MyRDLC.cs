/*
 * Builds, in memory, an RDLC report definition for a flat table report, colouring its header and
 * detail rows with background colours read from the session theme's stylesheets.
 * GenerateReportFromDataset sorts the rows of p_sy_report_att by attrib_sequence and makes each
 * row a field and a fixed-width column. It then has writeRow write a header row of captions and a
 * detail row of field expressions. It also stores a width in Session["ReportWidth"] and sets the
 * caller's page height, and it returns the stream rewound to its start.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;

public class MyRDLC
{
    /// <summary>
    /// Width in inches of every table column; the report width is this times the number of fields.
    /// </summary>
    private const float fColumnWidth = 1.5f;

    // The value of a property of a class in the theme's stylesheets, "" when absent.
    public string getCSSPropertyValue(string strSelector, string strProperty)
    {
        try
        {
            // Needs Session["theme"]; each .css file of that theme folder is searched, and the
            // first file whose block holds the property wins.
            string strDir = HttpContext.Current.Server.MapPath("~/App_Themes/" + HttpContext.Current.Session["theme"]);
            foreach (string strFile in Directory.GetFiles(strDir, "*.css"))
            {
                // Takes the first block in the file where the selector is followed directly by an
                // opening brace, so a grouped rule that ends in this selector also counts.
                Match block = Regex.Match(File.ReadAllText(strFile), Regex.Escape(strSelector) + @"\s*\{([^}]*)\}", RegexOptions.IgnoreCase);
                if (!block.Success)
                    continue;
                // The property must start the block or follow a semicolon or whitespace, so asking
                // for color skips background-color, where a hyphen comes first; in "{
                // background-color: #EEE }" the value "#EEE " stops at the brace and is trimmed to
                // "#EEE".
                Match value = Regex.Match(block.Groups[1].Value, @"(^|;|\s)" + Regex.Escape(strProperty) + @"\s*:\s*([^;]+)", RegexOptions.IgnoreCase);
                if (value.Success)
                    return value.Groups[2].Value.Trim();
            }
        }
        catch (Exception err)
        {
            // An error gives "", the same as an absent property, so writeRow then writes no Style.
            LogWriter.WriteLog("getCSSPropertyValue: Error: " + err.Message);
        }
        return "";
    }

    // The RDLC definition of the report: a table with the caption of each selected field over that field's values.
    public void GenerateReportFromDataset(DataSet dsInput, ref MemoryStream memStr, ref float pageHeight)
    {
        // Select() with no filter returns all rows, copied into a list so they can be sorted
        // without changing the table.
        List<DataRow> fields = new List<DataRow>(dsInput.Tables["p_sy_report_att"].Select());
        // Rows whose attrib_sequence is empty or not an integer sort as 0; List.Sort is not
        // stable, so rows with equal sequences may come out in any order.
        fields.Sort(delegate(DataRow a, DataRow b) { return getSequence(a).CompareTo(getSequence(b)); });
        // With no fields the width is still one column of 1.5in; 4 fields give 6in.
        float fWidth = Math.Max(fields.Count, 1) * fColumnWidth;
        // The page height is fixed at 11 inches, whatever the field count, and is written into the
        // definition below.
        pageHeight = 11f;
        // Written with a dot in any culture and one inch wider than the body, so 4 fields give
        // "7".
        HttpContext.Current.Session["ReportWidth"] = (fWidth + 1f).ToString(CultureInfo.InvariantCulture);

        memStr = new MemoryStream();
        XmlWriterSettings settings = new XmlWriterSettings();
        // UTF-8 without a byte order mark; CloseOutput false keeps memStr open after the writer is
        // disposed, so it can be rewound and read.
        settings.Encoding = new UTF8Encoding(false);
        settings.CloseOutput = false;
        using (XmlWriter w = XmlWriter.Create(memStr, settings))
        {
            w.WriteStartElement("Report", "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition");
            w.WriteStartElement("DataSets");
            w.WriteStartElement("DataSet");
            w.WriteAttributeString("Name", "DataSet1");
            w.WriteStartElement("Fields");
            // Each field is named after attrib_id and bound to the data column of that name, so
            // the data source must hold columns with those names.
            foreach (DataRow dr in fields)
            {
                w.WriteStartElement("Field");
                w.WriteAttributeString("Name", dr["attrib_id"].ToString());
                w.WriteElementString("DataField", dr["attrib_id"].ToString());
                w.WriteEndElement();
            }
            w.WriteEndElement();
            w.WriteEndElement();
            w.WriteEndElement();
            w.WriteStartElement("Body");
            w.WriteStartElement("ReportItems");
            w.WriteStartElement("Table");
            w.WriteAttributeString("Name", "table1");
            w.WriteElementString("DataSetName", "DataSet1");
            w.WriteStartElement("TableColumns");
            foreach (DataRow dr in fields)
            {
                w.WriteStartElement("TableColumn");
                w.WriteElementString("Width", fColumnWidth.ToString(CultureInfo.InvariantCulture) + "in");
                w.WriteEndElement();
            }
            w.WriteEndElement();
            // Header cells show captions and detail cells show field values; each row's colour
            // comes from the theme class .Grid_Header or .Grid_Row1.
            writeRow(w, "Header", fields, true, getCSSPropertyValue(".Grid_Header", "background-color"));
            writeRow(w, "Details", fields, false, getCSSPropertyValue(".Grid_Row1", "background-color"));
            w.WriteEndElement();
            w.WriteEndElement();
            // The body height is fixed at 2 inches.
            w.WriteElementString("Height", "2in");
            w.WriteEndElement();
            // The body width alone, without the extra inch stored in the session.
            w.WriteElementString("Width", fWidth.ToString(CultureInfo.InvariantCulture) + "in");
            w.WriteElementString("PageHeight", pageHeight.ToString(CultureInfo.InvariantCulture) + "in");
            w.WriteEndElement();
        }
        // Rewound so the caller can read the definition from its start.
        memStr.Position = 0;
    }

    /// <summary>
    /// attrib_sequence as an int, 0 when it does not parse, since TryParse leaves 0 on failure.
    /// </summary>
    private int getSequence(DataRow dr)
    {
        int i;
        int.TryParse(dr["attrib_sequence"].ToString(), out i);
        return i;
    }

    /// <summary>
    /// Writes one Header or Details section with a single 0.25in row holding a textbox per field,
    /// named section_attrib_id so names stay unique across the two sections.
    /// </summary>
    private void writeRow(XmlWriter w, string strSection, List<DataRow> fields, bool bHeader, string strColor)
    {
        w.WriteStartElement(strSection);
        w.WriteStartElement("TableRows");
        w.WriteStartElement("TableRow");
        w.WriteElementString("Height", "0.25in");
        w.WriteStartElement("TableCells");
        foreach (DataRow dr in fields)
        {
            w.WriteStartElement("TableCell");
            w.WriteStartElement("ReportItems");
            w.WriteStartElement("Textbox");
            w.WriteAttributeString("Name", strSection + "_" + dr["attrib_id"].ToString());
            // A detail cell gets an expression such as =Fields!amount.Value, a header cell the
            // plain caption.
            w.WriteElementString("Value", bHeader ? dr["caption"].ToString() : "=Fields!" + dr["attrib_id"].ToString() + ".Value");
            // An empty colour, as getCSSPropertyValue returns when the property is absent or
            // lookup fails, leaves the cell without a Style element.
            if (strColor != "")
            {
                w.WriteStartElement("Style");
                w.WriteElementString("BackgroundColor", strColor);
                w.WriteEndElement();
            }
            w.WriteEndElement();
            w.WriteEndElement();
            w.WriteEndElement();
        }
        w.WriteEndElement();
        w.WriteEndElement();
        w.WriteEndElement();
        w.WriteEndElement();
    }
}

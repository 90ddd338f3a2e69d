/*
 * Exports a ReportViewer's local report as PDF or Excel straight to the HTTP response. It passes
 * the given width in inches as the device PageWidth and names the file after the report's
 * DisplayName, or Report when that is empty.
 */
using System;
using System.Web;
using Microsoft.Reporting.WebForms;

public enum EXPORT_TYPE
{
    EXPORT_EXCEL,
    EXPORT_PDF
}

public class ReportPrintHelper
{
    // Renders the viewer's report in the format and sends it to the response as a file named after the report.
    public void ExportReport(ref ReportViewer rptViewer, EXPORT_TYPE exportType, HttpContext context, bool bAttachment, string strWidth)
    {
        // Any type other than EXPORT_PDF gives Excel.
        string strFormat = exportType == EXPORT_TYPE.EXPORT_PDF ? "PDF" : "Excel";
        string deviceInfo = "<DeviceInfo><PageWidth>" + strWidth + "in</PageWidth></DeviceInfo>";
        string mimeType, encoding, extension;
        string[] streams;
        Warning[] warnings;
        byte[] bytes = rptViewer.LocalReport.Render(strFormat, deviceInfo, out mimeType, out encoding, out extension, out streams, out warnings);
        string strName = rptViewer.LocalReport.DisplayName == null || rptViewer.LocalReport.DisplayName == "" ? "Report" : rptViewer.LocalReport.DisplayName;
        context.Response.Clear();
        context.Response.ContentType = mimeType;
        // bAttachment chooses a download over display in the browser; the extension comes from the
        // renderer.
        context.Response.AddHeader("Content-Disposition", (bAttachment ? "attachment" : "inline") + "; filename=\"" + strName + "." + extension + "\"");
        context.Response.BinaryWrite(bytes);
        // Response.End stops the request by raising ThreadAbortException, so no code after this
        // call runs.
        context.Response.End();
    }
}

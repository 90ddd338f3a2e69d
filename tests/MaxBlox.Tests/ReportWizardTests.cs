/*
 * Drives the report wizard end to end through a Browser session and checks the rendered page, the
 * redirect Location or the database through Db. Most tests sign in, post the report name with the
 * start button, pick an object in cmbObject, move fields between lstFields and lstSelectedFields,
 * then press Next through the captions step to the generated report; Fields bundles the first two
 * of those steps. Edit, copy and view tests open the wizard with the key in Report as PK, adding
 * CPY or VMODE to the query. Expectations rest on existing data: the users afadmin and jdoe and
 * the orders SO-1001 to SO-1003.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static Browser;

public class ReportWizardTests
{
    /// <summary>
    /// Key of an existing report, passed as PK to edit, copy and view it and matched against
    /// af_row_id in the sy_report checks.
    /// </summary>
    const string Report = "6000000000000001";
    /// <summary>
    /// The first step has its own navigation template, so its Next button differs from the one used
    /// by the middle steps; the last step has only Finish.
    /// </summary>
    const string Next0 = Z + "StartNavigationTemplateContainerID$StartNextButton";
    const string Next = Z + "StepNavigationTemplateContainerID$StepNextButton";
    const string Previous = Z + "StepNavigationTemplateContainerID$StepPreviousButton";
    const string Finish = Z + "FinishNavigationTemplateContainerID$FinishButton";

    /// <summary>
    /// Turns alternating name, value arguments into form values with Z put before each name, so kv
    /// must hold whole pairs; for example V("cmbObject", "sales_order") gives one entry, Z +
    /// "cmbObject" mapped to "sales_order". A repeated name keeps its last value.
    /// </summary>
    static Dictionary<string, string> V(params string[] kv)
    {
        Dictionary<string, string> d = new Dictionary<string, string>();
        for (int i = 0; i < kv.Length; i += 2) d[Z + kv[i]] = kv[i + 1];
        return d;
    }

    // Steps 1 and 2: a report on sales orders with some of their fields selected.
    static Browser Fields(string user, string name, params string[] fields)
    {
        Browser b = SignedIn(user, Wizard);
        // Leaving step 1 needs the name posted with Next0; the post-back on cmbObject then fills
        // lstFields for that object, which must happen before any field can be selected.
        b.Post(values: V("txtReportName", name), button: Next0);
        b.Post(Z + "cmbObject", V("cmbObject", "sales_order"));
        // One post per field, so fields reach lstSelectedFields, and the report columns, in
        // argument order; W12 passes customer before order_no and gets the Customer column first.
        foreach (string f in fields)
            b.Post(values: V("lstFields", "[sales_order].[" + f + "]"), button: Z + "imgSelect.x");
        return b;
    }

    /// <summary>
    /// Name of the step 3 text box that holds the caption of a sales_order field.
    /// </summary>
    static string Caption(Browser b, string field)
    {
        return Z + "txt_[sales_order].[" + field + "]";
    }

    [Fact]
    public void W1_NotSignedIn_GoesToSignIn()
    {
        // follow: false keeps the redirect response so its Location can be read.
        Assert.StartsWith("/Login.aspx?ReturnUrl=", new Browser().Get(Wizard, follow: false).Location);
    }

    [Fact]
    public void W2_Step1_ReportIdOwnerAndSources()
    {
        Browser a = SignedIn("afadmin", Wizard);
        // A new report gets the next number after the largest rpt_id; W11 expects the same rule
        // for a copy.
        Assert.Equal(Db.Value("select max(rpt_id) + 1 from sy_report"), a.Value(Z + "txt_Report_Id"));
        Assert.Equal("afadmin", a.Value(Z + "txt_owner_id"));
        // Only afadmin is offered the predefined-objects source; for jdoe it is missing and the
        // owner box is disabled.
        Assert.Contains("rbPredefinedObjects", a.Html);
        Assert.Contains("controltovalidate = \"ctl00_ContentPlaceHolder3_wz_Report_txtReportName\"", a.Html);
        Browser j = SignedIn("jdoe", Wizard);
        Assert.DoesNotContain("rbPredefinedObjects", j.Html);
        Assert.Matches("<input[^>]*txt_owner_id\"[^>]*disabled", j.Html);
        Assert.Contains("<script language=\"javascript\" src=\"../../../js/JScript.js\"", a.Html);
        // The owner lookup shows each login as link text with its user key in data-val; those keys
        // are what owner_id and created_by hold in W8 and W10.
        a.Get("/SqlAudit/FlexAdmin/Report/LookUp.aspx?bind_id=92");
        Assert.Matches("data-val=\"e51e0327224a2eb9\"[^>]*>afadmin</a>.*data-val=\"7d2c4a9e1b3f5a60\"[^>]*>jdoe</a>", a.Html);
    }

    [Fact]
    public void W3_Step2_ObjectsFieldsAndTheirMoves()
    {
        Browser b = SignedIn("jdoe", Wizard);
        b.Post(values: V("txtReportName", "w3"), button: Next0);
        // The first entry is a prompt, not an object.
        Assert.Equal(new[] { "--Select an Object--", "sales_order", "sales_order_line", "sy_timezone" }, b.Options(Z + "cmbObject"));
        b.Post(Z + "cmbObject", V("cmbObject", "sales_order_line"));
        // Choosing sales_order_line also lists [sales_order].[order_id] ahead of the line's own
        // fields.
        Assert.Equal(new[] { "[sales_order].[order_id]", "[sales_order_line].[item]", "[sales_order_line].[quantity]", "[sales_order_line].[price]", "[sales_order_line].[line_total]", "[sales_order_line].[owner_id]" }, b.Options(Z + "lstFields"));
        b.Post(button: Z + "imgSelectAll.x");
        Assert.Empty(b.Options(Z + "lstFields"));
        b.Post(values: V("lstSelectedFields", "[sales_order_line].[item]"), button: Z + "imgUnselect.x");
        Assert.Equal(new[] { "[sales_order_line].[item]" }, b.Options(Z + "lstFields"));
        // After select all and unselecting item, the selected list is order_id, quantity, price,
        // line_total, owner_id; moving price up gives order_id, price, quantity, and moving
        // order_id down then gives price, order_id, quantity, as asserted.
        b.Post(values: V("lstSelectedFields", "[sales_order_line].[price]"), button: Z + "imgUp.x");
        b.Post(values: V("lstSelectedFields", "[sales_order].[order_id]"), button: Z + "imgDown.x");
        Assert.Equal(new[] { "[sales_order_line].[price]", "[sales_order].[order_id]", "[sales_order_line].[quantity]", "[sales_order_line].[line_total]", "[sales_order_line].[owner_id]" }, b.Options(Z + "lstSelectedFields"));
        b.Post(button: Z + "imgUnselectAll.x");
        Assert.Empty(b.Options(Z + "lstSelectedFields"));
    }

    [Fact]
    public void W4_Step2_RefusesNoObjectAndNoField()
    {
        Browser b = SignedIn("afadmin", Wizard);
        b.Post(values: V("txtReportName", "w4"), button: Next0);
        // Next without an object is refused with one message; once an object is chosen, Next with
        // no selected field gives the other.
        b.Post(button: Next);
        Assert.Equal("Please select an object", b.Text("ctl00_ContentPlaceHolder3_wz_Report_lblFieldsMsg"));
        b.Post(Z + "cmbObject", V("cmbObject", "sales_order"));
        b.Post(button: Next);
        Assert.Equal("Please select atleast one field to be displayed in the report", b.Text("ctl00_ContentPlaceHolder3_wz_Report_lblFieldsMsg"));
    }

    [Fact]
    public void W5_Step3_CaptionsAreKeptAcrossSteps()
    {
        Browser b = Fields("afadmin", "w5", "order_no", "customer");
        b.Post(button: Next);
        // The default caption shown for order_no is Order No.
        Assert.Equal("Order No", b.Value(Caption(b, "order_no")));
        // A caption typed before going back with Previous must still be there when Next returns to
        // step 3.
        b.Post(values: new Dictionary<string, string> { { Caption(b, "customer"), "Client" } }, button: Previous);
        b.Post(button: Next);
        Assert.Equal("Client", b.Value(Caption(b, "customer")));
    }

    [Fact]
    public void W6_Step4_ShowsTheReportWithCaptionsAndExport()
    {
        Browser b = Fields("afadmin", "w6", "order_no", "customer");
        b.Post(button: Next);
        b.Post(values: new Dictionary<string, string> { { Caption(b, "customer"), "Client" } }, button: Next);
        // The expected text has the header row of captions first, cells joined by commas and rows
        // by semicolons; the typed caption Client replaces the default for customer.
        Assert.Equal("Order No,Client;SO-1001,Acme Ltd;SO-1002,Globex;SO-1003,Initech", b.Report());
        Assert.Contains("ddlFileFormat", b.Html);
        Assert.Contains("lnkExport", b.Html);
    }

    [Fact]
    public void W7_PredefinedQueryWithParameter_GeneratesWithTheValue()
    {
        Browser b = SignedIn("afadmin", Wizard);
        // Choosing the predefined source posts back on the radio button before Next0, so step 2
        // lists queries instead of objects.
        b.Post(Z + "rbPredefinedObjects", V("txtReportName", "w7", "Source", "rbPredefinedObjects"));
        b.Post(button: Next0);
        Assert.Equal(new[] { "--Select a query--", "1", "2", "3" }, b.Options(Z + "cmbObject"));
        // Query 2 holds the placeholder $customer$, for which the page adds a txt_$customer$ box
        // and a Generate button.
        b.Post(Z + "cmbObject", V("cmbObject", "2"));
        Assert.Contains("txt_$customer$", b.Html);
        Assert.Contains("btn_Generate", b.Html);
        b.Post(values: V("txt_$customer$", "Globex"), button: Z + "btn_Generate");
        Assert.Equal("order_no,customer,grand_total;SO-1002,Globex,88", b.Report());
        // A placeholder outside quotes takes the typed text as the value of a parameter.
        Browser c = SignedIn("afadmin", Wizard);
        c.Post(Z + "rbPredefinedObjects", V("txtReportName", "w7", "Source", "rbPredefinedObjects"));
        c.Post(button: Next0);
        c.Post(Z + "cmbObject", V("cmbObject", "3"));
        c.Post(values: V("txt_$customer$", "Globex"), button: Z + "btn_Generate");
        Assert.Equal("order_no,customer,grand_total;SO-1002,Globex,88", c.Report());
    }

    [Fact]
    public void W8_Finish_SavesTheReportAndGoesToTheList()
    {
        // Created by jdoe, so the saved owner_id is jdoe's user key.
        Browser b = Fields("jdoe", "w8", "order_no", "grand_total");
        b.Post(button: Next);
        b.Post(button: Next);
        // Finish saves, then redirects to the report list; follow: false keeps that Location.
        b.Post(button: Finish, follow: false);
        Assert.Equal("/SqlAudit/FlexAdmin/Report/DisplayGrid.aspx?pgs_id=ps_report&mn=45", b.Location);
        string key = Db.Value("select af_row_id from sy_report where rpt_name = 'w8'");
        Assert.Equal("7d2c4a9e1b3f5a60", Db.Value("select owner_id from sy_report where af_row_id = '" + key + "'"));
        Assert.Equal("sales_order", Db.Value("select object_id from sy_report_obj where rpt_id = '" + key + "'"));
        // Attribute rows keep the selection order in attrib_sequence.
        Assert.Equal(new[] { "order_no", "grand_total" }, Db.Rows("select attrib_id from sy_report_att where rpt_id = '" + key + "' order by attrib_sequence").Select(r => r[0]));
        Assert.Contains(">w8<", b.Get(b.Location).Html);
    }

    [Fact]
    public void W9_SaveAndUpdateButtonsOfStep3()
    {
        Browser b = Fields("afadmin", "w9", "order_no");
        b.Post(button: Next);
        // btnSave on step 3 inserts the report while the wizard stays open and shows a message.
        b.Post(button: Z + "btnSave");
        Assert.Equal("Data inserted successfully", b.Text("ctl00_ContentPlaceHolder3_wz_Report_lblMessage"));
        Assert.Single(Db.Rows("select * from sy_report where rpt_name = 'w9'"));
        string key = Db.Value("select af_row_id from sy_report where rpt_name = 'w9'");
        // Reopening with PK loads the saved report, so Next0 passes without a name being posted;
        // btnUpdate then writes the changed caption to sy_report_att.
        Browser e = SignedIn("afadmin", Wizard + "&PK=" + key);
        e.Post(button: Next0);
        e.Post(button: Next);
        e.Post(values: new Dictionary<string, string> { { Caption(e, "order_no"), "Number" } }, button: Z + "btnUpdate");
        Assert.Equal("Number", Db.Value("select caption from sy_report_att where rpt_id = '" + key + "'"));
    }

    [Fact]
    public void W10_Edit_ShowsTheReportAndFinishReplacesIt()
    {
        // Edit mode loads the stored number and owner login.
        Browser b = SignedIn("afadmin", Wizard + "&PK=" + Report);
        Assert.Equal("1", b.Value(Z + "txt_Report_Id"));
        Assert.Equal("jdoe", b.Value(Z + "txt_owner_id"));
        b.Post(values: V("txtReportName", "Orders edited"), button: Next0);
        Assert.Equal("sales_order", b.Value(Z + "cmbObject"));
        Assert.Equal(new[] { "[sales_order].[order_no]", "[sales_order].[customer]" }, b.Options(Z + "lstSelectedFields"));
        b.Post(button: Next);
        Assert.Equal("Customer Name", b.Value(Caption(b, "customer")));
        b.Post(button: Next);
        b.Post(button: Finish, follow: false);
        // Finish updates the same row: rpt_id and created_by stay, the name changes and owner_id
        // remains jdoe's key; the attribute count staying at 2 shows the fields are replaced, not
        // added again.
        Assert.Equal(new object[] { 1L, "Orders edited", "7d2c4a9e1b3f5a60", "e51e0327224a2eb9" }, Db.Rows("select rpt_id, rpt_name, owner_id, created_by from sy_report where af_row_id = '" + Report + "'").Single());
        Assert.Equal(2, Db.Rows("select * from sy_report_att where rpt_id = '" + Report + "'").Count);
    }

    [Fact]
    public void W11_Copy_SavesASecondReportUnderANewKey()
    {
        // CPY=0 opens the report as a copy: a new number and a hidden row key other than Report,
        // so Finish inserts a second row and leaves the original single.
        Browser b = SignedIn("afadmin", Wizard + "&PK=" + Report + "&CPY=0");
        string next = Db.Value("select max(rpt_id) + 1 from sy_report");
        Assert.Equal(next, b.Value(Z + "txt_Report_Id"));
        Assert.NotEqual(Report, b.Value(P + "hf_af_row_id"));
        b.Post(values: V("txtReportName", "w11"), button: Next0);
        b.Post(button: Next);
        b.Post(button: Next);
        b.Post(button: Finish, follow: false);
        Assert.Equal(next, Db.Value("select rpt_id from sy_report where rpt_name = 'w11'"));
        Assert.Single(Db.Rows("select * from sy_report where af_row_id = '" + Report + "'"));
    }

    [Fact]
    public void W12_Export_SendsTheReportAsAFile()
    {
        Browser b = Fields("afadmin", "w12", "customer", "order_no");
        b.Post(button: Next);
        b.Post(button: Next);
        // Export posts lnkExport with the Excel format and gets back an attachment named after the
        // report, with spreadsheet XML cells in the selected column order.
        b.Post(Z + "lnkExport", V("ddlFileFormat", "Excel"));
        Assert.Equal("application/vnd.ms-excel", b.Response.Content.Headers.ContentType.MediaType);
        Assert.Equal("attachment; filename=\"w12.xls\"", string.Join("", b.Response.Content.Headers.GetValues("Content-Disposition")));
        Assert.Contains("<Cell><Data ss:Type=\"String\">Customer</Data></Cell><Cell><Data ss:Type=\"String\">Order No</Data></Cell>", b.Html);
        Assert.Contains("Initech", b.Html);
    }

    [Fact]
    public void W14_ViewAndNewWindow_OpenTheReportPages()
    {
        Browser b = Fields("afadmin", "w14", "order_no");
        b.Post(button: Next);
        // btnView answers with a script opening ReportFrame.aspx, which b.Open then fetches; the
        // new-window image does the same for Report.aspx and uses the caption posted with it.
        b.Post(button: Z + "btnView");
        Assert.Contains("window.open('ReportFrame.aspx'", b.Html);
        Assert.Equal("Order No;SO-1001;SO-1002;SO-1003", b.Open("ReportFrame.aspx").Report());
        b.Post(values: new Dictionary<string, string> { { Caption(b, "order_no"), "Number" } }, button: Z + "HeaderContainer$imgNewWindow1.x");
        Assert.Contains("window.open('Report.aspx'", b.Html);
        Assert.Equal("Number;SO-1001;SO-1002;SO-1003", b.Open("Report.aspx").Report());
    }

    [Fact]
    public void W15_OwnerThatIsNoUser_IsRefused()
    {
        Browser b = SignedIn("afadmin", Wizard);
        // The unknown owner passes step 1 and is refused only at btnFinishStep2, with a message
        // and no row saved.
        b.Post(values: V("txtReportName", "w15", "txt_owner_id", "nobody"), button: Next0);
        b.Post(Z + "cmbObject", V("cmbObject", "sales_order"));
        b.Post(button: Z + "imgSelectAll.x");
        b.Post(button: Z + "btnFinishStep2");
        Assert.Contains("Invalid data for Owner :nobody", b.Text("ctl00_ContentPlaceHolder3_wz_Report_lblFieldsMsg"));
        Assert.Empty(Db.Rows("select * from sy_report where rpt_name = 'w15'"));
    }

    [Fact]
    public void W16_Cancel_GoesBackToTheList()
    {
        Browser b = SignedIn("afadmin", Wizard);
        // Cancel on the first step redirects to the report list, which lists the existing report.
        b.Post(button: Z + "StartNavigationTemplateContainerID$CancelButton", follow: false);
        Assert.Equal("/SqlAudit/FlexAdmin/Report/DisplayGrid.aspx?pgs_id=ps_report&mn=45", b.Location);
        Assert.Contains(">" + Report + "<", b.Get(b.Location).Html);
    }

    [Fact]
    public void W17_ViewModeAndActionMode()
    {
        Browser b = SignedIn("afadmin", Wizard);
        // VMODE=1 redirects to Report.aspx for that key, which shows the stored captions Order and
        // Customer Name.
        b.Get(Wizard + "&PK=" + Report + "&VMODE=1", follow: false);
        Assert.Equal("/SqlAudit/FlexAdmin/Report/Report.aspx?pgs_id=ps_report&PK=" + Report, b.Location);
        Assert.Equal("Order,Customer Name;SO-1001,Acme Ltd;SO-1002,Globex;SO-1003,Initech", b.Get(b.Location).Report());
        // With action=1 the wizard redirects to itself, taking mn and pgs_id from the referer;
        // adding VMode=1 also carries the key as PK and vmode=1.
        b.Get("/SqlAudit/FlexAdmin/Report/ReportWizard.aspx?action=1&ID=" + Report, follow: false, referer: "/DisplayGrid.aspx?pgs_id=ps_report&mn=45");
        Assert.Equal("/SqlAudit/FlexAdmin/Report/ReportWizard.aspx?mn=45&pgs_id=ps_report", b.Location);
        b.Get("/SqlAudit/FlexAdmin/Report/ReportWizard.aspx?action=1&ID=" + Report + "&VMode=1", follow: false, referer: "/DisplayGrid.aspx?pgs_id=ps_report&mn=45");
        Assert.Equal("/SqlAudit/FlexAdmin/Report/ReportWizard.aspx?pgs_id=ps_report&mn=45&PK=" + Report + "&vmode=1", b.Location);
    }
}

/*
 * Each test acts as a signed-in user and compares the rendered report, the redirect or the
 * database; OrdersReport runs the wizard up to the report for a list of sales_order fields, and
 * SaveDocument stores a transaction document found again by its sort_by text.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;
using static Browser;

// The rules the jobs rest on: custodian filter and time zone of report rows, parameter replacement, the delete branches of the view mode.
public class RulesTests
{
    const string Next0 = Z + "StartNavigationTemplateContainerID$StartNextButton";
    const string Next = Z + "StepNavigationTemplateContainerID$StepNextButton";

    /// <summary>
    /// Unlike the wizard tests' helper, this takes a single name and value.
    /// </summary>
    static Dictionary<string, string> V(string name, string value)
    {
        return new Dictionary<string, string> { { Z + name, value } };
    }

    /// <summary>
    /// The two Next posts pass the captions step with defaults and land on the report, whose text
    /// is returned.
    /// </summary>
    static string OrdersReport(string user, params string[] fields)
    {
        Browser b = SignedIn(user, Wizard);
        b.Post(values: V("txtReportName", "rules"), button: Next0);
        b.Post(Z + "cmbObject", V("cmbObject", "sales_order"));
        foreach (string f in fields)
            b.Post(values: V("lstFields", "[sales_order].[" + f + "]"), button: Z + "imgSelect.x");
        b.Post(button: Next);
        b.Post(button: Next);
        return b.Report();
    }

    [Fact]
    public void ReportRows_PassTheCustodianFilter_InTheUsersTimeZone()
    {
        // jdoe gets only SO-1001 and SO-1002, the orders under his user key, whether or not
        // owner_id is a column; afadmin also gets SO-1003, owned by the other key.
        Assert.Equal("Order No,Order Date,Owner;SO-1001,11/02/2026 15:30:00,7d2c4a9e1b3f5a60;SO-1002,11/05/2026 20:00:00,7d2c4a9e1b3f5a60", OrdersReport("jdoe", "order_no", "order_date", "owner_id"));
        Assert.Equal("Order No,Order Date;SO-1001,11/02/2026 15:30:00;SO-1002,11/05/2026 20:00:00", OrdersReport("jdoe", "order_no", "order_date"));
        Assert.EndsWith(";SO-1003,11/09/2026 08:15:00,e51e0327224a2eb9", OrdersReport("afadmin", "order_no", "order_date", "owner_id"));
    }

    [Fact]
    public void QueryParameter_IsReplacedAsText()
    {
        Browser b = SignedIn("afadmin", Wizard);
        b.Post(Z + "rbPredefinedObjects", new Dictionary<string, string> { { Z + "txtReportName", "rules" }, { Z + "Source", "rbPredefinedObjects" } });
        b.Post(button: Next0);
        b.Post(Z + "cmbObject", V("cmbObject", "2"));
        // The quotes in the typed value stay part of the text, so no customer matches and only the
        // header row comes back.
        b.Post(values: V("txt_$customer$", "x' or '1'='1"), button: Z + "btn_Generate");
        Assert.Equal("order_no,customer,grand_total", b.Report());
    }

    /// <summary>
    /// Selecting the master object posts back before saving, and the key is read back by sort_by,
    /// so each call needs a sort_by no other document has.
    /// </summary>
    static string SaveDocument(Browser b, string sortBy)
    {
        b.Get(TransDoc).Post(P + "p_transaction_document_master_object", new Dictionary<string, string> { { P + "p_transaction_document_master_object", "2000000000000001" } });
        b.Post(values: new Dictionary<string, string> { { P + "p_transaction_document_sort_by", sortBy } }, button: P + "btnSave");
        return Db.Value("select af_row_id from sy_transaction_document where sort_by = '" + sortBy + "'");
    }

    [Fact]
    public void ViewModeDelete_FollowsThePreviousPage()
    {
        Browser j = SignedIn("jdoe", List);
        string key = SaveDocument(j, "rules-list");
        j.Get(List + "&DPK=" + key);
        Assert.Contains(">" + key + "<", j.Html);
        Browser b = SignedIn("afadmin", List);
        // Deleting in view mode after coming from the list returns to that list, which no longer
        // shows the key.
        b.Get(TransDoc + "&PK=" + key + "&VMODE=1").Post(button: P + "btnDelTop.x");
        Assert.Equal(Base + List, b.Url.ToString());
        Assert.DoesNotContain(key, b.Html);
        Assert.Empty(Db.Rows("select * from sy_transaction_document where af_row_id = '" + key + "'"));
        key = SaveDocument(b, "rules-screen");
        // Here the previous page is the DynamicScreen form, so the delete redirects back to that
        // URL instead of the list.
        b.Get(TransDoc + "&from=DynamicScreen").Get(TransDoc + "&PK=" + key + "&VMODE=1").Post(button: P + "btnDelTop.x", follow: false);
        Assert.Equal(Base + TransDoc + "&from=DynamicScreen", b.Location);
        Assert.Empty(Db.Rows("select * from sy_transaction_document where af_row_id = '" + key + "'"));
    }

    // On Mono a 404 (a browser's favicon.ico) leaves its worker thread with a mark above which the redirect of IsActionMode,
    // caught by its catch (Exception), is not raised again: the page went on and answered 500.
    [Fact]
    public void ActionMode_RedirectEndsTheRequest_AfterA404OnTheWorkerThreads()
    {
        Browser b = SignedIn("afadmin", ReportList);
        // Ten rounds; in each, four parallel anonymous favicon.ico requests spread 404s over the
        // worker threads before the action-mode request must still answer 302.
        for (int i = 0; i < 10; i++)
        {
            Parallel.For(0, 4, j => new Browser().Get("/favicon.ico"));
            b.Get("/SqlAudit/FlexAdmin/Report/ReportWizard.aspx?action=1&ID=6000000000000001", follow: false, referer: ReportList);
            Assert.Equal(302, (int)b.Response.StatusCode);
        }
    }
}

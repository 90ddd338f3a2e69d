using System.Collections.Generic;
using Xunit;
using static Browser;

// The rules the jobs rest on: custodian filter and time zone of report rows, parameter replacement, the delete branches of the view mode.
public class RulesTests
{
    const string Next0 = Z + "StartNavigationTemplateContainerID$StartNextButton";
    const string Next = Z + "StepNavigationTemplateContainerID$StepNextButton";

    static Dictionary<string, string> V(string name, string value)
    {
        return new Dictionary<string, string> { { Z + name, value } };
    }

    static string OrdersReport(string user)
    {
        Browser b = SignedIn(user, Wizard);
        b.Post(values: V("txtReportName", "rules"), button: Next0);
        b.Post(Z + "cmbObject", V("cmbObject", "sales_order"));
        foreach (string f in new[] { "order_no", "order_date", "owner_id" })
            b.Post(values: V("lstFields", "[sales_order].[" + f + "]"), button: Z + "imgSelect.x");
        b.Post(button: Next);
        b.Post(button: Next);
        return b.Report();
    }

    [Fact]
    public void ReportRows_PassTheCustodianFilter_InTheUsersTimeZone()
    {
        Assert.Equal("Order No,Order Date,Owner;SO-1001,11/02/2026 15:30:00,7d2c4a9e1b3f5a60;SO-1002,11/05/2026 20:00:00,7d2c4a9e1b3f5a60", OrdersReport("jdoe"));
        Assert.EndsWith(";SO-1003,11/09/2026 08:15:00,e51e0327224a2eb9", OrdersReport("afadmin"));
    }

    [Fact]
    public void QueryParameter_IsReplacedAsText()
    {
        Browser b = SignedIn("afadmin", Wizard);
        b.Post(Z + "rbPredefinedObjects", new Dictionary<string, string> { { Z + "txtReportName", "rules" }, { Z + "Source", "rbPredefinedObjects" } });
        b.Post(button: Next0);
        b.Post(Z + "cmbObject", V("cmbObject", "2"));
        b.Post(values: V("txt_$customer$", "x' or '1'='1"), button: Z + "btn_Generate");
        Assert.Equal("order_no,customer,grand_total", b.Report());
    }

    [Fact]
    public void ViewModeDelete_FollowsThePreviousPage()
    {
        Browser b = SignedIn("afadmin", TransDoc);
        b.Post(P + "p_transaction_document_master_object", new Dictionary<string, string> { { P + "p_transaction_document_master_object", "2000000000000001" } });
        b.Post(values: new Dictionary<string, string> { { P + "p_transaction_document_sort_by", "rules" } }, button: P + "btnSave", follow: false);
        string key = Db.Value("select af_row_id from sy_transaction_document where sort_by = 'rules'");
        b.Get(TransDoc + "&from=DisplayGrid").Get(TransDoc + "&PK=" + key + "&VMODE=1").Post(button: P + "btnDelTop.x", follow: false);
        Assert.Equal(Base + TransDoc + "&from=DisplayGrid&DPK=" + key, b.Location);
        Assert.Single(Db.Rows("select * from sy_transaction_document where af_row_id = '" + key + "'"));
        b.Get(TransDoc + "&from=DynamicScreen").Get(TransDoc + "&PK=" + key + "&VMODE=1").Post(button: P + "btnDelTop.x", follow: false);
        Assert.Equal(Base + TransDoc + "&from=DynamicScreen", b.Location);
        Assert.Empty(Db.Rows("select * from sy_transaction_document where af_row_id = '" + key + "'"));
    }
}

/*
 * End-to-end tests for the transaction document page and its list. Each test signs a user in
 * through Browser, gets or posts the page, then checks the returned HTML, the redirect Location or
 * the rows in the site's database read through Db. Saves are found again in the database by a
 * distinctive sort_by marker such as 'd6', because the generated key is not known in advance. The
 * tests write to the same database the site uses, so data left by one test is visible to others.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static Browser;

public class TransactionDocumentTests
{
    /// <summary>
    /// Doc is a document key that the edit, view, copy and list tests load. MasterPage and
    /// ChildPage are values offered in the master and child object lists.
    /// </summary>
    const string Doc = "5000000000000001", MasterPage = "2000000000000001", ChildPage = "2000000000000002";

    /// <summary>
    /// Turns name/value pairs into posted values with the placeholder prefix, e.g.
    /// V("a","1","b","2") gives {P+"a":"1", P+"b":"2"}. With an odd count the last key has no
    /// value, so kv[i + 1] throws.
    /// </summary>
    static Dictionary<string, string> V(params string[] kv)
    {
        Dictionary<string, string> d = new Dictionary<string, string>();
        for (int i = 0; i < kv.Length; i += 2) d[P + kv[i]] = kv[i + 1];
        return d;
    }

    /// <summary>
    /// Each Post names the list as __EVENTTARGET, so the server handles the change as a postback.
    /// The child list is filled only after a master object is chosen (see D4), so these two posts
    /// must run in this order.
    /// </summary>
    static Browser NewDocument(string user = "afadmin")
    {
        Browser b = SignedIn(user, TransDoc);
        b.Post(P + "p_transaction_document_master_object", V("p_transaction_document_master_object", MasterPage));
        b.Post(P + "p_transaction_document_child_object", V("p_transaction_document_child_object", ChildPage));
        return b;
    }

    [Fact]
    public void D1_NotSignedIn_GoesToSignIn()
    {
        // follow: false keeps the 302 itself, so its Location can be checked.
        Browser b = new Browser().Get(TransDoc, follow: false);
        Assert.StartsWith("/Login.aspx?ReturnUrl=", b.Location);
    }

    [Fact]
    public void D2_NoAccess_ShowsMessageAndHidesForm()
    {
        // jdoe can open TransDoc but is refused when the same page is reached with mn=m_users.
        // This shows that access follows the mn parameter.
        Browser b = SignedIn("jdoe", TransDoc);
        b.Get("/TransDocCreate.aspx?pgs_id=transaction_document&mn=m_users");
        Assert.Contains("You do not have sufficient access permission.", b.Html);
        Assert.DoesNotContain("name=\"ctl00$ContentPlaceHolder3$p_transaction_document_master_object\"", b.Html);
        b.Get(TransDoc + "&PK=" + Doc);
        Assert.Contains("You do not have sufficient access permission.", b.Html);
        Assert.DoesNotContain("btnUpdate", b.Html);
    }

    [Fact]
    public void D3_NewDocument_ListsOwnersAndMasterObjects()
    {
        // Counts the menu log rows before the visit, so the later check proves that opening the
        // page added at least one row.
        int clicks = Db.Rows("select * from sy_mnu_log where menu_id = 'm_transdoc'").Count;
        Browser b = SignedIn("afadmin", TransDoc);
        // afadmin is offered two owners and the first one is preselected; jdoe, checked below, is
        // offered only the second.
        Assert.Equal(new[] { "e51e0327224a2eb9", "7d2c4a9e1b3f5a60" }, b.Options(P + "p_transaction_document_owner_id"));
        Assert.Equal("e51e0327224a2eb9", b.Value(P + "p_transaction_document_owner_id"));
        Assert.Equal(new[] { "", MasterPage }, b.Options(P + "p_transaction_document_master_object"));
        // Text returns the element's raw inner HTML, so the header image tag can be matched.
        Assert.Contains("<img src=\"Images/transdoc.gif\"", b.Text("ctl00_ContentPlaceHolder3_lblheader"));
        Assert.Contains("btnSaveNew", b.Html);
        Assert.DoesNotContain("btnUpdate", b.Html);
        Assert.True(Db.Rows("select * from sy_mnu_log where menu_id = 'm_transdoc'").Count > clicks);
        Browser j = SignedIn("jdoe", TransDoc);
        Assert.Equal(new[] { "7d2c4a9e1b3f5a60" }, j.Options(P + "p_transaction_document_owner_id"));
    }

    [Fact]
    public void D4_MasterObject_ListsChildrenAndMasterFields()
    {
        Browser b = SignedIn("afadmin", TransDoc);
        b.Post(P + "p_transaction_document_master_object", V("p_transaction_document_master_object", MasterPage));
        Assert.Equal(new[] { "", ChildPage }, b.Options(P + "p_transaction_document_child_object"));
        foreach (string list in new[] { "p_trans_doc_grand_total_grand_total_attrib_id", "dd_tax_master_field1", "dd_tax_percent_field2" })
            Assert.Contains("so_grand_total", b.Options(P + list));
    }

    [Fact]
    public void D5_ChildObject_ListsVisibleControlsAndChildFields()
    {
        Browser b = NewDocument();
        Assert.Equal(new[] { "", "item", "quantity", "price", "line_total" }, b.Options(P + "DDChildFields"));
        foreach (string list in new[] { "dd_tax_child_field1", "dd_taxable_field2", "p_trans_doc_grand_total_associated_child_attrib_id" })
            Assert.Contains("sol_line_total", b.Options(P + list));
    }

    [Fact]
    public void D6_Save_WritesTheDocumentAndGoesToTheList()
    {
        Browser b = NewDocument();
        // follow: false stops at the redirect, so both the target and the database rows can be
        // checked before the list page is loaded.
        b.Post(values: V("DDChildFields", "line_total", "dd_tax_percent_field1", "so_tax_percent", "p_transaction_document_sort_by", "d6"), button: P + "btnSave", follow: false);
        Assert.Equal("/DisplayGrid.aspx?pgs_id=transaction_document&mn=m_transdoc", b.Location);
        string key = Db.Value("select af_row_id from sy_transaction_document where sort_by = 'd6'");
        Assert.Matches("^[0-9a-f]{16}$", key);
        Assert.Equal("e51e0327224a2eb9", Db.Value("select created_by from sy_transaction_document where af_row_id = '" + key + "'"));
        Assert.Equal("line_total", Db.Value("select attrib_id from sy_trans_doc_totals where trans_doc = '" + key + "'"));
        Assert.Single(Db.Rows("select * from sy_trans_doc_grand_total where trans_doc = '" + key + "'"));
        // SQLite INTEGER values come back as long, hence 1L.
        Assert.Equal(new object[] { "so_tax_percent", 1L }, Db.Rows("select percentage_field, seq from sy_tax_fields where master_object = '" + key + "'").Single());
        // Following the redirect to the list must show the new key as a cell's text.
        Assert.Contains(">" + key + "<", b.Get(b.Location).Html);
    }

    [Fact]
    public void D7_SaveAndNext_SavesAndOpensAFreshForm()
    {
        Browser b = NewDocument();
        b.Post(values: V("p_transaction_document_sort_by", "d7"), button: P + "btnSaveNew", follow: false);
        Assert.Equal(Base + TransDoc, Base + b.Location);
        Assert.Single(Db.Rows("select * from sy_transaction_document where sort_by = 'd7'"));
        b.Get(b.Location);
        // An empty master selection shows that Save and Next opened a blank form rather than the
        // saved one.
        Assert.Equal("", b.Value(P + "p_transaction_document_master_object"));
    }

    [Fact]
    public void D8_Edit_ShowsTheDocumentAndUpdateReplacesIt()
    {
        Browser b = SignedIn("afadmin", TransDoc + "&PK=" + Doc);
        Assert.Equal(MasterPage, b.Value(P + "p_transaction_document_master_object"));
        Assert.Equal("line_total", b.Value(P + "DDChildFields"));
        Assert.Equal("so_tax_amount", b.Value(P + "dd_tax_master_field1"));
        Assert.Equal("sol_line_total", b.Value(P + "p_trans_doc_grand_total_associated_child_attrib_id"));
        Assert.Contains("btnUpdate", b.Html);
        // Update must change the existing rows in place: the total field becomes price while
        // sy_tax_fields still holds a single row.
        b.Post(values: V("p_transaction_document_sort_by", "d8", "DDChildFields", "price"), button: P + "btnUpdate", follow: false);
        Assert.StartsWith("/DisplayGrid.aspx", b.Location);
        Assert.Equal("d8", Db.Value("select sort_by from sy_transaction_document where af_row_id = '" + Doc + "'"));
        Assert.Equal("price", Db.Value("select attrib_id from sy_trans_doc_totals where trans_doc = '" + Doc + "'"));
        Assert.Single(Db.Rows("select * from sy_tax_fields where master_object = '" + Doc + "'"));
    }

    [Fact]
    public void D9_Copy_SavesASecondDocumentUnderNewKeys()
    {
        // Takes a snapshot of the source row so the test can prove that the copy added a row
        // without changing the original.
        string before = string.Join(",", Db.Rows("select * from sy_transaction_document where af_row_id = '" + Doc + "'").Single());
        int count = Db.Rows("select * from sy_transaction_document").Count;
        Browser b = SignedIn("afadmin", TransDoc + "&PK=" + Doc + "&CPY=0");
        Assert.Contains("Transaction Document - Copy", b.Html);
        Assert.Equal(ChildPage, b.Value(P + "p_transaction_document_child_object"));
        b.Post(button: P + "btnSave", follow: false);
        Assert.StartsWith("/DisplayGrid.aspx", b.Location);
        Assert.Equal(count + 1, Db.Rows("select * from sy_transaction_document").Count);
        Assert.Equal(before, string.Join(",", Db.Rows("select * from sy_transaction_document where af_row_id = '" + Doc + "'").Single()));
    }

    [Fact]
    public void D10_View_DisablesTheFormAndOffersEditCopyDelete()
    {
        Browser b = SignedIn("afadmin", TransDoc);
        string view = TransDoc + "&PK=" + Doc + "&VMODE=1";
        b.Get(view);
        // The select is disabled in view mode, so Fields leaves it out of any post made from this
        // page.
        Assert.Matches("<select[^>]*p_transaction_document_master_object\"[^>]*disabled", b.Html);
        Assert.Contains("btnEditTop", b.Html);
        Assert.Contains("btnCpyTop", b.Html);
        Assert.Contains("btnDelTop", b.Html);
        // ".x" makes Post send the image button's .x and .y coordinates.
        b.Post(button: P + "btnEditTop.x", follow: false);
        Assert.EndsWith("transdoccreate.aspx?pgs_id=transaction_document&mn=m_transdoc&pk=" + Doc, b.Location);
        // The previous post with follow: false left the redirect body in Html, which has no form,
        // so the view page is reloaded before each button is posted.
        b.Get(view).Post(button: P + "btnCpyTop.x", follow: false);
        Assert.EndsWith("&PK=" + Doc + "&CPY=0", b.Location);
        b.Get(view).Post(button: P + "btnDelTop.x", follow: false);
        Assert.Equal(Base + TransDoc, b.Location);
        // A document saved by jdoe may be edited but not deleted by jdoe.
        Browser j = NewDocument("jdoe");
        j.Post(values: V("p_transaction_document_sort_by", "d10"), button: P + "btnSave", follow: false);
        j.Get(TransDoc + "&PK=" + Db.Value("select af_row_id from sy_transaction_document where sort_by = 'd10'") + "&VMODE=1");
        Assert.Contains("btnEditTop", j.Html);
        Assert.DoesNotContain("btnDelTop", j.Html);
    }

    [Fact]
    public void L1_List_ShowsTheRecordsTheUserMaySeeWithTheirLinks()
    {
        Assert.StartsWith("/Login.aspx?ReturnUrl=", new Browser().Get(List, follow: false).Location);
        Browser b = SignedIn("afadmin", List);
        // The links are matched as they appear in the HTML, with & encoded as &amp;.
        foreach (string link in new[] { "&amp;PK=" + Doc + "&amp;VMODE=1\">View", "&amp;PK=" + Doc + "\">Edit", "&amp;PK=" + Doc + "&amp;CPY=0\">Copy", "\">New" })
            Assert.Contains("href=\"TransDocCreate.aspx?pgs_id=transaction_document&amp;mn=m_transdoc" + link + "</a>", b.Html);
        Browser j = SignedIn("jdoe", List);
        Assert.DoesNotContain(Doc, j.Html);
        j.Get("/DisplayGrid.aspx?pgs_id=ps_users&mn=m_users");
        Assert.Contains("You do not have sufficient access permission.", j.Html);
    }

    [Fact]
    public void D11_Reset_ReopensTheMenusEditPage()
    {
        Browser b = SignedIn("afadmin", TransDoc + "&PK=" + Doc);
        // btnreset is posted as the event target rather than as a clicked button.
        b.Post(P + "btnreset", follow: false);
        // TrimStart lets the Location match whether or not it starts with '/'.
        Assert.Equal("TransDocCreate.aspx?pgs_id=transaction_document&mn=m_transdoc&PK=" + Doc, b.Location.TrimStart('/'));
    }

    [Fact]
    public void D12_RequiredObjectLists_AreValidatedInTheBrowserWithCallouts()
    {
        // Validation runs in the browser, so these checks only look for the validator and callout
        // markup; nothing is posted.
        Browser b = SignedIn("afadmin", TransDoc);
        Assert.Contains("controltovalidate = \"ctl00_ContentPlaceHolder3_p_transaction_document_master_object\"", b.Html);
        Assert.Contains("controltovalidate = \"ctl00_ContentPlaceHolder3_p_transaction_document_child_object\"", b.Html);
        Assert.Contains("ValidatorCallout_Register('ctl00_ContentPlaceHolder3_RequiredFieldValidator1','ctl00_ContentPlaceHolder3_p_transaction_document_master_object'", b.Html);
        Assert.Contains("ValidatorCallout_Register('ctl00_ContentPlaceHolder3_RequiredFieldValidator2'", b.Html);
        Assert.Contains("if (!window.ValidatorOnSubmit()) return false;", b.Html);
        Assert.Contains("errormessage = \"This is a required field.\"", b.Html);
        Assert.Contains("<img src=\"Images/warning_small.gif\" alt=\"\" />&nbsp;This is a required field.", b.Html);
    }
}

/*
 * Runs a page that creates or edits one transaction document definition. The definition is a
 * master object, a child object, an owner, a sort sequence, a sub-total field, two sets of tax
 * fields and an optional grand total field. Page_Load picks a mode from the query string "u": "s"
 * means add mode, and any other value is the row id of the document being edited. It then fills
 * the form from stored procedures. The save, save-new and update handlers each add every value to
 * the shared db parameter set first, check for a duplicate, and only then run the insert or update
 * procedures in a fixed order. After a save or an update, btnsaveclick or btnupdateclick resets
 * the form.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.OleDb;

public partial class Default2
{
    /// <summary>
    /// Runs on every request, but reads the database only on the first load and not on postbacks,
    /// so values the user has edited are kept in view state.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // A missing session user id means the visitor has not logged in. Server.Transfer ends the
        // current response, so none of the code below runs for that request.
        if (Session["p_external_user_id"] == null)
        {
            Server.Transfer("LogIn.aspx");
        }
        // Controls are filled only on the first request. A postback from a button or a list's
        // SelectedIndexChanged must keep the user's current choices instead of reloading them.
        if (!IsPostBack)
        {

            // "u=s" selects add mode. btnreset_Click redirects to this same URL to start a blank
            // entry.
            if (Request.QueryString["u"] == "s")
            {
                btnUpdate.Visible = false;
                btnSave.Visible = true;
                btnSaveNew.Visible = true;
                btnUpdateTop.Visible = false;
                btnSaveTop.Visible = true;
                btnSaveNewTop.Visible = true;

                // In both modes the owner list is filled before its SelectedValue is set from the
                // reader below. Otherwise there would be no item to select.
                sql = "Transaction_Document_Master_Add_1";
                fill_lookup_lists(System.Data.CommandType.StoredProcedure, sql, p_transaction_document_owner_id, "p_transaction_document_name", "p_transaction_document_id");
                // The reader starts as null so that the finally block can tell whether get_dataset
                // ever returned one.
                System.Data.OleDb.OleDbDataReader dr1 = null;
                try
                {
                    // Reads default values for a new document: owner, sequence and audit fields.
                    // If several rows come back, each pass of the loop overwrites the controls, so
                    // the last row wins.
                    sql = "Transaction_Document_Master_Add_2";
                    dr1 = get_dataset(System.Data.CommandType.StoredProcedure, sql);
                    while (dr1.Read())
                    {
                        // The raw owner_id passes through split_text before it is matched against
                        // the owner list's values.
                        p_transaction_document_owner_id.SelectedValue = split_text(dr1["owner_id"].ToString());
                        p_transaction_document_sort_by.Text = dr1["sequence"].ToString();
                        p_transaction_document_created_by.Value = dr1["created_by"].ToString();
                        p_transaction_document_created_at.Value = dr1["created_at"].ToString();
                        p_transaction_document_af_row_id.Value = dr1["af_row_id"].ToString();
                    }
                    // The reader is closed both here and in finally. The IsClosed checks stop a
                    // second Close call after the normal path, while finally still closes the
                    // reader when Read or a column lookup throws.
                    if (!dr1.IsClosed)
                    {
                        dr1.Close();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while loading is shown in the message label rather than stopping
                    // the page, so the form can still render partly filled.
                    lblmessage.Text = ex.Message;
                }
                finally
                {
                    if (dr1 != null && !dr1.IsClosed)
                        dr1.Close();
                }
            }
            else
            {
                // Edit mode shows only the update buttons. The query string value "u" is used as
                // the row id of the record to load.
                btnUpdate.Visible = true;
                btnSave.Visible = false;
                btnSaveNew.Visible = false;
                btnUpdateTop.Visible = true;
                btnSaveTop.Visible = false;
                btnSaveNewTop.Visible = false;
                sql = "Transaction_Document_Master_Add_1";
                fill_lookup_lists(System.Data.CommandType.StoredProcedure, sql, p_transaction_document_owner_id, "p_transaction_document_name", "p_transaction_document_id");
                System.Data.OleDb.OleDbDataReader dr = null;
                try
                {
                    sql = "Transaction_Document_Master_Update_1";
                    // The row id is passed to the procedure as given in the URL, without
                    // conversion. Its format is checked only by the database call.
                    db.AddWithValue("p_row_id", Request.QueryString["u"]);
                    dr = get_dataset(System.Data.CommandType.StoredProcedure, sql);
                    // Each returned row overwrites the same controls, so the form ends up showing
                    // the last row when more than one comes back.
                    while (dr.Read())
                    {

                        p_transaction_document_owner_id.SelectedValue = split_text(dr["owner_id"].ToString());
                        lblheader.Text = dr["name"].ToString();
                        p_transaction_document_sort_by.Text = dr["sequence"].ToString();

                        // A DBNull master object leaves the list's default selection as it is.
                        // Setting SelectedValue from an empty string would not match a real id.
                        if (!System.Convert.IsDBNull(dr["master_object_id"]))
                        {
                            p_transaction_document_master_object.SelectedValue = System.Convert.ToString(dr["master_object_id"]);
                        }
                        // Stores "id~text" for the client, for example id 12 and text Invoice give
                        // "12~Invoice". A DBNull converts to an empty string here, so a missing id
                        // yields "~Invoice".
                        hfmasterobjecttext.Value = dr["master_object_id"] + "~" + dr["master_object_text"];
                        if (!System.Convert.IsDBNull(dr["child_object_id"]))
                        {
                            p_transaction_document_child_object.SelectedValue = System.Convert.ToString(dr["child_object_id"]);
                        }
                        hfchildobjecttext.Value = dr["child_object_id"] + "~" + dr["child_object_text"];
                        if (!System.Convert.IsDBNull(dr["totals_field_id"]))
                        {
                            DDChildFields.SelectedValue = System.Convert.ToString(dr["totals_field_id"]);
                        }
                        // Rebuilds the totals cell as raw HTML: the label text, the HTML-encoded
                        // field name, and an Edit button that opens TransDocTotalFieldCreate.aspx
                        // in a 500x200 popup with rownum=0.
                        tdtotals.NoWrap = true;
                        tdtotals.InnerHtml = lbltotals.Text + ": " + HttpUtility.HtmlEncode(System.Convert.ToString(dr["totals_field_name"])) + "&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;<input name=\"btntotals\" type=\"button\" id=\"btntotals\" class=\"defaultFont\" onclick=\"window.open('TransDocTotalFieldCreate.aspx?rownum=0','','toolbar=no,menubar=no,scrollbars=yes,resizable=no,width=500,height=200,top=100,left=100');\" value=\"Edit\" />";
                        btnUpdate.Visible = true;
                        btnSave.Visible = false;
                        btnSaveNew.Visible = false;
                        // These hidden fields carry the current totals field id and its af row id
                        // to btnupdate_Click. There, an empty hftotalsselected causes the totals
                        // row to be deleted and a filled one causes it to be updated.
                        hftotalsselected.Value = System.Convert.ToString(dr["totals_field_id"]);
                        hftotalsafrowid.Value = System.Convert.ToString(dr["totals_field_af_row_id"]);
                        // Tax fields
                        dd_tax_percent_field1.SelectedValue = dr["tax_percent_field_id"].ToString();
                        // The tax and grand total lists take the raw string of each column. A
                        // DBNull becomes an empty string.
                        dd_tax_master_field1.SelectedValue = dr["tax_master_field_id"].ToString();
                        dd_tax_child_field1.SelectedValue = dr["tax_child_field_id"].ToString();
                        dd_taxable_field1.SelectedValue = dr["taxable_field_attrib_id"].ToString();
                        p_tax_fields_af_row_id_1.Value = dr["tax_af_row_id"].ToString();

                        dd_tax_percent_field2.SelectedValue = dr["tax_percent_field_id_2"].ToString();
                        dd_tax_master_field2.SelectedValue = dr["tax_master_field_id_2"].ToString();
                        dd_tax_child_field2.SelectedValue = dr["tax_child_field_id_2"].ToString();
                        dd_taxable_field2.SelectedValue = dr["taxable_field_attrib_id_2"].ToString();
                        p_tax_fields_af_row_id_2.Value = dr["tax_af_row_id2"].ToString();
                        //Grand Total Fields
                        p_trans_doc_grand_total_grand_total_attrib_id.SelectedValue = dr["grand_total_attrib_id"].ToString();
                        p_trans_doc_grand_total_associated_child_attrib_id.SelectedValue = dr["gt_associated_child_attrib_id"].ToString();
                        // Checked is true only when gt_active is present and converts to true. A
                        // DBNull gives unchecked instead of throwing in ToBoolean.
                        p_trans_doc_grand_total_active.Checked = !System.Convert.IsDBNull(dr["gt_active"]) && System.Convert.ToBoolean(dr["gt_active"]);
                        p_trans_doc_grand_total_af_row_id.Value = dr["gt_af_row_id"].ToString();
                    }
                    // The same close pattern as in add mode: close on success here, and close
                    // again in finally only if still open.
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                    }
                }
                catch (Exception ex)
                {
                    lblmessage.Text = ex.Message;
                }
                finally
                {
                    if (dr != null && !dr.IsClosed)
                        dr.Close();
                }
            }
        }
    }

    /// <summary>
    /// Inserts a new document, then its totals and tax settings, and then an optional grand total
    /// row. Afterwards it clears the form for the next entry. All values are added to db in order
    /// before each fill_command call, so each procedure is built after its parameters exist.
    /// </summary>
    protected void btnsave_Click(object sender, EventArgs e)
    {

        bool dup;
        // The handler does nothing unless mstrLocalError is empty.
        if (mstrLocalError == "")
        {
            try
            {
                // The master and child object ids come from hidden fields, not the dropdowns. An
                // empty field makes Convert.ToInt32 throw a FormatException, which the catch below
                // shows in lblmessage.
                db.AddWithValue("p_transaction_document_master_object", System.Convert.ToInt32(hfp_transaction_document_master_object.Value));
                db.AddWithValue("p_transaction_document_child_object", System.Convert.ToInt32(hfp_transaction_document_child_object.Value));

                // The single & evaluates both operands. The Trim check decides whether a sub-total
                // field was chosen: a blank value passes null for both the child field and its af
                // row id.
                if (hftotalsselected.Value != null & hftotalsselected.Value.Trim().Length > 0)
                {
                    db.AddWithValue("p_transaction_document_child_field", System.Convert.ToInt32(hftotalsselected.Value));
                    db.AddWithValue("p_af_row_id", System.Convert.ToInt32(hftotalsafrowid.Value));
                }
                else
                {
                    db.AddWithValue("p_transaction_document_child_field", null);
                    db.AddWithValue("p_af_row_id", null);
                }
                // A non-numeric sort value in the text box throws FormatException here, so nothing
                // is written before the duplicate check.
                db.AddWithValue("p_transaction_document_owner_id", System.Convert.ToInt32(p_transaction_document_owner_id.SelectedValue));
                db.AddWithValue("p_transaction_document_sort_by", System.Convert.ToInt32(p_transaction_document_sort_by.Text));
                // Format 1, completeness 2 and total methodology 1 are fixed for every document
                // this page creates.
                db.AddWithValue("p_format_id", 1);
                db.AddWithValue("p_completeness_id", 2);
                db.AddWithValue("p_transaction_document_total_methodology_id", 1);
                db.AddWithValue("p_transaction_document_created_by", this.p_external_user_id);
                db.AddWithValue("p_transaction_document_modified_by", null);
                // The duplicate check is given the names of the parameters to compare. The update
                // handler passes p_row_id as well.
                dup = db.checkDuplicates("spTaxonomy_Duplicate", "p_transaction_document_master_object", "p_transaction_document_child_object", "p_transaction_document_child_field", "p_field_text", "p_master_field_text", "p_transaction_document_owner_id");

                // On a duplicate nothing is inserted and the form keeps its values, so the user
                // can change a selection and save again.
                if (dup)
                {
                    lblmessage.Text = "This is a duplicate entry.<br />Please change the selections to create a new transaction document";
                    lblmessage.ForeColor = System.Drawing.Color.Red;
                }
                else
                {
                    // Creates the document master row from the parameters added above.
                    sql = "Transaction_Document_Master_Insert";
                    cmd = fill_command(sql);
                    cmd.ExecuteNonQuery();


                    // Takes the largest row_id in data_ind.af_row right after the insert as the af
                    // row of the new document. For example, if the highest row_id is 541 after the
                    // insert, 541 is passed to the totals procedure.
                    string af_row_id_sql = "select max(row_id) as row_id from data_ind.af_row";
                    cmd = fill_command(af_row_id_sql);
                    af_row_id = cmd.ExecuteScalar();

                    // The result comes from ExecuteScalar as an object. Convert.ToInt32 turns a
                    // DBNull from an empty table into an InvalidCastException, which the catch
                    // reports.
                    db.AddWithValue("p_transaction_doc_totals_af_row_id", System.Convert.ToInt32(af_row_id));

                    // The sub-total child field is read from DDChildFields here, not from
                    // hftotalsselected. An empty list gives an empty SelectedValue and a
                    // FormatException.
                    db.AddWithValue("p_transaction_doc_totals_child_attrib_id", System.Convert.ToInt32(DDChildFields.SelectedValue));

                    // Tax Fields
                    db.AddWithValue("p_transaction_document_tax_percent_field_id", System.Convert.ToInt32(dd_tax_percent_field1.SelectedValue));
                    db.AddWithValue("p_transaction_document_tax_master_field_id", System.Convert.ToInt32(dd_tax_master_field1.SelectedValue));
                    db.AddWithValue("p_transaction_document_tax_child_field_id", System.Convert.ToInt32(dd_tax_child_field1.SelectedValue));
                    db.AddWithValue("p_transaction_document_taxable_field_attrib_id", System.Convert.ToInt32(dd_taxable_field1.SelectedValue));

                    db.AddWithValue("p_tax_percent_field_id_2", System.Convert.ToInt32(dd_tax_percent_field2.SelectedValue));
                    db.AddWithValue("p_tax_master_field_id_2", System.Convert.ToInt32(dd_tax_master_field2.SelectedValue));
                    db.AddWithValue("p_tax_child_field_id_2", System.Convert.ToInt32(dd_tax_child_field2.SelectedValue));
                    db.AddWithValue("p_taxable_field_attrib_id_2", System.Convert.ToInt32(dd_taxable_field2.SelectedValue));

                    // Totals and both sets of tax fields are written in one procedure call, so all
                    // eight tax lists need numeric selected values.
                    cmd = fill_command("Transaction_Document_Totals_Continueing_Customer");
                    cmd.ExecuteNonQuery();

                    //Grand Total Fields
                    if (System.Convert.ToInt32(p_trans_doc_grand_total_grand_total_attrib_id.SelectedValue) !=0)
                    {
                        // The largest row_id is read again after the totals procedure has run, so
                        // it can differ from af_row_id read earlier.
                        string grand_total_sql = "select max(row_id) as row_id from data_ind.af_row";
                        cmd = fill_command(grand_total_sql);
                        grand_total_id = cmd.ExecuteScalar();
                        db.AddWithValue("p_trans_doc_grand_total_af_row_id", System.Convert.ToInt32(grand_total_id));
                        db.AddWithValue("p_trans_doc_grand_total_grand_total_attrib_id", System.Convert.ToInt32(p_trans_doc_grand_total_grand_total_attrib_id.SelectedValue));
                        db.AddWithValue("p_trans_doc_grand_total_associated_child_attrib_id", System.Convert.ToInt32(p_trans_doc_grand_total_associated_child_attrib_id.SelectedValue));
                        // Convert.ToInt32 on the checkbox's bool gives 1 when checked and 0 when
                        // not.
                        db.AddWithValue("p_trans_doc_grand_total_active", System.Convert.ToInt32(p_trans_doc_grand_total_active.Checked));
                        db.AddWithValue("p_attrib_owner_id", 1);
                        // This handler names the grand total attribute "End Total Amount".
                        // btnsavenew_Click passes "Grand Total Field" instead.
                        db.AddWithValue("p_attrib_name", "End Total Amount");
                        db.AddWithValue("p_attrib_description", "End Total Amount");
                        db.AddWithValue("p_attrib_format_id", 4);
                        db.AddWithValue("p_attrib_completeness_id", 2);
                        db.AddWithValue("p_attrib_total_methodology_id", 1);
                        db.AddWithValue("p_attrib_created_by", this.p_external_user_id);
                        cmd = fill_command("Transaction_Document_Grand_Total_Insert");
                        cmd.ExecuteNonQuery();
                    }

                    // The success message is set before btnsaveclick clears the controls, so the
                    // message survives the reset.
                    lblmessage.Text = "Data saved successfully.<br />Please create a new transaction document.";
                    lblmessage.ForeColor = System.Drawing.Color.Blue;
                    // Hides the save buttons and empties the form after a successful insert.
                    // btnSaveNew stays visible because btnsaveclick does not touch it.
                    btnsaveclick(e);
//clear label
                    lblheader.Text = "";
                  
                }
            }
            catch (Exception ex)
            {
                // Any conversion or database error ends the save at the step that failed. Steps
                // already run are not undone here, so a master row can exist without its totals.
                lblmessage.Text = ex.Message;
                lblmessage.ForeColor = System.Drawing.Color.Red;
            }
        }
    }
    //save and add a new one
    protected void btnsavenew_Click(object sender, EventArgs e)
    {
        // Follows the same steps as btnsave_Click. It returns at once on a duplicate, names the
        // grand total attribute differently, and leaves lblheader as it is.
        if (mstrLocalError == "")
        {
            try
            {
                // Empty hidden object ids throw FormatException, and the catch below reports it.
                db.AddWithValue("p_transaction_document_master_object", System.Convert.ToInt32(hfp_transaction_document_master_object.Value));
                db.AddWithValue("p_transaction_document_child_object", System.Convert.ToInt32(hfp_transaction_document_child_object.Value));
                // With no sub-total field chosen, the child field and af row id are passed as
                // null, the same as in btnsave_Click.
                if (hftotalsselected.Value != null & hftotalsselected.Value.Trim().Length > 0)
                {
                    db.AddWithValue("p_transaction_document_child_field", System.Convert.ToInt32(hftotalsselected.Value));
                    db.AddWithValue("p_af_row_id", System.Convert.ToInt32(hftotalsafrowid.Value));
                }
                else
                {
                    db.AddWithValue("p_transaction_document_child_field", null);
                    db.AddWithValue("p_af_row_id", null);
                }
                db.AddWithValue("p_transaction_document_owner_id", System.Convert.ToInt32(p_transaction_document_owner_id.SelectedValue));
                db.AddWithValue("p_transaction_document_sort_by", System.Convert.ToInt32(p_transaction_document_sort_by.Text));
                db.AddWithValue("p_format_id", 1);
                db.AddWithValue("p_completeness_id", 2);
                db.AddWithValue("p_transaction_document_total_methodology_id", 1);
                db.AddWithValue("p_transaction_document_created_by", this.p_external_user_id);
                db.AddWithValue("p_transaction_document_modified_by", null);
                // The same seven parameter names as in btnsave_Click. No row id is passed because
                // this is an insert.
                if (db.checkDuplicates("spTaxonomy_Duplicate", "p_transaction_document_master_object", "p_transaction_document_child_object", "p_transaction_document_child_field", "p_field_text", "p_master_field_text", "p_transaction_document_owner_id"))
                {
                    lblmessage.Text = "This is a duplicate entry.<br />Please change the selections to create a new transaction document";
                    lblmessage.ForeColor = System.Drawing.Color.Red;
                    // Leaving here skips every insert, so a duplicate writes nothing.
                    return;
                }
                sql = "Transaction_Document_Master_Insert";
                cmd = fill_command(sql);
                cmd.ExecuteNonQuery();
                // The largest af_row row_id after the master insert becomes the totals af row id.
                // For example, if it is 900, the totals procedure gets 900.
                string af_row_id_sql = "select max(row_id) as row_id from data_ind.af_row";
                cmd = fill_command(af_row_id_sql);
                af_row_id = cmd.ExecuteScalar();
                db.AddWithValue("p_transaction_doc_totals_af_row_id", System.Convert.ToInt32(af_row_id));
                db.AddWithValue("p_transaction_doc_totals_child_attrib_id", System.Convert.ToInt32(DDChildFields.SelectedValue));

                // Tax Fields
                db.AddWithValue("p_transaction_document_tax_percent_field_id", System.Convert.ToInt32(dd_tax_percent_field1.SelectedValue));
                db.AddWithValue("p_transaction_document_tax_master_field_id", System.Convert.ToInt32(dd_tax_master_field1.SelectedValue));
                db.AddWithValue("p_transaction_document_tax_child_field_id", System.Convert.ToInt32(dd_tax_child_field1.SelectedValue));
                db.AddWithValue("p_transaction_document_taxable_field_attrib_id", System.Convert.ToInt32(dd_taxable_field1.SelectedValue));

                db.AddWithValue("p_tax_percent_field_id_2", System.Convert.ToInt32(dd_tax_percent_field2.SelectedValue));
                db.AddWithValue("p_tax_master_field_id_2", System.Convert.ToInt32(dd_tax_master_field2.SelectedValue));
                db.AddWithValue("p_tax_child_field_id_2", System.Convert.ToInt32(dd_tax_child_field2.SelectedValue));
                db.AddWithValue("p_taxable_field_attrib_id_2", System.Convert.ToInt32(dd_taxable_field2.SelectedValue));

                // All eight tax list values must be numeric, or Convert.ToInt32 throws before this
                // procedure runs.
                cmd = fill_command("Transaction_Document_Totals_Continueing_Customer");
                cmd.ExecuteNonQuery();

                //Grand Total Fields
                if (System.Convert.ToInt32(p_trans_doc_grand_total_grand_total_attrib_id.SelectedValue) != 0)
                {
                    // A second read of the largest row_id, taken after the totals procedure,
                    // becomes the grand total af row id.
                    string grand_total_sql = "select max(row_id) as row_id from data_ind.af_row";
                    cmd = fill_command(grand_total_sql);
                    grand_total_id = cmd.ExecuteScalar();
                    db.AddWithValue("p_trans_doc_grand_total_af_row_id", System.Convert.ToInt32(grand_total_id));
                    db.AddWithValue("p_trans_doc_grand_total_grand_total_attrib_id", System.Convert.ToInt32(p_trans_doc_grand_total_grand_total_attrib_id.SelectedValue));
                    db.AddWithValue("p_trans_doc_grand_total_associated_child_attrib_id", System.Convert.ToInt32(p_trans_doc_grand_total_associated_child_attrib_id.SelectedValue));
                    db.AddWithValue("p_trans_doc_grand_total_active", System.Convert.ToInt32(p_trans_doc_grand_total_active.Checked));
                    db.AddWithValue("p_attrib_owner_id", 1);
                    // This path names the attribute "Grand Total Field", while btnsave_Click names
                    // it "End Total Amount".
                    db.AddWithValue("p_attrib_name", "Grand Total Field");
                    db.AddWithValue("p_attrib_description", "Grand Total Field");
                    db.AddWithValue("p_attrib_format_id", 4);
                    db.AddWithValue("p_attrib_completeness_id", 2);
                    db.AddWithValue("p_attrib_total_methodology_id", 1);
                    db.AddWithValue("p_attrib_created_by", this.p_external_user_id);
                    cmd = fill_command("Transaction_Document_Grand_Total_Insert");
                    cmd.ExecuteNonQuery();
                }

                lblmessage.Text = "Data saved successfully.<br />Please create a new transaction document.";
                lblmessage.ForeColor = System.Drawing.Color.Blue;
                // Resets the form the same way as after a plain save.
                btnsaveclick(e);

            }
            catch (Exception ex)
            {
                lblmessage.Text = ex.Message;
                lblmessage.ForeColor = System.Drawing.Color.Red;
            }
        }
    }
    /// <summary>
    /// Updates the document given by the "u" query value. It then changes its totals row, tax
    /// fields and grand total row in that order.
    /// </summary>
    protected void btnupdate_Click(object sender, System.EventArgs e)
    {

        var bol = false;
        // This string flag records whether the sub-total field was cleared. The text "NULL" means
        // delete the totals row, and null means update it.
        string p_TotalsFieldID = null;

        if (mstrLocalError == "")
        {
            try
            {
                // The row id comes from the query string as given and is included in the duplicate
                // check, as the last name passed to checkDuplicates below.
                db.AddWithValue("p_row_id", Request.QueryString["u"]);

                db.AddWithValue("p_transaction_document_master_object", System.Convert.ToInt32(hfp_transaction_document_master_object.Value));
                db.AddWithValue("p_transaction_document_child_object", System.Convert.ToInt32(hfp_transaction_document_child_object.Value));

                // A non-blank hftotalsselected means a totals field is still chosen. A blank one
                // marks the totals row for deletion further down.
                if (hftotalsselected.Value != null & hftotalsselected.Value.Trim().Length > 0)
                {
                    db.AddWithValue("p_transaction_document_child_field", System.Convert.ToInt32(hftotalsselected.Value));
                    p_TotalsFieldID = null;
                }
                else
                {
                    db.AddWithValue("p_transaction_document_child_field", null);
                    // The sentinel is the four-letter string "NULL", compared with == below. It is
                    // not a database null.
                    p_TotalsFieldID = "NULL";
                }
                db.AddWithValue("p_transaction_document_owner_id", System.Convert.ToInt32(p_transaction_document_owner_id.SelectedValue));
                db.AddWithValue("p_transaction_document_sort_by", System.Convert.ToInt32(p_transaction_document_sort_by.Text));
                db.AddWithValue("p_format_id", 1);
                db.AddWithValue("p_completeness_id", 2);
                db.AddWithValue("p_transaction_document_total_methodology_id", 1);
                db.AddWithValue("p_transaction_document_created_by", this.p_external_user_id);
                db.AddWithValue("p_transaction_document_modified_by", null);
                // A duplicate leaves the master row unchanged and shows the message. A
                // non-duplicate runs the update and then resets the form through btnupdateclick.
                if (db.checkDuplicates("spTaxonomy_Duplicate", "p_transaction_document_master_object", "p_transaction_document_child_object", "p_transaction_document_child_field", "p_field_text", "p_master_field_text", "p_transaction_document_owner_id", "p_row_id"))
                {
                    lblmessage.Text = "This is a duplicate entry.<br />Please change the selections to create a new transaction document";
                    lblmessage.ForeColor = System.Drawing.Color.Red;
                }
                else
                {
                    // Writes the master row changes with the parameters added above, p_row_id
                    // included.
                    sql = "Transaction_Document_Master_Update";
                    cmd = fill_command(sql);
                    cmd.ExecuteNonQuery();
                    // Hides the update buttons and clears the lists and sort text after the master
                    // update. The steps below still run afterwards.
                    btnupdateclick(e);
                }
                // The duplicate check is called a second time with the same parameter names. The
                // totals, tax and grand total writes run only when this call returns false.
                if (db.checkDuplicates("spTaxonomy_Duplicate", "p_transaction_document_master_object", "p_transaction_document_child_object", "p_transaction_document_child_field", "p_field_text", "p_master_field_text", "p_transaction_document_owner_id", "p_row_id"))
                {
                    lblmessage.Text = "This is a duplicate entry.<br />Please change the selections to create a new transaction document";
                    lblmessage.ForeColor = System.Drawing.Color.Red;
                }
                else
                {
                    // The totals row is deleted only when the sub-total field was cleared and an
                    // af row id is known. Otherwise it is updated.
                    if (p_TotalsFieldID == "NULL")
                    {
                        // An empty hftotalsafrowid means there is no totals row to delete, so
                        // nothing is done.
                        if (hftotalsafrowid.Value.Trim().Length > 0)
                        {
                            //do delete
                            db.AddWithValue("p_transaction_doc_totals_af_row_id", System.Convert.ToInt32(hftotalsafrowid.Value));
                            sql = "Transaction_Document_Totals_Delete";
                            cmd = fill_command(sql);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        // Updates the existing totals row. Both hidden fields must hold integers,
                        // and an empty value throws FormatException here.
                        db.AddWithValue("p_transaction_doc_totals_af_row_id", System.Convert.ToInt32(hftotalsafrowid.Value));
                        db.AddWithValue("p_transaction_doc_totals_child_attrib_id", System.Convert.ToInt32(hftotalsselected.Value));
                        sql = "Transaction_Document_Totals_Update";
                        cmd = fill_command(sql);
                        cmd.ExecuteNonQuery();
                    }

                    // The tax parameters are read from the eight dropdowns, the same as when
                    // saving.
                    db.AddWithValue("p_transaction_document_tax_percent_field_id", System.Convert.ToInt32(dd_tax_percent_field1.SelectedValue));
                    db.AddWithValue("p_transaction_document_tax_master_field_id", System.Convert.ToInt32(dd_tax_master_field1.SelectedValue));
                    db.AddWithValue("p_transaction_document_tax_child_field_id", System.Convert.ToInt32(dd_tax_child_field1.SelectedValue));
                    db.AddWithValue("p_transaction_document_taxable_field_attrib_id", System.Convert.ToInt32(dd_taxable_field1.SelectedValue));

                    db.AddWithValue("p_tax_percent_field_id_2", System.Convert.ToInt32(dd_tax_percent_field2.SelectedValue));
                    db.AddWithValue("p_tax_master_field_id_2", System.Convert.ToInt32(dd_tax_master_field2.SelectedValue));
                    db.AddWithValue("p_tax_child_field_id_2", System.Convert.ToInt32(dd_tax_child_field2.SelectedValue));
                    db.AddWithValue("p_taxable_field_attrib_id_2", System.Convert.ToInt32(dd_taxable_field2.SelectedValue));

                    // The two tax af row ids are passed as the raw hidden-field strings loaded in
                    // Page_Load, not converted to int.
                    db.AddWithValue("p_tax_fields_af_row_id_1", p_tax_fields_af_row_id_1.Value);
                    db.AddWithValue("p_tax_fields_af_row_id_2", p_tax_fields_af_row_id_2.Value);

                    // One procedure updates both sets of tax fields.
                    cmd = fill_command("Transaction_Document_Taxes_Update");
                    cmd.ExecuteNonQuery();

                    // A selected grand total attribute id of 0 skips the grand total step
                    // completely.
                    if (System.Convert.ToInt32(p_trans_doc_grand_total_grand_total_attrib_id.SelectedValue) != 0)
                    {
                        // The result decides two things: which af row id is looked up, and whether
                        // the grand total row is updated or inserted.
                        bol = CheckINdividualRelationshipExists(p_trans_doc_grand_total_grand_total_attrib_id.SelectedValue);
                        if (bol)
                        {
                            // The attribute id is converted to int before it goes into the SQL
                            // text. For example, 87 gives "select row_id from data_ind.af_row
                            // where attribute_id = 87", and ExecuteScalar takes the first row_id.
                            string grand_total_sql = "select row_id from data_ind.af_row where attribute_id = " + System.Convert.ToInt32(p_trans_doc_grand_total_grand_total_attrib_id.SelectedValue);
                            cmd = fill_command(grand_total_sql);
                            grand_total_id = cmd.ExecuteScalar();
                            db.AddWithValue("p_trans_doc_grand_total_af_row_id", System.Convert.ToInt32(grand_total_id));
                        }
                        else
                        {
                            // Takes the largest row_id among af_row rows whose attribute_id
                            // differs from the selected one. For example, with attribute 87 this
                            // is the highest row_id not tied to 87.
                            string grand_total_sql = "select max(af_row.row_id) as row_id from data_ind.af_row where af_row.attribute_id!=" + System.Convert.ToInt32(p_trans_doc_grand_total_grand_total_attrib_id.SelectedValue);
                            cmd = fill_command(grand_total_sql);
                            grand_total_id = cmd.ExecuteScalar();
                            db.AddWithValue("p_trans_doc_grand_total_af_row_id", System.Convert.ToInt32(grand_total_id));
                        }
                        db.AddWithValue("p_trans_doc_grand_total_grand_total_attrib_id", System.Convert.ToInt32(p_trans_doc_grand_total_grand_total_attrib_id.SelectedValue));
                        db.AddWithValue("p_trans_doc_grand_total_associated_child_attrib_id", System.Convert.ToInt32(p_trans_doc_grand_total_associated_child_attrib_id.SelectedValue));
                        // Gives 1 for checked and 0 for unchecked.
                        db.AddWithValue("p_trans_doc_grand_total_active", System.Convert.ToInt32(p_trans_doc_grand_total_active.Checked));
                        db.AddWithValue("p_attrib_owner_id", 1);
                        db.AddWithValue("p_attrib_name", "End Total Amount");
                        db.AddWithValue("p_attrib_description", "End Total Amount");
                        db.AddWithValue("p_attrib_format_id", 4);
                        db.AddWithValue("p_attrib_completeness_id", 2);
                        db.AddWithValue("p_attrib_total_methodology_id", 1);
                        db.AddWithValue("p_attrib_created_by", this.p_external_user_id);
                        // bol is the same value that chose the af row query above, so the lookup
                        // and the procedure always come from the same branch.
                        if (bol)
                        {
                            cmd = fill_command("Transaction_Document_Grand_Total_Update");
                        }
                        else
                        {
                            cmd = fill_command("Transaction_Document_Grand_Total_Insert");
                        }
                        cmd.ExecuteNonQuery();
                    }

                    // This message is set only on the path where the second duplicate check
                    // passed.
                    lblmessage.Text = "Data updated successfully.<br />Click the Add button to create a new transaction document.";
                    lblmessage.ForeColor = System.Drawing.Color.Blue;
                }
            }
            catch (Exception ex)
            {
                // Failures show the exception message in red. Writes that already succeeded before
                // the failure are kept.
                lblmessage.Text = ex.Message;
                lblmessage.ForeColor = System.Drawing.Color.Red;
            }
        }
    }

    /// <summary>
    /// Redirects to add mode, which loads a fresh page with default values in place of the current
    /// view state.
    /// </summary>
    protected void btnreset_Click(object sender, System.EventArgs e)
    {
        //refreshes the page, removing all entered data to the defaults
        Response.Redirect("TransDocCreate.aspx?u=s");
    }
    /// <summary>
    /// Refills DDChildFields for the chosen master object and moves focus to the child object list.
    /// </summary>
    protected void p_transaction_document_master_object_SelectedIndexChanged(object sender, System.EventArgs e)
    {
        // The argument 1 is passed for the master list, and the child handler passes 3.
        set_hftransactiondocumentobject(1);
        sql = "Master_Child_Related_Fields_Filter";
        db.AddWithValue("p_order_by", 1);
        // DDChildFields is rebuilt from p_field_text and p_attrib_id after p_order_by 1 is added
        // to db.
        fill_autoincrement_dropdown(System.Data.CommandType.StoredProcedure, sql, DDChildFields, "p_field_text", "p_attrib_id");
        Page.SetFocus(p_transaction_document_child_object);
    }

    /// <summary>
    /// Does the same as the master handler for the child list. It also sets the totals label and
    /// moves focus to the sort text box.
    /// </summary>
    protected void p_transaction_document_child_object_SelectedIndexChanged(object sender, System.EventArgs e)
    {
        set_hftransactiondocumentobject(3);
        sql = "Master_Child_Related_Fields_Filter";
        db.AddWithValue("p_order_by", 1);
        fill_autoincrement_dropdown(System.Data.CommandType.StoredProcedure, sql, DDChildFields, "p_field_text", "p_attrib_id");
        lbltotals.Text = "Create Sub Total Fields";
        Page.SetFocus(p_transaction_document_sort_by);
    }

    /// <summary>
    /// Resets the form after an insert. It hides both save buttons, clears the lists and sort text,
    /// hides the totals cell and disables btncreatetotal.
    /// </summary>
    protected void btnsaveclick(EventArgs e)
    {
        this.btnSave.Visible = false;
        this.btnSaveTop.Visible = false;
        // An index of -1 clears the owner selection, and the master list goes back to its first
        // item.
        p_transaction_document_owner_id.SelectedIndex = -1;
        p_transaction_document_master_object.SelectedIndex = 0;
        p_transaction_document_child_object.Items.Clear();
        // The child and sub-total lists are emptied here, so they stay empty until a master or
        // child selection fills them again.
        DDChildFields.Items.Clear();
        p_transaction_document_sort_by.Text = "";
        tdtotals.Visible = false;
        tdtotals.NoWrap = true;
        // Only the direct children of addbuttons are searched. A btncreatetotal button nested
        // inside another control would not be found.
        IEnumerator enumerator = addbuttons.Controls.GetEnumerator();
        while (enumerator.MoveNext())
        {
            Control redirectctrl = (Control)enumerator.Current;
            if (redirectctrl is Button)
            {
                // Buttons are matched by ID, so only the button with ID btncreatetotal is
                // disabled.
                if (redirectctrl.ID == "btncreatetotal")
                {
                    Button redirectbtn = (Button)redirectctrl;
                    redirectbtn.Enabled = false;
                }
            }
        }
    }
    /// <summary>
    /// Does the same reset as btnsaveclick but hides the two update buttons instead of the save
    /// buttons.
    /// </summary>
    protected void btnupdateclick(EventArgs e)
    {
        this.btnUpdate.Visible = false;
        this.btnUpdateTop.Visible = false;
        p_transaction_document_owner_id.SelectedIndex = -1;
        p_transaction_document_master_object.SelectedIndex = 0;
        p_transaction_document_child_object.Items.Clear();
        DDChildFields.Items.Clear();
        p_transaction_document_sort_by.Text = "";
        tdtotals.Visible = false;
        tdtotals.NoWrap = true;
        IEnumerator enumerator = addbuttons.Controls.GetEnumerator();
        while (enumerator.MoveNext())
        {
            Control redirectctrl = (Control)enumerator.Current;
            if (redirectctrl is Button)
            {
                if (redirectctrl.ID == "btncreatetotal")
                {
                    Button redirectbtn = (Button)redirectctrl;
                    redirectbtn.Enabled = false;
                }
            }
        }
    }
    /// <summary>
    /// The top-of-page buttons call the matching bottom handlers directly, so both positions run
    /// the same code.
    /// </summary>
    public void btnsavetop_Click(object sender, EventArgs e)
    {
        btnsave_Click(sender, e);
    }
    public void btnupdatetop_Click(object sender, EventArgs e)
    {
        btnupdate_Click(sender, e);
    }
    public void btnsavenewtop_Click(object sender, EventArgs e)
    {
        btnsavenew_Click(sender, e);
    }
}

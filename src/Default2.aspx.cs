/*
 * Backs a web form that defines a transaction document: a master page, a child page linked to it,
 * a sort order, a totals field taken from the child page, up to two sets of tax fields and a grand
 * total mapping. Page_Load checks the session and access rights, merges the metadata of three
 * extra pagesets into the main page info and fills the drop-downs. When PK is in the query string
 * it also reads the stored rows and restores their selections through hidden fields and hashData.
 * Saving builds one input row per table in FillInputData and passes the rows to
 * Master.ProcessOperation; updating first deletes the stored rows for PK inside a SQL transaction
 * and then inserts them again. In view mode the controls are disabled and edit, copy and delete
 * image buttons are added according to the user's pageset rights.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Collections;
using System.Data.SqlClient;

/// <summary>
/// Implementing IRequiresSessionState gives the page read-write session access. The page needs it
/// for the userid, user_afrowid, dbcon, theme, URLs and PK entries it reads.
/// </summary>
public class Default2 :System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
    {
        protected Label lblmessage;
        protected Label lblheader;
        protected Button btnSaveTop;
        protected Button btnSaveNewTop;
        protected Button btnUpdateTop;
        protected Button btnresettop;
        protected HtmlTableCell addbuttons;
        protected HtmlTable tblbtntop;
        protected Label Label1;
        /// <summary>
        /// Lists pages whose object is registered as a master object; each item's value is the
        /// sy_pg af_row_id. The selected value is stored as master_object, and it decides which
        /// child pages are offered and which controls fill the master-side field lists.
        /// </summary>
        protected DropDownList p_transaction_document_master_object;
        protected RequiredFieldValidator RequiredFieldValidator1;
        protected AjaxControlToolkit.ValidatorCalloutExtender ValidatorCalloutExtender1;
        protected Label Label2;
        /// <summary>
        /// Lists the child pages of the selected master's object, again with sy_pg af_row_id as the
        /// value. Its selection feeds DDChildFields and the child-side tax and grand total lists.
        /// </summary>
        protected DropDownList p_transaction_document_child_object;
        protected RequiredFieldValidator RequiredFieldValidator2;
        protected AjaxControlToolkit.ValidatorCalloutExtender Validatorcalloutextender2;
        protected Label lblsort_by;
        protected TextBox p_transaction_document_sort_by;
        protected Label lbltotals;
        /// <summary>
        /// Holds the totals field. Its values are control_attrib_id of visible controls on the
        /// child page, whereas the tax and grand total lists use control_id.
        /// </summary>
        protected DropDownList DDChildFields;
        protected Label lbltaxpercent;
        protected Label Label4;
        protected Label Label5;
        protected Label Label7;
        protected Label lbltaxfields1;
        /// <summary>
        /// Drop-downs whose names end in 1 form tax set 1, saved with seq 1, and those ending in 2
        /// form tax set 2, saved with seq 2. The percent and master lists are filled from the
        /// master page's controls; the child and taxable lists are filled from the child page's
        /// controls.
        /// </summary>
        protected DropDownList dd_tax_percent_field1;
        protected DropDownList dd_tax_master_field1;
        protected DropDownList dd_tax_child_field1;
        protected DropDownList dd_taxable_field1;
        protected Label lbltaxfields2;
        protected DropDownList dd_tax_percent_field2;
        protected DropDownList dd_tax_master_field2;
        protected DropDownList dd_tax_child_field2;
        protected DropDownList dd_taxable_field2;
        protected Label Label8;
        protected Label Label9;
        protected Label Label10;
        protected Label Label6;
        /// <summary>
        /// Grand total field, chosen from the master page's controls. It is paired with the
        /// associated child field below, which comes from the child page's controls.
        /// </summary>
        protected DropDownList p_trans_doc_grand_total_grand_total_attrib_id;
        protected DropDownList p_trans_doc_grand_total_associated_child_attrib_id;
        protected CheckBox p_trans_doc_grand_total_active;
        protected Label Label3;
        protected DropDownList p_transaction_document_owner_id;
        protected HtmlTableCell tdtotals;
        protected HtmlTable tblcontrols;
        protected Button btnSave;
        protected Button btnSaveNew;
        protected Button btnUpdate;
        protected Button btnreset;
        protected HtmlTable tblbtnbottom;
        /// <summary>
        /// Keeps the master selection across list rebuilds. LoadMaster and setdropdowndata reselect
        /// this value whenever it is non-empty.
        /// </summary>
        protected HiddenField hfp_transaction_document_master_object;
        protected HiddenField hfmasterobjecttext;
        /// <summary>
        /// Keeps the child selection the same way. LoadChild and fillchilddropdown read it after
        /// they rebuild the child list.
        /// </summary>
        protected HiddenField hfp_transaction_document_child_object;
        protected HiddenField hfchildobjecttext;
        /// <summary>
        /// Row id of the document. For a stored record it is the record's af_row_id. For a new
        /// record or a copy, FillInputData overwrites it with a fresh hash key before the related
        /// rows copy it into their trans_doc and master_object columns.
        /// </summary>
        protected HiddenField p_transaction_document_af_row_id;
        /// <summary>
        /// Creation user and time of the stored record, kept for editing. FillInputData copies them
        /// to every row unless the request creates a new record, in which case it uses the session
        /// user and the current UTC time.
        /// </summary>
        protected HiddenField p_transaction_document_created_by;
        protected HiddenField p_transaction_document_created_at;
        /// <summary>
        /// Row id of the stored totals row, used as the key by UpdateTransDocTotals.
        /// </summary>
        protected HiddenField hftotalsafrowid;
        /// <summary>
        /// Holds the chosen totals attribute, which LoadTotalFields reselects after it refills
        /// DDChildFields.
        /// </summary>
        protected HiddenField hftotalsselected;
        /// <summary>
        /// Row ids of the stored totals, grand total and the two tax field rows. On edit they keep
        /// the stored ids so the re-inserted rows reuse them. For copies, setData fills them with
        /// fresh hash keys.
        /// </summary>
        protected HiddenField p_trans_doc_totals_af_row_id;
        protected HiddenField p_trans_doc_grand_total_af_row_id;
        protected HiddenField p_tax_fields_af_row_id_1;
        protected HiddenField p_tax_fields_af_row_id_2;

        /// <summary>
        /// Shared database helper. LoadMaster, LoadChild and fillchilddropdown replace it with a
        /// new HDDatabase; most other methods use a local instance instead.
        /// </summary>
        private HDDatabase Hdd;
        /// <summary>
        /// Pageset id taken from pgs_id. It is used to load the page info, read pageset rights and
        /// test for a child pageset. It stays null when pgs_id is absent.
        /// </summary>
        private string strPageSetId;
        /// <summary>
        /// The master page's Form1. The put*Buttons methods search its controls for the addButtons
        /// cell.
        /// </summary>
        private HtmlForm frmObj;

        /// <summary>
        /// Page data for input. On the first request for a stored record, getData adds one table
        /// per page, named by page_id. On save or update, FillInputData builds the tables to write.
        /// Being a field initializer, it starts empty on every request.
        /// </summary>
        DataSet dseInputInfo = new DataSet();
        /// <summary>
        /// Page and control metadata for the current pageset. FillPageSet extends it with the
        /// totals, grand total and tax field pagesets.
        /// </summary>
        DataSet dsePageInfo = new DataSet();
        /// <summary>
        /// Stored rows tied to the document PK: totals rows, tax field rows and grand total rows.
        /// getData fills them, and setData only reads their contents.
        /// </summary>
        DataSet dseChildInputInfo = new DataSet();
        DataSet dseChildTaxFields = new DataSet();
        DataSet dseGrandTotalFields = new DataSet();
        /// <summary>
        /// Stored drop-down selections keyed by control ID. setData fills it through AddToHash, and
        /// the two field-list loaders apply it after binding. For a duplicate key the first value
        /// wins.
        /// </summary>
        Hashtable hashData = new Hashtable();
        string masteraf_row_id = "";
        /// <summary>
        /// Typed access to the request's profile object.
        /// </summary>
        protected System.Web.Profile.DefaultProfile Profile
        {
            get { return ((System.Web.Profile.DefaultProfile)(this.Context.Profile)); }
        }

        /// <summary>
        /// Typed access to the running application instance as the site's global class.
        /// </summary>
        protected ASP.global_asax ApplicationInstance
        {
            get { return ((ASP.global_asax)(this.Context.ApplicationInstance)); }
        }

        /// <summary>
        /// Runs on every request: session and access checks, page info loading, first-load list
        /// filling, loading of the stored record, view-mode buttons, and the header icon, in that
        /// order. The order matters because setData needs the master list already filled and
        /// hashData must be set before the lists are rebound.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            security sec = new security();
            // Response.Redirect with one argument ends the response. A missing userid therefore
            // never reaches the ToString call on the next line, and an empty userid is redirected
            // the same way.
            if (Session["userid"] == null) { Response.Redirect(sec.SessionExpiryURL); }
            if (Session["userid"].ToString() == "") { Response.Redirect(sec.SessionExpiryURL); }

            // A failed menu check or record check shows the permission message, hides the three
            // tables and leaves Page_Load before any data is read or any list is filled.
            if (Request.QueryString["mn"] != null && !sec.checkObjectMenuAccess(Request.QueryString["mn"]))
            {
                showmessage();
                return;
            }

            // The record check runs only when both PK and pgs_id are present. It asks the security
            // helper whether this user may open the record in that pageset.
            if (Request.QueryString["PK"] != null && Request.QueryString["pgs_id"] != null
                && !sec.checkRecordAccess(Request.QueryString["PK"].ToString(), Request.QueryString["pgs_id"].ToString()))
            {
                showmessage();
                return;
            }
            
            // A menu click is logged only after both access checks have passed.
            if (Request.QueryString["mn"] != null)
            {
                sec.logMenuClick(Request.QueryString["mn"].ToString());
            }

            if (Master.FindControl("Form1") != null)
                frmObj = (HtmlForm)Master.FindControl("Form1");

            if (Request.QueryString["pgs_id"] != null)
                strPageSetId = Request.QueryString["pgs_id"].ToString();

            // Page info is loaded on postbacks too, because FillInputData, getData and
            // putDelButtons read dsePageInfo and the field does not survive between requests.
            PageInfoLoad pageobj = new PageInfoLoad();
            dsePageInfo = pageobj.GetPageSetPageCtrlInfo(strPageSetId);

            // FillPageSet merges the extra pagesets into dsePageInfo in place. Its returned
            // dataset is not kept.
            FillPageSet(dsePageInfo, strPageSetId);

            // First request: fill the owner list, the master list, then the child list for
            // whatever master is selected, then the field lists. hashData is still empty here, so
            // no stored field selection is applied yet.
            if (!IsPostBack)
            {
                loadOwneridDropDown();
                LoadMaster();
                LoadChild();
                LoadTotalFields();
                LoadMasterFieldsDropDown();
                LoadChildFieldsDropDown();
            }

            // checkEditOperation loads a stored record only on the first request. isViewMode runs
            // on every request, so its dynamically added image buttons exist again on postback and
            // their Click handlers can fire.
            checkEditOperation();
            isViewMode();
            // Second fill on the first request. setData has now set the master and child
            // selections and hashData, so rebinding the child list and the field lists picks up
            // the stored values. For a new record this simply repeats the earlier fill.
            if (!IsPostBack)
            {
                LoadChild();
                LoadTotalFields();
                LoadMasterFieldsDropDown();
                LoadChildFieldsDropDown();
            }
            // The icon is prefixed to the header once. The label keeps the combined text through
            // view state on later postbacks.
            if (!IsPostBack)
            {
                getpageicons();
            }
        }

        /// <summary>
        /// Replaces the form with an access-denied message by hiding the top buttons, the control
        /// table and the bottom buttons. A failure is only logged.
        /// </summary>
        private void showmessage()
        {
            try
            {
                lblmessage.Text = wrapItAsMessage("<img src=\"Images/info.gif\" alt=\"\"></img>&nbsp;You do not have sufficient access permission.", true);
                tblbtntop.Visible = false;
                tblcontrols.Visible = false;
                tblbtnbottom.Visible = false;
            }
            catch (Exception err)
            {
                LogWriter.WriteLog("showmessage: Error: " + err.Message);
            }
        }

        /// <summary>
        /// The theme must be assigned in PreInit; ASP.NET rejects setting Page.Theme later in the
        /// life cycle.
        /// </summary>
        protected void Page_PreInit(object sender, EventArgs e)
        {
            if (Session["theme"] != null) Theme = Session["theme"].ToString();
            this.Title = "MaxBlox";

        }


        /// <summary>
        /// Only when VMODE is "1": disables all controls through DynamicDisplayI, then adds image
        /// buttons that match the user's rights on this pageset. Edit needs edit or create rights,
        /// copy needs edit rights, and delete needs delete rights.
        /// </summary>
        private void isViewMode()
        {
            if (System.Web.HttpContext.Current.Request.QueryString["VMODE"] != null
                && System.Web.HttpContext.Current.Request.QueryString["VMODE"] == "1")
            {
                DynamicDisplayI DDI = new DynamicDisplayI();
                DDI.disableControls(this);
                security Sec = new security();
                bool bEditable = false;
                bool bCreate = false;
                bool bDelete = false;
                Sec.getPagesetRights(strPageSetId, out bEditable, out bCreate, out bDelete);
                // Starts as null. The first put*Buttons call that finds the addButtons cell passes
                // it back by ref, so later calls add to the same cell. Example: edit and delete
                // rights but no create right give edit, copy, delete in that order.
                Control GridHeaderCell = null;
                if (bEditable || bCreate)
                    putEditButtons(ref DDI, ref GridHeaderCell);
                if (bEditable)
                    putCpyButtons(ref DDI, ref GridHeaderCell);
                if (bDelete)
                    putDelButtons(ref DDI, ref GridHeaderCell);

                if (bEditable || bCreate || bDelete)
                {
                    // A trailing spacer is added only when a cell was actually found and at least
                    // one right allowed a button.
                    if (GridHeaderCell != null)
                        GridHeaderCell.Controls.Add(new LiteralControl("&nbsp;&nbsp;&nbsp;"));
                }
                DDI = null;
            }

        }

        /// <summary>
        /// Fills the master list with pages whose object occurs as master_obj in sy_obj_mas_detail,
        /// sorted by page name, after a "-- Select --" item with an empty value. It returns true
        /// only when at least one page was found. Errors are logged and leave whatever items were
        /// added.
        /// </summary>
        private bool LoadMaster()
        {
            Hdd = new HDDatabase();
            DataSet dse = new DataSet();
            string strQry = "";
            bool bFlag = false;
            try
            {
                p_transaction_document_master_object.Items.Clear();

                ListItem item = new ListItem();
                item.Text = "-- Select --";
                item.Value = "";
                p_transaction_document_master_object.Items.Add(item);

                strQry = "select distinct(B.page_name),B.af_row_id from sy_obj_mas_detail A, sy_pg B where A.master_obj = B.object_id order by B.page_name";
                dse = Hdd.GetDataset(strQry);

                if (dse != null && dse.Tables.Count > 0 && dse.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dr in dse.Tables[0].Rows)
                    {
                        item = new ListItem();
                        item.Text = dr["page_name"].ToString();
                        item.Value = dr["af_row_id"].ToString();
                        p_transaction_document_master_object.Items.Add(item);
                    }
                    bFlag = true;

                    // Reapplies the master remembered in the hidden field, so that the rebuild on
                    // the second first-load pass keeps the stored master.
                    if (hfp_transaction_document_master_object.Value != "")
                    {
                        p_transaction_document_master_object.SelectedValue = hfp_transaction_document_master_object.Value;
                    }
                }
            }
            catch (Exception err)
            {
                LogWriter.WriteLog("Error LoadMaster :" + err.Message);
            }
            return bFlag;
        }

        /// <summary>
        /// Fills the child list in two steps. First it reads the object_id of the selected master
        /// page from sy_pg. Then it lists the pages of each sy_obj whose af_row_id appears as
        /// object_id in a sy_obj_mas_Detail row with that master_obj. With no master selected, or a
        /// master whose object_id is blank, the list holds only the placeholder and the method
        /// returns false.
        /// </summary>
        private bool LoadChild()
        {
            Hdd = new HDDatabase();
            DataSet dse = new DataSet();
            bool bFlag = false;
            string strQry = "";
            try
            {
                p_transaction_document_child_object.Items.Clear();

                ListItem item = new ListItem();
                item.Text = "-- Select --";
                item.Value = "";
                p_transaction_document_child_object.Items.Add(item);

                string strMaster = p_transaction_document_master_object.SelectedValue;
                if (strMaster.Trim() != "")
                {
                    string master_obj = Hdd.GetColumnValue("select object_id from sy_pg where af_row_id = '" + strMaster + "'");
                    if (master_obj.Trim() != "")
                    {
                        strQry = "select distinct(B.page_name), B.af_row_id from sy_obj A, sy_pg B where A.object_id = B.object_id and A.af_row_id in (select object_id from sy_obj_mas_Detail where master_obj = '" + master_obj + "')";
                        dse = Hdd.GetDataset(strQry);

                        if (dse != null && dse.Tables.Count > 0 && dse.Tables[0].Rows.Count > 0)
                        {
                            foreach (DataRow dr in dse.Tables[0].Rows)
                            {
                                item = new ListItem();
                                item.Text = dr["page_name"].ToString();
                                item.Value = dr["af_row_id"].ToString();
                                p_transaction_document_child_object.Items.Add(item);
                            }
                            bFlag = true;

                            // Reapplies the remembered child once the list has items. This is how
                            // the stored child page survives the rebuild after a master is chosen.
                            if (hfp_transaction_document_child_object.Value != "")
                            {
                                p_transaction_document_child_object.SelectedValue = hfp_transaction_document_child_object.Value;
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                LogWriter.WriteLog("Error LoadChild :" + err.Message);
            }
            return bFlag;
        }

        /// <summary>
        /// Prefixes the header with the pageset's icon text. When pgs_id is missing or the lookup
        /// throws, the default icon image is used instead. The local strPageSetId hides the field
        /// of the same name.
        /// </summary>
        private void getpageicons()
        {
            PageIcons pgm = new PageIcons();
            HDDatabase dbm = new HDDatabase();
            string strPageSetId = "";
            string strpgicon = "";
            try
            {
                strPageSetId = Request.QueryString["pgs_id"].ToString();
                strpgicon = pgm.geticontextfrompageset(strPageSetId, 2);
                lblheader.Text = "&nbsp;" + strpgicon + "&nbsp;" + lblheader.Text;
            }
            catch (Exception err)
            {
                LogWriter.WriteLog("Error :getpageicons() " + err.Message);
                lblheader.Text = "<img src=" + PageIcons.strdefaulticon.ToString() + "></img>&nbsp;" + lblheader.Text;

            }
            finally
            {
                pgm = null;
            }
        }

        /// <summary>
        /// Only acts on the first request and sets the form's mode. With PK it loads and shows the
        /// stored record as Edit, or as View when VMode is "1". With CPY it also resets the owner
        /// to the session user, and CPY="0" switches to Copy mode so the Save buttons are shown.
        /// </summary>
        private bool checkEditOperation()
        {
            bool IsEdit = false;

            if (!IsPostBack)
            {


                if (Request.QueryString["PK"] != null)
                {
                    lblheader.Text = "Transaction Document - Edit";

                    IsEdit = true;
                    // setData runs only when getData succeeded, that is, when it had read rights
                    // on every page and hit no exception.
                    if (getData())
                        setData(IsEdit);

                    if (Request.QueryString["VMode"] != null && Request.QueryString["Vmode"] == "1")
                    {
                        lblheader.Text = "Transaction Document - View";
                    }
                }

                // Copy requests carry both PK and CPY. When CPY has any value other than "0",
                // IsEdit stays true and the Update buttons remain. When CPY is "0", the stored
                // data is loaded with new row ids and saved as a new record.
                if (Request.QueryString["CPY"] != null)
                {
                    if (Request.QueryString["CPY"] == "0")
                    {
                        lblheader.Text = "Transaction Document - Copy";
                        IsEdit = false;
                    }
                    p_transaction_document_owner_id.SelectedValue = Session["user_afrowid"].ToString();
                }

                // Edit mode shows only the Update buttons. New and copy modes show Save and
                // Save-and-New, both at the top and the bottom of the form.
                if (IsEdit)
                {
                    btnSave.Visible = false;
                    btnUpdate.Visible = true;
                    
                    btnSaveTop.Visible = false;
                    btnUpdateTop.Visible = true;

                    btnSaveNew.Visible = false;
                    btnSaveNewTop.Visible = false;
                }
                else
                {
                    btnUpdate.Visible = false;
                    btnSave.Visible = true;
                    
                    btnUpdateTop.Visible = false;
                    btnSaveTop.Visible = true;

                    btnSaveNew.Visible = true;
                    btnSaveNewTop.Visible = true;
                }

            }
            return true;

        }

        /// <summary>
        /// Updates a stored record. It builds the input rows, opens a connection from
        /// Session["dbcon"], deletes the stored rows for PK through ExecuteCommand, and re-inserts
        /// everything with ProcessOperation "INSERT" in the same transaction. Because FillInputData
        /// keeps the stored row ids when PK is present without CPY, the re-inserted rows keep their
        /// af_row_id values.
        /// </summary>
        private bool UpdateData()
        {
            bool blnFlag = true;
            ScreenReader SR = new ScreenReader();
            FillInputData(dsePageInfo, dseInputInfo);
            Master mm = new Master();
            using (SqlConnection SqlCon = new SqlConnection(Session["dbcon"].ToString()))
            {
                SqlCon.Open();
                SqlTransaction SqlTrans = SqlCon.BeginTransaction();
                // The delete has to share the transaction: a failed insert then rolls the delete
                // back as well, and the old rows reappear. ExecuteCommand logs delete errors
                // without rethrowing, so the insert still runs after a failed delete.
                ExecuteCommand(SqlTrans);
                blnFlag = mm.ProcessOperation(dsePageInfo, dseInputInfo, "INSERT", SqlTrans);
                // Commits only when ProcessOperation reports success. The using block closes the
                // connection either way.
                if (blnFlag) SqlTrans.Commit(); else SqlTrans.Rollback();
            }
            if (!blnFlag)
                lblmessage.Text = wrapItAsMessage("<img src=\"Images/error.gif\" alt=\"Error\"></img>&nbsp;Data Update not successful. Error: " + mm.ErrorMessage, true);
            else
                lblmessage.Text = wrapItAsMessage("&nbsp;<img src='Images/info.gif' border='0'>&nbsp;Data Updated Successfully.", false);
            return blnFlag;
        }

        /// <summary>
        /// Wraps a message in a styled div. For example, ("Saved", false) gives &lt;div
        /// class="mbMessage"&gt;Saved&lt;/div&gt;, and the same call with true uses the
        /// mbErrorMessage class.
        /// </summary>
        private string wrapItAsMessage(string msg, bool isError)
        {
            return "<div class=\"" + (isError ? "mbErrorMessage" : "mbMessage") + "\">" + msg + "</div>";
        }

        /// <summary>
        /// Copies the stored record from the datasets read by getData into the controls, hidden
        /// fields and hashData. It does nothing unless the p_transaction_document table, named
        /// after the main page_id by getData, has a row. Selections held in hashData take effect
        /// only when the field lists are bound afterwards.
        /// </summary>
        private void setData(bool IsEdit)
        {
            if (dseInputInfo.Tables["p_transaction_document"] != null && dseInputInfo.Tables["p_transaction_document"].Rows.Count > 0)
            {
                
                if (IsEdit)
                {
                    // Copy branch. Master, child, totals field, sort order, tax sets and grand
                    // total are taken from the stored record. The document row id and every
                    // related row id get new hash keys, and the owner becomes the session user, so
                    // saving creates separate rows.
                    if (Request.QueryString["CPY"] != null)
                    {
                        ScreenReader Screen1 = new ScreenReader();

                        p_transaction_document_master_object.SelectedValue = dseInputInfo.Tables["p_transaction_document"].Rows[0]["master_object"].ToString();
                        p_transaction_document_child_object.SelectedValue = dseInputInfo.Tables["p_transaction_document"].Rows[0]["child_object"].ToString();
                        hfp_transaction_document_master_object.Value = dseInputInfo.Tables["p_transaction_document"].Rows[0]["master_object"].ToString();
                        hfp_transaction_document_child_object.Value = dseInputInfo.Tables["p_transaction_document"].Rows[0]["child_object"].ToString();
                        p_transaction_document_af_row_id.Value = Screen1.getHashKey();

                        if (dseChildInputInfo != null && dseChildInputInfo.Tables.Count > 0 && dseChildInputInfo.Tables[0].Rows.Count > 0)
                        {
                            DDChildFields.SelectedValue = dseChildInputInfo.Tables[0].Rows[0]["attrib_id"].ToString();
                            hftotalsselected.Value = dseChildInputInfo.Tables[0].Rows[0]["attrib_id"].ToString();                          
                        }
                        hftotalsafrowid.Value = Screen1.getHashKey();

                        p_transaction_document_owner_id.SelectedValue = Session["user_afrowid"].ToString();

                        p_transaction_document_sort_by.Text = dseInputInfo.Tables["p_transaction_document"].Rows[0]["sort_by"].ToString();
                        // Row 0 of the stored tax rows fills the set-1 keys and row 1 fills the
                        // set-2 keys. Any further rows are ignored. Rows come in the order the
                        // query returns them, not ordered by seq.
                        if (dseChildTaxFields != null && dseChildTaxFields.Tables.Count > 0 && dseChildTaxFields.Tables[0].Rows.Count > 0)
                        {
                            for (int icnt = 0; icnt < dseChildTaxFields.Tables[0].Rows.Count; icnt++)
                            {
                                if (icnt == 0)
                                {
                                    AddToHash("dd_tax_percent_field1", dseChildTaxFields.Tables[0].Rows[icnt]["percentage_field"].ToString(), ref hashData);
                                    AddToHash("dd_tax_master_field1", dseChildTaxFields.Tables[0].Rows[icnt]["master_field"].ToString(), ref hashData);
                                    AddToHash("dd_tax_child_field1", dseChildTaxFields.Tables[0].Rows[icnt]["child_field"].ToString(), ref hashData);
                                    AddToHash("dd_taxable_field1", dseChildTaxFields.Tables[0].Rows[icnt]["taxable_field"].ToString(), ref hashData);
                                }
                                else if (icnt == 1)
                                {
                                    AddToHash("dd_tax_percent_field2", dseChildTaxFields.Tables[0].Rows[icnt]["percentage_field"].ToString(), ref hashData);
                                    AddToHash("dd_tax_master_field2", dseChildTaxFields.Tables[0].Rows[icnt]["master_field"].ToString(), ref hashData);
                                    AddToHash("dd_tax_child_field2", dseChildTaxFields.Tables[0].Rows[icnt]["child_field"].ToString(), ref hashData);
                                    AddToHash("dd_taxable_field2", dseChildTaxFields.Tables[0].Rows[icnt]["taxable_field"].ToString(), ref hashData);
                                }
                            }
                        }

                        // AddToHash keeps the first value per key. With several grand total rows,
                        // the attribute selections therefore come from the first row, while the
                        // active flag is overwritten on each pass and ends with the last row's
                        // value.
                        if (dseGrandTotalFields != null && dseGrandTotalFields.Tables.Count > 0 && dseGrandTotalFields.Tables[0].Rows.Count > 0)
                        {
                            foreach (DataRow dr in dseGrandTotalFields.Tables[0].Rows)
                            {
                                AddToHash("p_trans_doc_grand_total_grand_total_attrib_id", dr["grand_total_attrib_id"].ToString(), ref hashData);
                                AddToHash("p_trans_doc_grand_total_associated_child_attrib_id", dr["associated_child_attrib_id"].ToString(), ref hashData);
                                // Convert.ToBoolean accepts "True" or "False" regardless of case.
                                // Any other stored text throws, and setData has no catch of its
                                // own.
                                p_trans_doc_grand_total_active.Checked = Convert.ToBoolean(dr["active"].ToString());
                            }
                        }
                        p_tax_fields_af_row_id_1.Value = Screen1.getHashKey();
                        p_tax_fields_af_row_id_2.Value = Screen1.getHashKey();
                        p_trans_doc_grand_total_af_row_id.Value = Screen1.getHashKey();
                        p_trans_doc_totals_af_row_id.Value = Screen1.getHashKey();

                        Screen1 = null;
                        return;
                    }
                    // Edit branch. It uses the stored values and the stored row ids, so UpdateData
                    // can delete the rows and re-insert them with the same af_row_id, created_by
                    // and created_at.
                    p_transaction_document_master_object.SelectedValue = dseInputInfo.Tables["p_transaction_document"].Rows[0]["master_object"].ToString();
                    p_transaction_document_child_object.SelectedValue = dseInputInfo.Tables["p_transaction_document"].Rows[0]["child_object"].ToString();
                    hfp_transaction_document_master_object.Value = dseInputInfo.Tables["p_transaction_document"].Rows[0]["master_object"].ToString();
                    hfp_transaction_document_child_object.Value = dseInputInfo.Tables["p_transaction_document"].Rows[0]["child_object"].ToString();
                    p_transaction_document_af_row_id.Value = dseInputInfo.Tables["p_transaction_document"].Rows[0]["af_row_id"].ToString();
                    p_transaction_document_created_by.Value = dseInputInfo.Tables["p_transaction_document"].Rows[0]["created_by"].ToString();
                    p_transaction_document_owner_id.SelectedValue = dseInputInfo.Tables["p_transaction_document"].Rows[0]["owner_id"].ToString();
                    p_transaction_document_created_at.Value = dseInputInfo.Tables["p_transaction_document"].Rows[0]["created_at"].ToString();

                    p_transaction_document_sort_by.Text = dseInputInfo.Tables["p_transaction_document"].Rows[0]["sort_by"].ToString();
                    if (dseChildInputInfo != null && dseChildInputInfo.Tables.Count > 0 && dseChildInputInfo.Tables[0].Rows.Count > 0)
                    {
                        DDChildFields.SelectedValue = dseChildInputInfo.Tables[0].Rows[0]["attrib_id"].ToString();
                        hftotalsselected.Value = dseChildInputInfo.Tables[0].Rows[0]["attrib_id"].ToString();
                        // The totals row id is written to both hftotalsafrowid and
                        // p_trans_doc_totals_af_row_id. UpdateTransDocTotals reads the first;
                        // FillInputData reads the second.
                        hftotalsafrowid.Value=dseChildInputInfo.Tables[0].Rows[0]["af_row_id"].ToString();
                        p_trans_doc_totals_af_row_id.Value = dseChildInputInfo.Tables[0].Rows[0]["af_row_id"].ToString();
                    }
                    if (dseChildTaxFields != null && dseChildTaxFields.Tables.Count > 0 && dseChildTaxFields.Tables[0].Rows.Count > 0)
                    {
                        for (int icnt = 0; icnt < dseChildTaxFields.Tables[0].Rows.Count; icnt++)
                        {
                            if (icnt == 0)
                            {
                                AddToHash("dd_tax_percent_field1", dseChildTaxFields.Tables[0].Rows[icnt]["percentage_field"].ToString(), ref hashData);
                                AddToHash("dd_tax_master_field1", dseChildTaxFields.Tables[0].Rows[icnt]["master_field"].ToString(), ref hashData);
                                AddToHash("dd_tax_child_field1", dseChildTaxFields.Tables[0].Rows[icnt]["child_field"].ToString(), ref hashData);
                                AddToHash("dd_taxable_field1", dseChildTaxFields.Tables[0].Rows[icnt]["taxable_field"].ToString(), ref hashData);
                                p_tax_fields_af_row_id_1.Value = dseChildTaxFields.Tables[0].Rows[icnt]["af_row_id"].ToString();
                            }
                            else if (icnt == 1)
                            {
                                AddToHash("dd_tax_percent_field2", dseChildTaxFields.Tables[0].Rows[icnt]["percentage_field"].ToString(), ref hashData);
                                AddToHash("dd_tax_master_field2", dseChildTaxFields.Tables[0].Rows[icnt]["master_field"].ToString(), ref hashData);
                                AddToHash("dd_tax_child_field2", dseChildTaxFields.Tables[0].Rows[icnt]["child_field"].ToString(), ref hashData);
                                AddToHash("dd_taxable_field2", dseChildTaxFields.Tables[0].Rows[icnt]["taxable_field"].ToString(), ref hashData);
                                p_tax_fields_af_row_id_2.Value = dseChildTaxFields.Tables[0].Rows[icnt]["af_row_id"].ToString();
                            }
                        }
                    }

                    if (dseGrandTotalFields != null && dseGrandTotalFields.Tables.Count > 0 && dseGrandTotalFields.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow dr in dseGrandTotalFields.Tables[0].Rows)
                        {
                            AddToHash("p_trans_doc_grand_total_grand_total_attrib_id", dr["grand_total_attrib_id"].ToString(), ref hashData);
                            AddToHash("p_trans_doc_grand_total_associated_child_attrib_id", dr["associated_child_attrib_id"].ToString(), ref hashData);
                            p_trans_doc_grand_total_active.Checked = Convert.ToBoolean(dr["active"].ToString());
                            // Each grand total row overwrites the hidden row id, so with several
                            // rows the id of the last one is kept.
                            p_trans_doc_grand_total_af_row_id.Value = dr["af_row_id"].ToString();
                        }
                    }

                }
                else
                {
                    // New-record branch: every row id gets a fresh hash key, and the owner
                    // defaults to the session user.
                    ScreenReader SR = new ScreenReader();
                    p_transaction_document_af_row_id.Value = SR.getHashKey();                   
                    p_transaction_document_owner_id.SelectedValue = Session["user_afrowid"].ToString();
                    hftotalsafrowid.Value = SR.getHashKey();
                    p_tax_fields_af_row_id_1.Value = SR.getHashKey();
                    p_tax_fields_af_row_id_2.Value = SR.getHashKey();
                    p_trans_doc_grand_total_af_row_id.Value = SR.getHashKey();

                    p_trans_doc_totals_af_row_id.Value = SR.getHashKey();
                    
                    
                }
            }
        }

            /// <summary>
            /// Reads the stored record for PK. For every page in the merged page info, including
            /// the three added by FillPageSet, it selects the row whose af_row_id equals PK,
            /// provided the user has read rights on that page's object. It then loads the totals,
            /// tax field and grand total rows keyed by PK. It returns false if any page was refused
            /// or an exception occurred.
            /// </summary>
            private bool getData()
            {
                bool blnFlag = true;
                try
                {
                    HDDatabase dbm = new HDDatabase();
                    security securityUser = new security();

                    // Single quotes in PK are doubled because the value is placed inside quoted
                    // SQL literals. For example, a'b becomes a''b.
                    string strqry = Request.QueryString["PK"].ToString().Replace("'", "''");
                    string strSelqry;

                    foreach (DataRow dr in dsePageInfo.Tables["page"].Rows)
                    {
                        if (securityUser.getObjectRightsForUser(dr["object_id"].ToString(), "read"))
                        {
                            strSelqry = "select * from " + dr["page_table_name"].ToString() + " where af_row_id = '" + strqry + "'";

                            DataTable dseEditable = dbm.GetDataTable(strSelqry);
                            // Tables are named after page_id because setData and FillInputData
                            // look them up by that name, for example p_transaction_document.
                            dseEditable.TableName = dr["page_id"].ToString();
                            // Copy gives a table that belongs to no DataSet. DataSet.Tables.Add
                            // throws for a table that already belongs to another DataSet.
                            dseInputInfo.Tables.Add(dseEditable.Copy());
                        }
                        else
                        {
                            // Missing read rights on any page disable Save and Update and make the
                            // result false. The loop still continues through the remaining pages.
                            disableControls();
                            blnFlag = false;
                        }
                    }

                    string strSelqry2 = "select * from sy_trans_doc_totals where trans_doc='" + strqry + "'";
                    dseChildInputInfo = dbm.GetDataset(strSelqry2);

                    string strSelqry5 = "select * from sy_tax_fields where master_object = '" + strqry + "'";
                    dseChildTaxFields = dbm.GetDataset(strSelqry5);

                    string strSelqry6 = "select * from sy_trans_doc_grand_total where trans_doc='" + strqry + "'";
                    dseGrandTotalFields = dbm.GetDataset(strSelqry6);
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLog("Error : " + ex.Message);
                    return false;
                }
                return blnFlag;
            }


            /// <summary>
            /// Inserts a new record or a copy. It builds the input rows, then writes them through
            /// ProcessOperation "INSERT" without a shared transaction, and reports the result in
            /// lblmessage.
            /// </summary>
            private bool SaveData() {
                bool mBlnFlg = true;
                ScreenReader SR = new ScreenReader();
                FillInputData(dsePageInfo, dseInputInfo);

                Master mm = new Master();
                mBlnFlg = mm.ProcessOperation(dsePageInfo, dseInputInfo, "INSERT");
                if (!mBlnFlg)
                    lblmessage.Text = wrapItAsMessage("<img src=\"Images/error.gif\" alt=\"Error\"></img>&nbsp;Data Insert not successful. Error: " + mm.ErrorMessage, true);
                else
                    lblmessage.Text = wrapItAsMessage("&nbsp;<img src='Images/info.gif' border='0'>&nbsp;Data Inserted Successfully.", false);
                return mBlnFlg;
            }

            /// <summary>
            /// Builds the grid URL to return to after a save. When pgs_id or mn is missing,
            /// ToString throws and an empty string is returned; callers then stay on the form and
            /// show only the message.
            /// </summary>
            private string getRefURL() {
                try {
                    return "DisplayGrid.aspx?pgs_id=" + Request.QueryString["pgs_id"].ToString()
                        + "&mn=" + Request.QueryString["mn"].ToString();
                } catch {
                    return "";
                }
            }

            /// <summary>
            /// Disables only the bottom Save and Update buttons; the top buttons and Save-and-New
            /// keep their state.
            /// </summary>
            private void disableControls() {
                btnSave.Enabled = false;
                btnUpdate.Enabled = false;
            }

            /// <summary>
            /// Update then return to the grid. When the update fails, the error message set by
            /// UpdateData stays on the page.
            /// </summary>
            protected void btnupdate_Click(object sender, EventArgs e) {
                try {
                    if (UpdateData()) {
                        string strQS = getRefURL();
                        if( strQS.Length > 0)
                            Response.Redirect(strQS);
                    } else {
                        return;
                    }
                } catch( Exception err){
                    LogWriter.WriteLog("Error SaveData :" + err.Message);

                }
            }

            /// <summary>
            /// Insert then return to the grid. When the insert fails, the error message set by
            /// SaveData stays on the page.
            /// </summary>
            protected void btnsave_Click(object sender, EventArgs e) {
            try {
                if (SaveData()) {
                    string strQS = getRefURL();
                    if( strQS.Length > 0 )
                        Response.Redirect(strQS);
                } else {
                    return;
                }
            } catch(Exception err){
                LogWriter.WriteLog("Error SaveData :" + err.Message);
            } 
          }

            /// <summary>
            /// Reloads the form from the stored data by redirecting to the menu's edit page. It
            /// keeps PK and normalizes any CPY value to "0". Example: pgs_id=A, mn=B, PK=C with CPY
            /// present gives {edit page}?pgs_id=A&amp;mn=B&amp;PK=C&amp;CPY=0. pgs_id and mn are
            /// required here, otherwise ToString throws.
            /// </summary>
            protected void btnreset_Click(object sender, EventArgs e)
            {
                HDDatabase Hdd = new HDDatabase();
                GenerateGrid objGenGrid = new GenerateGrid();
                string strPGSId = Request.QueryString["pgs_id"].ToString();
                string strMnuId = Request.QueryString["mn"].ToString();
                string strTargetPage = objGenGrid.getEditPage(Hdd,strMnuId);

                string strQS;
                strQS = strTargetPage + "?pgs_id=" + strPGSId + "&mn=" + strMnuId;

                if (Request.QueryString["PK"] != null)
                {
                    strQS = strTargetPage + "?pgs_id=" + strPGSId + "&mn=" + strMnuId + "&PK="+ Request.QueryString["PK"].ToString();
                    if (Request.QueryString["CPY"] != null)
                    {
                        strQS = strTargetPage + "?pgs_id=" + strPGSId + "&mn=" + strMnuId + "&PK=" + Request.QueryString["PK"].ToString() + "&CPY=0";
                    }
                }

                Response.Redirect(strQS);
            }

            /// <summary>
            /// Reapplies both remembered selections from their hidden fields, child first and then
            /// master.
            /// </summary>
            private void setdropdowndata()
            {
                if (hfp_transaction_document_child_object.Value != "")
                {
                    p_transaction_document_child_object.SelectedValue = hfp_transaction_document_child_object.Value;
                }
                if (hfp_transaction_document_master_object.Value != "")
                {
                    p_transaction_document_master_object.SelectedValue = hfp_transaction_document_master_object.Value;
                }
            }
            /// <summary>
            /// A new master changes which child pages and which master controls are valid. The
            /// child list is rebuilt first, so the child-side field list is bound against the child
            /// selection that survives the rebuild.
            /// </summary>
            protected void p_transaction_document_master_object_SelectedIndexChanged(object sender, EventArgs e)
            {
                LoadChild();
                LoadMasterFieldsDropDown();
                LoadChildFieldsDropDown();
            }

            private void setchilddropdown(string value)
            {
                p_transaction_document_child_object.SelectedValue = value;
            }
            private void setmasterdropdown(string value)
            {
                p_transaction_document_master_object.SelectedValue = value;
            }

            /// <summary>
            /// Rebuilds the child list from hfmasterobjecttext used directly as master_obj, with no
            /// lookup through sy_pg. Each item shows the page's object_id rather than its page
            /// name, and its value is the page af_row_id. The remembered child is then reselected.
            /// </summary>
            private bool fillchilddropdown()
            {
                Hdd = new HDDatabase();
                DataSet dse = new DataSet();
                bool bFlag = false;
                string strQry = "select distinct(B.object_id), B.af_row_id from sy_obj A, sy_pg B where A.object_id = B.object_id and A.af_row_id in (select object_id from sy_obj_mas_Detail where master_obj = '" + hfmasterobjecttext.Value.Replace("'", "''") + "')";
                try
                {
                    p_transaction_document_child_object.Items.Clear();
                    
                    ListItem item = new ListItem();
                    item.Text = "-- Select --";
                    item.Value = "";
                    p_transaction_document_child_object.Items.Add(item);
                    
                    dse = Hdd.GetDataset(strQry);

                    if (dse != null && dse.Tables.Count > 0 && dse.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow dr in dse.Tables[0].Rows)
                        {
                            item =new ListItem();   
                            item.Text = dr["object_id"].ToString();
                            item.Value=dr["af_row_id"].ToString();
                            p_transaction_document_child_object.Items.Add(item);
                        }
                        bFlag = true;

                        if (hfp_transaction_document_child_object.Value != null && hfp_transaction_document_child_object.Value != "")
                            p_transaction_document_child_object.SelectedValue =hfp_transaction_document_child_object.Value;

                    }
                }
                catch (Exception err)
                {
                    LogWriter.WriteLog("Error LoadChild :" + err.Message);
                }
                return bFlag;
            }

            /// <summary>
            /// Top Update button; it behaves like the bottom one and returns to the grid after a
            /// successful update.
            /// </summary>
            protected void btnupdatetop_Click(object sender, EventArgs e)
            {
                try
                {
                    if (!UpdateData()) return;
                   string strQS = getRefURL();

                   if (strQS.Length > 0)
                       Response.Redirect(strQS);
                }
                catch (Exception err)
                {
                    LogWriter.WriteLog("Error SaveData :" + err.Message);
                }
            }

            /// <summary>
            /// Top Save button; it behaves like the bottom one.
            /// </summary>
            protected void btnsavetop_Click(object sender, EventArgs e)
            {
                try
                {
                    if (SaveData())
                    {
                        string strQS = getRefURL();
                        if (strQS.Length > 0)
                            Response.Redirect(strQS);
                    }
                    else
                    {
                        return;
                    }
                }
                catch(Exception err)
                {
                    LogWriter.WriteLog("Error SaveData :" + err.Message);

                }
            }
            /// <summary>
            /// Redirects to the menu's edit page with only pgs_id and mn. Unlike btnreset_Click it
            /// drops PK and CPY, so an empty form opens.
            /// </summary>
            protected void btnresettop_Click(object sender, EventArgs e)
            {
                HDDatabase Hdd = new HDDatabase();
                GenerateGrid objGenGrid = new GenerateGrid();
                string strPGSId = Request.QueryString["pgs_id"].ToString();
                string strMnuId = Request.QueryString["mn"].ToString();

                string strTargetPage = objGenGrid.getEditPage(Hdd, strMnuId);
                
                string strQS = strTargetPage + "?pgs_id=" + strPGSId + "&mn=" + strMnuId;
                Response.Redirect(strQS);
            }
            /// <summary>
            /// Top Save-and-New button; it shares saveandnew with the bottom one.
            /// </summary>
            protected void btnsavenewtop_Click(object sender, EventArgs e) {
                saveandnew();
            }

            /// <summary>
            /// After a successful insert, reopens this page with pgs_id, mn and, if present, MK,
            /// but without PK, so an empty form follows the saved one. Example:
            /// /Default2.aspx?pgs_id=A&amp;mn=B&amp;PK=C&amp;MK=D becomes
            /// /Default2.aspx?pgs_id=A&amp;mn=B&amp;MK=D.
            /// </summary>
            private void saveandnew() {
                try {
                    string strURL;
                    if (this.SaveData()) {
                        strURL = System.Web.HttpContext.Current.Request.Url.AbsolutePath + "?pgs_id=" + System.Web.HttpContext.Current.Request.QueryString["pgs_id"] + "&mn=" + System.Web.HttpContext.Current.Request.QueryString["mn"];
                        if (Request.QueryString["MK"] != null && strURL != "") {
                            strURL = strURL + "&MK=" + Request.QueryString["MK"];
                        }
                        if (strURL != "") {
                            Response.Redirect(strURL, true);

                        } else {
                            lblmessage.Text = wrapItAsMessage("Data Inserted Successfully", false);
                        }
                    } else {
                        // On failure SaveData has already set the error message. This replaces it
                        // with the DeleteMessage of a new Master instance only when that text is
                        // non-empty, and then clears DeleteMessage.
                        Master mm = new Master();
                        if (mm.DeleteMessage != "") {
                            lblmessage.Text = wrapItAsMessage("<img src=\"Images/error.gif\" alt=\"Error\"></img>&nbsp;Data Insert not successful. Error: " + mm.DeleteMessage, true);
                            mm.DeleteMessage = "";
                        }
                    }
                } catch(Exception err){
                    LogWriter.WriteLog("Error saveandnew() :" + err.Message);
                }
            }
            protected void btnsavenew_Click(object sender, EventArgs e)
            {
                saveandnew();
            }

            /// <summary>
            /// Adds a Copy image button wired to btnCpy_Click. If the cell passed in is null, it
            /// searches the form for the addButtons cell, and it returns that cell through cCell
            /// for the next button. With no cell found, nothing is added.
            /// </summary>
            private void putCpyButtons(ref DynamicDisplayI DDI, ref Control cCell)
            {
                try
                {
                    Control addbuttonsCell = cCell;
                    if (addbuttonsCell == null)
                        addbuttonsCell = DDI.FindControl(frmObj.Controls, "addButtons");
                    if (addbuttonsCell == null)
                        return;

                    ImageButton btncopy = new ImageButton();
                    btncopy.ID = "btnCpyTop";
                    btncopy.ToolTip = "Copy";
                    // CausesValidation is false so that the required-field validators on the
                    // disabled view form cannot block the click.
                    btncopy.CausesValidation = false;
                    btncopy.ImageUrl = "images/mb_button_copy.gif";
                    btncopy.Click += new System.Web.UI.ImageClickEventHandler(this.btnCpy_Click);
                    addbuttonsCell.Controls.Add(btncopy);
                    addbuttonsCell.Controls.Add(new LiteralControl("&nbsp;"));
                    cCell = addbuttonsCell;
                }
                catch (Exception exc)
                {
                    LogWriter.WriteLog("Error in putHeaderButtons. Error: " + exc.Message);
                }
            }
            /// <summary>
            /// Adds a Delete image button wired to btnDel_Click, with a browser confirm that
            /// cancels the postback when declined. First it reads the current record from the first
            /// page's table by PK. If that table has no row, Rows[0] throws, the catch logs it, and
            /// no delete button is added.
            /// </summary>
            private void putDelButtons(ref DynamicDisplayI DDI, ref Control cCell)
            {
                try
                {
                    Control addbuttonsCell = cCell;
                    if (addbuttonsCell == null)
                        addbuttonsCell = DDI.FindControl(frmObj.Controls, "addButtons");
                    if (addbuttonsCell == null)
                        return;

                    ImageButton btndelete = new ImageButton();
                    btndelete.ID = "btnDelTop";
                    btndelete.ToolTip = "Delete";
                    btndelete.CausesValidation = false;
                    btndelete.ImageUrl = "images/mb_button_delete.gif";

                    DataTable dt = dsePageInfo.Tables["Page"];

                    string strTableName = dt.Rows[0]["page_table_name"].ToString();
                    string strQry = "select * from " + strTableName + " where af_row_id = '" + Request.QueryString["PK"].ToString().Replace("'", "''") + "'";
                    HDDatabase Hdd = new HDDatabase();
                    DataTable dsevalue = Hdd.GetDataTable(strQry);
                    string strPKValue = dsevalue.Rows[0][2].ToString();

                    // Returning false from the client click handler stops the form post, so
                    // btnDel_Click runs only after the user confirms.
                    btndelete.OnClientClick = "javascript:if(!confirm(" + @"""Are you sure you want to delete this Record ?""" + ")){return false;};";
                    btndelete.Click += new System.Web.UI.ImageClickEventHandler(this.btnDel_Click);
                    addbuttonsCell.Controls.Add(btndelete);
                    addbuttonsCell.Controls.Add(new LiteralControl("&nbsp;"));
                    cCell = addbuttonsCell;
                }
                catch (Exception exc)
                {
                    LogWriter.WriteLog("Error in putHeaderButtons. Error: " + exc.Message);
                }
            }

            /// <summary>
            /// Adds an Edit image button wired to btnEdit_Click. It finds or reuses the button cell
            /// the same way as the copy and delete helpers.
            /// </summary>
            private void putEditButtons(ref DynamicDisplayI DDI, ref Control cCell)
            {
                try
                {
                    Control addbuttonsCell = cCell;
                    if (addbuttonsCell == null)
                        addbuttonsCell = DDI.FindControl(frmObj.Controls, "addButtons");
                    if (addbuttonsCell == null)
                        return;

                    ImageButton btnedit = new ImageButton();
                    btnedit.ID = "btnEditTop";
                    btnedit.ImageUrl = "images/mb_button_edit.gif";
                    btnedit.ToolTip = "Edit";
                    btnedit.CausesValidation = false;
                    btnedit.Click += new System.Web.UI.ImageClickEventHandler(this.btnEdit_Click);
                    addbuttonsCell.Controls.Add(btnedit);
                    addbuttonsCell.Controls.Add(new LiteralControl("&nbsp;"));
                    cCell = addbuttonsCell;
                }
                catch (Exception exc)
                {
                    LogWriter.WriteLog("Error in putHeaderButtons. Error: " + exc.Message);
                }
            }
            /// <summary>
            /// Deletes the record shown in view mode, choosing the action from the URL returned by
            /// getURL. For a DynamicScreen URL it reloads the page info and deletes through Master,
            /// redirecting only on success. For a DisplayGrid URL it appends DPK=PK and redirects,
            /// and any other URL is followed as is. Without PK, or with an empty URL, nothing
            /// happens.
            /// </summary>
            protected void btnDel_Click(object sender, EventArgs e)
            {
                try
                {
                    string strPKValue = "";
                    string strPgsId = "";
                    if (Request.QueryString["pgs_id"] != null)
                    {
                        strPgsId = Request.QueryString["pgs_id"].ToString();
                    }
                    if (Request.QueryString["PK"] != null)
                    {
                        strPKValue = Request.QueryString["PK"].ToString().Replace("'", "''");
                    }


                    if (strPKValue != "")
                    {
                        String strURL = getURL();
                        if (strURL != "")
                        {
                            if (strURL.Contains("DynamicScreen"))
                            {
                                // This local page info shadows the merged field, so the delete
                                // runs against the pageset's own pages only, without the three
                                // extra pagesets merged by FillPageSet.
                                DataSet dsePageInfo = new DataSet();
                                PageInfoLoad pageobj = new PageInfoLoad();
                                dsePageInfo = pageobj.GetPageSetPageCtrlInfo(strPgsId);
                                Master DL = new Master();
                                bool bFlag = DL.ProcessOperation(dsePageInfo, strPKValue, "DELETE");
                                if (bFlag)
                                {
                                    String strURL1 = getURL();
                                    if (strURL1 != "")
                                    {
                                        Response.Redirect(strURL1, true);
                                    }
                                }
                            }
                            else if (strURL.Contains("DisplayGrid"))
                            {
                                strURL = strURL + "&DPK=" + strPKValue;
                                Response.Redirect(strURL, true);

                            }
                            else
                            {
                                Response.Redirect(strURL, true);
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    LogWriter.WriteLog("Error in btnDel_Click. Error: " + exc.Message);
                }
            }

            /// <summary>
            /// Leaves view mode for edit mode. It drops the last history entry when that entry is a
            /// view URL for the same PK held in Session["PK"], then removes the vmode parameter and
            /// reloads. For a child pageset it appends MK taken from Session["PK"]. A missing or
            /// empty URL history throws, and the catch only logs it.
            /// </summary>
            protected void btnEdit_Click(object sender, EventArgs e)
            {
                try
                {
                    System.Collections.ArrayList arrURLHist = (System.Collections.ArrayList)System.Web.HttpContext.Current.Session["URLs"];

                    if (arrURLHist[arrURLHist.Count - 1].ToString().Contains("&VMODE=1")
                        && Request.QueryString["PK"] == (System.Web.HttpContext.Current.Session["PK"] as string))
                    {
                        arrURLHist.RemoveAt(arrURLHist.Count - 1);
                    }

                    // The whole URL is lowercased before the replacements, so only the lowercase
                    // vmode forms need removing. Example: ...&PK=Ab&VMODE=1 becomes ...&pk=ab,
                    // with the value lowercased as well.
                    string strURL = Request.Url.ToString().ToLower();

                    strURL = strURL.Replace("&vmode=1", "").Replace("&vmode=0", "");

                    if (strURL != ""
                        && Request.QueryString["PK"] != null)
                    {
                        if (System.Web.HttpContext.Current.Session["PK"] != null)
                        {
                            if (ischild(strPageSetId))
                            {
                                strURL = strURL + "&MK=" + System.Web.HttpContext.Current.Session["PK"].ToString();
                            }
                        }
                        Response.Redirect(strURL, true);
                    }
                }
                catch (Exception exc)
                {
                    LogWriter.WriteLog("Error in btnEdit_Click function: " + exc.Message);
                }
            }

            /// <summary>
            /// Leaves view mode for copy mode. It trims the history the same way as btnEdit_Click,
            /// removes VMODE in either case without lowercasing the URL, appends CPY=0, adds MK for
            /// child pagesets and reloads. checkEditOperation then shows the Copy header and the
            /// Save buttons.
            /// </summary>
            protected void btnCpy_Click(object sender, EventArgs e)
            {
                try
                {
                    System.Collections.ArrayList arrURLHist = (System.Collections.ArrayList)System.Web.HttpContext.Current.Session["URLs"];

                    if (arrURLHist[arrURLHist.Count - 1].ToString().Contains("&VMODE=1")
                        && Request.QueryString["PK"] == (System.Web.HttpContext.Current.Session["PK"] as string))
                    {
                        arrURLHist.RemoveAt(arrURLHist.Count - 1);
                    }

                    string strURL = Request.Url.ToString();

                    // String.Replace is case-sensitive, so both spellings are removed explicitly.
                    // Example: ...&PK=Ab&VMODE=1 becomes ...&PK=Ab&CPY=0.
                    strURL = strURL.Replace("&vmode=1", "").Replace("&vmode=0", "").Replace("&VMODE=1", "").Replace("&VMODE=0", "");

                    System.Text.StringBuilder sb1 = new System.Text.StringBuilder(strURL);
                    sb1.Append("&CPY=0");
                    strURL=sb1.ToString();

                    if (strURL != ""
                        && Request.QueryString["PK"] != null)
                    {

                        if (System.Web.HttpContext.Current.Session["PK"] != null)
                        {
                            if (ischild(strPageSetId))
                            {
                                strURL = strURL + "&MK=" + System.Web.HttpContext.Current.Session["PK"].ToString();
                            }
                        }
                        Response.Redirect(strURL, true);
                    }

                }
                catch (Exception exc)
                {
                    LogWriter.WriteLog("Error in btnCpy_Click function: " + exc.Message);
                }
            }

            /// <summary>
            /// Returns the navigation target for the current URL from Navigator. It returns an
            /// empty string when there is no URL history in the session or the lookup throws.
            /// </summary>
            private string getURL()
            {
                try
                {
                    if (System.Web.HttpContext.Current.Session["URLs"] == null)
                        return "";
                    return Navigator.getURL(Request.Url.ToString());
                }
                catch (Exception err)
                {
                    return "";
                }
            }

            /// <summary>
            /// Decides whether the pageset belongs to a child object by chaining single-value
            /// lookups. The pageset id gives the sy_pgs af_row_id, that gives a page_id from
            /// sy_pgs_mem, that gives the page's object_id, that gives the object's is_child value,
            /// and finally a sy_obj_mas_detail object_id equal to it is looked up. The result is
            /// true only when that last lookup returns a non-empty value equal to is_child.
            /// </summary>
            private bool ischild(string PagesetId)
            {
                bool ischild = false;
                try
                {
                    string pageid = "";
                    string object_id = "";
                    string pagesetaf_row_id = "";
                    string masterobject = "";
                    string is_child = "";
                    HDDatabase Hdd = new HDDatabase();
                    string strpg = "select af_row_id from sy_pgs where pageset_id='" + (PagesetId == null ? null : PagesetId.Replace("'", "''")) + "'";
                    pagesetaf_row_id = Hdd.GetColumnValue(strpg);
                    strpg = "select page_id from sy_pgs_mem where pageset_id='" + pagesetaf_row_id + "'";
                    pageid = Hdd.GetColumnValue(strpg);
                    strpg = "select object_id from sy_pg where page_id='" + pageid + "'";
                    object_id = Hdd.GetColumnValue(strpg);
                    strpg = "select is_child from sy_obj where object_id='" + object_id + "'";
                    is_child = Hdd.GetColumnValue(strpg);
                    strpg = "select object_id from sy_obj_mas_detail where object_id='" + is_child + "'";
                    masterobject = Hdd.GetColumnValue(strpg);
                    if (masterobject != "" && masterobject == is_child)
                        ischild = true;
                    else
                        return ischild;

                }
                catch (Exception ex)
                {
                    LogWriter.WriteLog("IsChild : Error : " + ex.Message);
                }
                return ischild;
            }

            /// <summary>
            /// A new child page changes which controls can hold the totals and the child-side tax
            /// and grand total fields, so both lists are rebuilt.
            /// </summary>
            protected void p_transaction_document_child_object_SelectedIndexChanged(object sender, EventArgs e)
            {
                LoadTotalFields();
                LoadChildFieldsDropDown();
            }

            /// <summary>
            /// Fills DDChildFields with the visible controls of the selected child page. Each item
            /// shows control_name and has control_attrib_id as its value, after a "-- Select --"
            /// item, and the remembered totals attribute is then reselected. If no child is
            /// selected, the query uses an empty page_id. An exception leaves the list as far as it
            /// got and is logged.
            /// </summary>
            private void LoadTotalFields()
            {
                HDDatabase Hdd = new HDDatabase();
                DataSet dse = new DataSet();
                HtmlTable tbl = new HtmlTable();
                HtmlTableCell td = new HtmlTableCell();
                HtmlTableRow tr = new HtmlTableRow();
                ListItem item = null;
                try
                {
                    DDChildFields.Items.Clear();
                    string strqry = "select * from sy_pg_ctr where page_id = '" + p_transaction_document_child_object.SelectedValue + "' and control_visible =1";
                    dse = Hdd.GetDataset(strqry);
                    item = new ListItem("-- Select --", "");
                    DDChildFields.Items.Add(item);
                    foreach (DataRow dr in dse.Tables[0].Rows)
                    {
                        item = new ListItem(dr["control_name"].ToString(), dr["control_attrib_id"].ToString());
                        DDChildFields.Items.Add(item);
                    }

                    DDChildFields.CssClass = "Controlfont";
                    
                    if (hftotalsselected.Value != "")
                    {
                        DDChildFields.SelectedValue = hftotalsselected.Value;
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLog("Error LoadTotalFields :" + ex.Message);
                }
            }

            /// <summary>
            /// Writes one totals row directly with a new hash key. The session user is used as
            /// creator, owner and modifier, and both timestamps hold DateTime.UtcNow converted to
            /// text with the current culture's format.
            /// </summary>
            private bool InsertIntoTransDocTotals(string trans_doc, string page_id, string attrib_id)
            {
                HDDatabase Hdd = new HDDatabase();
                SqlCommand insertcmd = new SqlCommand();
                ScreenReader SR = new ScreenReader();
                bool flag = false;
                try
                {
                    insertcmd.CommandText = "insert into sy_trans_doc_totals(trans_doc,page_id,attrib_id,af_row_id,created_by,owner_id,created_at,modified_by,modified_at)" +
                        "values('" + trans_doc + "'" +
                        ",'" + page_id + "'" +
                        ",'" + attrib_id + "'" +
                        ",'" + SR.getHashKey() + "'" +
                        ",'" + Session["user_afrowid"].ToString() + "'" +
                        ",'" + Session["user_afrowid"].ToString() + "'" +
                        ",'" + DateTime.UtcNow + "'" +
                        ",'" + Session["user_afrowid"].ToString() + "'" +
                        ",'" + DateTime.UtcNow + "'" +
                        ")";
                    Hdd.ExecuteCmdObj(insertcmd);
                    flag = true;
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLog("Error InsertIntoTransDocTotals :" + ex.Message);
                }
                return flag;
            }
            /// <summary>
            /// Writes both tax sets as seq 1 and seq 2 for the given document id, one INSERT each
            /// through the same command object. Each row gets its own new hash key, and the rows
            /// are written even when all their drop-downs still have the empty placeholder
            /// selected.
            /// </summary>
            private bool InsertIntoTaxFields(string master_af_row_id)
            {
                bool flag = false;
                HDDatabase Hdd = new HDDatabase();
                SqlCommand insertcmd = new SqlCommand();
                ScreenReader SR = new ScreenReader();
                try
                {
                    insertcmd.CommandText = "insert into sy_tax_fields(percentage_field,master_field,child_field,master_object,taxable_field,master_page_id,child_page_id,af_row_id,created_by,modified_by,owner_id,created_at,modified_at,seq)" +
                        "values('" + this.dd_tax_percent_field1.SelectedValue + "'" +
                        ",'" + this.dd_tax_master_field1.SelectedValue + "'" +
                        ",'" + this.dd_tax_child_field1.SelectedValue + "'" +
                        ",'" + master_af_row_id + "'" +
                        ",'" + this.dd_taxable_field1.SelectedValue + "'" +
                        ",'" + p_transaction_document_master_object.SelectedValue + "'" +
                        ",'" + p_transaction_document_child_object.SelectedValue + "'" +
                        ",'" + SR.getHashKey() + "'" +
                        ",'" + Session["user_afrowid"].ToString() + "'" +
                        ",'" + Session["user_afrowid"].ToString() + "'" +
                        ",'" + p_transaction_document_owner_id.SelectedValue + "'" +
                        ",'" + DateTime.UtcNow + "'" +
                        ",'" + DateTime.UtcNow + "'" +
                        ",1)";
                    Hdd.ExecuteCmdObj(insertcmd);
                    flag = true;

                    insertcmd.CommandText = "insert into sy_tax_fields(percentage_field,master_field,child_field,master_object,taxable_field,master_page_id,child_page_id,af_row_id,created_by,modified_by,owner_id,created_at,modified_at,seq)" +
                        "values('" + this.dd_tax_percent_field2.SelectedValue + "'" +
                        ",'" + this.dd_tax_master_field2.SelectedValue + "'" +
                        ",'" + this.dd_tax_child_field2.SelectedValue + "'" +
                        ",'" + master_af_row_id + "'" +
                        ",'" + this.dd_taxable_field2.SelectedValue + "'" +
                        ",'" + p_transaction_document_master_object.SelectedValue + "'" +
                        ",'" + p_transaction_document_child_object.SelectedValue + "'" +
                        ",'" + SR.getHashKey() + "'" +
                        ",'" + Session["user_afrowid"].ToString() + "'" +
                        ",'" + Session["user_afrowid"].ToString() + "'" +
                        ",'" + p_transaction_document_owner_id.SelectedValue + "'" +
                        ",'" + DateTime.UtcNow + "'" +
                        ",'" + DateTime.UtcNow + "'" +
                        ",2)";
                    Hdd.ExecuteCmdObj(insertcmd);
                    flag = true;

                }
                catch (Exception ex)
                {
                    LogWriter.WriteLog("Error : InsertIntoTaxFields :" + ex.Message);
                }
                finally
                {
                    Hdd = null;
                    insertcmd=null;
                    SR = null;
                }

                return flag;
            }

            /// <summary>
            /// Writes a single grand total row with seq 1 for the given document. The active column
            /// receives the CheckBox value as the text "True" or "False".
            /// </summary>
            private bool InsertIntoGrandTotalFields(string master_af_row_id)
            {
                bool flag = false;
                HDDatabase Hdd = new HDDatabase();
                SqlCommand insertcmd = new SqlCommand();
                ScreenReader SR = new ScreenReader();
                try
                {
                    insertcmd.CommandText = "insert into [sy_trans_doc_grand_total] ([page_id],[grand_total_attrib_id],[associated_child_attrib_id],[seq],[active],[af_row_id],[created_by],[created_at],[modified_at],[modified_by],[owner_id],[trans_doc]) values ('" +
                    p_transaction_document_master_object.SelectedValue + "','" +
                    p_trans_doc_grand_total_grand_total_attrib_id.SelectedValue + "','" +
                    p_trans_doc_grand_total_associated_child_attrib_id.SelectedValue + "',1,'" +
                    p_trans_doc_grand_total_active.Checked + "','" +
                    SR.getHashKey() + "','" +
                    Session["user_afrowid"].ToString() + "','" +
                    DateTime.UtcNow + "','" +
                    DateTime.UtcNow + "','" +
                    Session["user_afrowid"].ToString() + "','" +
                    p_transaction_document_owner_id.SelectedValue + "','" +
                    master_af_row_id + "');";

                    Hdd.ExecuteCmdObj(insertcmd);
                    flag = true;

                }
                catch (Exception ex)
                {
                    LogWriter.WriteLog("Error : InsertIntoTaxFields :" + ex.Message);
                }
                finally
                {
                    Hdd = null;
                    insertcmd = null;
                    SR = null;
                }

                return flag;
            }

            /// <summary>
            /// Rewrites the totals row whose af_row_id is in hftotalsafrowid, pointing it at the PK
            /// document, the current child page and the chosen totals attribute. Without PK,
            /// trans_doc is set to an empty string.
            /// </summary>
            private bool UpdateTransDocTotals()
            {
                HDDatabase Hdd = new HDDatabase();
                SqlCommand updatecmd = new SqlCommand();
                bool flag = false;
                string strTransDocPk = "";
                try
                {
                    if (System.Web.HttpContext.Current.Request["PK"] != null)
                    {

                        strTransDocPk = Request.QueryString["PK"].ToString().Replace("'", "''");
                    }
                    updatecmd.CommandText = "Update sy_trans_doc_totals set trans_doc = " +
                    "'" + strTransDocPk + "'" +
                    ",page_id='" + p_transaction_document_child_object.SelectedValue + "'" +
                    ",attrib_id='" + DDChildFields.SelectedValue + "'" +
                    " where af_row_id = '" + hftotalsafrowid.Value.Replace("'", "''") + "'";

                    Hdd.ExecuteCmdObj(updatecmd);
                    flag = true;
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLog("Error UpdateTransDocTotals :" + ex.Message);
                }

                return flag;
            }

            /// <summary>
            /// Updates the seq 1 and seq 2 tax rows of the PK document from the two drop-down sets.
            /// The empty catch makes any failure return false with nothing logged, and a failure
            /// between the two updates leaves only set 1 changed.
            /// </summary>
            private bool UpdateTaxFields()
            {
                bool flag = false;
                HDDatabase Hdd = new HDDatabase();
                SqlCommand updatecmd = new SqlCommand();
                string strTransDocPk = "";
                try
                {
                    if (System.Web.HttpContext.Current.Request["PK"] != null)
                    {

                        strTransDocPk = Request.QueryString["PK"].ToString().Replace("'", "''");
                    }
                    updatecmd.CommandText = "Update sy_tax_fields set percentage_field = '" + dd_tax_percent_field1.SelectedValue + "'" +
                        ",master_field='" + dd_tax_master_field1.SelectedValue + "'" +
                        ",child_field='" + dd_tax_child_field1.SelectedValue + "'" +
                        ",modified_by='" + Session["user_afrowid"].ToString() + "'" +
                        ",taxable_field='" + dd_taxable_field1.SelectedValue + "'" +
                        ",master_page_id ='" + p_transaction_document_master_object.SelectedValue + "'" +
                        ",child_page_id = '" + p_transaction_document_child_object.SelectedValue + "'" +
                        " where seq=1 and master_object='" + strTransDocPk + "'";

                    Hdd.ExecuteCmdObj(updatecmd);

                    updatecmd.CommandText = "Update sy_tax_fields set percentage_field = '" + dd_tax_percent_field2.SelectedValue + "'" +
                        ",master_field='" + dd_tax_master_field2.SelectedValue + "'" +
                        ",child_field='" + dd_tax_child_field2.SelectedValue + "'" +
                        ",modified_by='" + Session["user_afrowid"].ToString() + "'" +
                        ",taxable_field='" + dd_taxable_field2.SelectedValue + "'" +
                        ",master_page_id ='" + p_transaction_document_master_object.SelectedValue + "'" +
                        ",child_page_id = '" + p_transaction_document_child_object.SelectedValue + "'" +
                        " where seq=2 and master_object='" + strTransDocPk + "'";

                    Hdd.ExecuteCmdObj(updatecmd);
                    flag = true;
                }
                catch
                {
                }

                return flag;
            }

            /// <summary>
            /// Updates the seq 1 grand total row of the PK document from the current selections. It
            /// also sets the modifier, the modification time and the owner, and writes trans_doc
            /// back to the same PK.
            /// </summary>
            private bool UpdateGrandTotalFields()
            {
                bool flag = false;
                HDDatabase Hdd = new HDDatabase();
                SqlCommand updatecmd = new SqlCommand();
                string strTransDocPk = "";
                try
                {
                    if (System.Web.HttpContext.Current.Request["PK"] != null)
                    {

                        strTransDocPk = Request.QueryString["PK"].ToString().Replace("'", "''");
                    }
                    updatecmd.CommandText = "update sy_trans_doc_grand_total set page_id = '" + p_transaction_document_master_object.SelectedValue + "'" +
                        ", grand_total_attrib_id = '" + p_trans_doc_grand_total_grand_total_attrib_id.SelectedValue + "'" +
                        ", associated_child_attrib_id='" + p_trans_doc_grand_total_associated_child_attrib_id.SelectedValue + "'" +
                        ",seq=1,active='" + p_trans_doc_grand_total_active.Checked + "'" +
                        ",modified_by='" + Session["user_afrowid"].ToString() + "'" +
                        ",modified_at='" + DateTime.UtcNow + "'" +
                        ",owner_id = '" + p_transaction_document_owner_id.SelectedValue + "'" +
                        ",trans_doc='" + strTransDocPk + "'" +
                        " where trans_doc = '" + strTransDocPk + "' and seq=1";


                    Hdd.ExecuteCmdObj(updatecmd);
                    flag = true;
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLog("Error : UpdateGrandTotalFields : " + ex.Message);
                }

                return flag;
            }

            /// <summary>
            /// Binds the owner list from the group name stored for owner_id in sy_acr_mem under a
            /// fixed acr_id. The entry with one fixed user row id is removed unless the session
            /// user has that same id. The selection defaults to the session user for new records
            /// and copies, while edits get their owner from setData.
            /// </summary>
            private void loadOwneridDropDown()
            {
                HDDatabase Hdd = new HDDatabase();
                BindControl bindcontrol = new BindControl();
                DataTable dt = null;
                try
                {
                    string strgroupname = Hdd.GetColumnValue("select mem_value3 from sy_acr_mem where acr_id = 'cee69885ce44589c' and mem_id = 'owner_id'");
                    bindcontrol.Bind(strgroupname, p_transaction_document_owner_id, out dt, null);
                    if (Session["user_afrowid"].ToString() != "e51e0327224a2eb9")
                    {
                        ListItem item = p_transaction_document_owner_id.Items.FindByValue("e51e0327224a2eb9");
                        if (item != null)
                            p_transaction_document_owner_id.Items.Remove(item);
                    }
                    if (Request.QueryString["PK"] == null)
                        p_transaction_document_owner_id.SelectedValue = Session["user_afrowid"].ToString();
                    if (Request.QueryString["PK"] != null && Request.QueryString["CPY"] != null)
                        p_transaction_document_owner_id.SelectedValue = Session["user_afrowid"].ToString();
                }
                catch (Exception err)
                {
                    LogWriter.WriteLog("Error : loadOwneridDropDown :" + err.Message);
                }
                finally
                {
                    Hdd = null;
                    bindcontrol = null;
                    dt = null;
                }
            }

            /// <summary>
            /// Composes a select from its parts, adding ORDER BY only when orderby is not blank.
            /// Example: ("sy_pg_ctr", "control_id,control_name", "page_id = 'X'", "control_name")
            /// gives select control_id,control_name from sy_pg_ctr where page_id = 'X' order by
            /// control_name. It returns an empty DataSet if the query throws.
            /// </summary>
            DataSet GetControlList(string tablename, string columnname, string strwhere, string orderby)
            {
                DataSet dse = new DataSet();
                HDDatabase Hdd = new HDDatabase();
                try
                {
                    string strQry = "select " + columnname + " from " + tablename + " where " + strwhere;
                    if (orderby.Trim() != "")
                    {
                        strQry = strQry + " order by " + orderby;
                    }
                    dse = Hdd.GetDataset(strQry);
                }
                catch (Exception err)
                {
                    LogWriter.WriteLog("Error : GetControlList :" + err.Message);
                }
                finally
                {
                    Hdd = null;
                }

                return dse;
            }

            /// <summary>
            /// Binds the grand total field and both tax sets' master and percent lists to the
            /// master page's controls (text control_name, value control_id). It then applies any
            /// saved selections from hashData and puts a "--Select--" item at the top of each list.
            /// </summary>
            private void LoadMasterFieldsDropDown()
            {
                try
                {
                    p_trans_doc_grand_total_grand_total_attrib_id.Items.Clear();
                    dd_tax_master_field2.Items.Clear();
                    dd_tax_master_field1.Items.Clear();

                    dd_tax_percent_field1.Items.Clear();
                    dd_tax_percent_field2.Items.Clear();



                    DataSet dse = GetControlList("sy_pg_ctr", "control_id,control_name",
                        "page_id = '" + p_transaction_document_master_object.SelectedValue + "'", "control_name");

                    if (dse != null && dse.Tables.Count > 0 && dse.Tables[0].Rows.Count > 0)
                    {
                        p_trans_doc_grand_total_grand_total_attrib_id.DataSource = dse;
                        p_trans_doc_grand_total_grand_total_attrib_id.DataTextField = "control_name";
                        p_trans_doc_grand_total_grand_total_attrib_id.DataValueField = "control_id";
                        p_trans_doc_grand_total_grand_total_attrib_id.DataBind();

                        dd_tax_master_field1.DataSource = dse;
                        dd_tax_master_field1.DataTextField = "control_name";
                        dd_tax_master_field1.DataValueField = "control_id";
                        dd_tax_master_field1.DataBind();

                        dd_tax_master_field2.DataSource = dse;
                        dd_tax_master_field2.DataTextField = "control_name";
                        dd_tax_master_field2.DataValueField = "control_id";
                        dd_tax_master_field2.DataBind();

                        dd_tax_percent_field1.DataSource = dse;
                        dd_tax_percent_field1.DataTextField = "control_name";
                        dd_tax_percent_field1.DataValueField = "control_id";
                        dd_tax_percent_field1.DataBind();

                        dd_tax_percent_field2.DataSource = dse;
                        dd_tax_percent_field2.DataTextField = "control_name";
                        dd_tax_percent_field2.DataValueField = "control_id";
                        dd_tax_percent_field2.DataBind();

                        // DataBind can carry over a previous SelectedValue. Clearing first means
                        // only the hashData values, or the placeholder, end up selected.
                        p_trans_doc_grand_total_grand_total_attrib_id.ClearSelection();
                        dd_tax_master_field1.ClearSelection();
                        dd_tax_master_field2.ClearSelection();
                        dd_tax_percent_field1.ClearSelection();
                        dd_tax_percent_field2.ClearSelection();

                        p_trans_doc_grand_total_grand_total_attrib_id.ClearSelection();

                        // Saved values are applied only when non-empty. A saved value missing from
                        // the new list makes SelectedValue throw, and the empty catch then skips
                        // the remaining selections and the placeholder inserts.
                        if (hashData != null)
                        {
                            if (hashData.ContainsKey("grand_total") && hashData["grand_total"].ToString() != "")
                                p_trans_doc_grand_total_grand_total_attrib_id.SelectedValue = hashData["grand_total"].ToString();
                            if (hashData.ContainsKey("dd_tax_master_field1") && hashData["dd_tax_master_field1"].ToString() != "")
                                dd_tax_master_field1.SelectedValue = hashData["dd_tax_master_field1"].ToString();
                            if (hashData.ContainsKey("dd_tax_master_field2") && hashData["dd_tax_master_field2"].ToString() != "")
                                dd_tax_master_field2.SelectedValue = hashData["dd_tax_master_field2"].ToString();
                            if (hashData.ContainsKey("dd_tax_percent_field1") && hashData["dd_tax_percent_field1"].ToString() != "")
                                dd_tax_percent_field1.SelectedValue = hashData["dd_tax_percent_field1"].ToString();
                            if (hashData.ContainsKey("dd_tax_percent_field2") && hashData["dd_tax_percent_field2"].ToString() != "")
                                dd_tax_percent_field2.SelectedValue = hashData["dd_tax_percent_field2"].ToString();
                            if (hashData.ContainsKey("p_trans_doc_grand_total_grand_total_attrib_id") && hashData["p_trans_doc_grand_total_grand_total_attrib_id"].ToString() != "")
                                p_trans_doc_grand_total_grand_total_attrib_id.SelectedValue = hashData["p_trans_doc_grand_total_grand_total_attrib_id"].ToString();
                        }

                    }
                    // The placeholder is inserted after binding so that it also appears when the
                    // page has no controls. The previously chosen item stays selected because
                    // selection is held on the ListItem itself.
                    ListItem selectitem = new ListItem("--Select--", "");
                    p_trans_doc_grand_total_grand_total_attrib_id.Items.Insert(0, new ListItem("--Select--", ""));
                    dd_tax_master_field2.Items.Insert(0, new ListItem("--Select--", ""));
                    dd_tax_master_field1.Items.Insert(0, new ListItem("--Select--", ""));
                    dd_tax_percent_field1.Items.Insert(0, new ListItem("--Select--", ""));
                    dd_tax_percent_field2.Items.Insert(0, new ListItem("--Select--", ""));

                }
                catch
                {
                }
            }
            /// <summary>
            /// Child-side counterpart of LoadMasterFieldsDropDown. It binds both sets' child and
            /// taxable lists and the associated child field to the selected child page's controls,
            /// applies hashData, and adds the "--Select--" placeholder.
            /// </summary>
            private void LoadChildFieldsDropDown()
            {
                DataSet dse = new DataSet();
                try
                {
                    
                    dd_tax_child_field1.Items.Clear();
                    dd_tax_child_field2.Items.Clear();
                    dd_taxable_field1.Items.Clear();
                    dd_taxable_field2.Items.Clear();
                    p_trans_doc_grand_total_associated_child_attrib_id.Items.Clear();

                    dse = GetControlList("sy_pg_ctr", "control_id,control_name",
                        "page_id = '" + p_transaction_document_child_object.SelectedValue + "'", "control_name");

                    if (dse != null && dse.Tables.Count > 0 && dse.Tables[0].Rows.Count > 0)
                    {
                        
                        dd_tax_child_field1.DataSource = dse;
                        dd_tax_child_field1.DataTextField = "control_name";
                        dd_tax_child_field1.DataValueField = "control_id";
                        dd_tax_child_field1.DataBind();

                        dd_tax_child_field2.DataSource = dse;
                        dd_tax_child_field2.DataTextField = "control_name";
                        dd_tax_child_field2.DataValueField = "control_id";
                        dd_tax_child_field2.DataBind();

                        dd_taxable_field1.DataSource = dse;
                        dd_taxable_field1.DataTextField = "control_name";
                        dd_taxable_field1.DataValueField = "control_id";
                        dd_taxable_field1.DataBind();

                        dd_taxable_field2.DataSource = dse;
                        dd_taxable_field2.DataTextField = "control_name";
                        dd_taxable_field2.DataValueField = "control_id";
                        dd_taxable_field2.DataBind();

                        p_trans_doc_grand_total_associated_child_attrib_id.DataSource = dse;
                        p_trans_doc_grand_total_associated_child_attrib_id.DataTextField = "control_name";
                        p_trans_doc_grand_total_associated_child_attrib_id.DataValueField = "control_id";
                        p_trans_doc_grand_total_associated_child_attrib_id.DataBind();



                        dd_tax_child_field1.ClearSelection();
                        dd_tax_child_field2.ClearSelection();
                        dd_taxable_field1.ClearSelection();
                        dd_taxable_field2.ClearSelection();
                        p_trans_doc_grand_total_associated_child_attrib_id.ClearSelection();

                        if (hashData != null)
                        {
                            if (hashData.ContainsKey("dd_tax_child_field1") && hashData["dd_tax_child_field1"].ToString() != "")
                                dd_tax_child_field1.SelectedValue = hashData["dd_tax_child_field1"].ToString();
                            if (hashData.ContainsKey("dd_tax_child_field2") && hashData["dd_tax_child_field2"].ToString() != "")
                                dd_tax_child_field2.SelectedValue = hashData["dd_tax_child_field2"].ToString();
                            if (hashData.ContainsKey("dd_taxable_field1") && hashData["dd_taxable_field1"].ToString() != "")
                                dd_taxable_field1.SelectedValue = hashData["dd_taxable_field1"].ToString();
                            if (hashData.ContainsKey("dd_taxable_field2") && hashData["dd_taxable_field2"].ToString() != "")
                                dd_taxable_field2.SelectedValue = hashData["dd_taxable_field2"].ToString();
                            if (hashData.ContainsKey("p_trans_doc_grand_total_associated_child_attrib_id") && hashData["p_trans_doc_grand_total_associated_child_attrib_id"].ToString() != "")
                                p_trans_doc_grand_total_associated_child_attrib_id.SelectedValue = hashData["p_trans_doc_grand_total_associated_child_attrib_id"].ToString();
                        }

                    }
                    ListItem selectitem = new ListItem("--Select--", "");
                    dd_tax_child_field1.Items.Insert(0, new ListItem("--Select--", ""));
                    dd_tax_child_field2.Items.Insert(0, new ListItem("--Select--", ""));
                    dd_taxable_field1.Items.Insert(0, new ListItem("--Select--", ""));
                    dd_taxable_field2.Items.Insert(0, new ListItem("--Select--", ""));
                    p_trans_doc_grand_total_associated_child_attrib_id.Items.Insert(0, new ListItem("--Select--", ""));
                }
                catch
                {
                }
                finally{
                    dse = null;
                }

            }

            /// <summary>
            /// Adds a key only if it is not already present, so the first value stored for a key
            /// wins. A null table is ignored, and errors are swallowed.
            /// </summary>
            private void AddToHash(string key, string value, ref Hashtable hsh)
            {
                try
                {
                    if (hsh != null && !hsh.Contains(key))
                    {
                        hsh.Add(key, value);
                    }
                }
                catch
                {
                }
            }

            /// <summary>
            /// Appends the Page, PageCtrl and PageKeys rows of the trans_doc_grand_total,
            /// trans_doc_totals and tax_fields pagesets to the given page info. Later ScreenReader
            /// and Master calls then treat those tables as part of this pageset. Any failure, such
            /// as a missing table, stops the remaining merges without logging.
            /// </summary>
            private DataSet FillPageSet(DataSet dsPageInfo, string pageset_id)
            {
                DataSet customdsPageInfo = new DataSet();
                try
                {
                    PageInfoLoad PageObj = new PageInfoLoad();
                    DataSet dseData1 = PageObj.GetPageSetPageCtrlInfo("trans_doc_grand_total");
                    DataSet dseData2 = PageObj.GetPageSetPageCtrlInfo("trans_doc_totals");
                    DataSet dseData3 = PageObj.GetPageSetPageCtrlInfo("tax_fields");
                    dsPageInfo.Tables["Page"].Merge(dseData1.Tables["Page"]);
                    dsPageInfo.Tables["Page"].Merge(dseData2.Tables["Page"]);
                    dsPageInfo.Tables["Page"].Merge(dseData3.Tables["Page"]);
                    dsPageInfo.Tables["PageCtrl"].Merge(dseData1.Tables["PageCtrl"]);
                    dsPageInfo.Tables["PageCtrl"].Merge(dseData2.Tables["PageCtrl"]);
                    dsPageInfo.Tables["PageCtrl"].Merge(dseData3.Tables["PageCtrl"]);
                    dsPageInfo.Tables["PageKeys"].Merge(dseData1.Tables["PageKeys"]);
                    dsPageInfo.Tables["PageKeys"].Merge(dseData2.Tables["PageKeys"]);
                    dsPageInfo.Tables["PageKeys"].Merge(dseData3.Tables["PageKeys"]);

                    
                    ScreenReader SR = new ScreenReader();
                    // This reads the dsePageInfo field rather than the parameter; Page_Load passes
                    // that same field, so both refer to the same merged page info.
                    SR.CreatePageDataTable(customdsPageInfo, dsePageInfo.Tables["Page"], dsePageInfo.Tables["PageCtrl"]);
                }
                catch (Exception)
                {
                }
                return customdsPageInfo;
            }

            /// <summary>
            /// Builds the rows to write: one document row, one totals row, one grand total row and
            /// up to two tax rows, each in the table CreatePageDataTable makes for its page. A
            /// table that was not created is skipped. Errors are logged and rethrown to the caller.
            /// </summary>
            private void FillInputData(DataSet dsePageInfo, DataSet dsInputInfo)
            {
                ScreenReader SR = new ScreenReader();
                try
                {
                    if (dsePageInfo != null)
                    {
                        SR.CreatePageDataTable(dsInputInfo, dsePageInfo.Tables["Page"], dsePageInfo.Tables["PageCtrl"]);
                        if (dsInputInfo.Tables["p_transaction_document"] != null)
                        {
                            DataRow dr = dsInputInfo.Tables["p_transaction_document"].NewRow();
                            dr["master_object"] = p_transaction_document_master_object.SelectedValue;
                            dr["child_object"] = p_transaction_document_child_object.SelectedValue;
                            dr["sort_by"] = p_transaction_document_sort_by.Text;
                            dr["af_row_id"] = p_transaction_document_af_row_id.Value;
                            dr["created_by"] = p_transaction_document_created_by.Value;
                            dr["created_at"] = p_transaction_document_created_at.Value;
                            dr["modified_at"] = DateTime.UtcNow;
                            dr["modified_by"] = Session["user_afrowid"].ToString();
                            dr["owner_id"] = p_transaction_document_owner_id.SelectedValue;
                            // New record or copy: the document gets a new row id, which is also
                            // written back to the hidden field. The related rows built below read
                            // that field, so the document row must be built first for their
                            // trans_doc and master_object to point at the new id.
                            if (Request.QueryString["PK"] == null || Request.QueryString["CPY"] != null)
                            {
                                string strHashKey1 = SR.getHashKey();
                                dr["af_row_id"] = strHashKey1;
                                p_transaction_document_af_row_id.Value = strHashKey1;
                                dr["created_by"] = Session["user_afrowid"].ToString();
                                dr["created_at"] = DateTime.UtcNow;
                            }
                            dsInputInfo.Tables["p_transaction_document"].Rows.Add(dr);
                        }
                        if (dsInputInfo.Tables["p_trans_doc_totals"] != null)
                        {
                            DataRow dr1 = dsInputInfo.Tables["p_trans_doc_totals"].NewRow();
                            dr1["trans_doc"] = p_transaction_document_af_row_id.Value;
                            dr1["page_id"] = p_transaction_document_child_object.SelectedValue;
                            dr1["attrib_id"] = DDChildFields.SelectedValue;
                            dr1["created_by"] = p_transaction_document_created_by.Value;
                            dr1["created_at"] = p_transaction_document_created_at.Value;
                            dr1["modified_by"] = Session["user_afrowid"].ToString();
                            dr1["owner_id"] = p_transaction_document_owner_id.SelectedValue;
                            dr1["modified_at"] = DateTime.UtcNow;
                            dr1["af_row_id"] = p_trans_doc_totals_af_row_id.Value;
                            // For the same new-record case every related row gets its own new row
                            // id and new creation data, so a copy never reuses the stored ids.
                            if (Request.QueryString["PK"] == null || Request.QueryString["CPY"] != null)
                            {
                                dr1["af_row_id"] = SR.getHashKey();
                                dr1["created_by"] = Session["user_afrowid"].ToString();
                                dr1["created_at"] = DateTime.UtcNow;
                            }
                            dsInputInfo.Tables["p_trans_doc_totals"].Rows.Add(dr1);
                        }

                        if (dsInputInfo.Tables["p_trans_doc_grand_total"] != null)
                        {
                            DataRow dr1 = dsInputInfo.Tables["p_trans_doc_grand_total"].NewRow();
                            dr1["trans_doc"] = p_transaction_document_af_row_id.Value;
                            dr1["page_id"] = p_transaction_document_master_object.SelectedValue;
                            dr1["grand_total_attrib_id"] = p_trans_doc_grand_total_grand_total_attrib_id.SelectedValue;
                            dr1["associated_child_attrib_id"] = p_trans_doc_grand_total_associated_child_attrib_id.SelectedValue;
                            dr1["seq"] = 1;
                            dr1["active"] = p_trans_doc_grand_total_active.Checked;
                            dr1["af_row_id"] = p_trans_doc_grand_total_af_row_id.Value;
                            dr1["created_by"] = p_transaction_document_created_by.Value;
                            dr1["created_at"] = p_transaction_document_created_at.Value;
                            dr1["modified_by"] = Session["user_afrowid"].ToString();
                            dr1["owner_id"] = p_transaction_document_owner_id.SelectedValue;
                            dr1["modified_at"] = DateTime.UtcNow;
                            if (Request.QueryString["PK"] == null || Request.QueryString["CPY"] != null)
                            {
                                dr1["af_row_id"] = SR.getHashKey();
                                dr1["created_by"] = Session["user_afrowid"].ToString();
                                dr1["created_at"] = DateTime.UtcNow;
                            }
                            dsInputInfo.Tables["p_trans_doc_grand_total"].Rows.Add(dr1);
                        }

                        if (dsInputInfo.Tables["p_tax_fields"] != null)
                        {
                            DataRow dr1;
                            // A tax set is written only if at least one of its four drop-downs is
                            // past the placeholder at index 0. Example: with only
                            // dd_taxable_field2 chosen, one row with seq 2 is added and set 1 is
                            // skipped.
                            if (dd_tax_child_field1.SelectedIndex > 0 || dd_tax_master_field1.SelectedIndex > 0 || dd_tax_percent_field1.SelectedIndex > 0 || dd_taxable_field1.SelectedIndex > 0)
                            {
                                dr1 = dsInputInfo.Tables["p_tax_fields"].NewRow();
                                dr1["master_object"] = p_transaction_document_af_row_id.Value;
                                dr1["percentage_field"] = dd_tax_percent_field1.SelectedValue;
                                dr1["master_field"] = dd_tax_master_field1.SelectedValue;
                                dr1["child_field"] = dd_tax_child_field1.SelectedValue;
                                dr1["taxable_field"] = dd_taxable_field1.SelectedValue;
                                dr1["master_page_id"] = p_transaction_document_master_object.SelectedValue;
                                dr1["child_page_id"] = p_transaction_document_child_object.SelectedValue;
                                dr1["seq"] = 1;
                                dr1["af_row_id"] = p_tax_fields_af_row_id_1.Value;
                                dr1["created_by"] = p_transaction_document_created_by.Value;
                                dr1["created_at"] = p_transaction_document_created_at.Value;
                                dr1["modified_by"] = Session["user_afrowid"].ToString();
                                dr1["owner_id"] = p_transaction_document_owner_id.SelectedValue;
                                dr1["modified_at"] = DateTime.UtcNow;
                                if (Request.QueryString["PK"] == null || Request.QueryString["CPY"] != null)
                                {
                                    dr1["af_row_id"] = SR.getHashKey();
                                    dr1["created_by"] = Session["user_afrowid"].ToString();
                                    dr1["created_at"] = DateTime.UtcNow;
                                }
                                dsInputInfo.Tables["p_tax_fields"].Rows.Add(dr1);
                            }

                            if (dd_tax_child_field2.SelectedIndex > 0 || dd_tax_master_field2.SelectedIndex > 0 || dd_tax_percent_field2.SelectedIndex > 0 || dd_taxable_field2.SelectedIndex > 0)
                            {
                                dr1 = dsInputInfo.Tables["p_tax_fields"].NewRow();
                                dr1["master_object"] = p_transaction_document_af_row_id.Value;
                                dr1["percentage_field"] = dd_tax_percent_field2.SelectedValue;
                                dr1["master_field"] = dd_tax_master_field2.SelectedValue;
                                dr1["child_field"] = dd_tax_child_field2.SelectedValue;
                                dr1["taxable_field"] = dd_taxable_field2.SelectedValue;
                                dr1["master_page_id"] = p_transaction_document_master_object.SelectedValue;
                                dr1["child_page_id"] = p_transaction_document_child_object.SelectedValue;
                                dr1["seq"] = 2;
                                dr1["af_row_id"] = p_tax_fields_af_row_id_2.Value;
                                dr1["created_by"] = p_transaction_document_created_by.Value;
                                dr1["created_at"] = p_transaction_document_created_at.Value;
                                dr1["modified_by"] = Session["user_afrowid"].ToString();
                                dr1["owner_id"] = p_transaction_document_owner_id.SelectedValue;
                                dr1["modified_at"] = DateTime.UtcNow;
                                if (Request.QueryString["PK"] == null || Request.QueryString["CPY"] != null)
                                {
                                    dr1["af_row_id"] = SR.getHashKey();
                                    dr1["created_by"] = Session["user_afrowid"].ToString();
                                    dr1["created_at"] = DateTime.UtcNow;
                                }
                                dsInputInfo.Tables["p_tax_fields"].Rows.Add(dr1);
                            }
                        }
                        // Called last so that any row still lacking an af_row_id, such as an edit
                        // whose hidden row id was empty, gets a hash key before ProcessOperation
                        // runs.
                        SetDefaultFields(ref dsInputInfo);
                    }
                    return;
                }
                catch (Exception err)
                {
                    LogWriter.WriteLog("Error : FillInputData :" + err.Message);
                    throw;
                }
                return;
            }

            /// <summary>
            /// Gives every row with a blank af_row_id a new hash key. AcceptChanges marks that row
            /// Unchanged, so anything that reads RowState sees it as no longer Added. Errors are
            /// swallowed.
            /// </summary>
            private void SetDefaultFields(ref DataSet dsInputInfo)
            {
                ScreenReader SR = new ScreenReader();
                try
                {
                    if (dsInputInfo != null && dsInputInfo.Tables.Count > 0)
                    {
                        foreach (DataTable dt in dsInputInfo.Tables)
                        {
                            if (dt != null && dt.Rows.Count > 0 && dt.Columns.Contains("af_row_id"))
                            {
                                foreach (DataRow dr in dt.Rows)
                                {
                                    if (dr["af_row_id"].ToString().Trim() == "")
                                    {
                                        dr["af_row_id"] = SR.getHashKey();
                                        dr.AcceptChanges();
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            /// <summary>
            /// For a request with PK, deletes the document, its totals, grand total and tax field
            /// rows through an HDDatabase bound to the caller's transaction. Without PK it does
            /// nothing. Errors are logged but not rethrown, so the caller goes on to its insert
            /// either way.
            /// </summary>
            private void ExecuteCommand(SqlTransaction SqlTrans)
            {
                HDDatabase Hdd = new HDDatabase(SqlTrans);
                try
                {
                    if (Request.QueryString["PK"] != null)
                    {
                        string PKVal = Request.QueryString["PK"].ToString().Replace("'", "''");
                        string strSql = "delete from sy_trans_doc_totals where trans_doc = '" + PKVal + "'";
                        SqlCommand cmdDelete = new SqlCommand(strSql);
                        Hdd.ExecuteCmdObj(cmdDelete);

                        strSql = "delete from sy_trans_doc_grand_total where trans_doc = '" + PKVal + "'";
                        cmdDelete = new SqlCommand(strSql);
                        Hdd.ExecuteCmdObj(cmdDelete);

                        strSql = "delete from sy_transaction_document where af_row_id = '" + PKVal + "'";
                        cmdDelete = new SqlCommand(strSql);
                        Hdd.ExecuteCmdObj(cmdDelete);

                        strSql = "delete from sy_tax_fields where master_object = '" + PKVal + "'";
                        cmdDelete = new SqlCommand(strSql);
                        Hdd.ExecuteCmdObj(cmdDelete);
                    }
                }
                catch (Exception err)
                {
                    LogWriter.WriteLog("Error : ExecuteCommand :" + err.Message);
                
                }
                finally
                {
                    Hdd = null;
                }
            }

            
}

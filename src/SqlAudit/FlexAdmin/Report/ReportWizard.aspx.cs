/*
 * Runs a multi-step report wizard: earlier steps collect the report's name, type, data source and
 * fields, step 2 holds a caption per chosen field, and step 3 previews the result in a
 * ReportViewer. Page_Load merges the page metadata of the report, report-object and
 * report-attribute page sets into dsPageInfo, loads a stored report when PK is given, and rebuilds
 * the caption and parameter controls on every postback. fillInputData turns the controls into
 * p_sy_report, p_sy_report_obj and p_sy_report_att rows. Master.ProcessOperation inserts those
 * rows, or updateData swaps them for the stored ones inside a transaction. Session entries
 * ReportInput, FieldProperties and RedirectLocation carry state between requests, and
 * GlobalValues.dsAudit keeps the loaded rows so an edit keeps its creator, creation time and row
 * keys.
 */
using System;
using System.Data;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.Reporting.WebForms;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

    public partial class ReportWizard : System.Web.UI.Page
    {
        #region Declaration
        /// <summary>
        /// Rows last loaded for the source combo or the field lookup; loadObjectsinCombo,
        /// loadSQLinCombo and populateFields each overwrite it.
        /// </summary>
        private DataTable dtObj;
        /// <summary>
        /// Database helper created in Page_PreInit; several methods declare a local HDDatabase of
        /// the same name instead of using this one.
        /// </summary>
        private HDDatabase hdd;
        /// <summary>
        /// Security helper used for read-right checks, menu-click logging and the session-expiry
        /// address.
        /// </summary>
        private security hdds;
        /// <summary>
        /// Source of new row keys through getHashKey.
        /// </summary>
        private ScreenReader SR;
        /// <summary>
        /// Page metadata for ps_report, with the Page, PageCtrl and PageKeys rows of ps_report_obj
        /// and ps_report_att merged in. fillInputData builds its input tables from it, and every
        /// save passes it to ProcessOperation. A page object lives for one request, so Page_Load
        /// rebuilds it each time.
        /// </summary>
        private DataSet dsPageInfo;
        /// <summary>
        /// Working copy of the report rows: getData fills it from the database, fillInputData
        /// rebuilds it from the controls, and an edit postback takes it from
        /// Session["ReportInput"].
        /// </summary>
        private DataSet dsInputInfo;
        /// <summary>
        /// Report type text; Page_Load sets Tabular on first load and the type radio handlers
        /// replace it with the chosen button's text.
        /// </summary>
        string sReportType = "";
        /// <summary>
        /// Page set whose metadata forms the base of dsPageInfo.
        /// </summary>
        string m_PageSetId = "ps_report";
        /// <summary>
        /// Stored report's af_row_id from the PK query value; getInputDataSet uses it to read the
        /// report and its child rows.
        /// </summary>
        string m_PageKey = "";
        /// <summary>
        /// rpt_id of the stored report; fillInputData keeps it for an edit instead of drawing the
        /// next number.
        /// </summary>
        string m_Report_id = "";
        /// <summary>
        /// Dialog whose chosen printer settings Print copies onto its PrintDocument.
        /// </summary>
        private System.Windows.Forms.PrintDialog printDialog1 = new System.Windows.Forms.PrintDialog();
        private float dReportWidth = 8.0f;
        private double dReportHeight = 11.0;
        /// <summary>
        /// Table on the caption step that showFieldProperties fills with one row per chosen field.
        /// </summary>
        private System.Web.UI.HtmlControls.HtmlTable htProperties;
        /// <summary>
        /// True for an edit of a stored report; it decides between updateData and a plain insert
        /// and makes fillInputData reuse the stored row keys.
        /// </summary>
        private bool IsEdit = false;
        /// <summary>
        /// One rendered page image per stream, filled through CreateStream during Export and drawn
        /// in order by PrintPage.
        /// </summary>
        private List<Stream> m_streams;
        /// <summary>
        /// Index of the next stream PrintPage draws; lnkPrint_Click resets it to 0 before printing.
        /// </summary>
        private int m_currentPageIndex;
        /// <summary>
        /// Set by btnExport_Click and read in Page_SaveStateComplete, which does the actual export
        /// later in the same request.
        /// </summary>
        private bool bExport;
        /// <summary>
        /// Parameters that ReplaceParameters builds for the placeholders of a stored query; they
        /// travel with the query text to getDataFromSQLandFormat and to the schema-only query.
        /// </summary>
        private List<SqlParameter> lstSqlParams = new List<SqlParameter>();
        #endregion //Declaration

        #region Runtime events

        /// <summary>
        /// The theme can only be assigned at PreInit, so the session theme is applied here. The
        /// helpers are also created here, so they exist before Page_Load and the control events use
        /// them.
        /// </summary>
        protected void Page_PreInit(object sender, EventArgs e)
        {
            //get the theme from the session and give it to the page
            if (Session["Theme"] != null) Theme = Session["Theme"].ToString();
            Title = "MaxBlox";
            hdd = new HDDatabase();
            hdds = new security();
            SR = new ScreenReader();

        }

        /// <summary>
        /// Order matters: the session check and page metadata come first, then the PK decides
        /// between edit and copy. First-load setup fills the controls, and on postbacks the
        /// controls built in code are rebuilt before the event handlers read them.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // This header button starts hidden on each request.
            imgNewWindow.Visible = false;
            if (Request.QueryString["mn"] != null)
            {
                hdds.logMenuClick(Request.QueryString["mn"].ToString());
            }

            // Both a missing and an empty user id end the request with a redirect;
            // Response.Redirect without a second argument stops the page, so the ToString below
            // never runs on null.
            if (Session["userid"] == null)
                Response.Redirect(hdds.SessionExpiryURL);
            if (Session["userid"].ToString() == "")
                Response.Redirect(hdds.SessionExpiryURL);

            // With the side bar hidden, moving between steps goes through the button events that
            // hold the step checks.
            wz_Report.DisplaySideBar = false;

            // May redirect away before anything else is loaded.
            IsActionMode();

            // Merging the Page, PageCtrl and PageKeys tables of the three page sets lets a single
            // dsPageInfo describe the report, its object row and its attribute rows. This combined
            // set is what CreatePageDataTable and ProcessOperation receive.
            if (dsPageInfo== null)
            {
                PageInfoLoad p = new PageInfoLoad();
                dsPageInfo = p.GetPageSetPageCtrlInfo(m_PageSetId);
                DataSet dsPageInfo1 = p.GetPageSetPageCtrlInfo("ps_report_obj");
                DataSet dsPageInfo2 = p.GetPageSetPageCtrlInfo("ps_report_att");
                dsPageInfo.Tables["Page"].Merge(dsPageInfo1.Tables["Page"]);
                dsPageInfo.Tables["Page"].Merge(dsPageInfo2.Tables["Page"]);
                dsPageInfo.Tables["PageCtrl"].Merge(dsPageInfo1.Tables["PageCtrl"]);
                dsPageInfo.Tables["PageCtrl"].Merge(dsPageInfo2.Tables["PageCtrl"]);
                dsPageInfo.Tables["PageKeys"].Merge(dsPageInfo1.Tables["PageKeys"]);
                dsPageInfo.Tables["PageKeys"].Merge(dsPageInfo2.Tables["PageKeys"]);
            }

            // Users without read right on sy_report_sql do not see the stored-query source option.
            if (!hdds.getObjectRightsForUser("sy_report_sql", "read"))
            {
                rbPredefinedObjects.Visible = false;
            }

            if (Request.QueryString["PK"] != null)
            {
                m_PageKey = Request.QueryString["PK"].ToString();
                if (!IsPostBack)
                {
                // Only the first load copies PK into the hidden key. On postbacks the field keeps
                // its own value, which for a copy is the new key set by checkEditCopyOperation.
                hf_af_row_id.Value = m_PageKey;
                }
                // Quotes in the key are doubled before it goes into the SQL text.
                m_Report_id = hdd.GetColumnValue("select rpt_id from sy_report where af_row_id = '" + m_PageKey.Replace("'", "''") + "'");

                // CPY=0 marks a copy; any other CPY value, or none, marks an edit. A copy is saved
                // as a new report with its own key and number.
                if (Request.QueryString["CPY"] != null)
                {
                    if (Request.QueryString["CPY"] == "0")
                    {
                        wz_Report.HeaderText = "Report Wizard - Copy";
                        IsEdit = false;
                    }
                    else
                    {
                        wz_Report.HeaderText = "Report Wizard - Edit";
                        IsEdit = true;
                    }
                }
                else
                {
                    wz_Report.HeaderText = "Report Wizard - Edit";
                    IsEdit = true;
                }
            }
            if (!this.Page.IsPostBack)
            {
                getpageicons();
                loadOwneridDropDown();
            }
            // Runs on each request, so the owner controls are disabled again whenever the page set
            // lacks the change_owner right.
            CheckForChangeOwner();
            string pk = "";
            if (Request.QueryString["PK"] != null)
                pk = Request.QueryString["PK"].ToString();


            // Passes the owner hidden field and textbox ids to openlookupwindow, with 92 being the
            // same id validateOwnerid passes to GetBindSql. Both query values are
            // JavaScript-encoded before going into the handler text, and pgs_id must be present
            // because ToString is called on it.
            imgsearch.Attributes.Add("onclick", "javascript:openlookupwindow('wz_Report_owner_id','wz_Report_txt_owner_id','92','" + HttpUtility.JavaScriptStringEncode(pk) + "','" + HttpUtility.JavaScriptStringEncode(Request.QueryString["pgs_id"].ToString()) + "');");
            if (IsEdit)
            {
                // An edit postback takes the report rows stored by getData or by the preview, then
                // clears the session entry, so each stored set is read once.
                if (Session["ReportInput"] != null)
                {
                    dsInputInfo = (DataSet)Session["ReportInput"];
                    Session["ReportInput"] = null;
                }
            }
            else if (!IsPostBack)
            {
                // A new report shows the next free number and gets a fresh key for its af_row_id.
                txt_Report_Id.Text = getReportId();
                hf_af_row_id.Value = SR.getHashKey();
            }
            if (!IsPostBack)
            {
                // The Finish and Cancel handlers redirect here; mn must be present as well, since
                // ToString is called on it.
                Session["RedirectLocation"] = "DisplayGrid.aspx?pgs_id=" + Request.QueryString["pgs_id"].ToString() + "&mn=" + Request.QueryString["mn"].ToString();
                MyRDLC myRDLC = new MyRDLC();
                string bkgclr = myRDLC.getCSSPropertyValue(".Grid_Row0", "background-color");
                string innerclr = myRDLC.getCSSPropertyValue(".Grid_Row1", "background-color");
                if (bkgclr == "")
                {
                    bkgclr = "#FFFFFF";
                }
                // The viewer takes the background colour of the Grid_Row1 style.
                rptViewer.BackColor = System.Drawing.ColorTranslator.FromHtml(innerclr);
                rptViewer.BorderStyle = BorderStyle.None;
                // Sets the list buttons from what the two field lists now hold.
                imgSelectEnableDisable();
                string Sql = "Select * from sy_obj order by object_name asc";
                
                // Fills the source combo with the system objects the user can read.
                loadObjectsinCombo(Sql);
                sReportType = "Tabular";
                txtReportName.Focus();
            }
            else
            {
                // The caption textboxes are created in code, so they must be built again on each
                // postback for the handlers to find them holding the posted text.
                if (lstSelectedFields.Items.Count > 0)
                {
                    showFieldProperties();
                }
            }
            // On first load with a PK, this reads the stored report and fills the controls.
            checkEditCopyOperation();
            // A VMODE=1 request goes to the report view instead of the wizard.
            isViewMode();

            // At the preview step the parameter textboxes are also built in code. A postback
            // rebuilds them from the stored query's $ and # placeholders and copies the posted
            // values back into them.
            if (wz_Report.ActiveStepIndex == 3 && IsPostBack)
            {
                Hashtable param = new Hashtable();
                param = getParameters("$", ref param);
                param = getParameters("#", ref param);
                DrawParameterTable(ref param);
                SetParameter(ref param);
                param = null;
            }
        }
        /// <summary>
        /// Sends VMODE=1 requests to Report.aspx with the same page set and key.
        /// </summary>
        private void isViewMode()
        {
            //check for VMode
            if (System.Web.HttpContext.Current.Request.QueryString["VMODE"] != null && System.Web.HttpContext.Current.Request.QueryString["VMODE"] == "1")
            {
                Response.Redirect("Report.aspx?pgs_id=" + Request.QueryString["pgs_id"] + "&PK=" + Request.QueryString["PK"]);
            }
        }
        /// <summary>
        /// Only the first load with a PK does anything. It marks the request as an edit, hides
        /// btnSave, swaps in a new key for a copy, loads the stored rows and fills the controls,
        /// and setData(false) gives a copy the next report number. The result is always true.
        /// </summary>
        private bool checkEditCopyOperation()
        {
            bool ret = true;

            if (!IsPostBack && Request.QueryString["PK"] != null)
            {
                IsEdit = true;
                btnSave.Visible = false;
                if (Request.QueryString["CPY"] != null)
                {
                    if (Request.QueryString["CPY"] == "0")
                    {
                        IsEdit = false;
                        ScreenReader sr = new ScreenReader();
                        hf_af_row_id.Value = sr.getHashKey();
                    }
                }
                getData();
                setData(IsEdit);
            }
            return ret;
        }

        /// <summary>
        /// Removes the file named in hfRName when it exists and clears the field; an empty name
        /// does nothing.
        /// </summary>
        private void deleteReport()
        {
            if (hfRName.Value != "")
            {
                if (File.Exists(hfRName.Value))
                {
                    File.Delete(hfRName.Value);
                }

                hfRName.Value = "";
            }
        }

        /// <summary>
        /// Replaces a stored report. The report row is deleted together with its object and
        /// attribute rows, which link to it through rpt_id holding the report's af_row_id. The rows
        /// built by fillInputData are then inserted in the same transaction. After the commit, the
        /// owner, creator and creation time are written back onto all three tables.
        /// </summary>
        private void updateData(ref DataSet dsInput)
        {
            SqlTransaction SqlTrans = null;
            SqlConnection SqlCon = new SqlConnection(Session["dbcon"].ToString());
            SqlCon.Open();
            SqlTrans = SqlCon.BeginTransaction();
            string Sql = "delete from sy_report where af_row_id=@af_row_id";
            SqlCommand SqlCom = new SqlCommand(Sql);
            SqlCom.Parameters.AddWithValue("@af_row_id", hf_af_row_id.Value);
            SqlCom.Transaction = SqlTrans;
            SqlCom.Connection = SqlCon;
            SqlCom.ExecuteNonQuery();
            Sql = "delete from sy_report_obj where rpt_id=@af_row_id";
            SqlCom = new SqlCommand(Sql);
            SqlCom.Parameters.AddWithValue("@af_row_id", hf_af_row_id.Value);
            SqlCom.Transaction = SqlTrans;
            SqlCom.Connection = SqlCon;
            SqlCom.ExecuteNonQuery();
            Sql = "delete from sy_report_att where rpt_id=@af_row_id";
            SqlCom = new SqlCommand(Sql);
            SqlCom.Parameters.AddWithValue("@af_row_id", hf_af_row_id.Value);
            SqlCom.Transaction = SqlTrans;
            SqlCom.Connection = SqlCon;
            SqlCom.ExecuteNonQuery();


            // Creator and creation time come from the first row of GlobalValues.dsAudit's first
            // table, which setData stored when the report was loaded; the owner is the hidden
            // field that validateOwnerid set.
            string sCreatedBy = GlobalValues.dsAudit.Tables[0].Rows[0]["created_by"].ToString();
            string sCreatedAt = GlobalValues.dsAudit.Tables[0].Rows[0]["created_at"].ToString();
            string sOwnerId = owner_id.Value;


            Master M = new Master();
            bool blnFlag = M.ProcessOperation(dsPageInfo, dsInputInfo, "INSERT", SqlTrans);
            if(!blnFlag)
            {
                lblMessage.Text = M.ErrorMessage;
			// Rolling back also undoes the three deletes above, so the stored report stays as it
			// was.
			SqlTrans.Rollback();
            
            }
            else
            {
                SqlTrans.Commit();
             // These updates run after Commit with no transaction set, so each one commits on its
             // own.
             Sql = "update sy_report set owner_id = @owner_id, created_by=@created_by where af_row_id=@af_row_id"; 
             SqlCom = new SqlCommand(Sql);
             SqlCom.Parameters.AddWithValue("@owner_id", sOwnerId);
             SqlCom.Parameters.AddWithValue("@created_by", sCreatedBy);
             SqlCom.Parameters.AddWithValue("@af_row_id", hf_af_row_id.Value);
             SqlCom.Connection = SqlCon;
             SqlCom.ExecuteNonQuery();
             Sql = "update sy_report set created_at=@created_at where af_row_id=@af_row_id";
             SqlCom = new SqlCommand(Sql);
             SqlCom.Parameters.AddWithValue("@created_at", sCreatedAt);
             SqlCom.Parameters.AddWithValue("@af_row_id", hf_af_row_id.Value);
             SqlCom.Connection = SqlCon;
             SqlCom.ExecuteNonQuery();

             Sql = "update sy_report_obj set owner_id =@owner_id,created_by=@created_by where rpt_id=@af_row_id";
             SqlCom = new SqlCommand(Sql);
             SqlCom.Parameters.AddWithValue("@owner_id", sOwnerId);
             SqlCom.Parameters.AddWithValue("@created_by", sCreatedBy);
             SqlCom.Parameters.AddWithValue("@af_row_id", hf_af_row_id.Value);
             SqlCom.Connection = SqlCon;
             SqlCom.ExecuteNonQuery();
             Sql = "update sy_report_obj set created_at=@created_at where rpt_id=@af_row_id";
             SqlCom = new SqlCommand(Sql);
             SqlCom.Parameters.AddWithValue("@created_at", sCreatedAt);
             SqlCom.Parameters.AddWithValue("@af_row_id", hf_af_row_id.Value);
             SqlCom.Connection = SqlCon;
             SqlCom.ExecuteNonQuery();


             Sql = "update sy_report_att set owner_id = @owner_id, created_by=@created_by where rpt_id=@af_row_id";
             SqlCom = new SqlCommand(Sql);
             SqlCom.Parameters.AddWithValue("@owner_id", sOwnerId);
             SqlCom.Parameters.AddWithValue("@created_by", sCreatedBy);
             SqlCom.Parameters.AddWithValue("@af_row_id", hf_af_row_id.Value);
             SqlCom.Connection = SqlCon;
             SqlCom.ExecuteNonQuery();
             Sql = "update sy_report_att set created_at=@created_at where rpt_id=@af_row_id";
             SqlCom = new SqlCommand(Sql);
             SqlCom.Parameters.AddWithValue("@created_at", sCreatedAt);
             SqlCom.Parameters.AddWithValue("@af_row_id", hf_af_row_id.Value);
             SqlCom.Connection = SqlCon;
             SqlCom.ExecuteNonQuery();
            }
            SqlCon.Dispose();
            SqlCon = null;
            SqlTrans.Dispose();
            SqlTrans = null;
            SqlCom.Dispose();
            SqlCom = null;
        }
        

        #endregion //Runtime events

        #region Wizard Events

        /// <summary>
        /// Saves the report and leaves the wizard. An invalid owner stops it on the page. Otherwise
        /// the rows are built and either replace the stored report or are inserted, the preview
        /// rows are dropped from the session, and the browser returns to the grid page.
        /// </summary>
        protected void wizReport_FinishButtonClick(object sender, WizardNavigationEventArgs e)
        {
            if (!validateOwnerid())
            {
                return;
            }
            if (fillInputData(ref dsInputInfo))
            {
                if (IsEdit)
                {
                    updateData(ref dsInputInfo);

                }
                else
                {
                    string sActionType = "INSERT";
                    Master M = new Master();
                    bool blnFlag = M.ProcessOperation(dsPageInfo, dsInputInfo, sActionType);
                    if (!blnFlag)
                        lblMessage.Text = M.ErrorMessage;
                }
            }
            if (Session["ReportInput"] != null)
            {
                Session.Remove("ReportInput");
            }
            Response.Redirect(Session["RedirectLocation"].ToString());
        }

        /// <summary>
        /// Copies saved captions into the caption textboxes. The table is taken from
        /// Session["FieldProperties"] and the entry is cleared, so each saved set is applied once;
        /// without it, the p_sy_report_att rows of dsInputInfo are used. Each chosen field's row is
        /// found by attrib_id equal to the list item value.
        /// </summary>
        private void setFieldValues()
        {
            DataTable dtAttribute = (DataTable)Session["FieldProperties"];
            Session["FieldProperties"] = null;

            if (dsInputInfo != null)
            {
                if (dsInputInfo.Tables["p_sy_report_att"] != null)
                {
                    if (dtAttribute == null)
                        dtAttribute = dsInputInfo.Tables["p_sy_report_att"];
                }
            }


            if (dtAttribute != null)
            {
                ListItem li;
                TextBox txtCaption;
                for (int iCnt = 0; iCnt < lstSelectedFields.Items.Count; iCnt++)
                {
                    li = lstSelectedFields.Items[iCnt];
                    // The textbox id is txt_ plus the list value, the same id showFieldProperties
                    // gives it.
                    txtCaption = (TextBox)Master.FindControl("ContentPlaceHolder3").FindControl("wz_report").FindControl("txt_" + li.Value);
                    DataRow[] dr = dtAttribute.Select("attrib_id='" + li.Value + "'");
                    if (dr.Length > 0)
                        txtCaption.Text = dr[0]["caption"].ToString();
                }
                dtAttribute.Dispose();
                dtAttribute = null;
            }
        }

        /// <summary>
        /// Acts on the step being left: leaving step 1 or 2 restores saved captions, and leaving
        /// step 2 also builds the preview shown on step 3.
        /// </summary>
        protected void wz_Report_NextButtonClick(object sender, WizardNavigationEventArgs e)
        {
            // The header's new-window button is found through the header container and hidden
            // until the preview is built.
            ImageButton imgNewWindow = (ImageButton)wz_Report.FindControl("HeaderContainer$imgNewWindow1");
            imgNewWindow.Visible = false;
           
            switch (e.CurrentStepIndex)
            {
                case 0:
                    break;
                case 1:
                    setFieldValues();
                    break;
                case 2:
                    setFieldValues();
                      try
                      {
                          imgNewWindow = (ImageButton)wz_Report.FindControl("HeaderContainer$imgNewWindow1");
                          imgNewWindow.Visible = true;
                          // getData reloads the stored rows and, for an edit, refreshes
                          // Session["ReportInput"]; fillInputData then replaces dsInputInfo with
                          // rows built from the controls.
                          getData();
                          if (fillInputData(ref dsInputInfo))
                          {
                              imgNewWindow.Enabled = true;
                              // The built rows go into Session["ReportInput"], where openReport
                              // also puts them before opening Report.aspx.
                              if (Session["ReportInput"] == null)
                              {
                                  Session.Add("ReportInput", dsInputInfo);
                              }
                              else
                              {
                                  Session["ReportInput"] = dsInputInfo;
                              }
                              String constr = Session["dbcon"].ToString();
                              // getSql also refills lstSqlParams for a stored query with
                              // placeholders.
                              String strsql = getSql();


                              // An unnamed report is shown under its number.
                              string sReportName = getReportProperties("rpt_name");
                              if (sReportName == "")
                                  sReportName = getReportProperties("rpt_id");
                              
                              
                              MyRDLC myRDLC = new MyRDLC();
                              MemoryStream memStr = null;
                              // Starting height; GenerateReportFromDataset receives it by
                              // reference together with the definition stream.
                              float pageheight = 8.0f;
                              rptViewer.Reset();
                              // A source named DataSet1 is attached now and is swapped below for
                              // the fetched rows under the same name.
                              rptViewer.LocalReport.DataSources.Add(new ReportDataSource("DataSet1", SqlDataSource1));

                              // rpt_base_object holds the text true when the source is a stored
                              // query; fillInputData writes it from the source radio buttons.
                              if (dsInputInfo.Tables["p_sy_report"].Rows[0]["rpt_base_object"].ToString().ToLower() == "true")
                              {
                                  getDataFromSQLandFormat objData = new getDataFromSQLandFormat(strsql, lstSqlParams);
                                  DataTable dtData = objData.getData(ref dsInputInfo);
                                  // A copy of the fetched rows is added to dsInputInfo, so
                                  // GenerateReportFromDataset gets the data together with the
                                  // report, object and attribute rows.
                                  dsInputInfo.Tables.Add(dtData.Copy());
                                  objData = null;
                                  if (dtData != null)
                                  {
                                      myRDLC.GenerateReportFromDataset(dsInputInfo, ref memStr, ref pageheight);
                                      rptViewer.LocalReport.DataSources.Clear();
                                      rptViewer.LocalReport.DataSources.Add(new ReportDataSource("DataSet1", dtData));
                                  }
                              }
                              else
                              {
                                  getDataFromSQLandFormat objData = new getDataFromSQLandFormat(strsql, lstSqlParams);
                                  DataTable dtData = objData.getData(ref dsInputInfo);
                                  objData = null;
                                  dsInputInfo.Tables.Add(dtData.Copy());
                                  myRDLC.GenerateReportFromDataset(dsInputInfo, ref memStr, ref pageheight);
                                  rptViewer.LocalReport.DataSources.Clear();
                                  rptViewer.LocalReport.DataSources.Add(new ReportDataSource("DataSet1", dtData));
                                  dtData.Dispose();
                                  dtData = null;
                              }


                              rptViewer.LocalReport.DisplayName = sReportName;
                              // A definition is loaded only when the generator returned a stream.
                              if (memStr != null)
                              {
                                  rptViewer.LocalReport.LoadReportDefinition(memStr);
                              }
                              rptViewer.LocalReport.EnableExternalImages = true;

                              rptViewer.LocalReport.Refresh();
                              if (memStr != null) memStr.Dispose();
                          }
                          bool fExport;
                          // Export controls follow the global export setting read by
                          // getExportValue.
                          fExport = getExportValue();
                          if (fExport)
                          {
                              lbFF.Visible = true;
                              ddlFileFormat.Visible = true;
                              lnkExport.Visible = true;
                          }
                          else
                          {
                              lbFF.Visible = false;
                              ddlFileFormat.Visible = false;
                              lnkExport.Visible = false;
                          }
                      }
                      catch (Exception ex)
                      {
                          // Any failure in the preview hides the export controls, disables the
                          // new-window button, logs the message and sends the user to Error.aspx.
                          lbFF.Visible = false;
                          ddlFileFormat.Visible = false;
                          lnkExport.Visible = false;
                          imgNewWindow.Enabled = false;
                          LogWriter.WriteLog("Error : " + ex.Message);
                          Response.Redirect("Error.aspx");
                      }
                    break;
            }
        }

        /// <summary>
        /// Rewrites each non-null value in every DateTime column through getUsersDT, using the
        /// user's time zone setting. An error is logged and stops the loop, leaving the values
        /// converted so far.
        /// </summary>
        private void ProcessDataTable(ref DataTable dtData)
        {
            DynamicDisplayI dsp = new DynamicDisplayI();
            try
            {
                string sTimeZone = dsp.getUserSetting("sy_usr", "time_zone", "sy_timezone", "utc_offset", "timezone_id");
                foreach (DataColumn col in dtData.Columns)
                {
                    if (col.DataType == Type.GetType("System.DateTime"))
                    {
                        foreach (DataRow dr in dtData.Rows)
                        {
                            if (dr[col.ColumnName] != System.DBNull.Value)
                            {
                                dr[col.ColumnName] = dsp.getUsersDT(dr[col.ColumnName].ToString(), sTimeZone);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog("ProcessDataTable : Error : " + ex.Message);
            }
            finally
            {
                dsp = null;
            }
        }

        //------gets dataset based on security filter
        private DataTable getDataForReport(string Query)
        {
            // Runs the query on the session connection. When it returns rows with an owner_id
            // column, the rows are read again through SecurityFilter.GetFilterDataset and the
            // first result is dropped. Dates are then shifted to the user's time zone, and any
            // failure is logged and gives null.
            DataTable dtData = new DataTable();
            SqlDataAdapter sda = null;
            SqlConnection cn = null;
            SqlCommand cnrd = null;

            try
            {
                cn = new SqlConnection(HttpContext.Current.Session["dbcon"].ToString());
                cn.Open();
                cnrd = cn.CreateCommand();
                cnrd.CommandText = Query;

                sda = new SqlDataAdapter(cnrd);
                sda.Fill(dtData);
                cn.Close();

                if (dtData.Rows.Count > 0)
                {
                    if (dtData.Columns.Contains("owner_id"))
                    {
                        SecurityFilter SF = new SecurityFilter();
                        DataSet dsSecuredData = SF.GetFilterDataset(Query);
                        dtData = dsSecuredData.Tables[0].Copy();
                        dsSecuredData.Dispose();
                        dsSecuredData = null;
                    }
                }
                ProcessDataTable(ref dtData);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog("getDataSet : Error : " + ex.Message);
                dtData = null;
            }

            finally
            {
                sda.Dispose();
                cn.Dispose();
                cnrd.Dispose();
                sda = null;
                cn = null;
                cnrd = null;
            }
            return dtData;
        }
        //-----

        private DataTable getDataTable()
        {
            // Empty attrib_id and caption table, the shared shape of the caption snapshots kept in
            // Session["FieldProperties"].
            DataTable dtAttribute = new DataTable();
            dtAttribute.Columns.Add("attrib_id");
            dtAttribute.Columns.Add("caption");
            return dtAttribute;
        }

        /// <summary>
        /// Saves the caption of each chosen field into Session["FieldProperties"] so setFieldValues
        /// can put it back after the textboxes are rebuilt. A field without a textbox keeps its
        /// full list label as its caption.
        /// </summary>
        private void collectValues()
        {
            DataTable dtAttribute = getDataTable();
            ListItem li;
            DataRow dr;
            TextBox txtCaption;
            for (int iCnt = 0; iCnt < lstSelectedFields.Items.Count; iCnt++)
            {

                txtCaption = null;
                li = lstSelectedFields.Items[iCnt];
                txtCaption = (TextBox)Master.FindControl("ContentPlaceHolder3").FindControl("wz_report").FindControl("txt_" + li.Value);
                string sCaption = "";
                if (txtCaption != null)
                    sCaption = txtCaption.Text;
                else
                    sCaption = li.Text;
                dr = dtAttribute.NewRow();
                dr["attrib_id"] = li.Value;
                dr["caption"] = sCaption;
                dtAttribute.Rows.Add(dr);
            }
            Session["FieldProperties"] = dtAttribute;

        }

        /// <summary>
        /// Builds the same caption snapshot from the loaded attribute rows. The key is rebuilt in
        /// the form of the list item values so setFieldValues can match it: object_id X with
        /// attrib_id Y gives [X].[Y].
        /// </summary>
        private void collectValuesFromDS()
        {
            DataTable dtAttribute = getDataTable();

            DataRow dr;

            foreach (DataRow dr1 in dsInputInfo.Tables["p_sy_report_att"].Rows)
            {
                dr = dtAttribute.NewRow();
                dr["attrib_id"] = "[" + dr1["object_id"].ToString() + "].[" + dr1["attrib_id"].ToString() + "]";
                dr["caption"] = dr1["caption"];
                dtAttribute.Rows.Add(dr);
            }
            Session["FieldProperties"] = dtAttribute;

        }

        /// <summary>
        /// Leaving the preview drops the stored preview rows; leaving the caption step saves the
        /// typed captions before the textboxes go away.
        /// </summary>
        protected void wz_Report_PreviousButtonClick(object sender, WizardNavigationEventArgs e)
        {
            ImageButton imgNewWindow = (ImageButton)wz_Report.FindControl("HeaderContainer$imgNewWindow1");
            imgNewWindow.Visible = false;
            switch (e.CurrentStepIndex)
            {
                case 3:
                    Session["ReportInput"] = null;
                    break;
                case 2:
                    collectValues();
                    break;
            }

        }

        /// <summary>
        /// Drops any saved captions and returns to the grid without saving.
        /// </summary>
        protected void wz_Report_CancelButtonClick(object sender, EventArgs e)
        {
            Session["FieldProperties"] = null;
            Response.Redirect(Session["RedirectLocation"].ToString());
        }

        /// <summary>
        /// Checks the step being entered. Entering step 2 needs a chosen source and at least one
        /// field, but a stored query with $ or # placeholders skips straight to the preview, where
        /// its parameters are entered and its columns come from the query itself. Entering step 3
        /// decides between the parameter form and the export controls.
        /// </summary>
        protected void wz_Report_ActiveStepChanged(object sender, EventArgs e)
        {
            switch (wz_Report.ActiveStepIndex)
            {
                case 1:
                    ImageButton imgNewWindow = (ImageButton)wz_Report.FindControl("HeaderContainer$imgNewWindow1");
                    imgNewWindow.Visible = true;
                    break;
                case 2:
                    // The text matches the placeholder entry that loadObjectsinCombo puts first;
                    // the stored-query combo uses a different placeholder text.
                    if (cmbObject.Text == "--Select an Object--")
                    {
                        lblFieldsMsg.Text = "Please select an object";
                        wz_Report.ActiveStepIndex = 1;
                    }
                    else if (lstSelectedFields.Items.Count == 0)
                    {
                        if (rbPredefinedObjects.Checked)
                        {
                            DataRow dr = hdd.GetTableRow("select * from sy_report_sql where report_base_id=" + cmbObject.SelectedItem.Value);
                            // When no stored query row is found, the step is entered without a
                            // message.
                            if (dr != null)
                            {
                                if (!(dr["report_base_sql"].ToString().Contains("$") || dr["report_base_sql"].ToString().Contains("#")))
                                {
                                    lblFieldsMsg.Text = "Please select atleast one field to be displayed in the report";
                                    wz_Report.ActiveStepIndex = 1;
                                }
                                else
                                {
                                    wz_Report.ActiveStepIndex = 3;
                                }
                            }
                        }
                        else
                        {
                            lblFieldsMsg.Text = "Please select atleast one field to be displayed in the report";
                            wz_Report.ActiveStepIndex = 1;
                        }
                    }
                    imgNewWindow = (ImageButton)wz_Report.FindControl("HeaderContainer$imgNewWindow1");
                    imgNewWindow.Visible = true;
                    break;
                case 3:
                    bool fExport = getExportValue();
                    if (rbPredefinedObjects.Checked)
                    {
                        // For a stored query with placeholders, the report waits for btn_Generate,
                        // so export and viewer stay hidden until values are entered. Without
                        // placeholders, the export controls follow the setting.
                        Hashtable param = new Hashtable();
                        param = getParameters("$", ref param);
                        param = getParameters("#", ref param);
                        DrawParameterTable(ref param);
                        if (param.Count > 0)
                        {
                            lbFF.Visible = false;
                            ddlFileFormat.Visible = false;
                            lnkExport.Visible = false;
                            btn_Generate.Visible = true;
                            rptViewer.Visible = false;
                        }
                        else
                        {
                            if (fExport)
                            {
                                lbFF.Visible = true;
                                ddlFileFormat.Visible = true;
                                lnkExport.Visible = true;
                            }
                            else
                            {
                                lbFF.Visible = false;
                                ddlFileFormat.Visible = false;
                                lnkExport.Visible = false;
                            }
                        }
                        param = null;
                    }
                    else
                    {
                        // In this branch the export controls are only shown, never hidden.
                        if (fExport)
                        {
                            lbFF.Visible = true;
                            ddlFileFormat.Visible = true;
                            lnkExport.Visible = true;
                        }
                    }
                    break;
            }
        }

        #endregion Wizard Events

        #region User Data Source

        /// <summary>
        /// Switching to the object source reloads the combo and empties both field lists.
        /// </summary>
        protected void rbAllObjects_CheckedChanged(object sender, EventArgs e)
        {
            string Sql = "Select * from sy_obj order by object_name asc";
            loadObjectsinCombo(Sql);
            lbl_Object.Text = "Choose base object        ";
        }


        /// <summary>
        /// Switching to the stored-query source lists the stored queries instead and empties both
        /// field lists.
        /// </summary>
        protected void rbPredefinedObjects_CheckedChanged(object sender, EventArgs e)
        {
            loadSQLinCombo();
            lbl_Object.Text = "Choose from existing query";
        }

        /// <summary>
        /// A new source reloads the available fields and clears the chosen ones.
        /// </summary>
        protected void cmbObject_SelectedIndexChanged(object sender, EventArgs e)
        {
            populateListBox(lstFields);
        }

        /// <summary>
        /// Adds the security where clause and appends the extra entries from AddDefaultObjects. It
        /// then resets the lists and messages and lists every row whose object_id the user may
        /// read. Selecting with a sort on object_name puts the appended entries into name order
        /// with the rest.
        /// </summary>
        private void loadObjectsinCombo(string Sql)
        {
            Sql = applysecurity(Sql);
            dtObj = hdd.GetDataTable(Sql);
            AddDefaultObjects(ref dtObj);
            lblFieldsMsg.Text = "";
            lblDesc.Text = "";
            lstFields.Items.Clear();
            lstSelectedFields.Items.Clear();
            cmbObject.Items.Clear();
            cmbObject.Items.Add("--Select an Object--");
            foreach (DataRow dr in dtObj.Select("", "object_name asc"))
            {
                if (hdds.getObjectRightsForUser(dr["object_id"].ToString(), "read"))
                {
                    ListItem li = new ListItem(dr["object_name"].ToString(), dr["object_id"].ToString());
                    cmbObject.Items.Add(li);
                }
            }
        }

        /// <summary>
        /// Lists the columns of the chosen stored query as fields. A query with $ or # placeholders
        /// cannot run before its values are known, so the field controls are disabled and, on a
        /// postback, the wizard moves to the preview step. Otherwise the query runs, and each
        /// result column becomes an item labelled [query name].[column] with the value
        /// [report_base_id].[column].
        /// </summary>
        private void populateFieldsFromQuery(ListBox Fields)
        {
            try
            {
                lstFields.Items.Clear();
                lstSelectedFields.Items.Clear();
                string ObjId = cmbObject.SelectedItem.Value;
                DataRow dr = hdd.GetTableRow("select * from sy_report_sql where report_base_id=" + ObjId);
                if (dr != null)
                {
                    lblDesc.Text = dr["report_base_desc"].ToString();
                    string Sql = dr["report_base_sql"].ToString();
                    string ObjNameTable = cmbObject.SelectedItem.Text;
                    if (Sql.Contains("$") || Sql.Contains("#"))
                    {
                        dr = null;
                        lstFields.Enabled = false;
                        lstSelectedFields.Enabled = false;
                        imgSelect.Enabled = false;
                        imgUnselect.Enabled = false;
                        imgSelectAll.Enabled = false;
                        imgUnselectAll.Enabled = false;
                        imgUp.Enabled = false;
                        imgDown.Enabled = false;
                        if (IsPostBack)
                        {
                            wz_Report.ActiveStepIndex = 3;
                        }
                        return;

                    }
                    lstFields.Enabled = true;
                    lstSelectedFields.Enabled = true;
                    imgSelect.Enabled = true;
                    imgUnselect.Enabled = true;
                    imgSelectAll.Enabled = true;
                    imgUnselectAll.Enabled = true;
                    imgUp.Enabled = true;
                    imgDown.Enabled = true;
                    DataTable dtData = null;
                    if (Sql != "")
                    {
                        // The whole query runs just to learn its column names.
                        dtData = hdd.GetDataTable(Sql);
                        if (dtData != null)
                        {
                            ListItem li;

                            foreach (DataColumn dc in dtData.Columns)
                            {
                                string attribute_name = "[" + ObjNameTable + "].[" + dc.ColumnName + "]";
                                li = new ListItem(attribute_name, "[" + ObjId + "].[" + dc.ColumnName + "]");

                                Fields.Items.Add(li);
                            }
                            // Only the add buttons are enabled, since nothing is chosen yet.
                            imgSelect.Enabled = true;
                            imgUnselect.Enabled = false;
                            imgSelectAll.Enabled = true;
                            imgUnselectAll.Enabled = false;
                            imgUp.Enabled = false;
                            imgDown.Enabled = false;
                        }
                    }
                    dr = null;
                }

            }
            catch (Exception ex)
            {
                LogWriter.WriteLog("populateFieldsFromQuery : Error : " + ex.Message);
            }
        }


        /// <summary>
        /// Empties the lists and messages, then lists every row of sy_report_sql by
        /// report_base_name, with report_base_id as the value.
        /// </summary>
        private void loadSQLinCombo()
        {
            string Sql = "Select * from sy_report_sql";
            dtObj = hdd.GetDataTable(Sql);
            lblFieldsMsg.Text = "";
            lblDesc.Text = "";
            lstFields.Items.Clear();
            lstSelectedFields.Items.Clear();
            cmbObject.Items.Clear();
            cmbObject.Items.Add("--Select a query--");
            foreach (DataRow dr in dtObj.Select())
            {
                ListItem li = new ListItem(dr["report_base_name"].ToString(), dr["report_base_id"].ToString());
                cmbObject.Items.Add(li);
            }
        }
        #endregion //Pre defined Data Source

        #region common functions
        /// <summary>
        /// Lists the fields of the chosen object; the ObjectId argument is replaced by the combo's
        /// value. Attributes from sy_obj_mas_detail come first, with values keyed by their
        /// master_obj, then the object's own sy_obj_att attributes keyed by the object id, and
        /// af_row_id is left out of both. Labels use the object name and the attribute name when
        /// one is set: name Orders, id O and attribute qty give the label [Orders].[qty] and the
        /// value [O].[qty].
        /// </summary>
        private void populateFields(string ObjectId, ListBox Fields)
        {
            lstFields.Enabled = true;
            lstSelectedFields.Enabled = true;
            imgSelect.Enabled = true;
            imgUnselect.Enabled = true;
            imgSelectAll.Enabled = true;
            imgUnselectAll.Enabled = true;
            imgUp.Enabled = true;
            imgDown.Enabled = true;

            lstFields.Items.Clear();
            lstSelectedFields.Items.Clear();
            string ObjName = cmbObject.SelectedItem.Text;
            ObjectId = cmbObject.SelectedValue;
            string Sql = "Select * from sy_obj";
            dtObj = hdd.GetDataTable(Sql);
            DataRow[] dr = dtObj.Select("object_id='" + ObjectId + "'");
            if (dr.Length > 0)
            {
                lblDesc.Text = dr[0]["object_description"].ToString();
                // Both detail tables are linked through the sy_obj row's af_row_id, not its
                // object_id.
                Sql = "Select * from sy_obj_mas_detail where object_id = '" + dr[0]["af_row_id"].ToString() + "'";
                DataTable dtData = hdd.GetDataTable(Sql);
                string attribute_name;
                foreach (DataRow drm in dtData.Select())
                {
                    attribute_name = "";
                    attribute_name = drm["attrib_id"].ToString();
                    if (drm["attrib_id"].ToString() != "af_row_id")
                    {
                        string sLabel = "[" + ObjName + "].[" + attribute_name + "]";
                        string sValue = "[" + drm["master_obj"].ToString() + "].[" + attribute_name + "]";
                        ListItem li = new ListItem(sLabel, sValue);
                        Fields.Items.Add(li);
                    }
                }
                Sql = "Select * from sy_obj_att where object_id = '" + dr[0]["af_row_id"].ToString() + "'";
                dtData = hdd.GetDataTable(Sql);
                foreach (DataRow drdt in dtData.Select())
                {
                    attribute_name = "";
                    if (drdt["attrib_name"].ToString() == "")
                        attribute_name = drdt["attrib_id"].ToString();
                    else
                        attribute_name = drdt["attrib_name"].ToString();

                    if (drdt["attrib_id"].ToString() != "af_row_id")
                    {
                        string sLabel = "[" + ObjName + "].[" + attribute_name + "]";
                        string sValue = "[" + ObjectId + "].[" + drdt["attrib_id"].ToString() + "]";
                        ListItem li = new ListItem(sLabel, sValue);
                        Fields.Items.Add(li);
                    }
                }
                dtData.Dispose();
                dtData = null;
            }
            imgSelect.Enabled = true;
            imgSelectAll.Enabled = true;
        }
        #endregion //common functions

        #region Manage listbox
        /// <summary>
        /// Moves the highlighted available field to the end of the chosen list. The target's
        /// selection is cleared first, so the moved item, which stays selected, is the only
        /// selected one there. The add buttons are disabled once nothing is left to add.
        /// </summary>
        protected void imgSelect_Click(object sender, ImageClickEventArgs e)
        {
            if (lstFields.Items.Count > 0)
            {
                this.lstSelectedFields.SelectedIndex = -1;
                if (this.lstFields.SelectedItem != null)
                {
                    ListItem li = this.lstFields.SelectedItem;
                    lstFields.Items.Remove(li);
                    lstSelectedFields.Items.Add(li);
                    imgUnselect.Enabled = true;
                    imgUnselectAll.Enabled = true;
                    imgUp.Enabled = true;
                    imgDown.Enabled = true;
                    if (lstFields.Items.Count == 0)
                    {
                        imgSelect.Enabled = false;
                        imgSelectAll.Enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of imgSelect_Click; once the chosen list is empty, the remove and order buttons
        /// are disabled.
        /// </summary>
        protected void imgUnselect_Click(object sender, ImageClickEventArgs e)
        {
            if (lstSelectedFields.Items.Count > 0)
            {
                this.lstFields.SelectedIndex = -1;
                if (this.lstSelectedFields.SelectedItem != null)
                {
                    ListItem li = this.lstSelectedFields.SelectedItem;
                    lstSelectedFields.Items.Remove(li);
                    lstFields.Items.Add(li);
                    imgSelect.Enabled = true;
                    imgSelectAll.Enabled = true;
                    if (lstSelectedFields.Items.Count == 0)
                    {
                        imgUnselect.Enabled = false;
                        imgUnselectAll.Enabled = false;
                        imgUp.Enabled = false;
                        imgDown.Enabled = false;
                    }
                }
            }
        }

        private void setTxtBoxTxt()
        {
        }


        /// <summary>
        /// Builds one row per chosen field, holding the list value, the list label and a caption
        /// textbox whose id is txt_ plus the value. During an edit the caption comes from the
        /// stored rows; when that is empty, it comes from the label's last bracket part. For
        /// [Orders].[qty], "].[" is at 7, so 3 characters starting at 10 give qty.
        /// </summary>
        private void showFieldProperties()
        {
            // Save stays disabled while the caption rows are shown.
            btnSave.Enabled = false;
            HtmlForm frm = (HtmlForm)Page.Master.FindControl("Form1");
            htProperties = (HtmlTable)(frm.FindControl("ContentPlaceHolder3").FindControl("wz_report").FindControl("tblproperties"));

            HtmlTableRow tr = new HtmlTableRow();
            HtmlTableCell td = new HtmlTableCell();

            Label lbl = new Label();

            if (htProperties != null)
            {
                for (int iCount = 0; iCount < lstSelectedFields.Items.Count; iCount++)
                {
                    ListItem li = lstSelectedFields.Items[iCount];
                    tr = new HtmlTableRow();

                    lbl = new Label();
                    lbl.ID = "attrib_id_" + li.Value;
                    lbl.Text = li.Value;
                    lbl.CssClass = "defaultFont";
                    lbl.Font.Size = FontUnit.Point(8);
                    td = new HtmlTableCell();
                    td.Controls.Add(lbl);
                    tr.Cells.Add(td);

                    lbl = new Label();
                    // The label id includes a new key on each build.
                    lbl.ID = "attrib_name_" + li.Text + SR.getHashKey();
                    lbl.Text = li.Text;
                    lbl.CssClass = "defaultFont";
                    lbl.Font.Size = FontUnit.Point(8);
                    td = new HtmlTableCell();
                    td.Controls.Add(lbl);
                    tr.Cells.Add(td);

                    string sCaption = "";
                    if (IsEdit)
                        sCaption = getFieldCaption(li.Value);
                    if (sCaption == "")
                        sCaption = li.Text.Substring(li.Text.IndexOf("].[") + 3, li.Text.Length - 1 - (li.Text.IndexOf("].[") + 3));

                    TextBox txtCaption = new TextBox();
                    txtCaption.Text = sCaption;
                    txtCaption.ID = "txt_" + li.Value;
                    txtCaption.Width = 250;
                    txtCaption.BorderStyle = BorderStyle.None;
                    txtCaption.CssClass = "defaultFont";
                    txtCaption.Font.Size = FontUnit.Point(8);
                    td = new HtmlTableCell();
                    td.Controls.Add(txtCaption);
                    tr.Cells.Add(td);

                    tr.Height = "25px";
                    // (iCount+1)%2 gives 1 for the first row and 0 for the second, so rows
                    // alternate Grid_Row1 and Grid_Row0.
                    int rowno = (iCount+1) % 2;
                    tr.Attributes.Add("Class", "Grid_Row" + rowno);
                    htProperties.Rows.Add(tr);
                }
            }
        }


        #endregion //Manage listbox

        #region Save
        /// <summary>
        /// Inserts the report from the current controls and reports success on the page.
        /// </summary>
        protected void btnSave_Click(object sender, EventArgs e)
        {
            if (SaveData())
            {
                lblMessage.Text = "Data inserted successfully";
            }
        }

        /// <summary>
        /// Sets the audit columns of a row being saved. A row whose created_by is still DBNull gets
        /// the current user as creator, the owner resolved from the typed owner id, and the given
        /// time; an edit takes creator and creation time from GlobalValues.dsAudit instead. If the
        /// typed owner matches no user, the message is set and the method returns before the
        /// modified columns are filled. The owner lookup runs again for every row.
        /// </summary>
        private void fillDefaultColumns(ref DataRow dr, string sCurrentDate)
        {
            string OwnerID = getUseraf_row_idfromUser(txt_owner_id.Text);
            if (dr["created_by"] == System.DBNull.Value)
            {
                dr["created_by"] = Session["user_afrowid"].ToString();
                if (OwnerID != "")
                {
                    owner_id.Value = OwnerID;
                    dr["owner_id"] = owner_id.Value;
                }
                else
                {
                    lblMessage.Text = "&nbsp;<img src='Images/Error.gif' border='0'>&nbsp;Invalid data for Owner :" + txt_owner_id.Text;
                    return;
                }
                dr["created_at"] = sCurrentDate;
            }
            if (IsEdit)
            {
                dr["created_by"] = GlobalValues.dsAudit.Tables[0].Rows[0]["created_by"];
                if (OwnerID != "")
                {
                    owner_id.Value = OwnerID;
                    dr["owner_id"] = owner_id.Value;
                }
                else
                {
                    lblMessage.Text = "&nbsp;<img src='Images/Error.gif' border='0'>&nbsp;Invalid data for Owner :" + txt_owner_id.Text;
                    return;
                }
                dr["created_at"] = GlobalValues.dsAudit.Tables[0].Rows[0]["created_at"];


            }
            dr["modified_by"] = Session["user_afrowid"].ToString();
            dr["modified_at"] = sCurrentDate;
        }

        /// <summary>
        /// Rebuilds dsInputInfo from the controls when the caption table exists. It builds one
        /// report row, one object row and an attribute row per chosen field, plus a row per result
        /// column for a stored query with placeholders. Without the caption table nothing changes
        /// and the result is still true; any exception is logged and gives false.
        /// </summary>
        private bool fillInputData(ref DataSet dsInputInfo)
        {
            bool ret = true;
            try
            {
                HtmlForm frm = (HtmlForm)Page.Master.FindControl("Form1");// get from master page
                HtmlTable tblProperty = (HtmlTable)(frm.FindControl("ContentPlaceHolder3").FindControl("wz_report").FindControl("tblproperties"));
                ScreenReader sr = new ScreenReader();
                if (tblProperty != null)
                {
                    string report_id = "";
                    ScreenReader sr1 = new ScreenReader();
                    dsInputInfo = new System.Data.DataSet();
                    sr1.CreatePageDataTable(dsInputInfo, dsPageInfo.Tables["Page"], dsPageInfo.Tables["PageCtrl"]);
                    // A new report takes the highest rpt_id plus one, so 41 becomes 42, and 1 when
                    // the table is empty. Because of Convert.ToInt16, a highest id above 32767
                    // ends in the catch and returns false; an edit keeps m_Report_id.
                    report_id = hdd.GetColumnValue("Select max(rpt_id) from sy_report");
                    if (!IsEdit)
                    {
                        if (report_id == "")
                            report_id = "1";
                        else
                            report_id = Convert.ToString(Convert.ToInt16(report_id) + 1);
                    }
                    else
                    {
                        report_id = m_Report_id;
                    }
                    // Current time as text in the server's culture, shared by all rows built in
                    // this call.
                    string sCurrentDate = System.DateTime.Now.ToString();

                    System.Data.DataRow dr;

                    if (dsInputInfo.Tables["p_sy_report"] != null)
                    {
                        dr = dsInputInfo.Tables["p_sy_report"].NewRow();
                        if (dr != null)
                        {
                            dr["af_row_id"] = hf_af_row_id.Value;
                            dr["rpt_id"] = report_id;
                            dr["rpt_name"] = txtReportName.Text.Trim();
                            dr["rpt_desc"] = txtReportDesc.Text.Trim();
                            // With none of the three type buttons checked, rpt_type is left unset.
                            if (rbTabular.Checked)
                                dr["rpt_type"] = rbTabular.Text;
                            else if (rbMatrix.Checked)
                                dr["rpt_type"] = rbMatrix.Text;
                            else if (rbMasterDetail.Checked)
                                dr["rpt_type"] = rbMasterDetail.Text;
                            // Stored as the text true or false, which getSql and the preview read
                            // back.
                            if (rbPredefinedObjects.Checked)
                                dr["rpt_base_object"] = "true";
                            else
                                dr["rpt_base_object"] = "false";
                            fillDefaultColumns(ref dr, sCurrentDate);
                        }
                        dsInputInfo.Tables["p_sy_report"].Rows.Add(dr);
                    }

                    // The object row links to the report through rpt_id set to the report's
                    // af_row_id, and its object_id is the combo value, either an object id or a
                    // report_base_id. An edit reuses the first stored object row's af_row_id.
                    if (dsInputInfo.Tables["p_sy_report_obj"] != null)
                    {
                        dr = dsInputInfo.Tables["p_sy_report_obj"].NewRow();
                        if (dr != null)
                        {
                            if (IsEdit)
                            {
                                string AF_ROW_ID = GlobalValues.dsAudit.Tables["p_sy_report_obj"].Rows[0]["af_row_id"].ToString();
                                if (AF_ROW_ID == "")
                                    AF_ROW_ID = sr.getHashKey();
                                dr["af_row_id"] = AF_ROW_ID;
                            }
                            else
                            {
                                 dr["af_row_id"] = sr.getHashKey();
                            }
                            dr["rpt_id"] = hf_af_row_id.Value; 
                            dr["object_id"] = cmbObject.SelectedValue;
                            fillDefaultColumns(ref dr, sCurrentDate);
                        }
                        dsInputInfo.Tables["p_sy_report_obj"].Rows.Add(dr);
                    }

                    if (dsInputInfo.Tables["p_sy_report_att"] != null)
                    {
                        // The report and object rows must already be in dsInputInfo at this point,
                        // because ExecuteVariableQueryAndGetFields and getSql read both.
                        ExecuteVariableQueryAndGetFields();
                        for (int iCnt = 0; iCnt < lstSelectedFields.Items.Count; iCnt++)
                        {
                            dr = dsInputInfo.Tables["p_sy_report_att"].NewRow();

                            if (dr != null)
                            {
                                ListItem li = lstSelectedFields.Items[iCnt];
                                TextBox txtCaption = (TextBox)frm.FindControl("ContentPlaceHolder3").FindControl("wz_report").FindControl("txt_" + li.Value);
                                string sCaption = "";


                                // Without a textbox the caption falls back to the tail of the
                                // label.
                                if (txtCaption != null)
                                    sCaption = txtCaption.Text;
                                else
                                    sCaption = li.Text.Substring(li.Text.IndexOf("].[") + 3, li.Text.Length - 1 - (li.Text.IndexOf("].[") + 3));
                                string sFieldValue = li.Value;

                                dr["rpt_id"] = hf_af_row_id.Value;

                                // The list value [O].[qty] splits into attrib_id qty, which is the
                                // part after "].[" without the last bracket, and object_id O,
                                // which is the text inside the first bracket pair.
                                dr["attrib_id"] = sFieldValue.Substring(sFieldValue.IndexOf("].[") + 3, sFieldValue.Length - 1 - (sFieldValue.IndexOf("].[") + 3));

                                dr["object_id"] = sFieldValue.Substring(1, sFieldValue.IndexOf("]") - 1);

                                // An edit reuses the af_row_id of the stored attribute row with
                                // the same object and attribute, so unchanged fields keep their
                                // keys; fields new to the report get a fresh key.
                                if (IsEdit)
                                {
                                    string af_row_id = "";
                                    DataRow[] drs = GlobalValues.dsAudit.Tables["p_sy_report_att"].Select("object_id='" + dr["object_id"].ToString() + "' and attrib_id='" + dr["attrib_id"].ToString() + "'");
                                    if (drs.Length>0)
                                        af_row_id = drs[0]["af_row_id"].ToString();
                                    if (af_row_id == "")
                                        af_row_id = sr.getHashKey();
                                    dr["af_row_id"] = af_row_id;
                                }
                                else
                                    dr["af_row_id"] = sr.getHashKey();
                                dr["caption"] = sCaption;
                                // The position in the chosen list becomes the field's order.
                                dr["attrib_sequence"] = iCnt;
                                fillDefaultColumns(ref dr, sCurrentDate);


                                dsInputInfo.Tables["p_sy_report_att"].Rows.Add(dr);
                            }
                        }
                    }

                }
            }
            catch (Exception ex) { ret = false; LogWriter.WriteLog(Title + " : Error : " + ex.Message); }
            return ret;
        }

        /// <summary>
        /// For a stored query with $ or # placeholders, runs the query with the posted values and
        /// CommandBehavior.SchemaOnly, so only column information comes back. It adds one attribute
        /// row per column, with the column name as caption and its position as order. Other sources
        /// add nothing, and an error is logged and keeps the rows added so far.
        /// </summary>
        private void ExecuteVariableQueryAndGetFields()
        {
            try
            {
                if (dsInputInfo.Tables["p_sy_report"].Rows[0]["rpt_base_object"].ToString().ToLower() == "true")
                {
                    DataRow dr = hdd.GetTableRow("select * from sy_report_sql where report_base_id=" + cmbObject.SelectedItem.Value);
                    if (dr != null)
                    {
                        lblDesc.Text = dr["report_base_desc"].ToString();
                        string Sql = dr["report_base_sql"].ToString();
                        string ObjNameTable = cmbObject.SelectedItem.Text;
                        if (Sql.Contains("$") || Sql.Contains("#"))
                        {
                            System.Data.SqlClient.SqlConnection SqlCon = new System.Data.SqlClient.SqlConnection(Session["dbcon"].ToString());
                            SqlCon.Open();
                            // getSql swaps the placeholders for parameter names, and the matching
                            // lstSqlParams values are attached below.
                            Sql = getSql();
                            System.Data.SqlClient.SqlCommand SqlCom = new System.Data.SqlClient.SqlCommand(Sql);
                            foreach (SqlParameter p in lstSqlParams)
                                SqlCom.Parameters.AddWithValue(p.ParameterName, p.Value);
                            SqlCom.Connection = SqlCon;
                            System.Data.SqlClient.SqlDataReader SqlDR = SqlCom.ExecuteReader(CommandBehavior.SchemaOnly);
                            DataTable dtSchema = SqlDR.GetSchemaTable();

                            if (dtSchema != null)
                            {
                                for (int i = 0; i < dtSchema.Rows.Count; i++)
                                {
                                    DataRow drAttribute = dtSchema.Rows[i];
                                    DataRow drs = dsInputInfo.Tables["p_sy_report_att"].NewRow();
                                    if (drs != null)
                                    {
                                        string ListItemText = drAttribute["ColumnName"].ToString();

                                        drs["rpt_id"] = hf_af_row_id.Value;

                                        drs["attrib_id"] = ListItemText;
                                        drs["object_id"] = cmbObject.SelectedItem.Value;
                                        // Same key reuse as for chosen fields during an edit.
                                        if (IsEdit)
                                        {
                                            string af_row_id = "";
                                            DataRow[] drs1 = GlobalValues.dsAudit.Tables["p_sy_report_att"].Select("object_id='" + drs["object_id"].ToString() + "' and attrib_id='" + drs["attrib_id"].ToString() + "'");
                                            if (drs1.Length > 0)
                                                af_row_id = drs1[0]["af_row_id"].ToString();
                                            if (af_row_id == "")
                                                af_row_id = SR.getHashKey();
                                            drs["af_row_id"] = af_row_id;
                                        }
                                        else
                                            drs["af_row_id"] = SR.getHashKey();
                                        drs["caption"] = ListItemText;
                                        drs["attrib_sequence"] = i;
                                        fillDefaultColumns(ref drs, System.DateTime.Now.ToString());


                                        dsInputInfo.Tables["p_sy_report_att"].Rows.Add(drs);
                                    }
                                }
                            }
                            dtSchema.Dispose();
                            dtSchema = null;
                            SqlDR.Close();
                            SqlDR = null;
                            SqlCom.Dispose();
                            SqlCom = null;
                            SqlCon.Close();
                            SqlCon.Dispose();
                            SqlCon = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(ex.Message ?? "");
            }
        }

        /// <summary>
        /// Each type button stores its own text as the report type.
        /// </summary>
        protected void rbTabular_CheckedChanged(object sender, EventArgs e) { sReportType = rbTabular.Text; }
        protected void rbMatrix_CheckedChanged(object sender, EventArgs e) { sReportType = rbMatrix.Text; }
        protected void rbMasterDetail_CheckedChanged(object sender, EventArgs e) { sReportType = rbMasterDetail.Text; }


        /// <summary>
        /// Builds the rows, then checks the owner and inserts. An invalid owner returns false
        /// before anything is saved, and any exception is logged and gives false.
        /// </summary>
        private bool SaveData()
        {
            bool ret = true;
            Master M = new Master();
            try
            {
                if (fillInputData(ref dsInputInfo))
                {
                    if (!validateOwnerid())
                    {
                        return false;
                    }
                    ret = M.ProcessOperation(dsPageInfo, dsInputInfo, "INSERT");
                    if (ret == false)
                        lblMessage.Text = M.ErrorMessage;
                }
            }

            catch (Exception ex) { ret = false; LogWriter.WriteLog(Title + " : Error : " + ex.Message); }
            return ret;
        }
        #endregion //Save

        #region Update
        /// <summary>
        /// Builds the rows and sends them to ProcessOperation as an update, showing its error text
        /// when it fails.
        /// </summary>
        protected void btnUpdate_Click(object sender, EventArgs e)
        {
            bool ret = true;
            Master M = new Master();
            try
            {
                if (fillInputData(ref dsInputInfo))
                {
                    ret = M.ProcessOperation(dsPageInfo, dsInputInfo, "UPDATE");
                    if (ret == false)
                        lblMessage.Text = M.ErrorMessage;

                }

            }

            catch (Exception ex)
            {
                ret = false; LogWriter.WriteLog(Title + " : Error : " + ex.Message);
            }
        }


        /// <summary>
        /// On first load shows only Update for a stored report and only Save for a new one.
        /// </summary>
        private void CheckEditOperation()
        {
            if (!IsPostBack)
            {
                if (Request.QueryString["PK"] != null)
                    btnSave.Visible = false;
                else
                    btnUpdate.Visible = false;
            }
        }
        #endregion //Update

        #region View
        /// <summary>
        /// Stores the built rows for the report frame and opens ReportFrame.aspx in a separate
        /// window through a startup script.
        /// </summary>
        protected void btnView_Click(object sender, EventArgs e)
        {
            if (fillInputData(ref dsInputInfo))
            {
                if (Session["ReportInput"] == null)
                {
                    Session.Add("ReportInput", dsInputInfo);
                }
                else
                {
                    Session["ReportInput"] = dsInputInfo;
                }
                string outPutParams = "<script language='javascript'>window.open('ReportFrame.aspx','ReportWindow','menubar=no,resizable=yes,scrollbars=no,height=600,width=800,top=50,left=100')</script>";

                this.Page.RegisterStartupScript("ReportWindow", outPutParams);


            }
        }

        #endregion //View

        #region Events

        protected void Page_PreRenderComplete(object sender, EventArgs e)
        {
        }

        #endregion //Events

        #region Report Design

        /// <summary>
        /// Looks up an attribute's display name by attrib_id alone, across all objects.
        /// </summary>
        private string getAttributeName(string AttributeId)
        {
            string attName = "";
            string Sql = "Select attrib_name from sy_obj_att where attrib_id = '" + AttributeId + "'";
            attName = hdd.GetColumnValue(Sql);
            return attName;
        }

        /// <summary>
        /// Swaps the chosen field with the one above it; the top item, or no selection, does
        /// nothing. For index 2 the item is removed and inserted at 1, and it stays selected, so
        /// repeated clicks keep moving it.
        /// </summary>
        protected void imgUp_Click(object sender, ImageClickEventArgs e)
        {
            int selected_index = lstSelectedFields.SelectedIndex;
            if ((selected_index != -1) && (selected_index != 0))
            {
                ListItem li = this.lstSelectedFields.SelectedItem;
                lstSelectedFields.Items.RemoveAt(selected_index);
                lstSelectedFields.Items.Insert(selected_index - 1, li);
            }
        }

        /// <summary>
        /// Same as imgUp_Click but one place down; the last item does nothing.
        /// </summary>
        protected void imgDown_Click(object sender, ImageClickEventArgs e)
        {
            int selected_index = lstSelectedFields.SelectedIndex;
            if ((selected_index != -1) && (selected_index != lstSelectedFields.Items.Count - 1))
            {
                ListItem li = this.lstSelectedFields.SelectedItem;
                lstSelectedFields.Items.RemoveAt(selected_index);
                lstSelectedFields.Items.Insert(selected_index + 1, li);
            }
        }

        /// <summary>
        /// Locks the controls tied to a table the user cannot read. sy_report locks the name,
        /// description, type and source buttons; sy_report_obj or sy_report_att lock the source
        /// combo and field lists and show a message. Other names do nothing.
        /// </summary>
        private void disableControls(string Object_Name)
        {
            switch (Object_Name.ToLower())
            {
                case "sy_report":
                    txtReportName.Enabled = false;
                    txtReportDesc.Enabled = false;
                    rbTabular.Enabled = false;
                    rbMatrix.Enabled = false;
                    rbMasterDetail.Enabled = false;
                    rbAllObjects.Enabled = false;
                    rbPredefinedObjects.Enabled = false;
                    break;
                case "sy_report_obj":
                case "sy_report_att":
                    cmbObject.Enabled = false;
                    lstFields.Enabled = false;
                    lstSelectedFields.Enabled = false;
                    imgSelect.Enabled = false;
                    imgUnselect.Enabled = false;
                    imgUp.Enabled = false;
                    imgDown.Enabled = false;
                    lblMsgStep2.Text = "You do not have sufficient access permission.";
                    lblMsgStep2.ForeColor = System.Drawing.Color.Red;
                    break;

            }
        }

        /// <summary>
        /// Reads the stored report and its object and attribute rows into tables named p_sy_report,
        /// p_sy_report_obj and p_sy_report_att, each only with read right on its table. The child
        /// tables are read only when the report row is readable, and child rows are matched by
        /// rpt_id equal to the page key.
        /// </summary>
        private void getInputDataSet(ref DataSet dsInputInfo)
        {
            string object_name = "sy_report";
            if (hdds.getObjectRightsForUser(object_name, "read"))
            {
                string sqlRep = "select * from sy_report where af_row_id = '" + m_PageKey.Replace("'", "''") + "'";
                DataTable dtRep = hdd.GetDataTable(sqlRep);
                dtRep.TableName = "p_sy_report";
                dsInputInfo.Tables.Add(dtRep.Copy());
                object_name = "sy_report_obj";
                if (hdds.getObjectRightsForUser("sy_report_obj", "read"))
                {
                    sqlRep = "select * from sy_report_obj where rpt_id = '" + m_PageKey.Replace("'", "''") + "'";
                    dtRep = hdd.GetDataTable(sqlRep, "p_sy_report_obj");
                    dsInputInfo.Tables.Add(dtRep.Copy());
                }
                else
                {
                    disableControls(object_name);
                }
                object_name = "sy_report_att";
                if (hdds.getObjectRightsForUser("sy_report_att", "read"))
                {
                    sqlRep = "select * from sy_report_att where rpt_id = '" + m_PageKey.Replace("'", "''") + "'";
                    dtRep = hdd.GetDataTable(sqlRep, "p_sy_report_att");
                    dsInputInfo.Tables.Add(dtRep.Copy());
                }
                else
                {
                    disableControls(object_name);
                }
            }
            else
            {
                disableControls(object_name);
            }
        }


        /// <summary>
        /// Always returns true; for an edit the loaded rows also replace Session["ReportInput"].
        /// </summary>
        private bool getData()
        {
            dsInputInfo = new DataSet();
            getInputDataSet(ref dsInputInfo);
            if (IsEdit)
            {
                if (Session["ReportInput"] == null)
                {
                    Session.Add("ReportInput", dsInputInfo);
                }
                else
                {
                    Session["ReportInput"] = dsInputInfo;
                }
            }
            return true;
        }

        /// <summary>
        /// Fills the controls from the loaded report and returns false when no report row was
        /// found. An edit shows the stored number and a copy shows the next free one. The type
        /// radio matches rpt_type ignoring case and is left unset for any other value. Stored
        /// fields move to the chosen list in the order the rows were read, since that query has no
        /// ORDER BY, and their captions are saved for setFieldValues.
        /// </summary>
        private bool setData(bool IsEdit)
        {
            if (dsInputInfo.Tables["p_sy_report"].Rows.Count == 0)
            {
                return (false);
            }
            if (IsEdit)
            {
                txt_Report_Id.Text = dsInputInfo.Tables["p_sy_report"].Rows[0]["rpt_id"].ToString();
            }
            else
            {
                txt_Report_Id.Text = getReportId();
            }
            txtReportName.Text = dsInputInfo.Tables["p_sy_report"].Rows[0]["rpt_name"].ToString();
            txtReportDesc.Text = dsInputInfo.Tables["p_sy_report"].Rows[0]["rpt_desc"].ToString();
            owner_id.Value = dsInputInfo.Tables["p_sy_report"].Rows[0]["owner_id"].ToString();
            LoadEditPage LoadEditPageclass = new LoadEditPage();
            txt_owner_id.Text = LoadEditPageclass.GetUserIDFromAfrowid(dsInputInfo.Tables["p_sy_report"].Rows[0]["owner_id"].ToString());
            LoadEditPageclass = null;
            switch (dsInputInfo.Tables["p_sy_report"].Rows[0]["rpt_type"].ToString().ToLower())
            {
                case "tabular": rbTabular.Checked = true; break;
                case "matrix": rbMatrix.Checked = true; break;
                case "master-detail": rbMasterDetail.Checked = true; break;
            }
            if (dsInputInfo.Tables["p_sy_report"].Rows[0]["rpt_base_object"].ToString().ToLower() == "true")
            {
                rbPredefinedObjects.Checked = true;
                rbAllObjects.Checked = false;
                // A stored-query source needs the query list in the combo before the stored
                // object_id can be selected.
                loadSQLinCombo();
            }
            else
                rbAllObjects.Checked = true;
            if (dsInputInfo.Tables.Contains("p_sy_report_obj") && dsInputInfo.Tables["p_sy_report_obj"].Rows.Count > 0)
            {
                // Selects the combo entry whose value is the stored object_id.
                cmbObject.Text = dsInputInfo.Tables["p_sy_report_obj"].Rows[0]["object_id"].ToString();
            }
            if (dsInputInfo.Tables.Contains("p_sy_report_att") && dsInputInfo.Tables["p_sy_report_att"].Rows.Count > 0)
            {
                populateListBox(lstFields);
                foreach (DataRow dr in dsInputInfo.Tables["p_sy_report_att"].Rows)
                {
                    ListItem li = lstFields.Items.FindByValue("[" + dr["object_id"].ToString() + "].[" + dr["attrib_id"].ToString() + "]");
                    if (li != null)
                    {
                        lstFields.Items.Remove(li);
                        lstSelectedFields.Items.Add(li);
                    }
                }
                collectValuesFromDS();
            }
            imgSelectEnableDisable();
            // Later saves read the original creator, creation time and row keys from this set.
            GlobalValues.dsAudit = dsInputInfo;
            return true;
        }

        /// <summary>
        /// Sets the list buttons from the two lists. When nothing is left to add, the add buttons
        /// are disabled; when nothing is chosen, the remove and order buttons are disabled;
        /// otherwise all are on. When both lists are empty, the first case wins.
        /// </summary>
        private void imgSelectEnableDisable()
        {
            if (lstFields.Items.Count == 0)
            {
                imgSelect.Enabled = false;
                imgSelectAll.Enabled = false;
                imgUnselect.Enabled = true;
                imgUnselectAll.Enabled = true;
                imgUp.Enabled = true;
                imgDown.Enabled = true;
            } else if (lstSelectedFields.Items.Count == 0)
            {
                imgSelect.Enabled = true;
                imgSelectAll.Enabled = true;
                imgUnselect.Enabled = false;
                imgUnselectAll.Enabled = false;
                imgUp.Enabled = false;
                imgDown.Enabled = false;
            }
            else
            {
                imgSelect.Enabled = true;
                imgSelectAll.Enabled = true;
                imgUnselect.Enabled = true;
                imgUnselectAll.Enabled = true;
                imgUp.Enabled = true;
                imgDown.Enabled = true;
            }

        }

        /// <summary>
        /// Finds the stored caption for a list value such as [O].[qty], matching object O and
        /// attribute qty of the report whose rpt_id is the hidden key. Missing rows or no match
        /// give an empty string, and errors are logged.
        /// </summary>
        private string getFieldCaption(string LiValue)
        {
            string ret = "";
            try
            {
                if (dsInputInfo != null)
                {
                    if (dsInputInfo.Tables.Contains("p_sy_report_att"))
                    {
                        DataTable dtData = dsInputInfo.Tables["p_sy_report_att"];
                        if (dtData != null)
                        {
                            string fld_id = LiValue.Substring(LiValue.IndexOf("].[") + 3, LiValue.Length - 1 - (LiValue.IndexOf("].[") + 3));
                            string obj_id = LiValue.Substring(1, LiValue.IndexOf("]") - 1);
                            DataRow[] dr = dtData.Select("rpt_id='" + hf_af_row_id.Value+ "' and object_id = '" + obj_id + "' and attrib_id = '" + fld_id + "'");
                            if (dr.Length > 0)
                                ret = dr[0]["caption"].ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(Title + " : Error : " + ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Next report number: the highest rpt_id plus one, or 1 when the table is empty or the
        /// lookup or conversion fails.
        /// </summary>
        private string getReportId()
        {
            string sRetValue = "1";
            try
            {
                string sMaxVal = hdd.GetColumnValue("Select max(rpt_id) from sy_report");
                if (sMaxVal != "")
                    sRetValue = Convert.ToString(Convert.ToInt16(sMaxVal) + 1);
            }
            catch (Exception e)
            {
                LogWriter.WriteLog("getReportId : Error : " + e.Message);
                return "1";
            }
            return sRetValue;
        }
        #endregion
        #region MoveAll
        /// <summary>
        /// Reloading the fields straight into the chosen list, after both lists are cleared, moves
        /// every field at once in source order and drops the previous chosen order. The available
        /// list is then empty, so the add buttons are turned off.
        /// </summary>
        protected void imgSelectAll_Click(object sender, ImageClickEventArgs e)
        {
            populateListBox(lstSelectedFields);
            imgUnselect.Enabled = true;
            imgUnselectAll.Enabled = true;
            imgUp.Enabled = true;
            imgDown.Enabled = true;
            if (lstFields.Items.Count == 0)
            {
                imgSelect.Enabled = false;
                imgSelectAll.Enabled = false;
            }
        }

        /// <summary>
        /// The reverse: all fields go back to the available list and the chosen list ends empty.
        /// </summary>
        protected void imgUnselectAll_Click(object sender, ImageClickEventArgs e)
        {
            populateListBox(lstFields);
            imgSelect.Enabled = true;
            imgSelectAll.Enabled = true;
            if (lstSelectedFields.Items.Count == 0)
            {
                imgUnselect.Enabled = false;
                imgUnselectAll.Enabled = false;
                imgUp.Enabled = false;
                imgDown.Enabled = false;
            }
        }

        /// <summary>
        /// Fills the given list from the chosen source; with neither source button checked, nothing
        /// happens.
        /// </summary>
        private void populateListBox(ListBox Fields)
        {
            if (rbAllObjects.Checked)
            {
                populateFields("", Fields);
            }
            else if (rbPredefinedObjects.Checked)
            {
                populateFieldsFromQuery(Fields);
            }

        }
        #endregion

        /// <summary>
        /// Builds a join condition from the first field whose object differs from the base object,
        /// in the form detail.[field] = master.[af_row_id], and sets sTableName to master,detail.
        /// When no such field exists, the condition is empty and sTableName is left as it was.
        /// </summary>
        private string getWhereCondition(DataTable dtObject, DataTable dtFields, ref string sTableName)
        {
            string sRetValue = "";
            DataRow[] dr = dtFields.Select("object_id <> '" + dtObject.Rows[0]["object_id"].ToString() + "'");
            if (dr.Length > 0)
            {
                string sMaster = getObjectName(dr[0]["object_id"].ToString());
                string sDetail = getObjectName(dtObject.Rows[0]["object_id"].ToString());
                sRetValue = "[" + sDetail + "].[" + dr[0]["attrib_id"].ToString() + "]=[" + sMaster + "].[af_row_id]";
                sTableName = sMaster + "," + sDetail;
            }
            return sRetValue;
        }

        /// <summary>
        /// Builds an owner filter for the given table from the user's custodian_filter. One fixed
        /// user id gets no filter. ar, one fixed user key or an empty setting get owner_id unequal
        /// to a fixed key. mr gets the user's own rows, and any other value or an error gets no
        /// filter.
        /// </summary>
        private string getCustodianFilter(string sTableName)
        {
            string ret = "";
            try
            {
                string Sql = "select custodian_filter from sy_usr where af_row_id='" + Session["user_afrowid"].ToString() + "'";
                string cust = hdd.GetColumnValue(Sql);
                if (Session["userid"].ToString() == "afadmin")
                    ret = "";
                else if (cust.ToLower() == "ar" || Session["user_afrowid"].ToString() == "650a333596bbf348" || cust.Trim() == "")//anonymous user
                {
                    ret = "[" + sTableName + "].owner_id <> 'e51e0327224a2eb9'";
                }
                else if (cust.ToLower() == "mr")
                {
                    ret = "[" + sTableName + "].owner_id='" + Session["user_afrowid"].ToString() + "'";
                }

            }
            catch (Exception ex)
            {
                LogWriter.WriteLog("getCustodianFilter : Error : " + ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// For a stored query, returns its SQL with the placeholders replaced. For an object
        /// source, builds Select [T].[a], [T].[b] from T where 1=1 from the object table T and each
        /// attribute row. With no attribute rows, only " where 1=1" is returned.
        /// </summary>
        private string getSql()
        {
            string Sql = "";

            if (dsInputInfo.Tables["p_sy_report"].Rows[0]["rpt_base_object"].ToString().ToLower() == "true")
            {
                string Sql_id = dsInputInfo.Tables["p_sy_report_obj"].Rows[0]["object_id"].ToString();
                Sql = getPredefinedSQL(Sql_id);
                return Sql;
            }

            string ObjName = getObjectName(dsInputInfo.Tables["p_sy_report_obj"].Rows[0]["object_id"].ToString());
            string strFN = getFieldNames(dsInputInfo.Tables["p_sy_report_att"], ObjName);
            if (strFN != "")
                Sql = "Select " + strFN + " from " + ObjName;

            Sql += " where 1=1";
            return Sql;
        }

        /// <summary>
        /// Returns the object_table of an object through a helper bound to the session connection.
        /// </summary>
        private string getObjectName(string ObjectId)
        {
            HDDatabase hdd = new HDDatabase(Session["dbcon"].ToString());
            string ObjName = hdd.GetColumnValue("Select object_table from sy_obj where object_id = '" + ObjectId + "'");
            return ObjName;
        }

        /// <summary>
        /// Returns the stored query for a report_base_id with its placeholders turned into
        /// parameters. On a first load, a query with placeholders returns empty and shows
        /// btn_Generate with export hidden, since no values have been posted yet.
        /// </summary>
        private string getPredefinedSQL(string SQL_id)
        {
            HDDatabase hdd = new HDDatabase(Session["dbcon"].ToString());
            string Sql = hdd.GetColumnValue("Select report_base_sql from sy_report_sql where report_base_id=" + SQL_id);
            Hashtable htParam = new Hashtable();
            htParam = getParameters("$", ref htParam);
            htParam = getParameters("#", ref htParam);
            if (Sql.Contains("$") || Sql.Contains("#"))
            {
                if (IsPostBack == false)
                {
                    btn_Generate.Visible = true;
                    lbFF.Visible = false;
                    ddlFileFormat.Visible = false;
                    lnkExport.Visible = false;
                    Sql = "";
                    htParam = null;
                    return "";
                }
            }
            Sql = ReplaceParameters(Sql);
            return Sql;
        }

        private string ReplaceParameters(string SQL)
        {
            Hashtable htParam = new Hashtable();
            htParam = getParameters("$", ref htParam);
            htParam = getParameters("#", ref htParam);
            lstSqlParams.Clear();
            foreach (string sParameter in htParam.Keys)
            {
                string sValue;
                // A placeholder closed by # is read as a date in the user's culture; others take
                // the posted text as it is, and a missing form value becomes empty.
                if (sParameter.StartsWith("#") && sParameter.EndsWith("#"))
                {
                    sValue = GetLocalizedDateTime(sParameter) ?? "";
                }
                else
                {
                    sValue = Request.Form["ctl00$ContentPlaceHolder3$wz_Report$txt_" + sParameter] ?? "";
                }
                // The value goes as a parameter; a placeholder inside a longer string literal stays in it, its quotes doubled.
                string sName = "@p" + lstSqlParams.Count;
                lstSqlParams.Add(new SqlParameter(sName, sValue));
                // A placeholder standing alone between quotes, as in '$x$', becomes the bare
                // parameter name, with the quotes removed.
                string sQuoted = SQL.Replace("'" + sParameter + "'", sName);
                // Each remaining match is judged by the quotes before it. Split gives one more
                // piece than there are quotes, so an even piece count means an odd quote count and
                // the match lies inside a literal. With the value O'Neil, b like '%$x$%' has one
                // quote before the match, so it becomes '%O''Neil%'; a match outside quotes
                // becomes the parameter name.
                SQL = System.Text.RegularExpressions.Regex.Replace(sQuoted, System.Text.RegularExpressions.Regex.Escape(sParameter), m => sQuoted.Substring(0, m.Index).Split('\'').Length % 2 == 0 ? sValue.Replace("'", "''") : sName);
            }
            return SQL;
        }

        /// <summary>
        /// Parses the posted value in the user's culture and returns it formatted in the server's
        /// culture. If parsing fails, the raw posted text is returned. A missing value makes Parse
        /// throw, so null is returned, which ReplaceParameters turns into empty.
        /// </summary>
        private string GetLocalizedDateTime(string sParam)
        {
            string sRetValue = "";
            try
            {
                sRetValue = Request.Form["ctl00$ContentPlaceHolder3$wz_Report$txt_" + sParam];
                Localization L = new Localization();
                sRetValue = DateTime.Parse(sRetValue, L.getUserCulture()).ToString();
                L = null;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog("ReplaceDateTime : Error : " + ex.Message);
            }
            return sRetValue;
        }

        /// <summary>
        /// Whole-hour part of an offset, with its sign: +5.30 gives +5, -3.5 gives -3 and an empty
        /// offset gives +0.
        /// </summary>
        private string getUTCHours(string sUTC_Offset)
        {
            string sRetValue = "+0";
            try
            {
                if (sUTC_Offset != "")
                {
                    if (sUTC_Offset.IndexOf(".") != -1)
                    {
                        sRetValue = sUTC_Offset.Substring(0, sUTC_Offset.IndexOf('.'));
                    }
                    else
                    {
                        sRetValue = sUTC_Offset.Trim();
                    }
                    sRetValue = sRetValue.Replace("+", "").Replace("-", "");
                    if (sUTC_Offset.StartsWith("-"))
                    {
                        sRetValue = "-" + sRetValue;
                    }
                    else
                    {
                        sRetValue = "+" + sRetValue;
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog("getUTCHours : Error : " + ex.Message);
                return "+0";
            }
            return sRetValue;
        }

        /// <summary>
        /// Part after the dot, with the offset's sign: +5.30 gives +30 and -3.5 gives -5. Without a
        /// dot IndexOf is -1, so the whole offset is taken and +5 gives +5; an empty offset gives
        /// +0.
        /// </summary>
        private string getUTCMinutes(string sUTC_Offset)
        {
            string sRetValue = "+0";
            try
            {
                if (sUTC_Offset != "")
                {
                    sRetValue = sUTC_Offset.Substring(sUTC_Offset.IndexOf('.') + 1, sUTC_Offset.Length - sUTC_Offset.IndexOf('.') - 1);
                    sRetValue = sRetValue.Replace("+", "").Replace("-", "");
                    if (sUTC_Offset.StartsWith("-"))
                    {
                        sRetValue = "-" + sRetValue;
                    }
                    else
                    {
                        sRetValue = "+" + sRetValue;
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog("getUTCMinutes : Error : " + ex.Message);
                return "+0";
            }
            return sRetValue;
        }

        /// <summary>
        /// Wraps a column in dateadd calls, with minutes inside and hours outside. Hours +5 and
        /// minutes +30 on [T].[d] give dateadd(hh, +5,dateadd(mi, +30, [T].[d])). Empty parts are
        /// skipped, and both empty give an empty string.
        /// </summary>
        private string getDTSQL(string ObjectName, string FieldName, string sHours, string sMinutes)
        {
            string sRetValue = "";
            try
            {
                if (sMinutes != "")
                {
                    sRetValue = "dateadd(mi, " + sMinutes + ", [" + ObjectName + "].[" + FieldName + "])";
                }
                if (sHours != "")
                {
                    if (sRetValue == "")
                    {
                        sRetValue = "dateadd(hh, " + sHours + ", [" + ObjectName + "].[" + FieldName + "])";
                    }
                    else
                    {
                        sRetValue = "dateadd(hh, " + sHours + "," + sRetValue + ")";
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog("getDTSQL : Error : " + ex.Message);
                return FieldName;
            }
            return sRetValue;
        }

        /// <summary>
        /// Builds a select-list item that swaps a user key column for its user_id, keeping the
        /// column name and ending in a comma. For owner_id of T it gives (SELECT user_id AS
        /// owner_id from sy_usr as usr where (usr.af_row_id=T.owner_id)) as owner_id ,.
        /// </summary>
        private string getUserIdSQL(string FieldName, string ObjectName)
        {
            string sRetValue = "";
            try
            {
                sRetValue = "(SELECT user_id AS " + FieldName + " from sy_usr as usr where (usr.af_row_id=" + ObjectName + "." + FieldName + ")) as "
                    + FieldName + " ,";
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog("getUserIdSQL : Error : " + ex.Message);
                sRetValue = FieldName;
            }
            return sRetValue;
        }

        /// <summary>
        /// Joins the attribute ids into a bracketed select list: rows a and b of T give [T].[a],
        /// [T].[b], and no rows give an empty string.
        /// </summary>
        private string getFieldNames(DataTable dtAttribute, string sObjectName)
        {
            string strRet = "";
            foreach (DataRow dr in dtAttribute.Rows)
            {
                string sAttribId = dr["attrib_id"].ToString();
                strRet = strRet + " [" + sObjectName + "].[" + sAttribId + "],";
            }
            strRet = strRet.Trim();
            if (strRet.EndsWith(","))
                strRet = strRet.Trim(',');
            return strRet;
        }

        /// <summary>
        /// Reads a column of the first report row; a missing report table gives an empty string.
        /// </summary>
        private string getReportProperties(string FieldName)
        {
            string strRet = "";
            if (dsInputInfo.Tables["p_sy_report"] != null)
            {
                strRet = dsInputInfo.Tables["p_sy_report"].Rows[0][FieldName].ToString();
            }
            return strRet;
        }

        /// <summary>
        /// Stores the built rows in Session["ReportInput"] and opens Report.aspx in a named window,
        /// focusing it, or the current window when window.open returns null. The script is
        /// registered even when building the rows fails.
        /// </summary>
        private void openReport()
        {
            if (fillInputData(ref dsInputInfo))
            {
                if (Session["ReportInput"] == null)
                {
                    Session.Add("ReportInput", dsInputInfo);
                }
                else
                {
                    Session["ReportInput"] = dsInputInfo;
                }
            }
            string varParam = "<script language='javascript'>(window.open('Report.aspx','ReportWindow','menubar=no,resizable=yes,scrollbars=yes,')||window).focus();</script>";
            ClientScript.RegisterClientScriptBlock(imgNewWindow.GetType(), "ReportWindow", varParam);
        }

        /// <summary>
        /// On step 1 the button applies the same checks as entering step 2; on steps 2 and 3 the
        /// report opens straight away.
        /// </summary>
        protected void imgNewWindow_Click(object sender, ImageClickEventArgs e)
        {
            switch (wz_Report.ActiveStepIndex)
            {
                case 0:
                    break;
                case 1:
                    if (cmbObject.Text == "--Select an Object--")
                    {
                        lblFieldsMsg.Text = "Please select an object";
                        wz_Report.ActiveStepIndex = 1;
                    }
                    else if (lstSelectedFields.Items.Count == 0)
                    {
                        if (rbPredefinedObjects.Checked)
                        {
                            DataRow dr = hdd.GetTableRow("select * from sy_report_sql where report_base_id=" + cmbObject.SelectedItem.Value);
                            if (dr != null)
                            {
                                if (!(dr["report_base_sql"].ToString().Contains("$") || dr["report_base_sql"].ToString().Contains("#")))
                                {
                                    lblFieldsMsg.Text = "Please select atleast one field to be displayed in the report";
                                    wz_Report.ActiveStepIndex = 1;
                                }
                                else
                                {
                                    openReport();
                                }
                            }
                        }
                        else
                        {
                            lblFieldsMsg.Text = "Please select atleast one field to be displayed in the report";
                            wz_Report.ActiveStepIndex = 1;
                        }
                    }
                    else
                    {
                        openReport();
                    }
                    break;
                case 2:
                    openReport();
                    break;
                case 3:
                    openReport();
                    break;
            }
        }

        /// <summary>
        /// Saves from the current step once the owner is valid. On step 1 the source and field
        /// checks of the step change apply, and a stored query without placeholders and no chosen
        /// fields does nothing. Steps 0 and 3 do nothing, and errors are logged.
        /// </summary>
        protected void btnFinish_Click(object sender, EventArgs e)
        {
            try
            {
                if (!validateOwnerid())
                {
                    return;
                }
                switch (wz_Report.ActiveStepIndex)
                {
                    case 0:
                        break;
                    case 1:
                        if (cmbObject.Text == "--Select an Object--")
                        {
                            lblFieldsMsg.Text = "Please select an object";
                            wz_Report.ActiveStepIndex = 1;
                        }
                        else if (lstSelectedFields.Items.Count == 0)
                        {
                            if (rbPredefinedObjects.Checked)
                            {
                                DataRow dr = hdd.GetTableRow("select * from sy_report_sql where report_base_id=" + cmbObject.SelectedItem.Value);
                                if (dr != null)
                                {
                                    if (dr["report_base_sql"].ToString().Contains("$") || dr["report_base_sql"].ToString().Contains("#"))
                                    {
                                        SaveDataforFinish();
                                    }
                                }
                            }
                            else
                            {
                                lblFieldsMsg.Text = "Please select atleast one field to be displayed in the report";
                                wz_Report.ActiveStepIndex = 1;
                            }
                        }
                        else
                        {
                            SaveDataforFinish();
                        }
                        break;
                    case 2:
                        SaveDataforFinish();
                        break;
                }

            }
            catch (Exception ex)
            {
                LogWriter.WriteLog("btnFinish_Click : Error : " + ex.Message);
            }
        }

        /// <summary>
        /// Same as imgSelectAll_Click: every field of the source is moved to the chosen list.
        /// </summary>
        private void FillSelectedFields()
        {
            populateListBox(lstSelectedFields);
            imgUnselect.Enabled = true;
            imgUnselectAll.Enabled = true;
            imgUp.Enabled = true;
            imgDown.Enabled = true;
            if (lstFields.Items.Count == 0)
            {
                imgSelect.Enabled = false;
                imgSelectAll.Enabled = false;
            }
        }

        /// <summary>
        /// Same save as the wizard Finish event, but the redirect passes false, so the request is
        /// not ended and the rest of the page still runs.
        /// </summary>
        private void SaveDataforFinish()
        {
            if (fillInputData(ref dsInputInfo))
            {
                if (IsEdit)
                {
                    updateData(ref dsInputInfo);

                }
                else
                {
                    string sActionType = "INSERT";
                    Master M = new Master();
                    bool blnFlag = M.ProcessOperation(dsPageInfo, dsInputInfo, sActionType);
                    if (blnFlag == false)
                        lblMessage.Text = M.ErrorMessage;
                }
            }
            if (Session["ReportInput"] != null)
            {
                Session.Remove("ReportInput");
            }
            Response.Redirect(Session["RedirectLocation"].ToString(), false);
        }

        /// <summary>
        /// The export link is enabled once an entry other than the first is chosen.
        /// </summary>
        protected void ddlFileFormat_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (ddlFileFormat.SelectedIndex == 0)
            {
                lnkExport.Enabled = false;
            }
            else
            {
                lnkExport.Enabled = true;
            }
        }
        /// <summary>
        /// Prints the page images from Export, and does nothing when there are none. Otherwise the
        /// dialog's settings are copied onto a new PrinterSettings, an invalid printer only writes
        /// a debug message, and PrintPage draws one image per page.
        /// </summary>
        private void Print()
        {
            try
            {
                if (m_streams == null || m_streams.Count == 0)
                    return;

                PrintDocument pd = new PrintDocument();
                PrinterSettings temp = new PrinterSettings();
                if (printDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    temp.PrinterName = this.printDialog1.PrinterSettings.PrinterName;
                    temp.Copies = printDialog1.PrinterSettings.Copies;
                    temp.DefaultPageSettings.Color = printDialog1.PrinterSettings.DefaultPageSettings.Color;
                    temp.DefaultPageSettings.Landscape = printDialog1.PrinterSettings.DefaultPageSettings.Landscape;
                    temp.DefaultPageSettings.Margins = printDialog1.PrinterSettings.DefaultPageSettings.Margins;
                    temp.DefaultPageSettings.PaperSize = printDialog1.PrinterSettings.DefaultPageSettings.PaperSize;
                    temp.DefaultPageSettings.PaperSource = printDialog1.PrinterSettings.DefaultPageSettings.PaperSource;
                    temp.DefaultPageSettings.PrinterResolution = printDialog1.PrinterSettings.DefaultPageSettings.PrinterResolution;
                    temp.DefaultPageSettings.PrinterSettings = printDialog1.PrinterSettings.DefaultPageSettings.PrinterSettings;
                    temp.Duplex = printDialog1.PrinterSettings.Duplex;
                    temp.FromPage = printDialog1.PrinterSettings.FromPage;
                    temp.MaximumPage = printDialog1.PrinterSettings.MaximumPage;
                    temp.MinimumPage = printDialog1.PrinterSettings.MinimumPage;
                    temp.PrintFileName = printDialog1.PrinterSettings.PrintFileName;
                    temp.PrintRange = printDialog1.PrinterSettings.PrintRange;
                    temp.PrintToFile = printDialog1.PrinterSettings.PrintToFile;
                    temp.ToPage = printDialog1.PrinterSettings.ToPage;
                    pd.PrinterSettings = temp;
                    if (!pd.PrinterSettings.IsValid)
                    {
                        String msg = String.Format("Can't find printer \"{0}\".", printDialog1.PrinterSettings.PrinterName);
                        System.Diagnostics.Debug.WriteLine(msg);
                        return;
                    }
                    pd.PrintPage += new PrintPageEventHandler(PrintPage);
                    pd.Print();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog("Print : Error : " + ex.Message);
            }
        }

        // Routine to provide to the report renderer, in order to print an image.
        private Stream CreateStream(string name, string fileNameExtension, Encoding encoding, string mimeType, bool willSeek)
        {
            // Creates name.extension in the working directory and keeps the stream in m_streams;
            // on failure the error is logged and null is returned to the renderer.
            Stream stream = null;
            try
            {
                stream = new FileStream(name + "." + fileNameExtension, FileMode.Create);
                m_streams.Add(stream);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog("CreateStream : Error : " + ex.Message);
            }
            return stream;
        }
        // Routine to provide to the report renderer, in order to save an image for each page of the report.
        private void Export(LocalReport report, string PageWidth, float PageHeight, float MarginTop, float MarginLeft, float MarginRight, float MarginBottom)
        {
            // Renders the report as EMF images with sizes in inches, so width 8.5 and height 8.27
            // give <PageWidth>8.5in</PageWidth><PageHeight>8.27in</PageHeight>. Render obtains its
            // output streams through CreateStream, and every stream is rewound so PrintPage reads
            // it from the start. A new m_streams list replaces any earlier one.
            try
            {
                StringBuilder deviceInfo = new StringBuilder();

                deviceInfo.Append("<DeviceInfo>");
                deviceInfo.Append("<OutputFormat>EMF</OutputFormat>");
                deviceInfo.Append(string.Format("<PageWidth>{0}in</PageWidth>", PageWidth));    // If you set PageWidth, You must set the PageHeight.
                deviceInfo.Append(string.Format("<PageHeight>{0}in</PageHeight>", PageHeight));
                deviceInfo.Append(string.Format("<MarginTop>{0}in</MarginTop>", MarginTop));
                deviceInfo.Append(string.Format("<MarginLeft>{0}in</MarginLeft>", MarginLeft));
                deviceInfo.Append(string.Format("<MarginRight>{0}in</MarginRight>", MarginRight));
                deviceInfo.Append(string.Format("<MarginBottom>{0}in</MarginBottom>", MarginBottom));
                deviceInfo.Append(string.Format("</DeviceInfo>"));

                string dInfo = deviceInfo.ToString();

                m_streams = new List<Stream>();

                Warning[] warnings;
                report.Render("Image", dInfo, CreateStream, out warnings);

                foreach (Stream stream in m_streams)
                {
                    stream.Position = 0;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog("Export : Error : " + ex.Message);
            }
        }
        // Handler for PrintPageEvents
        private void PrintPage(object sender, PrintPageEventArgs ev)
        {
            // Draws the current page image over the page bounds and asks for another page while
            // images remain. With three images, the third call moves the index to 3 and printing
            // ends.
            try
            {
                Metafile pageImage = new Metafile(m_streams[m_currentPageIndex]);
                ev.Graphics.DrawImage(pageImage, ev.PageBounds);

                m_currentPageIndex++;
                ev.HasMorePages = (m_currentPageIndex < m_streams.Count);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog("PrintPage : Error : " + ex.Message);
            }
        }

        /// <summary>
        /// Runs after view state is saved. It exports the viewer as Excel or PDF at the width in
        /// Session["ReportWidth"], then resets the format list and the flag. Any other format value
        /// exports nothing but still resets.
        /// </summary>
        protected void Page_SaveStateComplete(object sender, EventArgs e)
        {
            try
            {
                if (bExport)
                {
                    if (ddlFileFormat.SelectedIndex != 0)
                    {
                        ReportPrintHelper RPH = new ReportPrintHelper();
                        switch (ddlFileFormat.SelectedValue)
                        {
                            case "Excel":
                                RPH.ExportReport(ref rptViewer, EXPORT_TYPE.EXPORT_EXCEL, this.Context, true, HttpContext.Current.Session["ReportWidth"].ToString());
                                break;
                            case "PDF":
                                RPH.ExportReport(ref rptViewer, EXPORT_TYPE.EXPORT_PDF, this.Context, true, HttpContext.Current.Session["ReportWidth"].ToString());
                                break;
                        }
                        RPH = null;
                        ddlFileFormat.SelectedValue = "";
                        bExport = false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog("Page_SaveStateComplete : Error : " + ex.Message);
            }
        }

        /// <summary>
        /// Only sets the flag; the export happens in Page_SaveStateComplete, which runs after the
        /// click events.
        /// </summary>
        protected void btnExport_Click(object sender, EventArgs e)
        {
            this.bExport = true;
        }

        /// <summary>
        /// Renders the viewer to page images at the session width, 8.27 in high with 0.3 in
        /// margins, prints them from the first page, then closes every stream.
        /// </summary>
        protected void lnkPrint_Click(object sender, EventArgs e)
        {
            try
            {
                LocalReport lReport = rptViewer.LocalReport;
                Export(lReport, HttpContext.Current.Session["ReportWidth"].ToString(), 8.27f, 0.3f, 0.3f, 0.3f, 0.3f);
                m_currentPageIndex = 0;
                Print();
                foreach (Stream stream in m_streams)
                {
                    stream.Close();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog("lnkPrint_Click : Error : " + ex.Message);
            }
        }

        #region GenerateReport

        /// <summary>
        /// Adds each placeholder delimited by sChar in the chosen stored query to hsParam and
        /// returns the same table. A pair such as $x$ is taken with both delimiters, and the search
        /// continues after the closing one, so text between two placeholders is never read as a
        /// name. Duplicates are kept once, and errors are logged and keep what was found so far.
        /// </summary>
        private Hashtable getParameters(string sChar, ref Hashtable hsParam)
        {
            try
            {
                DataRow dr = hdd.GetTableRow("select * from sy_report_sql where report_base_id=" + cmbObject.SelectedItem.Value);
                if (dr != null)
                {
                    string Sql = dr["report_base_sql"].ToString();
                    int iStart = 0;
                    while (iStart < Sql.Length && iStart != -1)
                    {
                        string sParamName = "";
                        iStart = Sql.IndexOf(sChar, iStart);
                        if (iStart != -1)
                        {
                            int iEnd = Sql.IndexOf(sChar, iStart + 1);
                            if (iEnd == -1)
                            {
                                // Unclosed delimiter: the length is the rest of the text, and
                                // trailing quotes are trimmed below.
                                iEnd = Sql.Length - iStart;
                            }
                            else
                            {
                                // Closed pair: the length covers both delimiters, so $x$ at 10
                                // with the next $ at 12 gives 3.
                                iEnd = iEnd - iStart + 1;
                            }
                            sParamName = Sql.Substring(iStart, iEnd);
                            sParamName = sParamName.TrimEnd('\'');
                            if (!hsParam.Contains(sParamName))
                            {
                                hsParam.Add(sParamName, "");
                            }
                            iStart = iStart + iEnd;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog("getParameters : Error : " + ex.Message);
            }
            return hsParam;
        }

        /// <summary>
        /// Adds a table to the td_param cell with a header and one row per placeholder: the name
        /// without $ and #, and a textbox whose id is txt_ plus the full placeholder, such as
        /// txt_$x$. ReplaceParameters and SetParameter read those boxes from Request.Form under
        /// ctl00$ContentPlaceHolder3$wz_Report$txt_ plus the placeholder, so the table must stay in
        /// that naming path. Row order follows the Hashtable keys.
        /// </summary>
        private void DrawParameterTable(ref Hashtable hsParam)
        {
            try
            {
                if (hsParam.Count > 0)
                {
                    DynamicDisplayI DSPLY = new DynamicDisplayI();
                    HtmlTableCell tdParam = (HtmlTableCell)DSPLY.FindControl(this.Controls, "td_param");
                    DSPLY = null;
                    if (tdParam != null)
                    {
                        HtmlTable htTable = new HtmlTable();
                        htTable.CellSpacing = 1;
                        htTable.CellPadding = 2;
                        htTable.Attributes.Add("runat", "server");
                        HtmlTableRow tr = new HtmlTableRow();
                        HtmlTableCell td = new HtmlTableCell();
                        tr.Attributes.Add("class", "Grid_Header");
                        td = new HtmlTableCell();
                        td.InnerText = "Parameter   ";
                        tr.Cells.Add(td);
                        td = new HtmlTableCell();
                        td.InnerText = "Value";
                        tr.Cells.Add(td);
                        htTable.Rows.Add(tr);
                        foreach (string sParameter in hsParam.Keys)
                        {
                            tr = new HtmlTableRow();
                            td = new HtmlTableCell();
                            tr.Attributes.Add("class", "controlFont");
                            td.InnerText = sParameter.Replace("$", "").Replace("#", "") + "   ";
                            tr.Cells.Add(td);
                            td = new HtmlTableCell();
                            TextBox txtParam = new TextBox();
                            txtParam.ID = "txt_" + sParameter;
                            td.Controls.Add(txtParam);
                            tr.Cells.Add(td);
                            htTable.Rows.Add(tr);
                        }
                        tdParam.Controls.Add(htTable);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog("DrawParameterTable : Error : " + ex.Message);
            }
        }

        /// <summary>
        /// Copies each posted placeholder value from Request.Form into the rebuilt textbox, so the
        /// entered values show again after a postback.
        /// </summary>
        private void SetParameter(ref Hashtable hsParam)
        {
            try
            {
                DynamicDisplayI DSPLY = new DynamicDisplayI();
                foreach (string sParameter in hsParam.Keys)
                {
                    TextBox txtBox = (TextBox)DSPLY.FindControl(this.Controls, "txt_" + sParameter);
                    if (txtBox != null)
                    {
                        txtBox.Text = Request.Form["ctl00$ContentPlaceHolder3$wz_Report$txt_" + sParameter];
                    }
                }
                DSPLY = null;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog("SetParameter : Error : " + ex.Message);
            }
        }

        /// <summary>
        /// Builds the report from the entered parameter values.
        /// </summary>
        protected void btn_Generate_Click(object sender, EventArgs e)
        {
            GenerateReport();
        }

        /// <summary>
        /// Builds the preview like leaving step 2, but also points SqlDataSource1 at the built
        /// query. For a stored query, the viewer is shown and loaded with the generated definition
        /// only when rows came back; for an object source, the rows are attached without loading a
        /// definition. Failures hide export, disable the new-window button, log the message and go
        /// to Error.aspx.
        /// </summary>
        private void GenerateReport()
        {
            string ReportName = null;
            try
            {
                ImageButton imgNewWindow = (ImageButton)wz_Report.FindControl("HeaderContainer$imgNewWindow1");
                imgNewWindow.Visible = true;
                if (fillInputData(ref dsInputInfo))
                {
                    imgNewWindow.Enabled = true;
                    if (Session["ReportInput"] == null)
                    {
                        Session.Add("ReportInput", dsInputInfo);
                    }
                    else
                    {
                        Session["ReportInput"] = dsInputInfo;
                    }
                    String constr = Session["dbcon"].ToString();
                    String strsql = getSql();

                    ReportName = getReportProperties("rpt_name");
                    if (ReportName == "")
                        ReportName = getReportProperties("rpt_id");

                    SqlDataSource1.ConnectionString = constr;
                    SqlDataSource1.SelectCommand = strsql;

                    MyRDLC myRDLC = new MyRDLC();
                    MemoryStream memStr = null;
                    float pageheight = 8.0f;
                    if (dsInputInfo.Tables["p_sy_report"].Rows[0]["rpt_base_object"].ToString().ToLower() == "true")
                    {
                        getDataFromSQLandFormat objData = new getDataFromSQLandFormat(strsql, lstSqlParams);
                        DataTable dtData = objData.getData(ref dsInputInfo);
                        objData = null;
                        if (dtData != null)
                        {
                            myRDLC.GenerateReportFromDataset(dsInputInfo, ref memStr, ref pageheight);
                            rptViewer.LocalReport.DataSources.Clear();
                            rptViewer.LocalReport.DataSources.Add(new ReportDataSource("DataSet1", dtData));
                            rptViewer.Visible = true;
                            rptViewer.LocalReport.DisplayName = ReportName;
                            rptViewer.LocalReport.LoadReportDefinition(memStr);
                            rptViewer.LocalReport.EnableExternalImages = true;
                            rptViewer.LocalReport.Refresh();
                            memStr.Dispose();
                        }
                    }
                    else
                    {
                        getDataFromSQLandFormat objData = new getDataFromSQLandFormat(strsql, lstSqlParams);
                        DataTable dtData = objData.getData(ref dsInputInfo);
                        objData = null;
                        dsInputInfo.Tables.Add(dtData.Copy());
                        myRDLC.GenerateReportFromDataset(dsInputInfo, ref memStr, ref pageheight);
                        rptViewer.LocalReport.DataSources.Clear();
                        rptViewer.LocalReport.DataSources.Add(new ReportDataSource("DataSet1", dtData));
                        dtData.Dispose();
                        dtData = null;
                    }
                }
                bool fExport = getExportValue();
                if (fExport)
                {
                    lbFF.Visible = true;
                    ddlFileFormat.Visible = true;
                    lnkExport.Visible = true;
                }
                else
                {
                    lbFF.Visible = false;
                    ddlFileFormat.Visible = false;
                    lnkExport.Visible = false;
                }
            }
            catch (Exception ex)
            {
                lbFF.Visible = false;
                ddlFileFormat.Visible = false;
                lnkExport.Visible = false;
                ImageButton imgNewWindow = (ImageButton)wz_Report.FindControl("HeaderContainer$imgNewWindow1");
                imgNewWindow.Enabled = false;

                LogWriter.WriteLog("Error : " + ex.Message);
                Response.Redirect("Error.aspx");
            }
        }

        /// <summary>
        /// Reads one fixed sy_acr_mem row and returns true only when its mem_value1 is true,
        /// ignoring case; a missing row or an error gives false.
        /// </summary>
        private bool getExportValue()
        {
            bool ret = false;
            HDDatabase hdd = new HDDatabase();
            try
            {
                DataTable dtExport = hdd.GetDataTable("select * from sy_acr_mem where af_row_id='76cf74c043053300'");
                if (dtExport != null)
                {
                    if (dtExport.Rows.Count > 0)
                    {
                        if (dtExport.Rows[0]["mem_value1"].ToString().ToLower() == "true")
                            ret = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog("Error in getExportValue: " + ex.Message);
            }
            finally
            {
                hdd = null;
            }
            return ret;
        }


        /// <summary>
        /// Prefixes the step header label with the page set's icon text; the label is found by its
        /// full unique id, and errors are logged.
        /// </summary>
        private void getpageicons()
        {
            PageIcons pgicon = new PageIcons();
            HDDatabase db = new HDDatabase();

            try
            {
                Label lblpage_desc = (Label)Master.FindControl("ctl00$" + "ContentPlaceHolder3" + "$" + "wz_Report" + "$" + "HeaderContainer" + "$" + "Label3");
                lblpage_desc.Text = "&nbsp;" + pgicon.geticontextfrompageset(Request.QueryString["pgs_id"].ToString(), 2) + "&nbsp;" + lblpage_desc.Text;

            }
            catch (Exception ex)
            {
                LogWriter.WriteLog("Error :" + "getpageicons()" + " " + ex.Message);
            }

            finally
            {
                pgicon = null;
            }
        }

        /// <summary>
        /// Sets the owner controls to the current user when there is no PK or when CPY is present.
        /// setData, which runs later in Page_Load, fills them from the stored row whenever a report
        /// is loaded.
        /// </summary>
        private void loadOwneridDropDown()
        {
            HDDatabase hdd = new HDDatabase();
            BindControl bc = new BindControl();
            

            try
            {
               
                if (Request.QueryString["PK"] == null)
                {
                    owner_id.Value = Session["user_afrowid"].ToString();
                    txt_owner_id.Text = Session["userid"].ToString();
                }
               
                if (Request.QueryString["PK"] != null && Request.QueryString["CPY"] != null)
                {
                    owner_id.Value = Session["user_afrowid"].ToString();
                    txt_owner_id.Text = Session["userid"].ToString();
                }
             }

            catch (Exception ex)
            {
                LogWriter.WriteLog("Error : loadOwneridDropDown :" + ex.Message);
            }
        }

        /// <summary>
        /// Resolves the typed owner through the bind SQL for id 92, where a match on fld puts its
        /// val into owner_id. An empty owner, or a result with no rows, is accepted with owner_id
        /// cleared. No match, or a result with no dataset or no table, fails and sets the same
        /// message on three labels.
        /// </summary>
        private bool validateOwnerid()
        {
            bool isValid = false;
            HDDatabase hdd = new HDDatabase();
            BindControl bc = new BindControl();
            DataSet ds = new DataSet();
            string sql = bc.GetBindSql("92");

            ds = hdd.GetDataset(sql);
            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        DataRow[] drs = ds.Tables[0].Select("fld = '" + txt_owner_id.Text.Trim().Replace("'", "''") + "'");

                        if (txt_owner_id.Text.Trim() != "")
                        {
                            if (drs.Length > 0)
                            {
                                owner_id.Value = drs[0]["val"].ToString();
                                isValid = true;
                            }
                        }
                        else 
                        {
                            isValid = true;
                            owner_id.Value = "";
                        }
                    }
                    else
                    {
                        isValid = true;
                        owner_id.Value = "";
                    }
                }
            }

            if (!isValid)
            {
                lblMessage.Text = "&nbsp;<img src='Images/Error.gif' border='0'>&nbsp;Invalid data for Owner :" + txt_owner_id.Text;
                lblmessage2.Text = "&nbsp;<img src='Images/Error.gif' border='0'>&nbsp;Invalid data for Owner :" + txt_owner_id.Text;
                lblFieldsMsg.Text = "&nbsp;<img src='Images/Error.gif' border='0'>&nbsp;Invalid data for Owner :" + txt_owner_id.Text;
            }
            return isValid;
}

        /// <summary>
        /// Returns the af_row_id of the user with the given user_id; errors are swallowed and give
        /// an empty string.
        /// </summary>
        private string getUseraf_row_idfromUser(string userid)
        {
            string af_row_id = "";
            try
            {
                string sql = "select af_row_id from sy_usr where user_id = '" + userid.Replace("'", "''") + "'";
                af_row_id = hdd.GetColumnValue(sql);
            }
            catch
            {
            }
            return af_row_id;
        }

        /// <summary>
        /// Adds the admin and custodian filters as a where clause. A custodian part starting with
        /// or is grouped with the admin part in parentheses, and any other part is joined with and.
        /// For Select * from sy_obj order by object_name asc and filter S, the result is Select *
        /// from sy_obj where S order by object_name asc; without order by, the clause is appended.
        /// A where keyword is always inserted, so the query must not have one of its own, and
        /// errors return the text as it stood.
        /// </summary>
        private string applysecurity(string sql)
        {
            try
            {
                SecurityFilter S = new SecurityFilter();
                string sSecure = S.QueryForAFAdmin();
                string scusfilt = S.QueryForCustodianFilter();
                if (scusfilt.Trim() != "")
                {
                    if (!scusfilt.StartsWith("or"))
                    {
                        sSecure = sSecure + " and " + scusfilt;
                    }
                    else
                    {
                        sSecure = "(" + sSecure + " " + scusfilt + ") ";
                    }
                }

                if (sql.Contains("order by"))
                {
                    if (sSecure.Trim() != "")
                        sql = sql.Replace("order by", "where " + sSecure + " order by");
                }
                else
                {
                    if (sSecure.Trim() != "")
                        sql = sql + " where " + sSecure;
                }

            }
            catch
            {

            }
            return sql;
        }

        /// <summary>
        /// Disables the owner textbox and hides the lookup button when the page set lacks the
        /// change_owner right; errors leave both as they are.
        /// </summary>
        private void CheckForChangeOwner()
        {
            try
            {
                security s1 = new security();
                bool result = false;
                result = s1.getRightsForMRUObjects(System.Web.HttpContext.Current.Request.QueryString["pgs_id"].ToString(), "change_owner");
                if (!result)
                {
                    txt_owner_id.Enabled = false;
                    imgsearch.Visible = false;
                }
                s1 = null;
            }
            catch
            {

            }
        }

        /// <summary>
        /// For action=1, redirects to the wizard for the report in ID. With VMode it adds vmode=1,
        /// which isViewMode matches because query-string keys ignore case, and without a PK it
        /// opens a new report. The empty catch does not stop a redirect, since the
        /// ThreadAbortException from Response.Redirect is raised again after the catch.
        /// </summary>
        private void IsActionMode()
        {
            try
            {
                if (Request.QueryString["action"] != null)
                {
                    if (Request.QueryString["action"].ToString() == "1") // that is Report
                    {
                        NameValueCollection qscoll = System.Web.HttpUtility.ParseQueryString(Request.UrlReferrer.Query);

                        string p1 = qscoll["pgs_id"];
                        string p2 = qscoll["mn"] == null ? "" : qscoll.Get("mn");
                        string p3 = Request.QueryString["ID"].ToString();
                        string p4 = qscoll["test"] == null ? "" : qscoll.Get("test");

                        if (Request.QueryString["VMode"] != null)
                        {
                            String goURL = "ReportWizard.aspx?pgs_id=ps_report&mn=45&PK=" + p3 + "&vmode=1";
                            Response.Redirect(goURL);
                        }
                        else if (Request.QueryString["PK"] == null)
                        {
                            Response.Redirect("ReportWizard.aspx?mn=45&pgs_id=ps_report");
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Appends, as extra object rows, the members of a fixed sy_acr_mem group whose mem_value1
        /// is true and whose mem_id is not already an object_id, in mem_name order. Ids A and B
        /// give the list 'A','B', and an empty table gives '' so the NOT IN stays valid SQL. Errors
        /// are logged.
        /// </summary>
        private void AddDefaultObjects(ref DataTable dtInput)
        {
            HDDatabase hdd = new HDDatabase();
            try
            {
                string sCommaSep = "";
                if (dtInput != null)
                {
                    foreach (DataRow dr in dtInput.Rows)
                    {
                        sCommaSep = sCommaSep + "'" + dr["object_id"].ToString() + "',";
                    }
                    if (sCommaSep.EndsWith(","))
                    {
                        sCommaSep = sCommaSep.TrimEnd(',');
                    }
                }
                if (sCommaSep == "")
                    sCommaSep = "''";
                string Sql = "select mem_id,mem_name from sy_acr_mem where acr_id = '1b8bcdd101823723' and mem_value1 = 'true' and mem_id not in (" + sCommaSep + ") order by mem_name";
                DataTable dtType = hdd.GetDataTable(Sql);
                if (dtType != null)
                {
                    if (dtType.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dtType.Rows)
                        {
                            DataRow drn = dtInput.NewRow();
                            drn["object_name"] = dr["mem_name"].ToString();
                            drn["object_id"] = dr["mem_id"].ToString();
                            dtInput.Rows.Add(drn);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                LogWriter.WriteLog("Error : AddDefaultObjects : " + ex.Message);
            }
            finally
            {
                hdd = null;
            }
        }
        #endregion

}

#pragma warning disable 1591

public partial class Default2 {
    
    protected global::System.Web.UI.WebControls.Label lblmessage;
    
    protected global::System.Web.UI.HtmlControls.HtmlTable tblbtntop;
    
    protected global::System.Web.UI.WebControls.Label lblheader;
    
    protected global::System.Web.UI.WebControls.Button btnSaveTop;
    
    protected global::System.Web.UI.WebControls.Button btnSaveNewTop;
    
    protected global::System.Web.UI.WebControls.Button btnUpdateTop;
    
    protected global::System.Web.UI.WebControls.Button btnresettop;
    
    protected global::System.Web.UI.HtmlControls.HtmlTableCell addbuttons;
    
    protected global::System.Web.UI.HtmlControls.HtmlTable tblcontrols;
    
    protected global::System.Web.UI.WebControls.Label Label1;
    
    protected global::System.Web.UI.WebControls.DropDownList p_transaction_document_master_object;
    
    protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
    
    protected global::AjaxControlToolkit.ValidatorCalloutExtender ValidatorCalloutExtender1;
    
    protected global::System.Web.UI.WebControls.Label Label2;
    
    protected global::System.Web.UI.WebControls.DropDownList p_transaction_document_child_object;
    
    protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
    
    protected global::AjaxControlToolkit.ValidatorCalloutExtender Validatorcalloutextender2;
    
    protected global::System.Web.UI.WebControls.Label lblsort_by;
    
    protected global::System.Web.UI.WebControls.TextBox p_transaction_document_sort_by;
    
    protected global::System.Web.UI.WebControls.Label lbltotals;
    
    protected global::System.Web.UI.WebControls.DropDownList DDChildFields;
    
    protected global::System.Web.UI.WebControls.Label lbltaxpercent;
    
    protected global::System.Web.UI.WebControls.Label Label4;
    
    protected global::System.Web.UI.WebControls.Label Label5;
    
    protected global::System.Web.UI.WebControls.Label Label7;
    
    protected global::System.Web.UI.WebControls.Label lbltaxfields1;
    
    protected global::System.Web.UI.WebControls.DropDownList dd_tax_percent_field1;
    
    protected global::System.Web.UI.WebControls.DropDownList dd_tax_master_field1;
    
    protected global::System.Web.UI.WebControls.DropDownList dd_tax_child_field1;
    
    protected global::System.Web.UI.WebControls.DropDownList dd_taxable_field1;
    
    protected global::System.Web.UI.WebControls.Label lbltaxfields2;
    
    protected global::System.Web.UI.WebControls.DropDownList dd_tax_percent_field2;
    
    protected global::System.Web.UI.WebControls.DropDownList dd_tax_master_field2;
    
    protected global::System.Web.UI.WebControls.DropDownList dd_tax_child_field2;
    
    protected global::System.Web.UI.WebControls.DropDownList dd_taxable_field2;
    
    protected global::System.Web.UI.WebControls.Label Label8;
    
    protected global::System.Web.UI.WebControls.Label Label9;
    
    protected global::System.Web.UI.WebControls.Label Label10;
    
    protected global::System.Web.UI.WebControls.Label Label6;
    
    protected global::System.Web.UI.WebControls.DropDownList p_trans_doc_grand_total_grand_total_attrib_id;
    
    protected global::System.Web.UI.WebControls.DropDownList p_trans_doc_grand_total_associated_child_attrib_id;
    
    protected global::System.Web.UI.WebControls.CheckBox p_trans_doc_grand_total_active;
    
    protected global::System.Web.UI.WebControls.Label Label3;
    
    protected global::System.Web.UI.WebControls.DropDownList p_transaction_document_owner_id;
    
    protected global::System.Web.UI.HtmlControls.HtmlTableCell tdtotals;
    
    protected global::System.Web.UI.HtmlControls.HtmlTable tblbtnbottom;
    
    protected global::System.Web.UI.WebControls.Button btnSave;
    
    protected global::System.Web.UI.WebControls.Button btnSaveNew;
    
    protected global::System.Web.UI.WebControls.Button btnUpdate;
    
    protected global::System.Web.UI.WebControls.Button btnreset;
    
    protected global::System.Web.UI.WebControls.HiddenField hfp_transaction_document_master_object;
    
    protected global::System.Web.UI.WebControls.HiddenField hfmasterobjecttext;
    
    protected global::System.Web.UI.WebControls.HiddenField hfp_transaction_document_child_object;
    
    protected global::System.Web.UI.WebControls.HiddenField hfchildobjecttext;
    
    protected global::System.Web.UI.WebControls.HiddenField p_transaction_document_af_row_id;
    
    protected global::System.Web.UI.WebControls.HiddenField p_transaction_document_created_by;
    
    protected global::System.Web.UI.WebControls.HiddenField p_transaction_document_created_at;
    
    protected global::System.Web.UI.WebControls.HiddenField hftotalsafrowid;
    
    protected global::System.Web.UI.WebControls.HiddenField hftotalsselected;
    
    protected global::System.Web.UI.WebControls.HiddenField p_trans_doc_totals_af_row_id;
    
    protected global::System.Web.UI.WebControls.HiddenField p_trans_doc_grand_total_af_row_id;
    
    protected global::System.Web.UI.WebControls.HiddenField p_tax_fields_af_row_id_1;
    
    protected global::System.Web.UI.WebControls.HiddenField p_tax_fields_af_row_id_2;
}
#pragma warning restore 1591

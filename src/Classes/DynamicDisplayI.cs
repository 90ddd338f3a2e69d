using System;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

public class DynamicDisplayI
{
    // View mode: every input control of the page disabled.
    public void disableControls(Control ctrl)
    {
        foreach (Control child in ctrl.Controls)
        {
            if (child is TextBox || child is ListControl || child is CheckBox || child is IButtonControl)
            {
                ((WebControl)child).Enabled = false;
                if (child is ListControl)
                    ((WebControl)child).Attributes["disabled"] = "disabled";
            }
            disableControls(child);
        }
    }

    // Recursive, ignoring case.
    public Control FindControl(ControlCollection controls, string strId)
    {
        foreach (Control ctrl in controls)
        {
            if (ctrl.ID != null && string.Compare(ctrl.ID, strId, true) == 0)
                return ctrl;
            Control found = FindControl(ctrl.Controls, strId);
            if (found != null)
                return found;
        }
        return null;
    }

    // The value of a setting of the signed-in user, looked up through another table (the UTC offset of the user's time zone).
    public string getUserSetting(string strUserTable, string strUserColumn, string strSettingTable, string strValueColumn, string strKeyColumn)
    {
        HDDatabase hdd = new HDDatabase();
        return hdd.GetColumnValue("select " + strValueColumn + " from " + strSettingTable + " where " + strKeyColumn + " = (select " + strUserColumn
            + " from " + strUserTable + " where af_row_id = '" + HttpContext.Current.Session["user_afrowid"].ToString().Replace("'", "''") + "')");
    }

    // The date shifted by a UTC offset written as hours.minutes (+5.30).
    public DateTime getUsersDT(string strDate, string strUTCOffset)
    {
        DateTime dt = DateTime.Parse(strDate);
        if (strUTCOffset == null || strUTCOffset.Trim() == "")
            return dt;
        string[] parts = strUTCOffset.Trim().Split('.');
        int iSign = parts[0].StartsWith("-") ? -1 : 1;
        int iHours = Math.Abs(int.Parse(parts[0], CultureInfo.InvariantCulture));
        int iMinutes = parts.Length > 1 ? int.Parse(parts[1], CultureInfo.InvariantCulture) : 0;
        return dt.AddMinutes(iSign * (iHours * 60 + iMinutes));
    }
}

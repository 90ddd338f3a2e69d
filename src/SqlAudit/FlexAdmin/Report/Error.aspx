<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head>
    <title>MaxBlox</title>
</head>
<body>
    <p><img src="Images/Error.gif" alt="" />&nbsp;The report could not be made.</p>
    <p><a href="ReportWizard.aspx?pgs_id=ps_report&amp;mn=45">Back to the Report Wizard</a></p>
</body>
</html>

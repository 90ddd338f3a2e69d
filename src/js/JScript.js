// Shows the text on the button, disables it and posts the form back for that button.
function disableThis(id, text) {
    var button = document.getElementById(id);
    if (button == null) return;
    if (typeof (Page_ClientValidate) == 'function' && !Page_ClientValidate()) return;
    button.value = text;
    button.disabled = true;
    __doPostBack(button.name, '');
}

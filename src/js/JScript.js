// Shows the text on the button, disables it and posts the form back for that button.
function disableThis(id, text) {
    var button = document.getElementById(id);
    if (button == null) return;
    if (typeof (Page_ClientValidate) == 'function' && !Page_ClientValidate()) return;
    button.value = text;
    button.disabled = true;
    __doPostBack(button.name, '');
}

// Opens the look-up window of a bind (LookUp.aspx beside the page); the value chosen there goes into the elements
// of this page whose ids end with valueId (the value) and textId (the text).
function openlookupwindow(valueId, textId, bindId, pk, pgsId) {
    window.lookupIds = [valueId, textId];
    window.open('LookUp.aspx?bind_id=' + bindId, 'LookUp', 'height=400,width=300,resizable=yes,scrollbars=yes');
}

// In the look-up window: writes the chosen text and value into the opener's elements and closes the window.
function setlookupvalue(text, value) {
    var ids = window.opener.lookupIds;
    var inputs = window.opener.document.getElementsByTagName('input');
    for (var i = 0; i < inputs.length; i++) {
        if (inputs[i].id.slice(-ids[0].length) == ids[0]) inputs[i].value = value;
        if (inputs[i].id.slice(-ids[1].length) == ids[1]) inputs[i].value = text;
    }
    window.close();
    return false;
}

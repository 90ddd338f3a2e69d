// Stand-in for AjaxControlToolkit's ValidatorCalloutExtender (the toolkit is not served by any registry here).
// It shows the ErrorMessage of the validator it extends beside the validated control, with the warning icon,
// when the validator fails in the browser or after a postback, and gives that control HighlightCssClass meanwhile.
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AjaxControlToolkit
{
    /// <summary>
    /// Works without a ScriptManager in this stub, unlike the toolkit's extender, which throws when
    /// the page has none.
    /// </summary>
    public class ValidatorCalloutExtender : Control
    {
        private const string Script = @"
function ValidatorCallout_Register(validatorId, controlId, calloutId, css) {
  window.ValidatorCallouts = window.ValidatorCallouts || {};
  window.ValidatorCallouts[validatorId] = { control: controlId, callout: calloutId, css: css };
  var hook = function () {
    if (window.ValidatorUpdateDisplay && !window.ValidatorCalloutHooked) {
      var update = window.ValidatorUpdateDisplay;
      window.ValidatorCalloutHooked = true;
      window.ValidatorUpdateDisplay = function (v, valid) { update(v, valid); ValidatorCallout_Show(v.id, valid); };
    }
  };
  hook();
  if (window.addEventListener) window.addEventListener('load', hook, false);
}
function ValidatorCallout_Show(validatorId, valid) {
  var c = window.ValidatorCallouts && window.ValidatorCallouts[validatorId];
  if (!c) return;
  document.getElementById(c.callout).style.display = valid ? 'none' : 'inline';
  var el = document.getElementById(c.control);
  if (!el) return;
  var classes = (' ' + el.className + ' ').replace(' ' + c.css + ' ', ' ');
  el.className = (valid ? classes : classes + c.css).replace(/^\s+|\s+$/g, '');
}";

        public string TargetControlID { get; set; }
        public string HighlightCssClass { get; set; }
        public string WarningIconImageUrl { get; set; }

        private BaseValidator Validator
        {
            get { return NamingContainer.FindControl(TargetControlID) as BaseValidator; }
        }

        private bool Failed
        {
            get { return Page.IsPostBack && Validator != null && !Validator.IsValid; }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Page.ClientScript.RegisterClientScriptBlock(typeof(ValidatorCalloutExtender), "ValidatorCallout", Script, true);
            WebControl target = Validator == null ? null : Validator.NamingContainer.FindControl(Validator.ControlToValidate) as WebControl;
            if (Failed && target != null)
                target.CssClass = (target.CssClass + " " + HighlightCssClass).Trim();
        }

        protected override void Render(HtmlTextWriter writer)
        {
            BaseValidator validator = Validator;
            if (validator == null)
                return;
            Control target = validator.NamingContainer.FindControl(validator.ControlToValidate);
            writer.Write("<span id=\"" + ClientID + "_callout\" class=\"ValidatorCallout\" style=\"display:" + (Failed ? "inline" : "none")
                + ";border:1px solid #999;background-color:#ffffe0;padding:2px 4px;\"><img src=\"" + ResolveClientUrl(WarningIconImageUrl ?? "") + "\" alt=\"\" />&nbsp;"
                + HttpUtility.HtmlEncode(validator.ErrorMessage) + "</span>");
            writer.Write("<script type=\"text/javascript\">ValidatorCallout_Register('" + validator.ClientID + "','" + (target == null ? "" : target.ClientID)
                + "','" + ClientID + "_callout','" + HighlightCssClass + "');</script>");
        }
    }
}

/*
 * Base web part that gives derived parts a ScriptManager for partial rendering and a way to show
 * error messages. OnInit reuses the page's ScriptManager or creates one and puts it first in the
 * form. CreateChildControls adds a ValidationSummary bound to a new validation group.
 * RegisterError then adds a hidden, already-invalid CustomValidator in that group, so its message
 * appears in the summary. A derived part must call base.CreateChildControls before RegisterError;
 * otherwise the request is sent to the error page.
 */
using System;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebControls;

namespace Aras.WebParts
{
    // Create a namespace attribute for the xml serializer and the webpart.
    [XmlRoot(Namespace = "Aras.WebParts.AjaxBaseWebpart")]
    public class AjaxBaseWebpart : Microsoft.SharePoint.WebPartPages.WebPart
    {
        public AjaxBaseWebpart()
            :
            base()
        {

        }

        #region Member variables

        /// <summary>
        /// A new GUID is made each time the summary is created, so the summary lists only
        /// validators this part registers and not those of other parts on the page.
        /// </summary>
        private String _ValidationGroupId;
        /// <summary>
        /// Stays null until CreateChildControls has run.
        /// </summary>
        private ValidationSummary _ErrorContainer;

        #endregion

        #region Public methods

        /// <summary>
        /// May be called any number of times: each call appends one more validator to Controls, and
        /// the summary shows all of them.
        /// </summary>
        public void RegisterError(String message)
        {
            if (Controls.Contains(_ErrorContainer))
            {
                // grab next possible id for controls
                int ctlCount;
                // The counter lives in HttpContext.Items, so every instance on the page shares it
                // for this request. The first error gets ID "_Error_1" and the second "_Error_2",
                // so IDs never repeat within a request.
                if (System.Web.HttpContext.Current.Items["GetUniqueControlId"] != null)
                    ctlCount = (int)System.Web.HttpContext.Current.Items["GetUniqueControlId"];
                else
                    ctlCount = 0;

                // increment to next possible ID for next control
                ctlCount++;

                System.Web.HttpContext.Current.Items["GetUniqueControlId"] = ctlCount;

                // construct the new error control so it gets added to the page
                CustomValidator ctlError = new CustomValidator();
                ctlError.ID = "_Error_" + ctlCount;
                ctlError.ValidationGroup = _ValidationGroupId;
                ctlError.Display = ValidatorDisplay.None;
                // IsValid is forced to false so the summary lists the message without any
                // validation being run.
                ctlError.IsValid = false;
                ctlError.ErrorMessage = message;
                Controls.Add(ctlError);
            }
            else
            {
                // Shows the SharePoint error page with this text when the summary is not among the
                // children.
                SPUtility.TransferToErrorPage("The CreateChildControls function of the AjaxBasePart has not been called.  You probably need to add \"base.CreateChildControls()\" to the top of your CreateChildControls override.");
            }
        }

        #endregion

        #region AjaxBaseWebpart overrides

        /// <summary>
        /// The Contains check adds the summary only when it is not already a child, so a repeated
        /// call keeps a single container and its group ID.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            if (!Controls.Contains(_ErrorContainer))
            {
                // control used as a container for errors created by the RegisterError function
                _ValidationGroupId = System.Guid.NewGuid().ToString();
                _ErrorContainer = new ValidationSummary();
                _ErrorContainer.ID = "_ErrorContainer";
                _ErrorContainer.ValidationGroup = _ValidationGroupId;
                _ErrorContainer.BorderStyle = BorderStyle.Solid;
                _ErrorContainer.BorderWidth = Unit.Pixel(3);
                _ErrorContainer.BorderColor = Color.Red;
                Controls.Add(_ErrorContainer);
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            
            // GetCurrent returns null when the page has no ScriptManager; only one is allowed per
            // page, so an existing one is reused.
            _AjaxManager = ScriptManager.GetCurrent(Page);
   
            if (_AjaxManager == null)
            {
                _AjaxManager = new ScriptManager();
                _AjaxManager.EnablePartialRendering = true;
                
                // The startup script is keyed by this type and the part's ID, and on the client it
                // saves the first form's action into _spOriginalFormAction.
                this.Page.ClientScript.RegisterStartupScript(typeof(AjaxBaseWebpart), ID,
                    "_spOriginalFormAction = document.forms[0].action;", true);
                if (Page.Form != null)
                {
                    // this fixes javascript onsubmit bug.  search for "_spFormOnSubmitWrapper()" in the DOM and you'll
                    // see why this has to be here
                    string onsubmit = Page.Form.Attributes["onsubmit"];
                    // Dropping "return" means the wrapper's result no longer decides whether the
                    // form is submitted.
                    if (!String.IsNullOrEmpty(onsubmit) && onsubmit == "return _spFormOnSubmitWrapper();")
                    {
                        Page.Form.Attributes["onsubmit"] = "_spFormOnSubmitWrapper();";
                    }

                    // AddAt(0) puts the manager first in the form, ahead of any UpdatePanel that
                    // depends on it. When Page.Form is null, the manager is created but never
                    // added.
                    Page.Form.Controls.AddAt(0, _AjaxManager);
                }
            }
        }

        //HACK: very dumb that this has to be here, but serialization totally fails otherwise        
        [WebPartStorage(Storage.None)]
        public ScriptManager AjaxManager
        {
            get { return _AjaxManager; }
            set { _AjaxManager = value; }
        }

        #endregion

        #region Member variables

        /// <summary>
        /// Set in OnInit and exposed through AjaxManager, whose storage attribute keeps it out of
        /// the saved web part properties.
        /// </summary>
        private ScriptManager _AjaxManager;

        #endregion
    }
}

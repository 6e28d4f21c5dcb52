/*
 * Records which inputs a user fills in on a web page's forms, then later refills them and clicks
 * the submit button. Record walks each form's inputs, keeps one ElementDetails per text, password,
 * checkbox, submit or image input, and hooks that input's events. A mousedown on a submit or image
 * input wraps every gathered detail, together with the site URL, in a Configuration document and
 * sends it through Utils.ExecuteEPCmd. Replay asks the same command channel for the site's stored
 * config and, if one comes back, PopulateParams writes the values into matching forms and clicks
 * the matching submit input. The submit handler reads the _site set by the most recent Record or
 * Replay call.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Text;
using System.Windows.Forms;
using iMobility.Util;
using sydeTix.Logger;

namespace iMobility.View.BrowserLogin
{
    class HTMLDocumentScraper
    {
        private readonly AppLog _log = new AppLog("BL: ", true);

        /// <summary>
        /// Details of the inputs hooked by Record. SubmitButton_MouseDown reads this list and then
        /// empties it.
        /// </summary>
        private readonly List<ElementDetails> _elements = new List<ElementDetails>();

        /// <summary>
        /// Scheme, host and path of the page last given to Record or Replay, without its query. It
        /// keys the stored config both when saving and when loading.
        /// </summary>
        String _site;

        public HTMLDocumentScraper()
        {
        }

        /// <summary>
        /// Runs on mousedown of a submit or image input hooked by Record, and saves everything
        /// recorded so far as one config.
        /// </summary>
        public void SubmitButton_MouseDown(object sender, System.Windows.Forms.HtmlElementEventArgs e)
        {
            HtmlElement element = sender as HtmlElement;
            if (element != null)
            {
                string type = element.GetAttribute("type");
                // Only submit and image inputs go on to build a config. Any other type falls
                // through the switch and does nothing.
                switch (type.ToLower())
                {
                    case "submit": 
                    case "image":
                        StringBuilder buffer = new StringBuilder();

                        foreach (var elementDetails in _elements)
                        {
                            buffer.Append(elementDetails.FormatDetails());
                        }

                        _log.Info("Creating browser login config for site {0}", _site);
                        // Only the site URL is XML-escaped here. The control details are inserted
                        // exactly as FormatDetails built them.
                        string configData = string.Format("<Configuration> <URL>{0}</URL><HTMLControls> {1} </HTMLControls> </Configuration>", SecurityElement.Escape(_site), buffer.ToString());
                        Utils.ExecuteEPCmd("sydeTix.BrowserAssistantPlugin.CreateConfig {0}", configData);
                        // Clearing means a second click without a new Record call sends a config
                        // whose HTMLControls is empty.
                        _elements.Clear();
                        break;
                }
            }
        }

        /// <summary>
        /// Returns true only when the command reports a stored config and the page has been filled
        /// from it.
        /// </summary>
        public bool Replay(HtmlElement htmlBody, Uri uri) 
        {
            bool configFound = false;
            WebConfig config = null;

            // Example: for a page with path /login/index.aspx and query ?lang=en, removing
            // PathAndQuery leaves scheme and host, then LocalPath adds /login/index.aspx back. The
            // query is dropped, so one page reached with different queries shares a config.
            _site = uri.OriginalString.Replace(uri.PathAndQuery, string.Empty);
            _site += uri.LocalPath;
            _log.Info("Obtaining browser login config for site {0}", _site);

            string command = string.Format("sydeTix.BrowserAssistantPlugin.GetBrowserLoginConfig {0}", _site);
            string configLoaded;

            // A return code of 0 means a config was found. Any other code is treated as no config,
            // and configLoaded is not read.
            if (Utils.ExecuteEPCmd(command, out configLoaded) == 0)
            {
                _log.Info("Config found for site. Populating data...");
                config = BrowserLoginStore.DeserializeWebConfig(configLoaded);
                PopulateParams(htmlBody, config);

                configFound = true;
            }
            else
            {
                _log.Info("No config available for site");
            }

            return configFound;
        }

        /// <summary>
        /// For each stored control, finds the first form whose name and id attributes both equal
        /// the stored pair, then either fills the stored element or clicks the matching submit
        /// input.
        /// </summary>
        private void PopulateParams(HtmlElement htmlBody, WebConfig webConfig)
        {
            if ((htmlBody != null) && (htmlBody.Document != null))
            {
                HtmlDocument doc = htmlBody.Document;
                HtmlElementCollection formCollection = doc.GetElementsByTagName("form");
                // A page without forms is left untouched, but Replay still returns true.
                if (formCollection.Count > 0)
                {
                    foreach (ConfigControl htmlControl in webConfig.HTMLControlList)
                    {
                        foreach (HtmlElement pForm in formCollection)
                        {
                            HtmlDocument d = pForm.Document;
                            if (d == null)
                                continue;

                            // The name attribute goes into formID and the id attribute into
                            // formName. Record uses the same pairing, so the stored values line up
                            // with this comparison.
                            string formID = pForm.GetAttribute("name") ?? string.Empty;
                            string formName = pForm.GetAttribute("id") ?? string.Empty;

                            if (formID.Equals(htmlControl.FormID) && formName.Equals(htmlControl.FormName))
                            {
                                HtmlElement htmlElementFrom = null;

                                // Text, password and checkbox controls are filled here. Submit and
                                // image controls are handled in the else branch.
                                if ((htmlControl.ElementType.Equals("submit") == false)
                                    && (htmlControl.ElementType.Equals("image") == false))
                                {
                                    //get by id and then by name
                                    if (!string.IsNullOrEmpty(htmlControl.ElementID))
                                        htmlElementFrom = d.GetElementById(htmlControl.ElementID);

                                    if ((htmlElementFrom == null) && !string.IsNullOrEmpty(htmlControl.ElementName))
                                        htmlElementFrom = d.GetElementById(htmlControl.ElementName);

                                    // When the element is missing, the loop moves on to the next
                                    // form, so a later form with the same name and id can still
                                    // receive the value.
                                    if (htmlElementFrom == null)
                                        continue;

                                    switch (htmlControl.ElementType)
                                    {
                                        case "text":
                                        case "password":
                                            // The stored value is decrypted before it is written
                                            // into the field.
                                            htmlElementFrom.SetAttribute("Value", BrowserLoginCrypto.Decrypt(htmlControl.ElementValue));
                                            break;

                                        case "checkbox":
                                            // The stored ElementValue is written as is into the
                                            // checked attribute.
                                            htmlElementFrom.SetAttribute("checked", htmlControl.ElementValue);
                                            break;
                                    }
                                }
                                else //process submit type
                                {
                                    // The inputs come from the whole document, not only this form.
                                    // Every submit or image input whose value attribute equals the
                                    // stored value is clicked.
                                    HtmlElementCollection elemInputColl = d.GetElementsByTagName("input");
                                    foreach (HtmlElement submitElement in elemInputColl)
                                    {
                                        switch (submitElement.GetAttribute("type"))
                                        {
                                            case "submit":
                                            case "image":
                                                if (submitElement.GetAttribute("value").Equals(htmlControl.ElementValue))
                                                {
                                                    submitElement.InvokeMember("click");
                                                }
                                                break;
                                        }
                                    }
                                }

                                // Stops at the first form that matched and reached this point, so
                                // each control is applied to one form at most.
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hooks every relevant input on the page so that typed values and the final submit click
        /// are captured. Calling it again on the same page reuses the existing entries.
        /// </summary>
        public void Record(HtmlElement htmlBody, Uri uri)
        {
            _site = uri.OriginalString.Replace(uri.PathAndQuery, string.Empty);
            _site += uri.LocalPath;

            if ((htmlBody != null) && (htmlBody.Document != null))
            {
                HtmlDocument doc = htmlBody.Document;
                HtmlElementCollection formCollection = doc.GetElementsByTagName("form");
                // With no forms, _site has already been updated but _elements is left as it was.
                if (formCollection.Count == 0)
                {
                    _log.Info("This page does not contain any forms. Stopped recording.");
                    return;
                }

                foreach (HtmlElement pForm in formCollection)
                {
                    HtmlDocument d = pForm.Document;
                    if (d == null)
                        continue;

                    // Same name-to-formID and id-to-formName pairing that PopulateParams compares
                    // against.
                    string formID = pForm.GetAttribute("name") ?? string.Empty;
                    string formName = pForm.GetAttribute("id") ?? string.Empty;

                    // The inputs come from this form only, so each input is added once, tagged
                    // with its own form's name and id.
                    HtmlElementCollection elemInputColl = pForm.GetElementsByTagName("input");
                    foreach (HtmlElement pInput in elemInputColl)
                    {
                        // An input recorded before keeps its details, so the handlers removed below
                        // are the ones added then and the input is listed once.
                        ElementDetails pElementDetails = _elements.Find(o => o.Element == pInput) ?? new ElementDetails(pInput);
                        // The entry is removed here and added back only by the handled cases
                        // below. An input of any other type, such as hidden, drops out of the
                        // list.
                        _elements.Remove(pElementDetails);
                        pElementDetails.FormID = formID;
                        pElementDetails.FormName = formName;
                        string inputType = pInput.GetAttribute("type");

                        // The lowered type only selects the case. InputType keeps the attribute's
                        // original casing.
                        switch (inputType.ToLower())
                        {
                            case "text":
                            case "password":
                                {
                                    pElementDetails.InputType = inputType;
                                    pElementDetails.ElementName = pInput.GetAttribute("name");
                                    pElementDetails.ElementID = pInput.GetAttribute("id");
                                    _log.Info("Adding listener for Element name {0} Element id {1} Input type = {2}", pElementDetails.ElementName, pElementDetails.ElementID,
                                          pElementDetails.InputType);

                                    // Removing the handler before adding it keeps one handler per
                                    // event when Record runs again on the same page.
                                    pInput.LostFocus -= new HtmlElementEventHandler(pElementDetails.Element_LostFocus);
                                    pInput.LostFocus += new HtmlElementEventHandler(pElementDetails.Element_LostFocus);
                                    pInput.GotFocus -= new HtmlElementEventHandler(pElementDetails.Element_GainedFocus);
                                    pInput.GotFocus += new HtmlElementEventHandler(pElementDetails.Element_GainedFocus);
                                    _elements.Add(pElementDetails);
                                }
                                break;

                            // Checkboxes are tracked through MouseDown only, with no focus events.
                            case "checkbox":
                                {
                                    pElementDetails.InputType = inputType;
                                    pElementDetails.ElementName = pInput.GetAttribute("name");
                                    pElementDetails.ElementID = pInput.GetAttribute("id");
                                    _log.Info("Adding listener for Element name {0} Element id {1} Input type = {2}", pElementDetails.ElementName, pElementDetails.ElementID,
                                          pElementDetails.InputType);

                                    pInput.MouseDown -= new HtmlElementEventHandler(pElementDetails.Element_MouseDown);
                                    pInput.MouseDown += new HtmlElementEventHandler(pElementDetails.Element_MouseDown);
                                    _elements.Add(pElementDetails);
                                }
                                break;

                            // Submit and image inputs get two handlers: the element's own, and the
                            // one that builds and sends the config.
                            case "submit":
                            case "image":
                                {
                                    pElementDetails.InputType = inputType;
                                    pElementDetails.ElementName = pInput.GetAttribute("name");
                                    pElementDetails.ElementID = pInput.GetAttribute("id");
                                    _log.Info("Adding listener for Element name {0} Element id {1} Input type = {2}", pElementDetails.ElementName, pElementDetails.ElementID,
                                          pElementDetails.InputType);

                                    //remove existing handlers first so the element is not processed twice
                                    pInput.MouseDown -= new HtmlElementEventHandler(pElementDetails.Element_MouseDown);
                                    pInput.MouseDown -= new HtmlElementEventHandler(SubmitButton_MouseDown);
                                    // The element's own handler is attached before
                                    // SubmitButton_MouseDown.
                                    pInput.MouseDown += new HtmlElementEventHandler(pElementDetails.Element_MouseDown);
                                    pInput.MouseDown += new HtmlElementEventHandler(SubmitButton_MouseDown);
                                    _elements.Add(pElementDetails);
                                }
                                break;

                        }
                    }
                }
            }
        }

    }
}

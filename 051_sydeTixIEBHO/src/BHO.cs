/*
 * Plugs into Internet Explorer as a browser helper object and, after each page finishes loading,
 * works on a background thread through one URL's pipeline. Blank, filtered and just-serviced URLs
 * are skipped. A blocked URL is redirected. Otherwise an encrypted logon configuration is fetched,
 * decrypted and deserialized, and then fills, checks or submits matching form inputs, or runs a
 * configured script. All outside work goes through EPCmdProxy text commands: configuration
 * lookups, logging and toast messages. The static lastServicedURL and the instance fields
 * webBrowser, document and the two submit flags are shared by those threads, and processLock
 * serializes the form pass.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using SHDocVw;
using mshtml;
using System.Windows.Forms;
using System.Threading;
using sydeTix.BrowserPluginCommon;
using sydeTix.EPcmdHelper;
using System.Reflection;

namespace sydeTix.IEBHO
{
    /// <summary>
    /// BHO class that implements IObjectWithSite
    /// </summary>
    [ClassInterface(ClassInterfaceType.None),
    Guid("8a194578-81ea-4850-9911-13ba2d71efbd"), ComVisible(true)]
    public partial class BHO : IObjectWithSite
    {
        // BHO invoked name 
        public static string BHOKEYNAME_32BIT = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Browser Helper Objects";
        /// <summary>
        /// The Wow6432Node path is kept next to the native path, but GetRegistryKey returns only
        /// the native one, and both registration handlers use that.
        /// </summary>
        public static string BHOKEYNAME_64BIT = @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Explorer\Browser Helper Objects";
        public static string GetRegistryKey()
        {
            // The native key: registry redirection gives a 32-bit process the WOW64 view.
            return BHOKEYNAME_32BIT;
        }

        // Tracks documents that have already been serviced. 
        static string lastServicedURL = string.Empty;
        #region Commands
        /// <summary>
        /// Each command template takes one argument, appended after two spaces, and is run through
        /// EPCmdProxy.Instance.ExecuteEPCmd. For example, GET_BLOCKED_CONFIG_CMD with a page URL
        /// becomes the command name, two spaces, then the URL.
        /// </summary>
        private const string GET_AUTO_LOGON_CONFIG_CMD = "sydeTix.BrowserAssistantPlugin.GetWebAutoLogonConfig  {0}";
        private const string GET_BLOCKED_CONFIG_CMD = "sydeTix.BrowserAssistantPlugin.IsBlockedSite  {0}";
        private const string GET_AUTO_DETECT_CONFIG_CMD = "sydeTix.BrowserAssistantPlugin.GetAutoDetectConfig  {0}";
        private const string CREATE_LOG_CMD = "sydeTix.BrowserAssistantPlugin.CreateLog  {0}";
        /// <summary>
        /// These must stay lowercase because they are compared with input types after ToLower and
        /// used as switch labels.
        /// </summary>
        private const string AUTO_DETECT_INPUT_TYPE_TEXT = "text";
        private const string AUTO_DETECT_INPUT_TYPE_PASSWORD = "password";
        #endregion

        //iE instance
        private SHDocVw.WebBrowser webBrowser;
        //Document
        private HTMLDocument document;
        /// <summary>
        /// Set when a configured submit control submits its form, and read at the end of
        /// ManipulateHTMLElements to decide which toast to show.
        /// </summary>
        private bool formSubmitted;
        /// <summary>
        /// Set when a text or password input receives a configured value. It is reset at the start
        /// of each form pass and after the "Passing Credentials" toast.
        /// </summary>
        private bool credentialsSubmitted;
        /// <summary>
        /// ProcessPage runs on a new thread for every completed document, so this lock keeps two
        /// passes from changing the document field and the submit flags at once.
        /// </summary>
        private readonly object processLock = new object();

        /// <summary>
        /// Utility function to check if URL is blank
        /// </summary>
        /// <param name="URL"></param>
        /// <returns></returns>
        private bool IsBlankURL(Object URL)
        {
            try
            {
                // A null URL skips the check and reaches the final return, so it counts as blank.
                if (URL != null)
                {
                    // A URL that is not a string becomes null here and is reported as blank. The
                    // comparison ignores case, so "About:Blank" is blank too.
                    string url = URL as string;
                    if ((string.IsNullOrEmpty(url)) || (url.ToLower().Equals("about:blank")))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception) { }
            finally { }
            // Reached for null input or after any exception; both are treated as blank so the page
            // is skipped.
            return true;
        }

        /// <summary>
        /// This function skips certain URL due the crash faced by IE
        /// </summary>
        /// <param name="URL"></param>
        /// <returns></returns>
        private bool IsFilteredURL(Object URL)
        {
            try
            {
                // The skip list is rebuilt on every call and matched by lowercase substring. For
                // example, a URL whose lowercased text contains "facebook.com/plugins" anywhere is
                // skipped.
                List<string> list = new List<string>();
                list.Add("facebook.com/plugins");
                list.Add("facebook.com/extern");
                if (URL != null)
                {
                    string url = URL as string;
                    // An empty or non-string URL is filtered, while a null URL falls through and
                    // returns false.
                    if (string.IsNullOrEmpty(url))
                    {
                        return true;
                    }

                    foreach (string entry in list)
                    {
                        if (url.ToLower().Contains(entry))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception) { }
            finally { }
            return false;
        }
        /// <summary>
        /// This method checks registry if debug needs to be enabled
        /// </summary>
        /// <returns></returns>
        bool EnableDebug()
        {
            try
            {
                string regKey = @"Software\OM\MobilityClient";
                object objKeyVal = null;
                // The key is opened with write access. If that open throws, the catch returns
                // false and debug stays off.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(regKey, true);
                if (key != null)
                {
                    objKeyVal = key.GetValue("showElements");
                    key.Close();
                }
                if (objKeyVal != null)
                {
                    // Only a string value equal to "true" in any case turns debug on. A non-string
                    // value gives null here, ToLower throws, and the catch returns false.
                    string keyval = objKeyVal as string;
                    if (keyval.ToLower().Equals("true"))
                    {
                        return true;
                    }
                }
            }
            catch (Exception) { }
            finally { }
            return false;
        }

        /// <summary>
        /// This method displays the elements on the page for debug purposes
        /// </summary>
        /// <returns></returns>
        bool DisplayPageElements()
        {
            // Each named input adds one fragment, for example
            // <element><name>user</name><type>text</type></element>. The fragments are wrapped in
            // <elements> for the message box.
            string xml = "<element><name>{0}</name><type>{1}</type></element>";
            string elementValue = string.Empty;

            try
            {
                if (EnableDebug())
                {
                    document = (HTMLDocument)webBrowser.Document;
                    foreach (IHTMLInputElement elem in ((DispHTMLDocument)document).getElementsByTagName("INPUT"))
                    {
                        if (elem.name != null)
                        {
                            elementValue += string.Format(xml, elem.name, elem.type);
                        }
                        // Each input's wrapper is released as soon as its name and type have been
                        // read.
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(elem);
                    }
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(document);
                    // MessageBox.Show blocks the calling thread until the user closes it.
                    MessageBox.Show(string.Format("<elements> {0} </elements>", elementValue));
                    return true;
                }
            }
            catch (Exception) { }
            finally { }
            return false;
        }

        /// <summary>
        /// This method automatically detects the username/password pattern on all the web sites
        /// </summary>
        void AutoDetectInputElements()
        {
            try
            {
                AutoDetectConfig adTextConfig = null;
                AutoDetectConfig adPasswordConfig = null;
                string cmdOutput = string.Empty;
                // Two separate lookups fetch the rules for text inputs and for password inputs. A
                // failed lookup or empty output leaves that config null, and inputs of that type
                // are skipped.
                string cmd = string.Format(GET_AUTO_DETECT_CONFIG_CMD, AUTO_DETECT_INPUT_TYPE_TEXT);
                int ret = EPCmdProxy.Instance.ExecuteEPCmd(cmd, out cmdOutput);
                if ((ret == (int)EPCmdProxy.EPCmdReservedErrCode.OK) && (!string.IsNullOrEmpty(cmdOutput)))
                {
                    adTextConfig = AutoLogonConfigDB.DeserializeAutoDetectConfig(cmdOutput);
                }
                cmdOutput = string.Empty;
                cmd = string.Format(GET_AUTO_DETECT_CONFIG_CMD, AUTO_DETECT_INPUT_TYPE_PASSWORD);
                ret = EPCmdProxy.Instance.ExecuteEPCmd(cmd, out cmdOutput);
                if ((ret == (int)EPCmdProxy.EPCmdReservedErrCode.OK) && (!string.IsNullOrEmpty(cmdOutput)))
                {
                    adPasswordConfig = AutoLogonConfigDB.DeserializeAutoDetectConfig(cmdOutput);
                }

                document = (HTMLDocument)webBrowser.Document;
                foreach (IHTMLInputElement elem in ((DispHTMLDocument)document).getElementsByTagName("INPUT"))
                {
                    // Types are lowercased before matching, so "TEXT" and "Password" hit the cases
                    // below. Other input types are ignored.
                    switch (elem.type.ToLower())
                    {
                        case AUTO_DETECT_INPUT_TYPE_TEXT:
                            if ((adTextConfig != null) && (adTextConfig.ValueList != null))
                            {
                                foreach (string value in adTextConfig.ValueList)
                                {
                                    // A text input is decorated only when its name equals one of
                                    // the configured names, ignoring case. The break stops after
                                    // the first match, so each input gets at most one injection. A
                                    // text input with no name makes ToLower throw, and the outer
                                    // catch ends the scan.
                                    if (elem.name.ToLower().Equals(value.ToLower()))
                                    {
                                        InjectHTML(elem, adTextConfig.Display);
                                        break;
                                    }
                                }
                            }
                            break;
                        case AUTO_DETECT_INPUT_TYPE_PASSWORD:
                            // Every password input is decorated whatever its name; only the text
                            // case checks names.
                            if (adPasswordConfig != null)
                            {
                                InjectHTML(elem, adPasswordConfig.Display);
                            }
                            break;
                    }
                }
            }
            catch (Exception){}
        }

        /// <summary>
        /// This method check if url is black listed
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        bool IsBlockedSite(string url)
        {
            try
            {
                string cmdOutput = string.Empty;
                string cmd = string.Format(GET_BLOCKED_CONFIG_CMD, url);
                // OK with non-empty output means the site is blocked, and the output is the URL to
                // go to instead.
                int ret = EPCmdProxy.Instance.ExecuteEPCmd(cmd, out cmdOutput);
                if ((ret == (int)EPCmdProxy.EPCmdReservedErrCode.OK) && (!string.IsNullOrEmpty(cmdOutput)))
                {
                    Log(string.Format("url {0} is blocked . Re-directing to {1}", url, cmdOutput));
                    // Missing.Value is passed for the optional Navigate arguments, so the browser
                    // uses its defaults for flags, target frame, post data and headers.
                    Object objEmpty = System.Reflection.Missing.Value;
                    object targetFrameName = System.Reflection.Missing.Value;
                    object postData = System.Reflection.Missing.Value;
                    object headers = System.Reflection.Missing.Value;
                    webBrowser.Navigate(cmdOutput, ref objEmpty, ref targetFrameName, ref postData, ref headers);
                    // Returning true tells ProcessPage to stop, so no logon config is fetched for
                    // the blocked URL.
                    return true;
                }
            }
            catch (Exception) { }
            finally { }
            return false;
        }
        /// <summary>
        /// This method returns the position to display the injected element
        /// after the form
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        string GetDisplayPosition(string configuredPosition)
        {
            // Every input leads to "afterEnd", the insertAdjacentHTML position just after the
            // element's closing tag. For example, "beforeBegin", null and "AfterEnd" all return
            // "afterEnd".
            string position = "afterEnd";
            if (!string.IsNullOrEmpty(configuredPosition))
            {
                switch (configuredPosition.ToLower())
                {
                    case "afterend":
                        position = "afterEnd";
                        break;
                    default:
                        position = "afterEnd";
                        break;
                }
            }
            return position;
        }

        /// <summary>
        /// This method injects additional HTML element that overrides certain properties
        /// </summary>
        /// <param name="ie"></param>
        void InjectHTML(IHTMLInputElement ie, Display displayConfig)
        {
            // Nothing is inserted when the config is null or its text is empty. The caller goes on
            // either way.
            if ((displayConfig != null) && (!string.IsNullOrEmpty(displayConfig.DisplayText)))
            {
                // Insert HTML after the input element and it does not parse succeding inputs.
                IHTMLElement element = ie as IHTMLElement;
                element.insertAdjacentHTML(GetDisplayPosition(displayConfig.DisplayPosition), displayConfig.DisplayText);
            }
        }
        /// <summary>
        /// This method enables auto populate of a perticular element on the page
        /// Once all the elements are populated on the page it is assumed credentials are parsed
        /// Then it automatically submits the form
        /// </summary>
        /// <param name="htmlElement"></param>
        /// <param name="hc"></param>
        /// <returns></returns>
        private bool AutoPopulate(IHTMLElement htmlElement, HTMLControl hc, string displayName)
        {
            // The result tells the search helpers whether this element was the configured control.
            // False makes SearchByName try the next element with the same name.
            bool bIsElement = false;
            IHTMLInputElement inputElement = htmlElement as IHTMLInputElement;
            if (inputElement == null)
            {
                return false;
            }
            Log(string.Format("Populating input element ID:{0} Type:{1}", hc.ControlID, hc.ControlType));
            // The element's input type must equal the configured ControlType, ignoring case. A
            // type that matches but has no case below still returns true and changes nothing.
            if (inputElement.type.ToLower().Equals(hc.ControlType.ToLower()))
            {
                bIsElement = true;
                switch (inputElement.type.ToLower())
                {
                    case AUTO_DETECT_INPUT_TYPE_TEXT:
                        InjectHTML(inputElement, hc.Display);
                        inputElement.value = hc.ControlValue;
                        // Marks that a credential value was filled, which later leads to the
                        // "Passing Credentials" toast unless a submit happened.
                        credentialsSubmitted = true;
                        break;
                    case "password":
                        InjectHTML(inputElement, hc.Display);
                        inputElement.value = hc.ControlValue;
                        credentialsSubmitted = true;
                        break;
                    case "checkbox":
                        InjectHTML(inputElement, hc.Display);
                        // Only the value "true", in any case, checks the box; any other value
                        // clears it.
                        if (hc.ControlValue.ToLower() == "true")
                        {
                            inputElement.@checked = true;
                        }
                        else
                        {
                            inputElement.@checked = false;
                        }
                        break;
                    // Hidden inputs only receive a value, with no injected HTML.
                    case "hidden":
                        inputElement.value = hc.ControlValue;
                        break;
                    case "submit":
                        // Assumption all the credentials are given JS / auto submit form data
                        InjectHTML(inputElement, hc.Display);
                        // Submits the input's form and sets formSubmitted, so the "Passing
                        // Credentials" toast at the end of the pass is not shown.
                        inputElement.form.submit();
                        formSubmitted = true;
                        DisplayMessage(string.Format("Logging you into {0}", displayName));
                        break;
                }
            }
            return bIsElement;
        }
        /// <summary>
        /// Helper Search By Element ID
        /// Some web sites uses element Id instead of name
        /// </summary>
        /// <param name="document"></param>
        /// <param name="hc"></param>
        /// <returns></returns>
        private bool SearchByID(HTMLDocument document, HTMLControl hc, string displayName)
        {
            bool bFound = false;
            try
            {
                // The ID lookup is tried before the name lookup; ParseForm falls back to names
                // only when this returns false.
                IHTMLElement htmlElement = ((DispHTMLDocument)document).getElementById(hc.ControlID);
                if (htmlElement != null)
                {
                    bFound = AutoPopulate(htmlElement, hc, displayName);
                }
            }
            catch (Exception)
            {
                // Any COM failure counts as not found, which lets ParseForm try the name search.
                bFound = false;
            }
            return bFound;
        }

        /// <summary>
        /// Helper Search By Element Name
        /// </summary>
        /// <param name="document"></param>
        /// <param name="hc"></param>
        /// <returns></returns>
        private bool SearchByName(HTMLDocument document, HTMLControl hc, string displayName)
        {
            bool bFound = false;
            try
            {
                // Each element with the configured name is tried in document order until
                // AutoPopulate accepts one. Every element visited is released, whether it matched
                // or not.
                IHTMLElementCollection elements = ((DispHTMLDocument)document).getElementsByName(hc.ControlID);
                foreach (IHTMLElement htmlElement in elements)
                {
                    if (AutoPopulate(htmlElement, hc, displayName))
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(htmlElement);
                        bFound = true;
                        break;
                    }
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(htmlElement);
                }
            }
            catch (Exception)
            {
                bFound = false;
            }
            return bFound;
        }

        /// <summary>
        /// Helper function to search for elements
        /// </summary>
        /// <param name="document"></param>
        /// <param name="hc"></param>
        /// <returns></returns>
        private bool ParseForm(HTMLDocument document, HTMLControl hc, string displayName)
        {
            // True when either the ID search or the name search populated the control, and false
            // when both miss or an exception occurs.
            bool bSuccess = true;
            try
            {
                if (!SearchByID(document, hc, displayName))
                {
                    bSuccess = SearchByName(document, hc, displayName);
                }
            }
            catch (Exception)
            {
                bSuccess = false;
            }
            return bSuccess;
        }

        /// <summary>
        /// Execute a javascript method asynchronously
        /// </summary>
        /// <param name="method"></param>
        void ExecuteJavaScript(string method)
        {
            // Returns at once; the script runs on its own STA thread, and its result and any
            // errors are not reported back.
            Thread t = new Thread(ExecuteJavaScriptWorker);
            // Necessary since the default is MTA
            t.SetApartmentState(ApartmentState.STA);
            t.Start(method);
        }

        /// <summary>
        /// Log method
        /// </summary>
        /// <param name="logMessage"></param>
        void Log(string logMessage)
        {
            // Prefixes the calling thread's managed ID. For example, thread 12 logging "Form
            // Found" sends "BHO: 12 : Form Found".
            string message = string.Format("BHO: {0} : {1}", Thread.CurrentThread.ManagedThreadId, logMessage);
            ParameterizedThreadStart ts = new ParameterizedThreadStart(CreateLogCB);
            // Each message is sent on a new thread, so entries can reach the log out of order.
            Thread t = new Thread(ts);
            t.Start(message);
        }

        void CreateLogCB(object message)
        {
            string cmdOutput = string.Empty;
            string cmd = string.Format(CREATE_LOG_CMD, message as string);
            // The return code and output are ignored; a failed log command is silent.
            EPCmdProxy.Instance.ExecuteEPCmd(cmd, out cmdOutput);
        }

        /// <summary>
        /// Utility method to execute javascript method
        /// </summary>
        /// <param name="method"></param>
        void ExecuteJavaScriptWorker(object method)
        {
            try
            {
                string javaScript = string.Empty;
                // A null or non-string argument leaves the script empty or null.
                if (method != null)
                {
                    javaScript = method as string;
                }
                HTMLDocument doc = (HTMLDocument)webBrowser.Document;
                // Runs the text in the page's window with the "javascript" language name. Any
                // failure, such as a missing document, is swallowed by the catch.
                doc.parentWindow.execScript(javaScript, "javascript");
            }
            catch (Exception){}
        }
        
        /// <summary>
        /// This method traverses all the elements on the page and auto populate
        /// based on the logon configuration.
        /// </summary>
        /// <param name="logonConfig"></param>
        /// <returns></returns>
        private bool ManipulateHTMLElements(AutoLogonConfig logonConfig)
        {
            try
            {
                // Only the early exits return true. A full pass through the controls returns this
                // value, which stays false. ProcessPage does not read the result.
                bool bBHOSuccess = false;
                IHTMLElementCollection forms = null;
                if (logonConfig.HTMLControlList != null)
                {
                    document = (HTMLDocument)webBrowser.Document;
                    if (document != null)
                    {
                        // A page that is still loading returns before lastServicedURL is recorded,
                        // so a later DocumentComplete for the same page can service it.
                        if (!string.IsNullOrEmpty(document.readyState) && (!document.readyState.ToLower().Equals("complete")))
                        {
                            return true;
                        }
                        // To handle pages reloading again and again.
                        if (!string.IsNullOrEmpty(lastServicedURL) && (logonConfig.URL.ToLower().Equals(lastServicedURL.ToLower())))
                        {
                            return true;
                        }
                        // Recorded before the form work, so a second thread arriving during or
                        // after this pass sees the URL as serviced.
                        lastServicedURL = logonConfig.URL;// Couples the provider xml with BHO logic.

                        if (document.body == null)
                        {
                            Log(string.Format("Document Body is null"));
                            return false;
                        }
                        // The owning document is fetched through the body element and used for the
                        // form lookup.
                        HTMLDocument mainDoc = (HTMLDocument)document.body.document;
                        if (mainDoc == null)
                        {
                            return false;
                        }

                        forms = ((DispHTMLDocument)mainDoc).getElementsByTagName("form");
                        if (forms == null)
                        {
                            Log(string.Format("No form element found"));
                            return false;
                        }
                        // Reset so the "Passing Credentials" toast reflects only the values filled
                        // in this pass.
                        credentialsSubmitted = false;
                        foreach (HTMLControl hc in logonConfig.HTMLControlList)
                        {
                            // A "script" control treats ControlID as script text. It runs that
                            // script, shows the logon toast and returns, so any controls after it
                            // are never handled.
                            if (hc.ControlType.ToLower().Equals("script"))
                            {
                                Log(string.Format("Executing script {0}", hc.ControlID));
                                ExecuteJavaScript(hc.ControlID);
                                DisplayMessage(string.Format("Logging you into {0}", logonConfig.DisplayName));
                                return true;
                            }
                            foreach (IHTMLElement form in forms)
                            {
                                bool bIsFormName = false;
                                object nameAttribute = form.getAttribute("name", 0);
                                object idAttribute = form.getAttribute("id", 0);
                                // A control with no FormName is skipped entirely, because this
                                // break leaves the form loop before any search.
                                if (string.IsNullOrEmpty(hc.FormName))
                                {
                                    break;
                                }
                                // The form's id is checked first and its name only when the id did
                                // not match. Both comparisons ignore case.
                                if (idAttribute != null)
                                {
                                    string id = idAttribute as string;
                                    if (hc.FormName.ToLower().Equals(id.ToLower()))
                                    {
                                        bIsFormName = true;
                                    }
                                }
                                if (!bIsFormName && (nameAttribute != null))
                                {
                                    string name = nameAttribute as string;
                                    if (hc.FormName.ToLower().Equals(name.ToLower()))
                                    {
                                        bIsFormName = true;
                                    }
                                }

                                if (bIsFormName)
                                {
                                    Log(string.Format("Form Found {0}", hc.FormName));
                                    // An "autosubmit" control replaces the form's action when
                                    // Action is set, submits the form and ends the whole pass.
                                    if (hc.ControlType.ToLower().Equals("autosubmit"))
                                    {
                                        Log(string.Format("Auto submitting form"));
                                        IHTMLFormElement formElement = (IHTMLFormElement)form;
                                        if (formElement != null)
                                        {
                                            if (hc.Action != null)
                                            {
                                                formElement.action = hc.Action;
                                            }
                                            formElement.submit();
                                            DisplayMessage(string.Format("Logging you into {0}", logonConfig.DisplayName));
                                            Marshal.ReleaseComObject(document);
                                            return true;
                                        }
                                    }
                                    // An element's document is its owning page, so ParseForm
                                    // searches the whole document, not only this form's inputs.
                                    HTMLDocument formDoc = (HTMLDocument)form.document;
                                    if ((formDoc != null) && (ParseForm(formDoc, hc, logonConfig.DisplayName)))
                                    {
                                        // Once the control is populated, the other forms are not
                                        // searched for it and the next control is processed.
                                        break;
                                    }
                                    bIsFormName = false;
                                }
                            }
                        }
                        Marshal.ReleaseComObject(document);
                        // Shows the toast only when values were filled but no submit happened in
                        // this pass, and then clears both flags.
                        if ((!formSubmitted) && (credentialsSubmitted))
                        {
                            DisplayMessage(string.Format("Passing Credentials into {0}", logonConfig.DisplayName));
                            formSubmitted = false;
                            credentialsSubmitted = false;
                        }
                    }
                    return bBHOSuccess;
                }
            }
            catch (Exception) { }
            finally { }
            return false;
        }

        void DisplayMessage(string message)
        {
            // The toast request runs on its own thread, so the calling pass does not wait for the
            // command.
            ParameterizedThreadStart ts = new ParameterizedThreadStart(ShowMessageThreadCB);
            Thread t = new Thread(ts);
            t.Start(message);
        }

        void ShowMessageThreadCB(object message)
        {
            string cmdOutput = string.Empty;
            // The toast text is appended after two spaces; the command's result is ignored.
            string cmd = string.Format("sydeTix.BrowserAssistantPlugin.ShowAutoWebLogonToast  {0}", message as string);
            EPCmdProxy.Instance.ExecuteEPCmd(cmd, out cmdOutput);
        }
        
        void ProcessPage(object URL)
        {
            try
            {
                // Blank and filtered URLs stop here, before any command is sent.
                if (IsBlankURL(URL) || IsFilteredURL(URL))
                {
                    return;
                }
                if (URL != null)
                {
                    string url = URL as string;
                    if ((!string.IsNullOrEmpty(lastServicedURL)) && (url.ToLower().Contains(lastServicedURL.ToLower())))
                    {
                        Log(string.Format("URL same as last serviced url. Ignoring"));
                        return;
                    }
                }
                // A blocked site is redirected inside IsBlockedSite, and processing stops for this
                // URL.
                if (IsBlockedSite(URL as string))
                {
                    return;
                }
                string cmdOutput = string.Empty;
                string pageUrl = URL as string;
                string cmd = string.Format(GET_AUTO_LOGON_CONFIG_CMD, pageUrl);
                Log(string.Format("Getting config for url"));
                int ret = EPCmdProxy.Instance.ExecuteEPCmd(cmd, out cmdOutput);
                if ((ret == (int)EPCmdProxy.EPCmdReservedErrCode.OK) && (!string.IsNullOrEmpty(cmdOutput)))
                {
                    Log(string.Format("Recieved config for url {0}",pageUrl));
                    Log(string.Format("Decrypting Data"));
                    // The command output is decrypted and then deserialized into the logon
                    // configuration.
                    string decryptedConfiguration = BHOCrypto.Decrypt(cmdOutput);
                    Log(string.Format("DeSerializing Data"));
                    AutoLogonConfig logonConfig = AutoLogonConfigDB.Deserialize(decryptedConfiguration);
                    // The lock serializes the form pass across the per-document threads. The
                    // earlier lookups are not locked.
                    lock (processLock)
                    {
                        ManipulateHTMLElements(logonConfig);
                    }
                }
                else
                {
                    Log(string.Format("No config for url "));
                }
            }
            catch (Exception e)
            {
                // Exceptions from any step are only logged, through another background thread.
                string str = string.Format("BHO:ProcessPage Exception {0}", e.Message);
                Log(str);
            }
        }

        // Call when each document is completed
        public void OnDocumentComplete(Object pDisp, ref Object URL)
        {
            // pDisp is not examined, so each completed document is handled by its URL alone, on
            // its own new thread. The event handler returns at once.
            ParameterizedThreadStart ts = new ParameterizedThreadStart(ProcessPage);
            Thread t = new Thread(ts);
            t.Start(URL);
        }

        /// <summary>
        /// Registration Handler
        /// </summary>
        /// <param name="type"></param>
        [ComRegisterFunction]
        public static void RegisterBHO(Type type)
        {
            try
            {
                // Opens the browser helper object key under HKLM for writing and creates it when
                // it does not exist.
                RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(GetRegistryKey(), true);
                if (registryKey == null)
                {
                    registryKey = Registry.LocalMachine.CreateSubKey(GetRegistryKey());
                }

                // The "B" format gives the class GUID in braces, for example
                // {8a194578-81ea-4850-9911-13ba2d71efbd}.
                string guid = type.GUID.ToString("B");
                RegistryKey ourKey = registryKey.OpenSubKey(guid);

                if (ourKey == null)
                {
                    ourKey = registryKey.CreateSubKey(guid);
                }

                // NoExplorer is set to 1 only when absent, so an existing value is kept on
                // re-registration.
                if (ourKey.GetValue("NoExplorer") == null)
                {
                    ourKey.SetValue("NoExplorer", 1);
                }

                // A second DWORD marker is written under the same rule.
                if (ourKey.GetValue("sydeTix") == null)
                {
                    ourKey.SetValue("sydeTix", 1);
                }

                registryKey.Close();
                ourKey.Close();
            }
            catch (Exception ex)
            {
                // Registration errors are shown in a message box instead of being thrown.
                MessageBox.Show(string.Format("Exception in RegisterBHO {0}",ex.ToString()));
            }
        }

        /// <summary>
        /// unregister handler
        /// </summary>
        /// <param name="type"></param>
        [ComUnregisterFunction]
        public static void UnregisterBHO(Type type)
        {
            try
            {
                RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(GetRegistryKey(), true);
                string guid = type.GUID.ToString("B");

                if (registryKey != null)
                {
                    // Passing false means no exception is thrown when the GUID key is already
                    // gone. The parent key is left in place.
                    registryKey.DeleteSubKey(guid, false);
                }
            }
            catch (Exception) { }
            finally { }
        }

        /// <summary>
        /// Implementation of IObjectWithSite
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="ppvSite"></param>
        /// <returns></returns>
        public int GetSite(ref Guid guid, out IntPtr ppvSite)
        {
            try
            {
                // Gets an IUnknown for the stored browser and queries it for the requested
                // interface. The temporary reference is released, and the pointer in ppvSite
                // carries its own reference for the caller. The QueryInterface HRESULT is returned
                // as is.
                IntPtr punk = Marshal.GetIUnknownForObject(webBrowser);
                int hr = Marshal.QueryInterface(punk, ref guid, out ppvSite);
                Marshal.Release(punk);
                return hr;
            }
            catch (Exception) { }
            finally { }
            // Reached after an exception, for example when no browser has been stored. It returns
            // 0 with a null pointer.
            ppvSite = IntPtr.Zero;
            return 0;
        }
    }
}

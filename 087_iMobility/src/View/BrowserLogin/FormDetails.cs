/*
 * Describes an HTML input element and the form it belongs to. The focus and mouse handlers set
 * WasUsed. FormatDetails then turns a used element into one HTMLControl tag with every attribute
 * XML-escaped, encrypting text and password values through BrowserLoginCrypto. For a checkbox it
 * records the checked attribute instead of the value.
 */
using System;
using System.Security;
using System.Windows.Forms;

using sydeTix;
using sydeTix.Logger;

namespace iMobility.View.BrowserLogin
{
    internal abstract class FormDetails
    {
        public String FormName { get; set; }

        public String FormID { get; set; }
    }

    internal class ElementDetails : FormDetails
    {
        private const String format = "<HTMLControl name=\"{0}\" id=\"{1}\" type=\"{2}\" value=\"{3}\" formName=\"{4}\" formID=\"{5}\"/>";
        private readonly HtmlElement _element;
        private readonly AppLog _log = new AppLog("BL: ", true);
        public ElementDetails(HtmlElement element)
        {
            _element = element;
        }

        public HtmlElement Element { get { return _element; } }

        public String ElementName { get; set; }

        public String ElementID { get; set; }

        public String InputType { get; set; }

        public Boolean WasUsed { get; set; }

        public String Value { get; set; }

        /// <summary>
        /// Returns an empty string for an unused element, and also when any exception is caught and
        /// logged, for instance from a null InputType. A checkbox is read from checked only when
        /// its Value attribute is non-empty; otherwise an empty value is written.
        /// </summary>
        public String FormatDetails()
        {
            var details = String.Empty;

            try
            {
                if (WasUsed)
                {
                    _log.Info("Element Name {0} Element ID {1} InputType {2} was used", ElementName, ElementID, InputType);
                    var value = _element.GetAttribute("Value");
                    if (!String.IsNullOrEmpty(value))
                    {
                        switch (InputType.ToLower())
                        {
                            case "password":
                            case "text":
                                value = BrowserLoginCrypto.Encrypt(value);
                                break;
                            case "checkbox":
                                value = _element.GetAttribute("checked");
                                break;
                        }
                    }
                    else
                        value = String.Empty;

                    details = String.Format(format, SecurityElement.Escape(ElementName), SecurityElement.Escape(ElementID),
                        SecurityElement.Escape(InputType), SecurityElement.Escape(value), SecurityElement.Escape(FormName),
                        SecurityElement.Escape(FormID));
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            return details;
        }

        /// <summary>
        /// None of the three handlers ever resets WasUsed, so a single focus or click marks the
        /// element used for good.
        /// </summary>
        public void Element_LostFocus(Object sender, HtmlElementEventArgs e)
        {
            WasUsed = true;
        }

        public void Element_GainedFocus(Object sender, HtmlElementEventArgs e)
        {
            WasUsed = true;
        }

        public void Element_MouseDown(Object sender, HtmlElementEventArgs e)
        {
            WasUsed = true;
        }
    }
}

namespace sydeTix.WebAuthConfigDefs
{
    /// <summary>
    /// A new instance has empty name and default value, ctrlType 0 (unknown) and executed false;
    /// Gateway hands one out when no key matches.
    /// </summary>
    public class HtmlCtrlConfig
    {
        public string   ctrlName = "";        // name of the html control
        public string   defaultValue = "";    // Default value of the html control as found in the file.
                                          // This serves as a marker for replacement.
        public int      ctrlType;        // What type of control this is. Either vbSubmitButton,
                                          // vbScriptButton, hrefButton etc.
        public bool     executed;    // Has this control already been hit some number of times.
                                          // For example, hit the Logout button in the testcase only once.
    };
}

/*
 * Holds the fixed texts that the wizard screens show as guidance, prompts and results, kept as
 * public static fields that are read by name.
 */
using System;

namespace ODFWizard
{
    /// <summary>
    /// The fields are not readonly, so any code can replace a text at runtime, and later reads then
    /// see the new value.
    /// </summary>
    public static class ODFWizardDetailMSG
    {
        public static string selDeviceType = "Select the Device Type (GSM or CDMA).";
        public static string next = "Click Next to proceed ...";
        public static string selectDevice = "Select the Modem of the device to be ODF integrated.";
        public static string devDetecting = "Detecting the devices... it will take 3 to 4 minutes";
        public static string noDevice = "No device Detected. Exit this Wizard, plug in the device and launch the Wizard again.";
        public static string selDeviceInfo = "Details of selected device is shown above. Click Next to configure additional settings.";
        public static string selDeviceSettings = "Select the settings needed and click Next to proceed.";
        public static string selDeviceFamily = "Select the Device Family for RAT Mode Setting.";
        public static string selectOS = "OS needs to be selected.";
        public static string selectDevSettings = "Select the settings needed and Click Next to proceed.";
        /// <summary>
        /// Both this text and PrevStopServiceMessage offer to stop the service on Yes. They differ
        /// on No: here No exits the wizard, while in PrevStopServiceMessage No continues without
        /// stopping the service.
        /// </summary>
        public static string StopServiceMessage = "To Use this tool, iMobility service will have to be stopped. Click Yes to stop the service. Click No to Exit the Wizard.";
        public static string PrevStopServiceMessage = "Service Is running. Click Yes to stop the service and proceed. Click NO to continue";
        public static string secXmlValidation = "Successfully validated the configuration files. Click Test to test the ODF integration through OM. Click Save to save the xml files to a custom location. Click Finish to Exit the tool.";
        /// <summary>
        /// Contains a CR LF pair, so the instruction about Previous shows on its own line.
        /// </summary>
        public static string testmsg = "Generated ODF files(File names) have been copied to active profile directory for test run. If the test is successful, please save the files using Save and click Finish to exit the Wizard.\r\nTo make any modifications to the Configuration, Click Previous";
        public static string savmsg = "Files have been saved successfully. Please click Finish to exit the Wizard.";
    }
}

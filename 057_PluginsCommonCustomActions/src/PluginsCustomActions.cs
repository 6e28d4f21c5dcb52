using System;
using System.Collections;
using System.Configuration.Install;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using System.Security.Permissions;

namespace PluginsCommonCustomActions
{
    [RunInstaller(true)]
    public class PluginsCustomActions : System.Configuration.Install.Installer
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        // name of event source
        private string sSource = "PluginsCustomActions";
        // name of the event log
        private string sLog = "Application";


        public PluginsCustomActions()
        {
            // This call is required by the Designer.
            InitializeComponent();

            // set up the event log stuff
            if (!EventLog.SourceExists(sSource))
            {
                // Creating an event source needs administrative rights.
                EventLog.CreateEventSource(sSource, sLog);
            }
        }

        [SecurityPermission(SecurityAction.Demand)]
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            EventLog.WriteEntry(sSource, "Install() is called.");
        }

        // register at commit time
        [SecurityPermission(SecurityAction.Demand)]
        public override void Commit(IDictionary savedState)
        {
            // Base Commit runs before registration, so nested installers commit even if
            // registration fails.
            base.Commit(savedState);
            EventLog.WriteEntry(sSource, "Commit() is called");

            // do registration here
            try
            {
                // get the path that was passed form the installer object

                string sPath = Context.Parameters["targ"];
                // get rid of the trailing backslash
                string sTarget = sPath.TrimEnd(new char[] { '\\' }); 
                EventLog.WriteEntry(sSource, sTarget);

                // now form the target of the regsvr32.exe call
                string sDllTarget = sTarget + "\\OesisCom.dll";
                EventLog.WriteEntry(sSource, sDllTarget);

                // check existence of the dll
                if (!File.Exists(sDllTarget))
                {
                    string sDLLFail = "Dll is not found in " + sDllTarget;
                    EventLog.WriteEntry(sSource, sDLLFail);
                    // A missing DLL ends Commit quietly; setup is not failed.
                    return;
                }

                // /s keeps regsvr32 from showing message boxes; the quotes keep an install path
                // with spaces as one argument.
                string sArg = "/s \"" + sDllTarget + "\"";
                EventLog.WriteEntry(sSource, sArg); 

                // call regsvr32.exe silently to register the Dll
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.Arguments = sArg;
                psi.FileName = "regsvr32.exe ";
                psi.CreateNoWindow = true;

                // Process.Start returns as soon as regsvr32 is launched; nothing waits for it or
                // reads its exit code, so the entry below only records that it was started.
                Process.Start(psi);
                EventLog.WriteEntry(sSource, "Registered oesiscom.dll");
            }
            catch (Exception oEX)
            {
                // failed to register, log it and go on
                EventLog.WriteEntry(sSource, oEX.Message);
                // The exception is swallowed here, so Commit never throws and setup finishes
                // without the DLL registered.
                EventLog.WriteEntry(sSource, "Failed to register oesiscom.dll");
             }
            


        }

        [SecurityPermission(SecurityAction.Demand)]
        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
        }

        
        // unregister the oesisCom.dll
        [SecurityPermission(SecurityAction.Demand)]
        public override void Uninstall(IDictionary savedState)
        {

            EventLog.WriteEntry(sSource, "Uninstall() is called");

            string sDLLreg = Context.Parameters["targ"];
            // If the "targ" parameter is absent, sDLLreg is null and this throws; Uninstall has no
            // catch, so the exception reaches the installer.
            string sDllregTarget = sDLLreg.TrimEnd(new char[] { '\\' });
            EventLog.WriteEntry(sSource, sDllregTarget);
            
            // Trimming first avoids a doubled backslash, e.g. "C:\App\" gives
            // "C:\App\OesisCom.dll".
            string sTarget = sDllregTarget + "\\OesisCom.dll";
            EventLog.WriteEntry(sSource, sTarget);

            // /u unregisters; the path must be built the same way as in Commit to hit the same
            // registration.
            string sRegArg = "/u /s \"" + sTarget + "\"";
            EventLog.WriteEntry(sSource, sRegArg);

            // call regsvr32.exe silently to unregister the Dll
            ProcessStartInfo psir = new ProcessStartInfo();
            psir.Arguments = sRegArg;
            psir.FileName = "regsvr32.exe ";
            psir.CreateNoWindow = true;

            Process.Start(psir);

            EventLog.WriteEntry(sSource, "Unregistered oesiscom.dll");

            base.Uninstall(savedState);
            
        }
        

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if( components != null )
                    components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
        #endregion
    }
}

/*
 * Drives the last wizard page, which writes the generated XML files either into the active profile
 * for a test run or into a folder the user picks. Both commands hand a directory to
 * ODFWizardXMLStore.SaveXMLFiles and then report the written file names. GetFileNames builds those
 * names from the device type and the XP, Vista and Win7 flags in SelectedDeviceInfo. The chosen
 * save folder is remembered in a record file under the common application data LOGS folder and
 * offered as the default next time.
 */
using sydeTix.galroLor;
using System;
using System.IO;
using System.Windows.Input;
using Microsoft.Win32;
using sydeTix.Presentation.ComponentModel;
using sydeTix.UIPluginApp.ViewModel;
namespace ODFWizard.ViewModel
{
    public class ODFWizardSaveFilesVM : BaseNotifyPropertyChanged
    {
        public ODFWizardSaveFilesVM()
        {
            InitCommands();
            // Tells the shared helper that the wizard has reached the save page.
            ODFWizardHelper.Instance.FilesSavePage = true;
            DisplayData = SelectedDeviceInfo.Instance.DisplayData;
            if (SelectedDeviceInfo.Instance.DeviceType == DeviceTypeEnum.GSM)
            {
                DeviceTypeXML = "MBLiteGprs.xml";
            }
            else
            {
                DeviceTypeXML = "MBLiteCdma.xml";
            }
            DetailsMsg = ODFWizardDetailMSG.secXmlValidation;
        }

        private void InitCommands()
        {
            // Both handlers ignore the command parameter.
            Test = new RelayCommand((o) => OnTest());
            Save = new RelayCommand((o) => OnSave());
        }


        public ICommand Test
        {
            get;
            private set;
        }

        public ICommand Save
        {
            get;
            private set;
        }
        public void OnSave()
        {
            string desktopFolder = Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            SaveFileDialog saveFile = new SaveFileDialog();
            ODFWizardSavePath obj;
            string savePath;
            // Location of the record that remembers the last save folder. Whether it exists
            // decides both the suggested file name and whether the record is updated or created
            // after saving.
            string savePathFile = Path.Combine(CurrentUserUtils.GetCommonUserAppDataPath(), "LOGS\\" + Consts.ODFFilePath);
            bool savePathFileExists = File.Exists(savePathFile);
            if (savePathFileExists)
            {
                obj = new ODFWizardSavePath();
                savePath = obj.ReadSavedPath();
                // When the record exists but holds no path, no file name is suggested, and the
                // Desktop fallback below does not apply.
                if (!string.IsNullOrEmpty(savePath))
                {
                    if (SelectedDeviceInfo.Instance.DeviceType == DeviceTypeEnum.GSM)
                    {
                        saveFile.FileName = Path.Combine(savePath, "MBLiteGprs.xml");
                    }
                    else
                    {
                        saveFile.FileName = Path.Combine(savePath, "MBLiteCdma.xml");
                    }
                }
            }
            else if (SelectedDeviceInfo.Instance.DeviceType == DeviceTypeEnum.GSM)
            {
                saveFile.FileName = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop), "MBLiteGprs.xml");
            }
            else
            {
                saveFile.FileName = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop), "MBLiteCdma.xml");
            }
            saveFile.Filter = "XML Config files (.xml)|*.xml";
            saveFile.AddExtension = true;
            saveFile.Title = "ODF Wizard Files";
            saveFile.OverwritePrompt = true;
            saveFile.CheckPathExists = true;
            if (saveFile.ShowDialog() == true)
            {
                // Only the folder of the chosen name is passed to SaveXMLFiles; the file name
                // typed in the dialog is not.
                bool saved = ODFWizardXMLStore.SaveXMLFiles(Path.GetDirectoryName(saveFile.FileName));
                obj = new ODFWizardSavePath();
                // The folder is recorded whether or not the save succeeded.
                if (savePathFileExists)
                {
                    obj.WritePath(Path.GetDirectoryName(saveFile.FileName));
                }
                else
                {
                    obj.CreateXML(Path.GetDirectoryName(saveFile.FileName));
                }
                // On failure, DetailsMsg keeps its earlier text.
                if (saved)
                {
                    DetailsMsg = "Files(" + GetFileNames() + ")have been saved successfully. Please click Finish to exit the Wizard.";
                }
            }
        }

        /// <summary>
        /// Writes the files straight into the active profile directory, then starts the named
        /// service. IsTaskProgress is true only while these calls run.
        /// </summary>
        private void OnTest()
        {
            IsTaskProgress = true;
            string profilePath = ActivePath.GetActiveProfilePath();
            ODFWizardXMLStore.SaveXMLFiles(profilePath);
            ODFWizardHelper.Instance.StartService("iMobilityService");
            IsTaskProgress = false;
            DetailsMsg = "Generated files (" + GetFileNames() + ") copied to profile directory. If the test is successful, please save the files using Save. Click Finish to exit the Wizard. Click Previous to modify configuration.";
        }
        
        /// <summary>
        /// Builds the comma-separated list shown in status messages. For example, GSM with XP and
        /// Win7 set gives "MBLiteGprs.xml, AdminWWDevices.xml, AdminWWDevicesWin7.xml". For other
        /// device types the CDMA file name is prefixed with ODFWizardDetailMSG.savmsg.
        /// </summary>
        private string GetFileNames()
        {
            string devices;
            if (SelectedDeviceInfo.Instance.DeviceType == DeviceTypeEnum.GSM)
            {
                devices = "MBLiteGprs.xml";
            }
            else
            {
                devices = ODFWizardDetailMSG.savmsg + "MBLiteCdma.xml";
            }
            if (SelectedDeviceInfo.Instance.XP)
            {
                devices = devices + ", AdminWWDevices.xml";
            }
            if (SelectedDeviceInfo.Instance.Vista)
            {
                devices = devices + ", AdminWWDevicesVista.xml";
            }
            if (SelectedDeviceInfo.Instance.Win7)
            {
                devices = devices + ", AdminWWDevicesWin7.xml";
            }
            return devices;
        }

        #region public attributes

        private string _displayData;
        public string DisplayData
        {
            get
            {
                return _displayData;
            }
            set
            {
                SetValue(ref _displayData, value, "DisplayData");
            }
        }

        /// <summary>
        /// Name of the device file, set once in the constructor from the device type.
        /// </summary>
        private string _deviceTypeXML;
        public string DeviceTypeXML
        {
            get
            {
                return _deviceTypeXML;
            }
            set
            {
                SetValue(ref _deviceTypeXML, value, "DeviceTypeXML");
            }
        }

        private string _detailsMsg;
        //Detals Message
        public string DetailsMsg
        {
            get
            {
                return _detailsMsg;
            }
            set
            {
                SetValue(ref _detailsMsg, value, "DetailsMsg");
            }

        }

        private bool _isTaskProgress;
        public bool IsTaskProgress
        {
            get
            {
                return _isTaskProgress;
            }
            set
            {
                SetValue(ref _isTaskProgress, value, "IsTaskProgress");
            }
        }
        #endregion
    }
}

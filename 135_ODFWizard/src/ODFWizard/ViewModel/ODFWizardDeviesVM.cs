using sydeTix.Presentation.ComponentModel;

namespace ODFWizard.ViewModel
{
    /// <summary>
    /// The devices page: the device type chosen, the detection in progress and the page's message.
    /// </summary>
    public class ODFWizardDeviesVM : BaseNotifyPropertyChanged
    {
        private string _detailsMsg = ODFWizardDetailMSG.selDeviceType;
        private bool _isDevDetectProcess;
        private DeviceTypeEnum _deviceType;

        public string DetailsMsg
        {
            get { return _detailsMsg; }
            set { SetValue(ref _detailsMsg, value, "DetailsMsg"); }
        }

        public bool IsDevDetectProcess
        {
            get { return _isDevDetectProcess; }
            set { SetValue(ref _isDevDetectProcess, value, "IsDevDetectProcess"); }
        }

        public DeviceTypeEnum DeviceType
        {
            get { return _deviceType; }
            set { SetValue(ref _deviceType, value, "DeviceType", "IsGSM", "IsCDMA"); }
        }

        /// <summary>
        /// The GSM and CDMA choices of the page, as the device type.
        /// </summary>
        public bool IsGSM
        {
            get { return DeviceType == DeviceTypeEnum.GSM; }
            set { if (value) DeviceType = DeviceTypeEnum.GSM; }
        }

        public bool IsCDMA
        {
            get { return DeviceType == DeviceTypeEnum.CDMA; }
            set { if (value) DeviceType = DeviceTypeEnum.CDMA; }
        }
    }
}

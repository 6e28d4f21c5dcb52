/*
 * Holds the read-only details of the device picked earlier in the wizard so they can be displayed.
 * DisplayDeviceInfo copies the port description, PnP enumerator, PnP ID, class GUID, manufacturer
 * and model from the shared SelectedDeviceInfo instance into this view model's fields. Each
 * property setter goes through SetValue from BaseNotifyPropertyChanged, but that copy writes the
 * fields directly.
 */
using sydeTix.Presentation.ComponentModel;

namespace ODFWizard.ViewModel
{
    public  class ODFWizardDeviceInfoVM :BaseNotifyPropertyChanged
    {
        #region Default ctor

        /// <summary>
        /// Only the help text is set here. The six device fields stay null until DisplayDeviceInfo
        /// runs, so that call must follow construction before the page has anything to show.
        /// </summary>
        public ODFWizardDeviceInfoVM()
        {
           

            //Intialize the details message.
            DetailsMsg = ODFWizardDetailMSG.selDeviceInfo;

            
        }

        #endregion


        #region Private variables

        private string _portName;

        private string _pnPEnum;

        private string _pnPID;

        private string _deviceClassGUID;

        private string _manufacturer;

        private string _model;

        private string _detailsMsg;
       
       


        #endregion

        #region Public attributes
        
        
        //Pot Name
        public string PortName
        {
            get
            {
                return _portName;
            }
            set
            {
                SetValue(ref _portName, value, "PortName");
            }
        }

        //PNP Enumerator.

        public string PnPEnum
        {
            get
            {
                return _pnPEnum;
            }
            set
            {
                SetValue(ref _pnPEnum, value, "PnPEnum");
            }

        }

        //PnP ID
        public string PnPID
        {
            get
            {
                return _pnPID;
            }
            set
            {
                SetValue(ref _pnPID, value, "PnPID");
            }

        }

        //Device class GUID

        public string DeviceClassGUID
        {
            get
            {
                return _deviceClassGUID;
            }
            set
            {
                SetValue(ref _deviceClassGUID, value, "DeviceClassGUID");
            }

        }

        //Manifacture

        public string Manufacturer
        {
            get
            {
                return _manufacturer;
            }
            set
            {
                SetValue(ref _manufacturer, value, "Manufacturer");
            }

        }

        //Model
        public string Model
        {
            get
            {
                return _model;
            }
            set
            {
                SetValue(ref _model, value, "Model");
            }

        }

       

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

        

        #endregion

        #region Public Methods
        

        public void DisplayDeviceInfo()
        {
            // These lines assign the backing fields, not the properties, so SetValue is not called
            // for any of the six values. PortName receives the port's deviceDesc, not a separate
            // port name.
            _portName = SelectedDeviceInfo.Instance.modemport.deviceDesc;
            _pnPEnum = SelectedDeviceInfo.Instance.modemport.pnPEnum;
            _pnPID = SelectedDeviceInfo.Instance.modemport.PnPID;
            _deviceClassGUID = SelectedDeviceInfo.Instance.modemport.deviceClassGUID;
            // Manufacturer and model are read from the device record itself. The other four values
            // come from its modemport member.
            _manufacturer = SelectedDeviceInfo.Instance.manufacturer;
            _model = SelectedDeviceInfo.Instance.model;
        }


        #endregion
    }
}

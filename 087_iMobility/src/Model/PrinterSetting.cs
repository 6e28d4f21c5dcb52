using sydeTix.Presentation.ComponentModel;
using iMobility.Resources;

namespace iMobility.Model
{
    /// <summary>
    /// Represents a configurable printer setting.
    /// </summary>
    public class PrinterSetting : BaseModel
    {
        #region Fields

        /// <summary>
        /// This key is placed in Error when a default-printer change is requested but no printer is
        /// chosen.
        /// </summary>
        public const string NP_SELECT_DEFAULT_PRINTER = "NP_SELECT_DEFAULT_PRINTER";

        private PrinterInfo _printerInfo;
        private bool _changeDefaultPrinter;
        #endregion

        #region Constructor
        /// <summary />
        public PrinterSetting()
        {
            InitValidation();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets printer info unique for a network printer.
        /// </summary>
        public PrinterInfo PrinterInfo
        {
            get { return _printerInfo; }
            set { SetValue(ref _printerInfo, value, "PrinterInfo"); }
        }

        /// <summary>
        /// Gets or sets value that indicates whether printer must change or not.
        /// </summary>
        /// <remarks>
        /// Generally when this property is changed, Applier must reset printer to the appropriate state.
        /// </remarks>
        public bool ChangeDefaultPrinter
        {
            get { return _changeDefaultPrinter; }
            set
            {
                // Side effects run only on a real change. Turning the change off clears
                // PrinterInfo, and PrinterInfo is always re-raised so its validator runs again.
                if (SetValue(ref _changeDefaultPrinter, value, "ChangeDefaultPrinter"))
                {
                    if (!_changeDefaultPrinter)
                    {
                        this.PrinterInfo = null;
                    }
                    OnPropertyChanged("PrinterInfo");
                }
            }
        }
        #endregion

        #region Methods
      
        /// <inheritdoc />
        public override object Clone()
        {
            var clone = new PrinterSetting();
            clone.CopyFrom(this);
            return clone;
        }

        /// <summary>
        /// Sets values from another PrinterSetting.
        /// </summary>
        /// <param name="other">Another PrinterSetting to copy values from.</param>
        public void CopyFrom(PrinterSetting other)
        {
            // A null printer stays null. Otherwise the printer is deep-cloned so the copy owns its
            // own instance.
            _printerInfo = other._printerInfo == null ? null : (PrinterInfo) other._printerInfo.Clone();
            _changeDefaultPrinter = other._changeDefaultPrinter;
            base.CopyFrom(other);
        }

        private void InitValidation()
        {
            SetPropertyValidator(ValidatePrinterSetting, "PrinterInfo");
        }

        private string ValidatePrinterSetting(string propertyName)
        {
            // Error is set only in this case and never cleared here, so the returned value keeps
            // whatever Error already held.
            if (this.ChangeDefaultPrinter && this.PrinterInfo == null)
            {
                Error = NP_SELECT_DEFAULT_PRINTER;
            }
            return Error;
        }
        #endregion
    }
}

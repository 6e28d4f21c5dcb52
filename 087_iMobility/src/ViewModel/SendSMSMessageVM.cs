/*
 * Holds the state of the send-SMS window: recipient text, message text, a length counter, progress
 * values and the form mode. Property validators check both inputs and report the result through
 * Error codes. SplitMessage breaks a long message into numbered parts for the send loop. The
 * constructor enters edit mode, creates the commands and validators, and subscribes to device
 * updates on App.DeviceDispatcher. CleanUp removes that subscription, and the removal of a mobile
 * data adapter closes the window.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;

using iMobility.Model;
using iMobility.Resources;
using iMobility.Util;
using sydeTix.ClientDefinitions;
using sydeTix.Logger;
using sydeTix.Presentation.ComponentModel;
using sydeTix.Presentation.Threading;

namespace iMobility.ViewModel
{
    internal partial class SendSMSMessageVM : BaseWindowViewModel
    {
        #region Enums and Constants

        public const string RECIPIENTS_EMPTY = "RECIPIENTS_EMPTY";
        public const string SMSMESSAGE_EMPTY = "SMSMESSAGE_EMPTY";
        public const string SMSMESSAGE_LIMIT_EXCEED = "SMSMESSAGE_LIMIT_EXCEED";
        public const string MAX_RECIPIENTS = "MAX_RECIPIENTS";
        public const string INVALID_CHAR = "INVALID_CHAR";

        /// <summary>
        /// Messages may be up to 800 characters; up to 160 go as one SMS, and longer ones are cut
        /// into 154-character parts so the "(k/n) " prefix fits: "(1/6) " is 6 characters, giving
        /// 160.
        /// </summary>
        private const int MAX_SMSMESSAGE_LENGTH = 800;
        private const int SMSMESSAGE_LENGTH = 160;
        private const int SMSMESSAGE_SPLIT_LENGTH = 154;

        public const string EDITSMS_MODE = "EDITSMS_MODE";
        public const string SENDPROGRESS_MODE = "SENDPROGRESS_MODE";
        /// <summary>
        /// The semicolon separates numbers; parentheses, dots and hyphens are stripped before
        /// sending.
        /// </summary>
        private const string SupportedRecipientChars = "1234567890#*+().-;";

        /// <summary>
        /// Milliseconds the send thread pauses after each recipient and before the window closes.
        /// </summary>
        private const int DisplayTime = 1200;
        #endregion Enums and Constants

        #region Class Members

        private string _recipientNumbers;
        private string _message;
        private double _sendProgressValue;
        private string _smsSendProgressStatus;
        private string _formMode;
        private Thread _smsSendthread;
        private bool _isSMSSendCancelled;
        private string _cancelButtonCaption = StringTable.Get(SRID.String_CancelLabel, "Cancel");
        /// <summary>
        /// Matches the counter format the Message setter produces for an empty message.
        /// </summary>
        private string _contentLength = "(0/160)";
        private char[] _mobileNumberDelimiter = new char[] { ';' };
        private readonly IAppLog _log = new AppLog("", true);

        /// <summary>
        /// Static, so every instance of the window shares one helper.
        /// </summary>
        private static readonly SMSManagerHelper _helper = SMSManagerHelper.Instance;

        #endregion Class Members

        #region Constructor

        public SendSMSMessageVM()
        {
            FormMode = EDITSMS_MODE;
            InitCommands();
            InitValidation();
            // Subscription is queued on the device dispatcher, so the constructor returns before
            // it is in place.
            App.DeviceDispatcher.BeginInvoke(InitSubscriptions);
        }

        #endregion Constructor

        #region Properties

        public string RecipientNumbers
        {
            get
            {
                return _recipientNumbers;
            }
            set
            {
                this.SetValue(ref _recipientNumbers, value, "RecipientNumbers");
            }
        }

        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                this.SetValue(ref _message, value, "Message");

                // A 100-character message shows "(100/160)".
                if (Message.Length <= SMSMESSAGE_LENGTH)
                {
                    ContentLength = string.Format("({0}/{1})", Message.Length, SMSMESSAGE_LENGTH);
                }
                else
                {
                    // The bracketed count is the number of full parts before the last one: 400
                    // characters gives 2 with a remainder of 92, shown as "([2] 92/154)"; 308
                    // characters gives 2 with a remainder of 0, which is adjusted to "([1]
                    // 154/154)". The count uses fixed 154-character blocks, while SplitText breaks
                    // at whitespace.
                    int msgPartsCount = Message.Length / SMSMESSAGE_SPLIT_LENGTH;
                    int msgPartsLastLength = Message.Length % SMSMESSAGE_SPLIT_LENGTH;

                    if (msgPartsLastLength == 0)
                    {
                        msgPartsCount--;
                        msgPartsLastLength = SMSMESSAGE_SPLIT_LENGTH;
                    }

                    ContentLength = string.Format("([{0}] {1}/{2})", msgPartsCount, msgPartsLastLength, SMSMESSAGE_SPLIT_LENGTH);
                }
            }
        }

        /// <summary>
        /// Gets or sets the form result
        /// </summary>
        public bool Result
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the send progress value
        /// </summary>
        public double SendProgressValue
        {
            get
            {
                return _sendProgressValue;
            }
            set
            {
                this.SetValue(ref _sendProgressValue, value, "SendProgressValue");
            }
        }

        /// <summary>
        /// Gets the sms send progress status
        /// </summary>
        public string SMSSendProgressStatus
        {
            get
            {
                return _smsSendProgressStatus;
            }
            set
            {
                this.SetValue(ref _smsSendProgressStatus, value, "SMSSendProgressStatus");
            }
        }

        public string CancelButtonCaption
        {
            get
            {
                return _cancelButtonCaption;
            }
            set
            {
                this.SetValue(ref _cancelButtonCaption, value, "CancelButtonCaption");
            }
        }

        public string ContentLength
        {
            get
            {
                return _contentLength;
            }
            set
            {
                this.SetValue(ref _contentLength, value, "ContentLength");
            }
        }

        public string FormMode
        {
            get
            {
                return _formMode;
            }
            set
            {
                this.SetValue(ref _formMode, value, "FormMode");
            }
        }

        public Window ParentWindow
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the list of sms message sent
        /// </summary>
        public SMSMessages SentMessages
        {
            get;
            set;
        }

        #endregion Properties

        #region Public Methods

        private void OnDeviceUpdate(CDeviceEventArg deviceArgs)
        {
            // Close the send sms window when a mobile broadband adapter is removed.
            if (deviceArgs.AdapterInfo.AdapterType == sydeTix.Constants.EnumMediaType.MobileData &&
                deviceArgs.AdapterChangeType == sydeTix.Constants.EnumAdapterChangeType.DEVICE_REMOVED)
            {
                // Queues CloseWindow on the dispatcher instead of calling it directly from the
                // device callback.
                Dispatcher.BeginInvoke(new Action(CloseWindow));
            }
        }

        public void CommitChanges()
        {
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Cleans up the class object
        /// </summary>
        protected override void CleanUp()
        {
            // Undoes the subscription made in InitSubscriptions.
            SdkCache.UnsubscribeDeviceUpdates(OnDeviceUpdate);
        }

        #endregion Protected Methods

        #region Private Methods

        private void InitSubscriptions()
        {
            SdkCache.SubscribeDeviceUpdates(OnDeviceUpdate);
        }

        private void InitValidation()
        {
            SetPropertyValidator(ValidateRecipientNumbers, "RecipientNumbers");
            SetPropertyValidator(ValidateSMSMessage, "Message");
        }

        /// <summary>
        /// Later checks overwrite Error, so a number list with a bad character and more than 10
        /// entries reports MAX_RECIPIENTS; ";;;" contains only allowed characters but splits into
        /// nothing, which gives RECIPIENTS_EMPTY.
        /// </summary>
        private string ValidateRecipientNumbers(string propertyName)
        {                     
            if (string.IsNullOrEmpty(RecipientNumbers))
            {
                Error = RECIPIENTS_EMPTY;
            }
            else
            {
                char[] chars = RecipientNumbers.ToCharArray();

                foreach (char ch in chars)
                {
                    if (!SupportedRecipientChars.Contains(ch.ToString()))
                    {
                        Error = INVALID_CHAR;
                        break;
                    }
                }

                string[] mobileNumbers = RecipientNumbers.Split(_mobileNumberDelimiter, StringSplitOptions.RemoveEmptyEntries);
                
                if (mobileNumbers != null && mobileNumbers.Length > 0)
                {
                    if (mobileNumbers.Length > 10)
                    {
                        Error = MAX_RECIPIENTS;
                    }
                }
                else
                {
                    Error = RECIPIENTS_EMPTY;
                }
            }
            return Error;
        }

        private string ValidateSMSMessage(string propertyName)
        {
            if (string.IsNullOrEmpty(Message))
            {
                Error = SMSMESSAGE_EMPTY;
            }
            else
            {
                // Only the 800-character ceiling is enforced here; splitting of longer texts
                // happens at send time.
                if (Message.Length > MAX_SMSMESSAGE_LENGTH)
                {
                    Error = SMSMESSAGE_LIMIT_EXCEED;
                }
            }
            return Error;
        }

        /// <summary>
        /// Breaks text into chunks of at most margin characters, ending each at the last whitespace
        /// and dropping that whitespace. With margin 5, "hello world" gives "hello" and "world". A
        /// word with no whitespace to break on is cut hard: "abcdefgh" gives "abcde" and "fgh".
        /// </summary>
        private List<string> SplitText(string text, int margin)
        {
            int start = 0, end;
            var lines = new List<string>();

            while ((end = start + margin) < text.Length)
            {
                // Steps end back to a whitespace character, stopping at start if the chunk
                // contains none.
                while (char.IsWhiteSpace(text[end]) == false && end > start)
                {
                    end--;
                }

                if (end == start)
                {
                    end = start + margin;
                }

                lines.Add(text.Substring(start, end - start));
                // Skips the single whitespace character that ended the chunk so that the next
                // chunk does not begin with it.
                start = char.IsWhiteSpace(text[end]) ? end + 1 : end;
            }

            if (start < text.Length)
            {
                lines.Add(text.Substring(start));
            }

            return lines;
        }

        private List<string> SplitMessage()
        {
            // Null tells the send loop to send the message unchanged as a single SMS.
            if (Message.Length <= SMSMESSAGE_LENGTH)
            {
                return null;
            }

            var splitLines = SplitText(Message, SMSMESSAGE_SPLIT_LENGTH);

            int totalLines = splitLines.Count;
            var newLines = new List<string>();

            int count = 0;

            foreach (string line in splitLines)
            {
                // Each part is numbered against the final count, for example "(1/3) ...", "(2/3)
                // ...", "(3/3) ...".
                newLines.Add(string.Format("({0}/{1}) {2}", ++count, totalLines, line));
            }
            return newLines;
        }

        #endregion Private Methods
    }
}

/*
 * Represents one SMS as a WPF Freezable whose values are dependency properties. The XML attributes
 * on the CLR wrappers let XmlSerializer store the index, timestamp, phone numbers and flags as
 * attributes and the text as an element. Setting the TimeStamp string parses it into the read-only
 * DateTime property. Marking a message as new clears its read flag. CreateInstanceCore supplies
 * the new instance that Freezable cloning needs.
 */
using System;
using System.Windows;
using System.Xml.Serialization;
using System.Globalization;

namespace iMobility.Model
{
	[Serializable]
	public class SMSMessage : Freezable
	{
		#region Dependency Properties

		/// <summary>
		/// Default metadata value is zero, boxed as ushort to match the property type.
		/// </summary>
		public static readonly DependencyProperty MessageIndexProperty =
				DependencyProperty.Register("MessageIndex", typeof(ushort), typeof(SMSMessage), new UIPropertyMetadata((ushort)0));

		public static readonly DependencyProperty TimeStampProperty =
				DependencyProperty.Register("TimeStamp", typeof(string), typeof(SMSMessage), new UIPropertyMetadata(null, OnTimeStampChanged));

		/// <summary>
		/// The key is private, so only this class can set DateTime; other code reads it through the
		/// public DateTimeProperty.
		/// </summary>
		private static readonly DependencyPropertyKey DateTimePropertyKey =
				DependencyProperty.RegisterReadOnly("DateTime", typeof(DateTime), typeof(SMSMessage), new UIPropertyMetadata(default(DateTime)));
		public static readonly DependencyProperty DateTimeProperty = DateTimePropertyKey.DependencyProperty;

		public static readonly DependencyProperty PhoneNumberProperty =
				DependencyProperty.Register("PhoneNumber", typeof(string), typeof(SMSMessage), new UIPropertyMetadata(null));

		public static readonly DependencyProperty ToPhoneNumberProperty =
	DependencyProperty.Register("ToPhoneNumber", typeof(string), typeof(SMSMessage), new UIPropertyMetadata(null));

		public static readonly DependencyProperty IsNewMessageProperty =
				DependencyProperty.Register("IsNewMessage", typeof(bool), typeof(SMSMessage), new UIPropertyMetadata(false, OnIsNewMessageChanged));

		public static readonly DependencyProperty IsReadMessageProperty =
		DependencyProperty.Register("IsReadMessage", typeof(bool), typeof(SMSMessage), new UIPropertyMetadata(false));

		public static readonly DependencyProperty MessageProperty =
				DependencyProperty.Register("Message", typeof(string), typeof(SMSMessage), new UIPropertyMetadata(null));

		#endregion
		#region CLR Properties

		[XmlAttribute("MessageIndex")]
		public ushort MessageIndex
		{
			get { return (ushort)GetValue(MessageIndexProperty); }
			set { SetValue(MessageIndexProperty, value); }
		}

		[XmlAttribute("TimeStamp")]
		public string TimeStamp
		{
			get { return (string)GetValue(TimeStampProperty); }
			set { SetValue(TimeStampProperty, value); }
		}
		/// <summary>
		/// Runs only when TimeStamp actually changes, so setting the same string again does not
		/// parse it again. XmlSerializer sets TimeStamp through its setter, so loaded messages get
		/// their DateTime here.
		/// </summary>
		private static void OnTimeStampChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var message = (SMSMessage)d;
			var format = new DateTimeFormatInfo();
			// This pattern tells the parser to read dates with the two-digit year first, then the
			// month, then the day.
			format.ShortDatePattern = "yy/MM/dd";

			DateTime newTime = DateTime.Now;
			// A null timestamp is passed to the parser as an empty string.
			DateTime.TryParse((string)e.NewValue ?? string.Empty, format, DateTimeStyles.None, out newTime);
			message.DateTime = newTime;
		}

		/// <summary>
		/// Kept out of the XML because it is rebuilt from TimeStamp whenever TimeStamp is set.
		/// </summary>
		[XmlIgnore]
		public DateTime DateTime
		{
			get { return (DateTime)GetValue(DateTimeProperty); }
			private set { SetValue(DateTimePropertyKey, value); }
		}

		[XmlAttribute("PhoneNumber")]
		public string PhoneNumber
		{
			get { return (string)GetValue(PhoneNumberProperty); }
			set { SetValue(PhoneNumberProperty, value); }
		}

		[XmlAttribute("ToPhoneNumber")]
		public string ToPhoneNumber
		{
			get { return (string)GetValue(ToPhoneNumberProperty); }
			set { SetValue(ToPhoneNumberProperty, value); }
		}

		[XmlAttribute("IsNewMessage")]
		public bool IsNewMessage
		{
			get { return (bool)GetValue(IsNewMessageProperty); }
			set { SetValue(IsNewMessageProperty, value); }
		}
		private static void OnIsNewMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var message = (SMSMessage)d;
			// Only a change to true clears the read flag; clearing IsNewMessage leaves
			// IsReadMessage unchanged.
			if ((bool)e.NewValue)
			{
				message.IsReadMessage = false;
			}
		}

		[XmlAttribute("IsReadMessage")]
		public bool IsReadMessage
		{
			get { return (bool)GetValue(IsReadMessageProperty); }
			set { SetValue(IsReadMessageProperty, value); }
		}

		[XmlElement("Message")]
		public string Message
		{
			get { return (string)GetValue(MessageProperty); }
			set { SetValue(MessageProperty, value); }
		}

		#endregion
		#region Overrides

		public override string ToString()
		{
			// Returns the message text, which can be null.
			return Message;
		}

		#endregion
		#region Implementation of Freezable

		protected override Freezable CreateInstanceCore()
		{
			// Freezable clone operations call this to get the blank instance they then copy values
			// into.
			return new SMSMessage();
		}

		#endregion
	}
}

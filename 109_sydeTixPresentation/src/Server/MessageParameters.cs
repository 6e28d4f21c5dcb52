/*
 * Turns string arrays into argument objects for message boxes, combo-box prompts, progress
 * windows, toasts, details-section text and generic windows. An abstract base holds every parsed
 * field as protected state, and each derived type exposes only the subset it needs through
 * properties. Two entry points build a fresh instance. FromLegacyArgs reads fixed positions.
 * FromAdvancedArgs walks slash-prefixed flags, where a flag that takes a value records a pending
 * state that the next non-flag token consumes. Shared static helpers turn tokens into message
 * text, enum values and clamped time spans.
 */
using sydeTix.galroLor;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace sydeTix.Presentation.Server
{
    /// <summary>
    /// Base argument for messages
    /// </summary>
    public abstract class MessageArg
    {
        #region Data members

        /// <summary>
        /// Both parsing paths fill these fields, but derived types read _message and _title with
        /// different meanings: GenericWindowArg treats them as an assembly filename and a class
        /// name.
        /// </summary>
        protected string _message;
        protected string _title;
        /// <summary>
        /// Stays null unless /lifetime is followed by a token. Once set it is never null, because
        /// ParseTimeSpan returns zero for text it cannot read.
        /// </summary>
        protected TimeSpan? _lifetime;
        protected bool _noAutoReset;
        protected MessageBoxButton _buttons;
        protected MessageBoxImage _icon;
        protected MessageBoxResult _defaultResult;
        protected bool _toast;
        protected bool _topmost;
        protected bool _showAgainCheck;
        /// <summary>
        /// Null until an /options flag appears. FromAdvancedArgs then swaps the list for a
        /// read-only wrapper, so Add fails after parsing.
        /// </summary>
        protected IList<string> _options;
        /// <summary>
        /// These stay null unless their flag is followed by text that Double.TryParse accepts under
        /// the current culture.
        /// </summary>
        protected double? _minimum;
        protected double? _maximum;
        protected double? _position;
        /// <summary>
        /// Only ever set to true, by /indeterminate or /isindeterminate; null means neither flag
        /// was given.
        /// </summary>
        protected bool? _isIndeterminate;
        protected bool _close;
        protected bool _allowUserClose;
        protected string _resultVar;

        #endregion

        /// <summary>
        /// Builds a fresh instance and lets the virtual ParseLegacyArgs fill it, so a derived
        /// override reads its extra positions after the base has read message and title.
        /// </summary>
        internal static T FromLegacyArgs<T>(String[] argv) where T : MessageArg, new()
        {
            T arg = new T();
            arg.ParseLegacyArgs(argv);
            return arg;
        }

        /// <summary>
        /// Legacy arguments are positional: argv[0] is not read, argv[1] is the message and argv[2]
        /// the title, each empty when absent. Toast is switched on for every legacy call.
        /// </summary>
        protected virtual void ParseLegacyArgs(String[] argv)
        {
            _toast = true;
            _message = (argv.Length > 1) ? ParseMessage(argv[1]) : String.Empty;
            _title = (argv.Length > 2) ? ParseTitle(argv[2]) : String.Empty;
        }

        /// <summary>
        /// argv[0] is not read. For example, {x, "Hello", "/title", "Caption", "/buttons", "yesno"}
        /// gives message Hello and title Caption, and hands yesno to the button parser.
        /// </summary>
        internal static T FromAdvancedArgs<T>(String[] argv) where T : MessageArg, new()
        {
            T arg = new T();
            // swch carries the value-taking flag seen last, so the next non-flag token knows which
            // field it fills.
            MessageFlag swch = MessageFlag.None;

            int iArg = 1;
            // A leading message is taken only when argv[1] is non-empty and does not start with a
            // slash; iArg then moves past it so the loop does not read it again.
            arg._message = (argv.Length > 1 && !String.IsNullOrEmpty(argv[1]) && argv[1][0] != '/') ? ParseMessage(argv[iArg++]) : String.Empty;

            for (; iArg < argv.Length; iArg++)
            {
                string _arg = argv[iArg];
                // Empty tokens are skipped and leave any pending flag in place.
                if (!String.IsNullOrEmpty(_arg))
                {
                    if (_arg[0] == '/')
                        arg.ParseFlag(_arg, ref swch);
                    else
                        arg.ParseContent(_arg, ref swch);
                }
            }

            // Wrapping waits until every token is read, because ParseContent still adds to the
            // list during the loop.
            if (arg._options != null)
                arg._options = new ReadOnlyCollection<string>(arg._options);

            return arg;
        }

        private enum MessageFlag
        {
            None = 0,
            Title = 1,
            Message = 2,
            Buttons = 3,
            Icon = 4,
            Lifetime = 5,
            DefaultResult = 6,
            ResultVar = 7,
            Toast = 8,
            Topmost = 9,
            NoAutoReset = 10,
            ShowAgain = 11,
            Options = 12,
            Minimum = 13,
            Maximum = 14,
            Position = 15,
            Indeterminate = 16,
            AllowUserClose = 17,
            Close = 18
        }
        /// <summary>
        /// Matching ignores case after the leading slash. Value flags set swch, while switch-only
        /// flags write their field directly and leave swch untouched, so in "/title /toast Hi" the
        /// text Hi still becomes the title. Unknown flags change nothing.
        /// </summary>
        private void ParseFlag(string arg, ref MessageFlag swch)
        {
            string str = arg.Substring(1).ToLowerInvariant();

            switch (str)
            {
            case "message":
                swch = MessageFlag.Message;
                break;
            case "title":
            case "caption":
                swch = MessageFlag.Title;
                break;
            case "buttons":
                swch = MessageFlag.Buttons;
                break;
            case "icon":
                swch = MessageFlag.Icon;
                break;
            case "autodismiss":
            case "lifetime":
                swch = MessageFlag.Lifetime;
                break;
            case "defaultresult":
                swch = MessageFlag.DefaultResult;
                break;
            case "resultvar":
                swch = MessageFlag.ResultVar;
                break;
            case "options":
                swch = MessageFlag.Options;
                // Reuses an existing list, so several /options flags add to one list.
                _options = _options ?? new List<string>();
                break;
            case "minimum":
                swch = MessageFlag.Minimum;
                break;
            case "maximum":
                swch = MessageFlag.Maximum;
                break;
            case "position":
                swch = MessageFlag.Position;
                break;
            case "indeterminate":
            case "isindeterminate":
                _isIndeterminate = true;
                break;
            case "close":
                _close = true;
                break;
            case "toast":
                _toast = true;
                break;
            case "topmost":
                _topmost = true;
                break;
            case "noautoreset":
                _noAutoReset = true;
                break;
            case "showagain":
                _showAgainCheck = true;
                break;
            case "hasblosebutton":
            case "hasclosebutton":
                _allowUserClose = true;
                break;
            }
        }
        /// <summary>
        /// Consumes the pending flag. swch is reset first so each flag takes a single value, and a
        /// token with no pending flag falls to the default branch.
        /// </summary>
        private void ParseContent(string arg, ref MessageFlag swch)
        {
            var prevSwch = swch;
            swch = MessageFlag.None;

            switch (prevSwch)
            {
            case MessageFlag.Message:
                _message = ParseMessage(arg);
                break;
            case MessageFlag.Title:
                _title = ParseTitle(arg);
                break;
            case MessageFlag.Buttons:
                _buttons = ParseButtons(arg);
                break;
            case MessageFlag.Icon:
                _icon = ParseIcon(arg);
                break;
            case MessageFlag.Lifetime:
                _lifetime = ParseTimeSpan(arg);
                break;
            case MessageFlag.DefaultResult:
                _defaultResult = ParseDefaultResult(arg);
                break;
            case MessageFlag.ResultVar:
                _resultVar = arg;
                break;
            case MessageFlag.Options:
                _options.Add(arg);
                // Options re-arm swch, so every later non-flag token is added until another value
                // flag appears; "/options a b c" yields three entries.
                swch = MessageFlag.Options;
                break;
            case MessageFlag.Minimum:
                {
                    double minimum;
                    // A value that TryParse rejects leaves the field as it was, which is null if
                    // it was never set.
                    if (Double.TryParse(arg, out minimum))
                        _minimum = minimum;
                    break;
                }
            case MessageFlag.Maximum:
                {
                    double maximum;
                    if (Double.TryParse(arg, out maximum))
                        _maximum = maximum;
                    break;
                }
            case MessageFlag.Position:
                {
                    double position;
                    if (Double.TryParse(arg, out position))
                        _position = position;
                    break;
                }
            default:
                Logger.Logic.Fail("Unhandled switch: {0}", prevSwch);
                break;
            }
        }

        #region Parsers
        
        /// <summary>
        /// Turns each two-character backslash-n sequence into a real newline, so Line1\nLine2 typed
        /// with a literal backslash shows on two lines.
        /// </summary>
        protected static string ParseMessage(string s)
        {
            // Check for \n
            if (s.Contains("\\n"))
                return s.Replace(@"\n", "\n");
            return s;
        }
        protected static string ParseTitle(string s)
        {
            return s;
        }
        protected static MessageBoxButton ParseButtons(string s)
        {
            return ParseEnum(s, MessageBoxButton.OK);
        }
        protected static MessageBoxImage ParseIcon(string s)
        {
            return ParseEnum(s, MessageBoxImage.None);
        }
        protected static MessageBoxResult ParseDefaultResult(string s)
        {
            return ParseEnum(s, MessageBoxResult.None);
        }
        /// <summary>
        /// Returns defaultValue when EnumUtil.TryParse reports failure; ParseButtons, ParseIcon and
        /// ParseDefaultResult pass OK, None and None.
        /// </summary>
        protected static T ParseEnum<T>(string s, T defaultValue = default(T)) where T : struct
        {
            T value;
            return (EnumUtil.TryParse<T>(s, true, out value)) ? value : defaultValue;
        }

        /// <remarks>
        /// Time spans can be specified either using <see cref="TimeSpan.TryParse"/>,
        /// in which case a plain TimeSpan value will be parse, or alternatively as
        /// a number with an optional suffix (h, m or s); a number without a suffix
        /// is treated as being in milliseconds.
        /// </remarks>
        protected static TimeSpan ParseTimeSpan(string s, TimeSpan defaultValue = default(TimeSpan))
        {
            double number;
            // Starts at defaultValue, so null or empty input returns it unchanged.
            TimeSpan lifetime = defaultValue;

            if (!String.IsNullOrEmpty(s))
            {
                // The unit path runs when the text is a plain number or when TimeSpan.TryParse
                // rejects it. The number check comes first and short-circuits, so "1500" is read
                // as 1500 milliseconds and not as TimeSpan's bare-integer days. Only non-numeric
                // text that TimeSpan accepts, such as "00:00:05", keeps the TimeSpan result, and
                // that result is not clamped.
                if (Double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, NumberFormatInfo.InvariantInfo, out number) || 
                    !TimeSpan.TryParse(s, out lifetime))
                {
                    s = s.ToLowerInvariant();
                    // TimeSpan.TryParse writes zero into lifetime when it fails, so the default is
                    // restored before the unit path.
                    lifetime = defaultValue;
                    // 'a' means no unit letter was seen, which selects milliseconds below.
                    var unit = 'a';
                    var numberS = "";
                    // Keeps digits, signs, decimal points and exponents, and takes the last of 's',
                    // 'h' or 'm' as the unit. Other letters are dropped, so "2ms" becomes 2 seconds.
                    foreach (var c in s)
                    {
                        switch (c)
                        {
                        case '0':
                        case '1':
                        case '2':
                        case '3':
                        case '4':
                        case '5':
                        case '6':
                        case '7':
                        case '8':
                        case '9':
                        case '.':
                        case '-':
                        case '+':
                            numberS += c;
                            break;
                        case 'e':
                            // An exponent marker is kept only right after a digit, so "1e3" gives
                            // 1000 milliseconds while an 'e' in other text is dropped.
                            if (numberS.Length > 0 && Char.IsDigit(numberS[numberS.Length - 1]))
                                numberS += c;
                            break;
                        case 's':
                        case 'h':
                        case 'm':
                            unit = c;
                            break;
                        }
                    }
                    // Drops a trailing exponent marker, so "5e" still parses as 5.
                    numberS = numberS.TrimEnd('e');
                    // Text with no usable digits, such as "abc", leaves lifetime at defaultValue,
                    // which is zero when called from ParseContent.
                    if (!String.IsNullOrEmpty(numberS) &&
                        Double.TryParse(numberS, NumberStyles.Float | NumberStyles.AllowThousands, NumberFormatInfo.InvariantInfo, out number))
                    {
                        // "90s" gives 90 seconds and "1.5h" gives 90 minutes. "2min" gives 2
                        // minutes, since 'm' is the only unit letter in it.
                        switch (unit)
                        {
                            case 'h':
                                lifetime = TimeSpan.FromHours(number);
                                break;
                            case 'm':
                                lifetime = TimeSpan.FromMinutes(number);
                                break;
                            case 's':
                                lifetime = TimeSpan.FromSeconds(number);
                                break;
                            default:
                                lifetime = TimeSpan.FromMilliseconds(number);
                                break;
                        }
                        // Clamps to the range zero to 24 hours: "48h" becomes 24 hours and "-5"
                        // becomes zero.
                        if (lifetime > TimeSpan.FromHours(24d))
                            lifetime = TimeSpan.FromHours(24d);
                        else if (lifetime < TimeSpan.Zero)
                            lifetime = TimeSpan.Zero;
                    }
                }
            }

            return lifetime;
        }

        #endregion

        // Cache of System.Enum values hashed by case-insensitive token.
        static readonly Dictionary<Type, Dictionary<string, object>> _typeToEnumValues
            = new Dictionary<Type, Dictionary<string, object>>();
    }
    
    #region Derivatives

    /// <summary>
    /// Argument for <see cref="PresentationServerCommand.GenericWindow"/>.
    /// </summary>
    public class GenericWindowArg : MessageArg
    {
        /// <summary>
        /// The filename of the assembly that defines the Window class to instantiate.
        /// </summary>
        public string AssemblyFilename
        {
            // Reuses the message slot, filled from legacy argv[1] or from the leading or /message
            // token.
            get { return _message; }
        }

        /// <summary>
        /// The name of the Window class to instantiate.
        /// </summary>
        public string ClassName
        {
            // Reuses the title slot, filled from legacy argv[2] or from the /title or /caption
            // value.
            get { return _title; }
        }
    }

    /// <summary>
    /// Argument for <see cref="PresentationServerCommand.MessageBoxEx"/>.
    /// </summary>
    public sealed class MessageBoxExArg : MessageArg
    {
        /// <summary>
        /// The message to display.
        /// </summary>
        public string Message
        {
            get { return _message; }
        }

        /// <summary>
        ///  The title of the message box.
        /// </summary>
        public string Title
        {
            get { return _title; }
        }

        /// <summary>
        /// <para>How long until the message will be dismissed automatically.</para>
        /// <para>This amount does not include the time before AutoResetNotifications kicks in./para>
        /// <para>A null value indicates that the message should be left up until the user manually dismisses it.</para>
        /// </summary>
        public TimeSpan? Lifetime
        {
            get { return _lifetime; }
        }

        /// <summary>
        /// True only when /noautoreset was given; legacy parsing never sets it.
        /// </summary>
        public bool NoAutoReset
        {
            get { return _noAutoReset; }
        }

        /// <summary>
        /// A value that specifies the buttons to display in the message box.
        /// </summary>
        public MessageBoxButton Buttons
        {
            get { return _buttons; }
        }

        /// <summary>
        /// A value that specifies the icon to display in the message box.
        /// </summary>
        public MessageBoxImage Icon
        {
            get { return _icon; }
        }

        /// <summary>
        /// A value that specifies the default result of the message box.
        /// </summary>
        public MessageBoxResult DefaultResult
        {
            get { return _defaultResult; }
        }

        public bool Toast
        {
            get { return _toast; }
        }

        public bool Topmost
        {
            get { return _topmost; }
        }

        public bool ShowAgainCheck
        {
            get { return _showAgainCheck; }
        }

        /// <summary>
        /// Not filled by either parser; it starts null and can be set by code holding the argument.
        /// </summary>
        public bool? ShowAgainResult { get; set; }

        internal string ResultVar
        {
            get { return _resultVar; }
        }

        /// <summary>
        /// Extends the legacy positions: argv[3] selects buttons and argv[4] the icon. A missing
        /// position gives the enum's zero value, which is OK for MessageBoxButton and None for
        /// MessageBoxImage.
        /// </summary>
        protected override void ParseLegacyArgs(string[] argv)
        {
            base.ParseLegacyArgs(argv);
            _buttons = (argv.Length > 3) ? ParseButtons(argv[3]) : 0;
            _icon = (argv.Length > 4) ? ParseIcon(argv[4]) : 0;
        }
    }

    /// <summary>
    /// Argument for <see cref="PresentationServerCommand.MessageComboBox"/>.
    /// </summary>
    public sealed class MessageComboBoxArg : MessageArg
    {
        public string Message
        {
            get { return _message; }
        }

        public string Title
        {
            get { return _title; }
        }

        /// <summary>
        /// <para>How long until the message will be dismissed automatically.</para>
        /// <para>This amount does not include the time before AutoResetNotifications kicks in./para>
        /// <para>A null value indicates that the message should be left up until the user manually dismisses it.</para>
        /// </summary>
        public TimeSpan? Lifetime
        {
            get { return _lifetime; }
        }

        public bool NoAutoReset
        {
            get { return _noAutoReset; }
        }

        /// <summary>
        /// Null when /options never appeared; otherwise a read-only list in token order.
        /// </summary>
        public IList<string> Options
        {
            get { return _options; }
        }

        /// <summary>
        /// Not filled by either parser; it starts null and can be set by code holding the argument.
        /// </summary>
        public string SelectedOption { get; set; }

        internal string ResultVar
        {
            get { return _resultVar; }
        }
    }

    /// <summary>
    /// Argument for <see cref="PresentationServerCommand.MessageProgress"/>.
    /// </summary>
    public sealed class MessageProgressArg : MessageArg
    {
        public string Message
        {
            get { return _message; }
        }

        public string Title
        {
            get { return _title; }
        }

        public bool? IsIndeterminate
        {
            get { return _isIndeterminate; }
        }

        /// <summary>
        /// The minimum value of the progress bar.
        /// </summary>
        public double? Minimum
        {
            get { return _minimum; }
        }

        public double? Maximum
        {
            get { return _maximum; }
        }

        public double? Position
        {
            get { return _position; }
        }

        public bool AllowUserClose
        {
            get { return _allowUserClose; }
        }

        /// <summary>
        /// Set by /close, which takes no value.
        /// </summary>
        public bool Close
        {
            get { return _close; }
        }
    }

    /// <summary>
    /// Argument for <see cref="PresentationServerCommand.ShowInDetailsSection"/>.
    /// </summary>
    public sealed class ShowInDetailsSectionArg : MessageArg
    {
        public string Message
        {
            get { return _message; }
        }
    }

    /// <summary>
    /// Argument for <see cref="PresentationServerCommand.MessageBox"/>.
    /// </summary>
    public sealed class MessageToastArg : MessageArg
    {
        public string Message
        {
            get { return _message; }
        }

        public string Title
        {
            get { return _title; }
        }

        public TimeSpan? Lifetime
        {
            get { return _lifetime; }
        }

        public bool NoAutoReset
        {
            get { return _noAutoReset; }
        }

        public MessageBoxButton Buttons
        {
            get { return _buttons; }
        }

        public MessageBoxImage Icon
        {
            get { return _icon; }
        }

        /// <summary>
        /// Legacy calls put the icon at argv[3]. Buttons are not read from legacy arguments and
        /// keep their zero value.
        /// </summary>
        protected override void ParseLegacyArgs(String[] argv)
        {
            base.ParseLegacyArgs(argv);
            _icon = (argv.Length > 3) ? ParseIcon(argv[3]) : 0;
        }
    }

    #endregion
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Input;
using sydeTix.galroLor;
using System.Windows.Threading;

namespace iMobility.ViewModel
{
    #region ConnectionPromptOption

    /// <summary>
    /// Base class for an option shown in a connection prompt.
    /// </summary>
    [ContentProperty("Description")]
    public abstract class ConnectionPromptOption : Freezable, IDataErrorInfo, INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets an ID to seperate options.
        /// </summary>
        [Localizability(LocalizationCategory.NeverLocalize, Readability = Readability.Unreadable)]
        public string ID
        {
            get { return (string)GetValue(IDProperty); }
            set { SetValue(IDProperty, value); }
        }

        /// <summary>
        /// ID: ConnectionPromptOption
        /// Gets or sets an ID to seperate options.
        /// </summary>
        public static readonly DependencyProperty IDProperty = DependencyProperty.Register("ID", typeof(string), typeof(ConnectionPromptOption), new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets a Prefix to add before international codes, for example.
        /// </summary>
        [Localizability(LocalizationCategory.Text)]
        public string Prefix
        {
            get { return (string)GetValue(PrefixProperty); }
            set { SetValue(PrefixProperty, value); }
        }

        /// <summary>
        /// Prefix: ConnectionPromptOption
        /// Gets or sets a Prefix to add before international codes, for example.
        /// </summary>
        public static readonly DependencyProperty PrefixProperty = DependencyProperty.Register("Prefix", typeof(string), typeof(ConnectionPromptOption), new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets a Postfix to add after international codes, for example.
        /// </summary>
        [Localizability(LocalizationCategory.Text)]
        public string Postfix
        {
            get { return (string)GetValue(PostfixProperty); }
            set { SetValue(PostfixProperty, value); }
        }

        /// <summary>
        /// Postfix: ConnectionPromptOption
        /// Gets or sets a Postfix to add after international codes, for example. 
        /// </summary>
        public static readonly DependencyProperty PostfixProperty = DependencyProperty.Register("Postfix", typeof(string), typeof(ConnectionPromptOption), new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets a description of what should be entered in this field
        /// </summary>
        [Localizability(LocalizationCategory.Text)]
        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        /// <summary>
        /// Description: ConnectionPromptOption
        /// Gets or sets a description of what should be entered in this field
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(ConnectionPromptOption), new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the element visibility.
        /// </summary>
        [Localizability(LocalizationCategory.None, Readability = Readability.Unreadable)]
        public Visibility Visibility
        {
            // Backed by UIElement.VisibilityProperty through AddOwner, so it shares that
            // property's identifier and its default of Visible.
            get { return (Visibility)GetValue(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }

        /// <summary>
        /// Visibility: ConnectionPromptOption
        /// </summary>
        public static readonly DependencyProperty VisibilityProperty = UIElement.VisibilityProperty.AddOwner(typeof(ConnectionPromptOption));

        /// <summary>
        /// Gets or sets a value whether this option should receive the focus
        /// </summary>
        [Localizability(LocalizationCategory.None, Readability = Readability.Unreadable)]
        public bool ShouldFocus
        {
            get { return (bool)GetValue(ShouldFocusProperty); }
            set { SetValue(ShouldFocusProperty, value); }
        }

        /// <summary>
        /// ShouldFocus: ConnectionPromptOption
        /// </summary>
        public static readonly DependencyProperty ShouldFocusProperty = DependencyProperty.Register("ShouldFocus", typeof(bool), typeof(ConnectionPromptOption), new UIPropertyMetadata(false));

        /// <summary>
        /// Gets or sets whether this item is editable.
        /// </summary>
        public bool IsEditable
        {
            // Defaults to true for every option except combo boxes, which override the default to
            // false in their static constructor.
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        /// <summary>
        /// IsEditable: ConnectionPromptOption
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register("IsEditable", typeof(bool), typeof(ConnectionPromptOption), new UIPropertyMetadata(true));

        /// <summary>
        /// Gets or sets an error message.
        /// </summary>
        public string Error
        {
            // Changing Error raises PropertyChanged for "Value", so bindings on Value ask
            // IDataErrorInfo again and show or clear the message. The same string also serves as
            // IDataErrorInfo.Error.
            get { return (string)GetValue(ErrorProperty); }
            set { SetValue(ErrorProperty, value); }
        }

        /// <summary>
        /// Error: ConnectionPromptOption
        /// </summary>
        public static readonly DependencyProperty ErrorProperty = DependencyProperty.Register("Error", typeof(string), typeof(ConnectionPromptOption), new UIPropertyMetadata(null, OnErrorChanged));

        /// <summary>
        /// On error changed
        /// </summary>
        /// <param name="d">dependency object</param>
        /// <param name="e">event args</param>
        private static void OnErrorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ConnectionPromptOption)d).OnPropertyChanged("Value");
        }

        #region IDataErrorInfo implementation

        /// <summary>
        /// Gets the error message for the property with the given name.
        /// </summary>
        /// <param name="columnName">column name</param>
        public string this[string columnName]
        {
            // Every property name gets the same message, so all bound properties of this option
            // show one error. A null or empty string counts as no error for WPF validation.
            get { return Error; }
        }

        #endregion

        #region INotifyPropertyChanged implementation

        /// <summary>
        /// Occurs when a property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the value of this option.
        /// </summary>
        public object Value
        {
            // Held in a plain field, not a dependency property, so Freezable cloning does not copy
            // it and a clone starts with null. Changes are reported only through PropertyChanged.
            get { return _value; }
            set { SetValue(ref _value, value, "Value"); }
        }

        /// <summary>
        /// Sets the value of a property and notifies other classes about the change.
        /// </summary>
        /// <typeparam name="T">property type</typeparam>
        /// <param name="field">reference to the backing field</param>
        /// <param name="value">new property value</param>
        /// <param name="propertyNames">names of properties to notify about their change</param>
        /// <returns>whether the value changes</returns>
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Only used internally.")]
        protected virtual bool SetValue<T>(ref T field, T value, params string[] propertyNames)
        {
            // Returns true only when the stored value was replaced; an equal value leaves the
            // field untouched and raises nothing.
            bool changed = false;
            // A frozen instance must stay unchanged, so callers should modify a clone instead.
            sydeTix.Logger.Logic.Assert(!IsFrozen, "Instance is frozen, clone the current instance and modify the clone instead.");
            // The null checks keep Equals from being called on null. Null to null is no change,
            // and either side becoming null is a change.
            if (field == null)
                changed = value != null;
            else if (value == null)
                changed = true;
            else
            {
                // Typed equality through IEquatable<T> is tried first; object.Equals is the
                // fallback.
                IEquatable<T> equatable = field as IEquatable<T>;
                if (equatable != null)
                    changed = !equatable.Equals(value);
                else
                    changed = !field.Equals(value);
            }
            if (changed)
            {
                field = value;
                if (PropertyChanged != null)
                {
                    // Each given name raises its own notification. An empty array updates the
                    // field but notifies nobody.
                    foreach (var name in propertyNames)
                    {
                        OnPropertyChanged(name);
                    }
                }
            }
            return changed;
        }

        /// <summary>
        /// Notifies about a change of a property.
        /// </summary>
        /// <param name="propertyName">property name</param>
        private void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot cause a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        private object _value;

        #endregion
    }

    #endregion

    public class ConnectionPromptHyperlink : ConnectionPromptOption, ICommandSource
    {
        /// <summary>
        /// Gets the command property
        /// </summary>
        [Category("Action")]
        [Bindable(true)]
        [Localizability(LocalizationCategory.NeverLocalize)]
        public ICommand Command
        {
            // Command, CommandParameter and CommandTarget reuse the ButtonBase properties through
            // AddOwner, so they share those identifiers and metadata.
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// Command: ConnectionPromptHyperlink (A dependeny property)
        /// </summary>
        public static readonly DependencyProperty CommandProperty = 
            System.Windows.Controls.Primitives.ButtonBase.CommandProperty.AddOwner(
            typeof(ConnectionPromptHyperlink));

        /// <summary>
        /// Gets the command parameter
        /// </summary>
        [Bindable(true), Category("Action")]
        [Localizability(LocalizationCategory.NeverLocalize)]
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        /// <summary>
        /// CommandParameter: ConnectionPromptHyperlink (A dependeny property)
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty = 
            System.Windows.Controls.Primitives.ButtonBase.CommandParameterProperty.AddOwner(
            typeof(ConnectionPromptHyperlink));

        /// <summary>
        /// Gets the command target
        /// </summary>
        [Bindable(true), Category("Action")]
        [Localizability(LocalizationCategory.NeverLocalize)]
        public IInputElement CommandTarget
        {
            get { return (IInputElement)GetValue(CommandTargetProperty); }
            set { SetValue(CommandTargetProperty, value); }
        }

        /// <summary>
        /// CommandTarget: ConnectionPromptHyperlink (A dependeny property)
        /// </summary>
        public static readonly DependencyProperty CommandTargetProperty = 
            System.Windows.Controls.Primitives.ButtonBase.CommandTargetProperty.AddOwner(
            typeof(ConnectionPromptHyperlink));

        /// <summary>
        /// On create new instance of object
        /// </summary>
        /// <returns>freezable object</returns>
        protected override Freezable CreateInstanceCore()
        {
            // Freezable cloning calls CreateInstanceCore, so each option type returns a new
            // instance of its own type.
            return new ConnectionPromptHyperlink();
        }
    }

    /// <summary>
    /// Hyperlinks written as XAML content go into Items.
    /// </summary>
    [ContentProperty("Items")]
    public class ConnectionPromptMultilink : ConnectionPromptOption
    {
        /// <summary>
        /// Dependency property defaults are shared by all instances. This shared empty default is
        /// frozen so it cannot be changed, and each instance gets its own collection in the
        /// constructor.
        /// </summary>
        private static readonly FreezableCollection<ConnectionPromptHyperlink> _emptyItems = new FreezableCollection<ConnectionPromptHyperlink>();

        /// <summary>
        /// Items: ConnectionPromptMultilinks
        /// Gets or sets the clickable hyperlinks
        /// </summary>
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register("Items", typeof(FreezableCollection<ConnectionPromptHyperlink>), typeof(ConnectionPromptMultilink), new UIPropertyMetadata(_emptyItems));

        /// <summary>
        /// ConnectionPromptMultilink statics function
        /// </summary>
        static ConnectionPromptMultilink()
        {
            _emptyItems.Freeze();
        }

        /// <summary>
        /// Gets or sets the clickable hyperlinks.
        /// </summary>
        public FreezableCollection<ConnectionPromptHyperlink> Items
        {
            get { return (FreezableCollection<ConnectionPromptHyperlink>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        /// <summary>
        /// Creates a new ConnectionPromptMultilink instance.
        /// </summary>
        public ConnectionPromptMultilink()
        {
            // Replaces the frozen shared default, so links added to this instance never reach
            // other instances.
            Items = new FreezableCollection<ConnectionPromptHyperlink>();
        }

        /// <summary>
        /// Gets a ConnectionPromptHyperlink instance by its ID
        /// </summary>
        public ConnectionPromptHyperlink GetItemByID(string id)
        {
            // A null or empty id, or a null Items, yields null. IDs match ignoring case, and with
            // duplicate IDs the first one wins.
            return string.IsNullOrEmpty(id) || Items == null
                ? null
                : Items.FirstOrDefault(o => id.Equals(o.ID, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// On create new instance of object
        /// </summary>
        /// <returns>freezable instance</returns>
        protected override Freezable CreateInstanceCore()
        {
            return new ConnectionPromptMultilink();
        }
    }

    public class ConnectionPromptTextBox : ConnectionPromptOption
    {
        /// <summary>
        /// Do we hide the password characters
        /// </summary>
        [Localizability(LocalizationCategory.NeverLocalize)]
        public HideCharacters HideCharacters
        {
            // Defaults to HideCharacters.False.
            get { return (HideCharacters)GetValue(HideCharactersProperty); }
            set { SetValue(HideCharactersProperty, value); }
        }

        /// <summary>
        /// Is this a password text box?
        /// </summary>
        public static readonly DependencyProperty HideCharactersProperty = 
            DependencyProperty.Register("HideCharacters", typeof(HideCharacters), typeof(ConnectionPromptTextBox), 
            new UIPropertyMetadata(HideCharacters.False));

        /// <summary>
        /// Is this a Pin UI. Text box is digits only
        /// </summary>
        [Localizability(LocalizationCategory.NeverLocalize)]
        public bool IsPinMode
        {
            // Defaults to false.
            get { return (bool)GetValue(IsPinModeProperty); }
            set { SetValue(IsPinModeProperty, value); }
        }

        /// <summary>
        /// Is the box pin UI
        /// </summary>
        public static readonly DependencyProperty IsPinModeProperty =
            DependencyProperty.Register("IsPinMode", typeof(bool), typeof(ConnectionPromptTextBox),
            new UIPropertyMetadata(false));

        /// <summary>
        /// Creat new instance of object
        /// </summary>
        /// <returns>freezable instance</returns>
        protected override Freezable CreateInstanceCore()
        {
            return new ConnectionPromptTextBox();
        }
    }

    public class ConnectionPromptComboBox : ConnectionPromptOption
    {
        /// <summary>
        /// Gets or sets the combobox values.
        /// </summary>
        public IEnumerable<string> Values
        {
            // Defaults to null, so the combo box has no entries until Values is set.
            get { return (IEnumerable<string>)GetValue(ValuesProperty); }
            set { SetValue(ValuesProperty, value); }
        }

        /// <summary>
        /// Values: ConnectionPromptComboBox
        /// </summary>
        public static readonly DependencyProperty ValuesProperty = DependencyProperty.Register("Values", typeof(IEnumerable<string>), typeof(ConnectionPromptComboBox), new UIPropertyMetadata(null));

        /// <summary>
        /// ConnectionPromptComboBox statics function
        /// </summary>
        static ConnectionPromptComboBox()
        {
            // Combo boxes start as not editable unless IsEditable is set explicitly.
            IsEditableProperty.OverrideMetadata(typeof(ConnectionPromptComboBox), new UIPropertyMetadata(false));
        }

        /// <summary>
        /// Creat new instance of object
        /// </summary>
        /// <returns>freezable instance</returns>
        protected override Freezable CreateInstanceCore()
        {
            return new ConnectionPromptComboBox();
        }
    }

    public class ConnectionPromptCheckBox : ConnectionPromptOption
    {
        /// <summary>
        /// Creat new instance of object
        /// </summary>
        /// <returns>freezable instance</returns>
        protected override Freezable CreateInstanceCore()
        {
            return new ConnectionPromptCheckBox();
        }
    }
}

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace iMobility.UserControls
{
    /// <summary>
    /// A box for a network key or PIN: typed into a password box while HideCharacters is on,
    /// into a plain text box otherwise; Text holds the value either way.
    /// </summary>
    public class NetworkKeyBox : UserControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(NetworkKeyBox),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));

        public static readonly DependencyProperty HideCharactersProperty = DependencyProperty.Register(
            "HideCharacters", typeof(bool), typeof(NetworkKeyBox), new PropertyMetadata(true, OnHideCharactersChanged));

        readonly PasswordBox _passwordBox = new PasswordBox();
        readonly TextBox _textBox = new TextBox();

        public NetworkKeyBox()
        {
            var grid = new Grid();
            grid.Children.Add(_passwordBox);
            grid.Children.Add(_textBox);
            Content = grid;
            _textBox.SetBinding(TextBox.TextProperty, new Binding("Text") { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            _passwordBox.PasswordChanged += (sender, e) => Text = _passwordBox.Password;
            ApplyHideCharacters();
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool HideCharacters
        {
            get { return (bool)GetValue(HideCharactersProperty); }
            set { SetValue(HideCharactersProperty, value); }
        }

        public new bool Focus()
        {
            return HideCharacters ? _passwordBox.Focus() : _textBox.Focus();
        }

        static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (NetworkKeyBox)d;
            string text = (string)e.NewValue ?? string.Empty;
            if (box._passwordBox.Password != text)
            {
                box._passwordBox.Password = text;
            }
        }

        static void OnHideCharactersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NetworkKeyBox)d).ApplyHideCharacters();
        }

        void ApplyHideCharacters()
        {
            _passwordBox.Visibility = HideCharacters ? Visibility.Visible : Visibility.Collapsed;
            _textBox.Visibility = HideCharacters ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}

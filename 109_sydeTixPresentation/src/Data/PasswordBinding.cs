using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace sydeTix.Presentation.Data
{
    /// <summary>
    /// Ties a PasswordBox to a source object, whose Value (or Password) property gets the typed
    /// password, since PasswordBox.Password cannot be bound. Setting another source (null to
    /// detach) first hands the box's current password to the old one.
    /// </summary>
    public static class PasswordBinding
    {
        public static readonly DependencyProperty BindingSourceProperty = DependencyProperty.RegisterAttached(
            "BindingSource", typeof(object), typeof(PasswordBinding), new PropertyMetadata(null, OnBindingSourceChanged));

        public static object GetBindingSource(DependencyObject d)
        {
            return d.GetValue(BindingSourceProperty);
        }

        public static void SetBindingSource(DependencyObject d, object value)
        {
            d.SetValue(BindingSourceProperty, value);
        }

        static void OnBindingSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = d as PasswordBox;
            if (box == null)
            {
                return;
            }
            box.PasswordChanged -= OnPasswordChanged;
            WritePassword(e.OldValue, box.Password);
            if (e.NewValue != null)
            {
                box.PasswordChanged += OnPasswordChanged;
            }
        }

        static void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            var box = (PasswordBox)sender;
            WritePassword(GetBindingSource(box), box.Password);
        }

        static void WritePassword(object source, string password)
        {
            if (source == null)
            {
                return;
            }
            PropertyInfo property = source.GetType().GetProperty("Value") ?? source.GetType().GetProperty("Password");
            if (property != null && property.CanWrite && property.PropertyType == typeof(string))
            {
                property.SetValue(source, password, null);
            }
        }
    }
}

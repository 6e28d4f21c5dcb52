/*
 * Lets a PasswordBox's password take part in data binding through attached properties. Setting
 * Attach to true subscribes PasswordChanged, which copies the box's text into the Password
 * property. Setting Password, for example from a binding, writes the value back into the box. The
 * private IsUpdating flag is raised while the handler copies the text, so the change callback does
 * not write the same value straight back into the box.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace iMobility.Util
{
    [Obsolete("iMobility.Util.PasswordHelper has been deprecated, use sydeTix.Presentation.Data.PasswordBinding instead.")]
    public static class PasswordHelper
    {
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.RegisterAttached(
                "Password",
                typeof(string),
                typeof(PasswordHelper),
                new PropertyMetadata(string.Empty, OnPasswordPropertyChanged));

        public static readonly DependencyProperty AttachProperty =
            DependencyProperty.RegisterAttached(
                "Attach",
                typeof(bool),
                typeof(PasswordHelper),
                new PropertyMetadata(false, OnAttachChanged));

        private static readonly DependencyProperty IsUpdatingProperty =
            DependencyProperty.RegisterAttached(
                "IsUpdating", typeof(bool), typeof(PasswordHelper));

        public static void SetAttach(DependencyObject dp, bool value) =>
            dp.SetValue(AttachProperty, value);

        public static bool GetAttach(DependencyObject dp) =>
            (bool)dp.GetValue(AttachProperty);

        public static string GetPassword(DependencyObject dp) =>
            (string)dp.GetValue(PasswordProperty);

        public static void SetPassword(DependencyObject dp, string value) =>
            dp.SetValue(PasswordProperty, value);

        private static bool GetIsUpdating(DependencyObject dp) =>
            (bool)dp.GetValue(IsUpdatingProperty);

        private static void SetIsUpdating(DependencyObject dp, bool value) =>
            dp.SetValue(IsUpdatingProperty, value);

        private static void OnPasswordPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Password must only be set on a PasswordBox, because this cast throws for any other
            // element.
            var pBox = (PasswordBox)sender;
            // Unhooking first means the write below cannot raise PasswordChanged, which would
            // otherwise feed the same value back into the property. The handler is hooked again
            // afterwards, so the subscription count is unchanged.
            pBox.PasswordChanged -= PasswordChanged;

            // IsUpdating is true when the change came from the box itself, which already holds the
            // value, so the write is skipped.
            if (!GetIsUpdating(pBox))
                pBox.Password = (string)e.NewValue;

            pBox.PasswordChanged += PasswordChanged;
        }

        private static void OnAttachChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Senders that are not a PasswordBox are ignored here.
            if (sender is PasswordBox passwordBox)
            {
                // Acts on each transition of the flag: true to false removes the handler, and
                // false to true adds it.
                if ((bool)e.OldValue)
                    passwordBox.PasswordChanged -= PasswordChanged;

                if ((bool)e.NewValue)
                    passwordBox.PasswordChanged += PasswordChanged;
            }
        }

        private static void PasswordChanged(object sender, RoutedEventArgs e)
        {
            var passwordBox = sender as PasswordBox;

            // Raising the flag around the set makes OnPasswordPropertyChanged leave the box alone
            // for this update.
            SetIsUpdating(passwordBox, true);
            SetPassword(passwordBox, passwordBox.Password);
            SetIsUpdating(passwordBox, false);
        }
    }
}

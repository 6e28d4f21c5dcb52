/*
 * Manages the network key of a window that edits the selected profile of the PersonalNetworkVM
 * held in DataContext. Setting HasDummyNetworkKey to true writes a fixed string into the key,
 * masks the key box and subscribes two handlers. The first text input or unchecking the hide box
 * sets the flag back to false, which empties the key and unsubscribes both handlers. A real change
 * of security mode or key index also empties the key, and the security mode decides whether the
 * key index controls are shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using iMobility.ViewModel;
using sydeTix.Presentation.ComponentModel;

namespace iMobility.View
{
    internal partial class EditPersonalNetworkWindow
    {
        /// <summary>
        /// Backing field for HasDummyNetworkKey; the setter acts only when the value changes, so
        /// each handler is subscribed at most once per true state.
        /// </summary>
        bool _hasDummyKey;

        public EditPersonalNetworkWindow()
        {
            Loaded += OnWindowLoaded;
            InitializeComponent();
        }


        /// <summary>
        /// Casts DataContext on each access; yields null when DataContext is null and throws when
        /// it holds another type.
        /// </summary>
        PersonalNetworkVM VM
        {
            get { return (PersonalNetworkVM)DataContext; }
        }


        public bool HasDummyNetworkKey
        {
            get { return _hasDummyKey; }

            set
            {
                // The guard keeps subscribe and unsubscribe paired, and setting false when already
                // false leaves a key the user typed untouched.
                if (_hasDummyKey != value)
                {
                    _hasDummyKey = value;

                    if (_hasDummyKey)
                    {
                        VM.SelectedProfile.NetworkKey = "!s^z#;J*)d#~`";
                        nkbNetworkKey.HideCharacters = true;
                        // The first text input or unchecking the hide box turns the flag off, so
                        // the fixed string is gone before the user types or reveals it.
                        nkbNetworkKey.PreviewTextInput += nkbNetworkKey_PreviewTextInput;
                        chkHideCharacters.Unchecked += chkHideCharacters_Unchecked;
                    }
                    else
                    {
                        // Turning the flag off empties the key, so the user starts from nothing
                        // rather than editing the fixed string.
                        VM.SelectedProfile.NetworkKey = string.Empty;
                        nkbNetworkKey.PreviewTextInput -= nkbNetworkKey_PreviewTextInput;
                        chkHideCharacters.Unchecked -= chkHideCharacters_Unchecked;
                    }
                }
            }
        }


        /// <summary>
        /// Empties the key in both states: through the property when the flag is set, which also
        /// removes both handlers, otherwise by writing an empty string directly.
        /// </summary>
        void ClearNetworkKey()
        {
            if (HasDummyNetworkKey)
            {
                HasDummyNetworkKey = false;
            }
            else
            {
                VM.SelectedProfile.NetworkKey = string.Empty;
            }
        }

        void nkbNetworkKey_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            HasDummyNetworkKey = false; // unsubscribes this event handler
        }

        void chkHideCharacters_Unchecked(object sender, RoutedEventArgs e)
        {
            HasDummyNetworkKey = false; // unsubscribes this event handler
        }

        void cbKeyIndex_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // RemovedItems is empty on a first selection, such as OnComboBoxLoaded setting index
            // 0, so the key survives loading and is cleared only on a real change.
            if (e.RemovedItems != null && e.RemovedItems.Count != 0)
            {
                ClearNetworkKey();
            }
        }

        void cbSecurityMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                var securityMode = e.AddedItems[0].ToString();
                // Only WEP-OPEN and WEP-SHARED show the key index label and combo box; any other
                // mode string hides them. Hidden, unlike Collapsed, keeps their layout space.
                var keyVisibility = Visibility.Hidden;

                switch (securityMode)
                {
                    case "WEP-OPEN":
                    case "WEP-SHARED":
                        keyVisibility = Visibility.Visible;
                        break;
                }

                lbKeyIndex.Visibility = keyVisibility;
                cbKeyIndex.Visibility = keyVisibility;
            }

            if (e.RemovedItems != null && e.RemovedItems.Count != 0)
            {
                ClearNetworkKey();
            }
        }

        void OnWindowLoaded(object sender, EventArgs e)
        {
            txtSSID.Focus();
            VM.SelectedProfile.OnAllPropertiesChanged();
        }

        /// <summary>
        /// Shared Loaded handler: selects the first item when a combo box has items but no
        /// selection; an empty combo box keeps index -1.
        /// </summary>
        void OnComboBoxLoaded(object sender, RoutedEventArgs e)
        {
            var cb = (ComboBox)sender;
            if (cb.SelectedIndex == -1 && cb.Items.Count > 0)
            {
                cb.SelectedIndex = 0;
            }
        }
    } // end of class EditPersonalNetworkWindow
} // end of namespace iMobility.View

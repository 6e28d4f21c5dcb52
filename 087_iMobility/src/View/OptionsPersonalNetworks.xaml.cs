/*
 * Options page listing personal network profiles, bound to the PersonalNetworksVM passed in by the
 * caller. The view model's modify and delete commands are stored in ProfileListBox resources under
 * fixed keys, so markup inside the list can reach them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using iMobility.ViewModel;
using sydeTix;
using sydeTix.Logger;
using sydeTix.Presentation.ComponentModel;
using OptionsPage = iMobility.WPFExtensions.OptionsPage;
using MouseButton = System.Windows.Input.MouseButton;
using MouseButtonState = System.Windows.Input.MouseButtonState;

namespace iMobility.View
{
    internal partial class OptionsPersonalNetworks : OptionsPage
    {
        internal OptionsPersonalNetworks(PersonalNetworksVM vm)
        {
            DataContext = vm;
            InitializeComponent();

            ProfileListBox.Resources["ModifyItemCommand"] = vm.ModifyCommand;
            ProfileListBox.Resources["DeleteItemCommand"] = vm.DeleteCommand;
        }


        /// <summary>
        /// Typed access to DataContext; the cast throws if DataContext was replaced by another
        /// type.
        /// </summary>
        PersonalNetworksVM VM
        {
            get { return (PersonalNetworksVM)DataContext; }
        }

    } // end of class OptionsPersonalNetworks
} // end of namespace iMobility.View

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using iMobility.Model;
using iMobility.WPFExtensions;
using iMobility.ViewModel;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.Presentation.ComponentModel;

namespace iMobility.View
{
  /// <summary>
  /// Interaction logic for EditConnectionMethodWindow.xaml
  /// </summary>
  internal partial class EditConnectionMethodWindow : GlassWindow
  {
    public EditConnectionMethodWindow()
    {
      Loaded += OnWindowLoaded;
      Closed += OnWindowClosed;

      // The handler has to be attached before any selection change can start the hide animation.
      // Without it the window would stay faded out and never be rebuilt.
      _hideAnimation.Completed += cbProtocol_HideAnimationCompleted;
      InitializeComponent();
    }

    #region Bindable properties

    public double AuthModeOpacity
    {
      get { return (double)GetValue(AuthModeOpacityProperty); }
      set { SetValue(AuthModeOpacityProperty, value); }
    }

    public static readonly DependencyProperty AuthModeOpacityProperty =
      DependencyProperty.Register("AuthModeOpacity", typeof(double), typeof(EditConnectionMethodWindow), new UIPropertyMetadata(1.0));

    #endregion

    #region Private members

    // Since CampusAuthProtocolFields is a flags enum, it is handy to define this array to be
    // able to visit each field one at a time.
    //
    private static readonly EnumCampusAuthProtocolFields[] _fieldList = new EnumCampusAuthProtocolFields[] {
      EnumCampusAuthProtocolFields.OuterTunnelIdentity,
      EnumCampusAuthProtocolFields.InnerTunnelIdentity,
      EnumCampusAuthProtocolFields.UserCertificate,
      EnumCampusAuthProtocolFields.UsePAC,
      EnumCampusAuthProtocolFields.ValidateServerCertificate,
      EnumCampusAuthProtocolFields.FastReconnect
    };

    //-----------------------------------------------------------------------

    private DoubleAnimation _hideAnimation = new DoubleAnimation(1.0, 0.0, _animationDuration, FillBehavior.HoldEnd);
    /// <summary>
    /// The instance animations use the static _animationDuration. Static fields are initialized
    /// before any instance exists, so the duration is already set here.
    /// </summary>
    private DoubleAnimation _showAnimation = new DoubleAnimation(0.0, 1.0, _animationDuration, FillBehavior.HoldEnd);

    private static Duration _animationDuration = new Duration(TimeSpan.FromSeconds(0.5));

    private bool _isHiding = false;

    //-----------------------------------------------------------------------

    /// <summary>
    /// Utility property that returns the Window DataContext cast
    /// as a ConnectionMethodVM object.
    /// </summary>
    /// 
    private ConnectionMethodVM VM { get { return (ConnectionMethodVM)DataContext; } }

    #endregion

    #region Animations

    /// <summary>
    /// Hides, rebuilds and re-shows the protocol fields. The first selection (nothing removed)
    /// rebuilds at once without fading. Later changes fade out first and rebuild only when the fade
    /// completes.
    /// </summary>
    private void cbProtocol_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (e.RemovedItems.Count == 0)
      {
        OnAuthProtocolChanged();
      }
      else
      {
        // A second change during a running fade must not restart it. The completed handler reads
        // cbProtocol.SelectedValue, so it rebuilds for whichever protocol is selected last.
        if (!_isHiding)
        {
          _isHiding = true;
          BeginAnimation(AuthModeOpacityProperty, _hideAnimation);
        }
      }
    }

    private void cbProtocol_HideAnimationCompleted(object sender, EventArgs e)
    {
      _isHiding = false;
      OnAuthProtocolChanged();
      // This runs only after the controls are switched, so the new layout is what fades in.
      BeginAnimation(AuthModeOpacityProperty, _showAnimation);
    }

    private void OnAuthProtocolChanged()
    {
      CampusAuthProtocol authProtocol = (CampusAuthProtocol)cbProtocol.SelectedValue;
      EnumCampusAuthProtocolFields fields = authProtocol.AuthFields;

      // Since changing AuthProtocol could reset its unrelated properties,
      // do that before we start rebuilding the window.
      //
      VM.SelectedConnectionMethod.AuthProtocol = authProtocol;

      // Now we have to rebuild the window by:
      // 1. Hiding its unneeded controls (to avoid generating binding errors) and
      //
      foreach (EnumCampusAuthProtocolFields field in _fieldList)
      {
        // Each field in _fieldList needs a Grid under grdAuthMode named "grd" plus the enum member
        // name. The result is cast and used without a null check.
        var grd = (Grid)LogicalTreeHelper.FindLogicalNode(grdAuthMode, "grd" + field.ToString());
        // Each field is tested on its own bit. For example, fields = eAccount | eFastReconnect
        // shows only those two grids and collapses the other four.
        var toVisibility = ((fields & field) == 0) ? Visibility.Collapsed : Visibility.Visible;
        grd.Visibility = toVisibility;
      }

      // 2. Choosing new values for any controls whose binding would be INVALID, i.e.,
      //
      //      - they would be hidden or
      //      - their selected values are not allowed by the new selected authprotocol.
      {
        foreach (ComboBox cbo in new ComboBox[] {
          cboCredentialSource, cboInnerTunnelIdentity, cboOuterTunnelIdentity,
          cboCertPhysicalLocation, 
          cboLocalUserCertificates, cboSmartCardUserCertificates, cboMachineCertificates})
        {
          // Only visible, unselected combos that have items get defaulted. Hidden ones keep their
          // values so they raise no binding errors, and empty lists stay at -1.
          if (cbo.IsVisible && cbo.SelectedIndex < 0 && cbo.Items.Count > 0)
          {
            cbo.SelectedIndex = 0;
          }
        }

        // Raised after the combos take their defaults, so every binding rereads the values the
        // AuthProtocol setter may have reset.
        VM.SelectedConnectionMethod.OnAllPropertiesChanged();

        // 3. CollectionViewSource will refresh itself by calling OnRefreshCollectionViews
        OnRefreshCollectionViews(this, EventArgs.Empty);
      }
    }

    #endregion

    #region The Trusted CA List

    private List<CheckBox> _chkTrustedCAList = new List<CheckBox>();
    private void chkTrustedCA_Loaded(object sender, EventArgs e)
    {
      var chkTrustedCA = (CheckBox)sender;
      // chkTrustAnyCA.IsChecked is not going to change, but we want to take the
      // opportunity to fully setup this checkbox.
      UpdateTrustAnyCACheckBoxState(chkTrustAnyCA, VM.SelectedConnectionMethod.ValidateServerCertificate,
                                    IsChkTrustAnyCASelected, OnTrustAnyCAToggled);
      // Each CA box is set up as it is created by the ListBox. It is also added to
      // _chkTrustedCAList so validation changes can reach it.
      UpdateCACheckBoxState(chkTrustedCA, VM.SelectedConnectionMethod.ValidateServerCertificate,
                            IsChkTrustedCASelected, OnSingleTrustedCAToggled);
      _chkTrustedCAList.Add(chkTrustedCA);
    }

    private void chkTrustedCA_Unloaded(object sender, EventArgs e)
    {
      var chkTrustedCA = (CheckBox)sender;
      // Passing null only detaches the handlers, so a box being recycled never writes into the CA
      // lists.
      UpdateCACheckBoxState(chkTrustedCA, default(bool?),
                            IsChkTrustedCASelected, OnSingleTrustedCAToggled);
      // chkTrustAnyCA.IsChecked is not going to change, but we want to take the
      // opportunity to breakdown this checkbox.
      UpdateTrustAnyCACheckBoxState(chkTrustAnyCA, default(bool?),
                                    IsChkTrustAnyCASelected, OnTrustAnyCAToggled);
      // Removing the box stops OnTrustAnyCAToggled and OnValidateServerCertificateChanged from
      // touching a control that is no longer shown.
      _chkTrustedCAList.Remove(chkTrustedCA);
    }

    //-----------------------------------------------------------------------

    private void UpdateTrustAnyCACheckBoxState(CheckBox checkBox,
                                               bool? validateServerCertificate,
                                               Predicate<CheckBox> isChecked,
                                               RoutedEventHandler onToggle)
    {
      // The handlers are always detached first, so calling this again never attaches them twice.
      // With a null argument the box is only detached, which is how the Unloaded path takes it
      // down.
      const bool validateServerCertificateEnabled = true;
      checkBox.Checked -= onToggle;
      checkBox.Unchecked -= onToggle;
      // This is false when validateServerCertificate is null, but the HasValue test below keeps
      // that case from disabling the box.
      var validate = validateServerCertificate.GetValueOrDefault();
      if (validateServerCertificate.HasValue)
      {
        if (!validate)
        {
          checkBox.IsEnabled = false;
          // Turning off server validation forces "trust any" off and disables it. This happens
          // while the handlers are detached, so the view model's TrustAnyCA is not touched.
          checkBox.IsChecked = false;
        }
        else if (validate == validateServerCertificateEnabled)
        {
          checkBox.IsEnabled = true;
          // IsChecked is set before the handlers are reattached, so loading the stored state does
          // not count as a user toggle.
          checkBox.IsChecked = isChecked(checkBox);
          checkBox.Checked += onToggle;
          checkBox.Unchecked += onToggle;
        }
      }
    }

    private void UpdateCACheckBoxState(CheckBox checkBox,
                                       bool? validateServerCertificate,
                                       Predicate<CheckBox> isChecked,
                                       RoutedEventHandler onToggle)
    {
      const bool validateServerCertificateEnabled = true;
      checkBox.Checked -= onToggle;
      checkBox.Unchecked -= onToggle;
      var validate = validateServerCertificate.GetValueOrDefault();
      if (validateServerCertificate.HasValue)
      {
        if (!validate)
        {
          checkBox.IsEnabled = false;
          checkBox.IsChecked = false;
        }
        else if (validate == validateServerCertificateEnabled)
        {
          // While "trust any" is on, each CA box is shown unchecked and disabled. The handlers are
          // still attached so later changes are tracked.
          if (VM.SelectedConnectionMethod.TrustAnyCA)
          {
            checkBox.IsEnabled = false;
            checkBox.IsChecked = false;
          }
          else
          {
            checkBox.IsEnabled = true;
            checkBox.IsChecked = isChecked(checkBox);
          }
          checkBox.Checked += onToggle;
          checkBox.Unchecked += onToggle;
        }
      }
    }


    //-----------------------------------------------------------------------

    private List<CertificationAuthority> _selectedCAList;

    private bool IsChkTrustedCASelected(CheckBox chkTrustedCA)
    {
      bool isChecked = false;

      // BinarySearch is only valid if _selectedCAList stays sorted by
      // CertificationAuthority.CompareTo. The inserts in OnSingleTrustedCAToggled keep it sorted,
      // and SanityTest checks this.
      isChecked = _selectedCAList.BinarySearch((CertificationAuthority)chkTrustedCA.Content) >= 0;

      return isChecked;
    }

    private bool IsChkTrustAnyCASelected(CheckBox chkUnused)
    {
      return VM.SelectedConnectionMethod.TrustAnyCA;
    }

    //-----------------------------------------------------------------------

    private bool _isManuallyToggling = false;

    private void OnSingleTrustedCAToggled(object sender, EventArgs e)
    {
      if (!_isManuallyToggling)
      {
        var chkTrustedCA = (CheckBox)sender;
        var ca = (CertificationAuthority)chkTrustedCA.Content;
        
        var poCABoundVM = VM.SelectedConnectionMethod.TrustedCAList;

        // A negative result is the bitwise complement of the insertion point. For example, -3
        // becomes index 2. The same index is used for both lists, so they must hold the same items
        // in the same order.
        int pos = _selectedCAList.BinarySearch(ca);
        bool wasChecked = (pos >= 0);
        // The handler is attached to both Checked and Unchecked. This comparison skips calls where
        // the list already matches the box.
        if (wasChecked != chkTrustedCA.IsChecked)
        {
          if (wasChecked)
          {
            poCABoundVM.RemoveAt(pos);
            _selectedCAList.RemoveAt(pos);
          }
          else
          {
            pos = ~pos;
            poCABoundVM.Insert(pos, ca);
            _selectedCAList.Insert(pos, ca);
          }

          // Picking any specific CA turns off "trust any". The flag stops OnTrustAnyCAToggled from
          // clearing the list that was just edited.
          if (poCABoundVM.Count > 0)
          {
            _isManuallyToggling = true;
            chkTrustAnyCA.IsChecked = false;
            _isManuallyToggling = false;
          }
        }
      }
    }

    private void OnTrustAnyCAToggled(object sender, EventArgs e)
    {
      if (!_isManuallyToggling)
      {
        foreach (CheckBox chkTrustedCA in _chkTrustedCAList)
        {
          // The flag is set around each change so OnSingleTrustedCAToggled ignores these
          // programmatic unchecks and leaves the lists alone.
          _isManuallyToggling = true;
          chkTrustedCA.IsChecked = false;
          // The boxes are enabled only while "trust any" is not checked. A null IsChecked counts
          // as unchecked.
          chkTrustedCA.IsEnabled = !(chkTrustAnyCA.IsChecked == true);
          _isManuallyToggling = false;
        }

        // This assigment is currently not necessary unless the design changes
        // to not clear the selectedCAList.
        VM.SelectedConnectionMethod.TrustedCAList.Clear();
        // Both lists are cleared together to keep the shadow copy in step with the view model.
        _selectedCAList.Clear();
      }
    }

    /// <summary>
    /// This event is raised by the ViewModel for us to cause this window to
    /// update the trusted CAList.
    /// </summary>
    /// 
    private void OnValidateServerCertificateChanged(object sender, EventArgs e)
    {
      // "Trust any" and every loaded CA box are refreshed from the new validation state.
      bool validateServerCertificate = VM.SelectedConnectionMethod.ValidateServerCertificate;
      UpdateTrustAnyCACheckBoxState(chkTrustAnyCA, validateServerCertificate,
                                    IsChkTrustAnyCASelected, OnTrustAnyCAToggled);
      _chkTrustedCAList.ForEach(o =>
        UpdateCACheckBoxState(o, validateServerCertificate,
                              IsChkTrustedCASelected, OnSingleTrustedCAToggled));
    }

    #endregion

    #region Misc event handlers

    private void OnWindowLoaded(object sender, EventArgs e)
    {
      if (tbDefinitionName != null)
      {
        tbDefinitionName.Focus();     // Set keyboard focus
      }

      // _selectedCAList must exist before any CA box loads, because IsChkTrustedCASelected
      // searches it.
      var vmConMethod = VM.SelectedConnectionMethod;
      // This shadow copy will remain alive throughout the life of this window
      // because there is no way to delete an item from the selection list.
      _selectedCAList = new List<CertificationAuthority>(vmConMethod.TrustedCAList);

      // Every subscription here has a matching unsubscribe in OnWindowClosed. Otherwise the view
      // model would keep this window alive and keep calling into it.
      vmConMethod.ValidateServerCertificateChanged += OnValidateServerCertificateChanged;
      vmConMethod.AuthenticationModeChanged += OnRefreshCollectionViews;
      vmConMethod.CredentialSourceChanged += OnRefreshCollectionViews;
      vmConMethod.CertPhysicalLocationChanged += OnRefreshCollectionViews;
      // chkTrustAnyCA.IsChecked is not going to change, but we want to take the
      // opportunity to fully setup this checkbox.
      UpdateTrustAnyCACheckBoxState(chkTrustAnyCA, vmConMethod.ValidateServerCertificate,
                                    IsChkTrustAnyCASelected, OnTrustAnyCAToggled);

      // Since these controls reside inside a ListView/ListViewItem/ContentPresenter,
      // it is not possible to Bind them through Visual Studio Designer.  But we can
      // use data binding as follows:
      SetSelectedItemBinding(cboCredentialSource, "CredentialSource");
      // These bindings are two-way and validate on data errors, so the error template appears on
      // these combos as well.
      SetSelectedItemBinding(cboInnerTunnelIdentity, "InnerTunnelIdentity");
      SetSelectedItemBinding(cboOuterTunnelIdentity, "OuterTunnelIdentity");
    }

    /// <summary>
    /// Binds the selector (a ComboBox control) to the specified property of the SelectedConnectionMethod
    /// object.
    /// </summary>
    /// <param name="selector"></param>
    /// <param name="propertyName"></param>
    /// 
    private void SetSelectedItemBinding(Selector selector, string propertyName)
    {
      var binding = new Binding(propertyName)
      {
        Source = VM.SelectedConnectionMethod,
        Mode = BindingMode.TwoWay,
        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
        ValidatesOnDataErrors = true
      };
      BindingOperations.SetBinding(selector, Selector.SelectedItemProperty, binding);
    }

    private void OnWindowClosed(object sender, EventArgs e)
    {
      var vmConMethod = VM.SelectedConnectionMethod;

      // These must mirror the subscriptions made in OnWindowLoaded.
      vmConMethod.ValidateServerCertificateChanged -= OnValidateServerCertificateChanged;
      vmConMethod.AuthenticationModeChanged -= OnRefreshCollectionViews;
      vmConMethod.CredentialSourceChanged -= OnRefreshCollectionViews;
      vmConMethod.CertPhysicalLocationChanged -= OnRefreshCollectionViews;
    }

    /// <summary>
    /// A ComboBox with grdAuthMode being the ancestor of the nearest NameScope has its
    /// SelectedItem property left unassigned (Primitives.Selector.SelectedIndex == -1)
    /// when the Window is initialized, probably because its ItemContainerGenerator may not be
    /// fully initialized at that time.  The workaround that is consistently applied throughout
    /// is to wait to be Loaded before setting such combobox to its first item.  These ComboBoxes
    /// are contained inside the grdCredentialSource and grdUserCertificate grids.
    /// 
    /// After several failed attempts at intercepting the ActionCompleted event of ItemContainerGenerator,
    /// as described at http://www.codeproject.com/KB/WPF/wpf_combo_with_blank_item.aspx, we settled
    /// for this simple fix of using its Loaded event which should be raised AFTER the ItemContainerGenerator
    /// has completed its generation of all items.
    /// </summary>
    /// 
    private void OnComboBoxLoaded(object sender, EventArgs e)
    {
      var cbo = (ComboBox)sender;
      // The style also routes SelectionChanged here. A selection cleared by a filter refresh is
      // set back to the first remaining item.
      if (cbo.SelectedIndex < 0 && cbo.Items.Count > 0)
      {
        cbo.SelectedIndex = 0;
      }
      OnControlLoaded(sender, e);
    }

    private void OnControlLoaded(object sender, EventArgs e)
    {
    }

    private void OnInputErrorTextBlockLoaded(object sender, EventArgs e)
    {
      var textblock = (TextBlock)sender;
      var adornedput = (AdornedElementPlaceholder)LogicalTreeHelper.FindLogicalNode(
                                                                     LogicalTreeHelper.GetParent(textblock),
                                                                     "ErrorAdorner");
      // The error marker for a control inside grdAuthMode is bound to the same opacity, so it
      // fades together with the fields it belongs to.
      var adorned = adornedput.AdornedElement;
      if (adorned.IsDescendantOf(grdAuthMode))
      {
        BindingOperations.SetBinding(textblock, TextBlock.OpacityProperty, new Binding(AuthModeOpacityProperty.Name)
        {
          Source = this
        });
      }
    }

    #endregion

    #region ICollectionView Filters

    // In the original implementation, there were 3 ICollectionViewSources to the controls
    // that list the grdCredentialSource ComboBoxes as their sources.
    //
    // Each view filters the ConMethod.CredentialSource.* lists to only those allowed entries
    // specified by the chosen value of AuthMode; thus if the supplicant is using the "User" AuthMode,
    // it could not specify MachineCredential as its source for credentials.
    //
    // Since these ComboBoxes are values of a DataTemplate which do not have direct access to the
    // parent properties as do conventional controls, they cannot listen for the AuthModeChanged event.
    // The solution would have been to create an EncouragingListView for each CollectionViewSource
    // which contains its corresponding ComboBox.
    //
    // An easier implementation was devised which directs the CollectionViewSource to call its Filter
    // event handler, a function defined in the CodeBehind, to perform the filtering.  This Filter
    // function gets called whenever AuthMode changes and callers must call cvs.View.Refresh to have
    // it take effect.  The actual refresh is done in the OnRefreshCollectionViews event handler.

    private static readonly object _dummy = new object();
    private static string[] _collectionViewKeys = new string[]  {
      "CredentialSourcesView",
      "InnerTunnelIdentitiesView",
      "OuterTunnelIdentitiesView"
    };

    private void OnRefreshCollectionViews(object sender, EventArgs e)
    {
      foreach (string key in _collectionViewKeys)
      {
        // The indexer assumes every key in _collectionViewKeys exists in Resources as a
        // CollectionViewSource.
        var cvs = (CollectionViewSource)Resources[key];
        // View can still be null before the source is set. In that case there is nothing to
        // refresh.
        if (cvs.View != null)
        {
          cvs.View.Refresh();
        }
      }
    }

    /// <summary>
    /// Currently filters on supplicant.AuthenticationMode
    /// </summary>
    /// 
    private void CredentialSources_Filter(object sender, FilterEventArgs e)
    {
      // The sender is an instance of ListCollectionView whose SourceCollection is an array of strings
      CampusConMethod conMethod = VM.SelectedConnectionMethod;
      // Any mode other than "User" or "Machine", including null, accepts every source.
      switch (conMethod.AuthenticationMode)
      {
        case "User":
          switch ((string)e.Item)
          {
            case "MachineCredential":
              {
                e.Accepted = false;
                break;
              }

            default:
              {
                e.Accepted = true;
                break;
              }
          }
          break;

        case "Machine":
          switch ((string)e.Item)
          {
            case "Account":
            case "WindowsLogon":
            case "SmartCard":
              {
                e.Accepted = false;
                break;
              }

            default:
              {
                e.Accepted = true;
                break;
              }
          }
          break;

        default:
          {
            e.Accepted = true;
            break;
          }
      }
    }

    //-----------------------------------------------------------------------

    /// <summary>
    /// Attempt to generalize the filtering on tunnel identities with a single function
    /// since their filtering rules are only different due to references to the inner
    /// and outer TunnelIdentities lists.
    /// </summary>
    private void InnerTunnelIdentities_Filter(object sender, FilterEventArgs e)
    {
      TunnelIdentities_Filter(sender, e,
        o => o.InnerTunnelIdentities); // getIdentities
    }

    private void OuterTunnelIdentities_Filter(object sender, FilterEventArgs e)
    {
      TunnelIdentities_Filter(sender, e,
        o => o.OuterTunnelIdentities); // getIdentities
    }

    private void TunnelIdentities_Filter(object sender, FilterEventArgs e,
                                         Func<CampusAuthProtocol, List<CampusTunnelIdentity>> getIdentities)
    {
      var method = VM.SelectedConnectionMethod;
      var currentItem = e.Item.ToString();

      // Filter out any TunnelIdentity(e.Item) that do not meet the following criteria:
      // -- currentItem.AuthMode == method.AuthenticationMode
      // -- currentItem.CredentialSource == method.CredentialSource
      //
      // This only works if the universe of TunnelIdentity objects are
      // defined in the PO; then for a given supplicant.AuthProtocol.Name (retrieved
      // as VM.SelectedAuthProtocol.Name), VM.DefinedAuthProtocols BinarySearch can be
      // used to retrieve the related AuthProtocol object and help determine whether
      // e.Item should be accepted.

      e.Accepted = true;
      // The protocol is matched by name in DefinedAuthProtocols. If no protocol or no identity
      // matches, the item is still accepted.
      var authProtocol = VM.DefinedAuthProtocols.Find(o => o.Name.Equals(method.AuthProtocol.Name));
      if (authProtocol != null)
      {
        var tunnelIdentities = getIdentities(authProtocol);
        // since we cannot guarantee that tunnelIdentities is sorted in
        // name order, we are forced to use List.Find, thus we have
        // to use a closure to reference e.Item
        var identity = tunnelIdentities.Find(o => o.Name.Equals(currentItem));
        if (identity != null)
        {
          // A null AuthMode or CredentialSource on an identity means it is not restricted by that
          // property.
          e.Accepted = (identity.AuthMode == null || identity.AuthMode == method.AuthenticationMode) &&
                       (identity.CredentialSource == null || identity.CredentialSource == method.CredentialSource);
        }
      }
    }

    #endregion

    /// <summary>
    /// Compiled in only for DEBUG builds. It checks that the shadow list matches the view model
    /// list item by item and is sorted.
    /// </summary>
    [Conditional("DEBUG")]
    void SanityTest()
    {
      var selectedCAList = VM.SelectedConnectionMethod.TrustedCAList;

      if (selectedCAList.Count != _selectedCAList.Count)
      {
        Logic.Assert(false, "selectedCAList.Count ({0}) != _selectedCAList.Count ({1})",
                     selectedCAList.Count, _selectedCAList.Count);
      }
      else
      {
        for (int i = 0; i < selectedCAList.Count; ++i)
        {
          Logic.Assert(selectedCAList[i] == _selectedCAList[i],
                       "selectedCAList[{2}] ({0}) != _selectedCAList[{2}] ({1})",
                       selectedCAList[i], _selectedCAList[i], i);
        }

        bool sorted = true;
        for (int i = 1; i < _selectedCAList.Count && sorted != false; ++i)
        {
          sorted = _selectedCAList[i - 1].CompareTo(_selectedCAList[i]) <= 0;
        }
        Logic.Assert(sorted, "selectedCAList is not sorted properly");
      }
    }
  }
}

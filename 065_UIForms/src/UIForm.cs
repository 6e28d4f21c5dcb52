/*
 * Shows the networks reported by the app framework, lets the user connect or disconnect the
 * selected one, and toggles which media types the framework manages. Network data flows from
 * _app.GetNetworks into _networks, and RefreshState rebuilds the list, the button and the
 * checkboxes from that snapshot. Refreshes happen at construction, on the framework's
 * network-update callback, and on each 500 ms timer tick that finds registry changes. The button's
 * text, set in RefreshButtons, also selects the action taken on click.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using sydeTix.Constants;
using sydeTix.BasicStructs;
using sydeTix.Logger;
using ConflictDetection.Shared;
using ConnectionState = sydeTix.BasicStructs.ConnectionState;

namespace UIForms
{
    public partial class UIForm : Form
    {
        readonly IAppLog _log;

        readonly IAppFramework _app;
        /// <summary>
        /// Last snapshot from GetNetworks; UpdateNetworkList compares fresh results against it to
        /// skip redundant redraws.
        /// </summary>
        private NetworkInfo[] _networks = new NetworkInfo[0];

        public UIForm(IAppLog log, string owner, string formName, IAppFramework app, Icon icon, Point location)
        {
            InitializeComponent();

            FormAppearence.Position(this, location); 

            if (icon != null)
                this.Icon = icon;

            _log = log;
            Text = formName;
            _app = app;

            // Removes the designer's sample rows, so the first RefreshNetworks finds no selection
            // and RefreshButtons disables the button.
            listViewNetworks.Items.Clear();

            _networks = _app.GetNetworks();

            RefreshState();

            // Registered after the initial fill, so an update callback always finds a populated
            // form.
            app.RegisterNetworksUpdate(new OnNetworksUpdateDelegate(OnNetworksUpdate)); 
        }

        private void OnNetworksUpdate()
        {
            // The callback may arrive on another thread; Invoke re-enters this method on the UI
            // thread, and the return stops the list from being updated twice.
            if (InvokeRequired)
            {
                Invoke(new OnNetworksUpdateDelegate(OnNetworksUpdate));
                return;
            }

            UpdateNetworkList();
        }

        private void UpdateNetworkList()
        {
            NetworkInfo[] networks = _app.GetNetworks();

            // Element-by-element and order-sensitive, so a reordered but otherwise equal list
            // still counts as a change.
            if (networks.SequenceEqual(_networks))
                return;

            _networks = networks;

            RefreshState();
        }

        private void RefreshState()
        {
            // RefreshButtons must run after RefreshNetworks so it reads the selection restored
            // there.
            RefreshNetworks();
            RefreshButtons();
            RefreshMedia();
        }

        private void RefreshNetworks()
        {
            // The selection is remembered by name before Clear; if that network is gone, no row is
            // selected afterwards.
            string selectedNet = GetSelectedNetwork();

            listViewNetworks.Items.Clear();

            foreach (NetworkInfo nw in _networks)
            {
                // A network with Disconnected status is shown with an empty status. RefreshButtons
                // treats that status as "Connect".
                string status = nw.Status == ConnectionState.Disconnected ? string.Empty : nw.Status.ToString();
                string cnd = nw.CndName ?? "";
                string is8021x = nw.Is8021x ? "X" : "";
                string isNonBroadcast = nw.IsNonBroadcast ? "X" : "";

                ListViewItem item = new ListViewItem(new string[] { nw.Name, nw.Media.ToString(), status, is8021x, isNonBroadcast, cnd });
                item.Selected = nw.Name == selectedNet;

                listViewNetworks.Items.Add(item);
            }
        }

        private void RefreshMedia()
        {
            // Setting Checked raises CheckedChanged when the value changes, which calls
            // EnableMedia with the value just read.
            checkBoxManageEthernet.Checked = _app.IsMediaEnabled(EnumMediaType.Ethernet);
            checkBoxManageWiFi.Checked = _app.IsMediaEnabled(EnumMediaType.WiFi);
            checkBoxManageMB.Checked = _app.IsMediaEnabled(EnumMediaType.MobileData);
        }

        private string GetSelectedNetwork()
        {
            var items = listViewNetworks.SelectedItems;
            // An item's Text is its first column, the network name.
            return items.Count == 0 ? null : items[0].Text;
        }

        private void RefreshButtons()
        {
            string netName = GetSelectedNetwork();

            if (netName == null)
            {
                buttonConnect.Enabled = false;
                return;
            }

            buttonConnect.Enabled = true;

            NetworkInfo info = GetNetworkInfo(netName);

            var state = info.Status;

            if (state == ConnectionState.Disconnected)
                buttonConnect.Text = "Connect";
            else
                buttonConnect.Text = "Disconnect";
        }

        private NetworkInfo GetNetworkInfo(string networkName)
        {
            // First throws if no name matches; callers pass a name taken from rows built from
            // _networks.
            var info = _networks.First(net => net.Name == networkName);
            return info;
        }

        private void buttonConnect_Click(object sender, EventArgs e)
        {
            var netName = GetSelectedNetwork();
            if (netName == null)
                return;

            var info = GetNetworkInfo(netName);

            // Any text other than these two cases does nothing but refresh.
            switch (buttonConnect.Text)
            {
                case "Connect":
                {
                    var ret = _app.Connect(info);
                    // Null means success; otherwise the returned string is the error shown to the
                    // user.
                    if (ret != null)
                    {
                        var caption = string.Format("Failed to connect to {0}", netName);
                        MessageBox.Show(ret, caption);
                    }
                    break;
                }
                case "Disconnect":
                {
                    _app.Disconnect(info);
                    break;
                }
            }

            // Refreshes so the button text and status reflect the action just taken.
            RefreshState();
        }

        private void listViewNetworks_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshButtons();
        }

        private void checkBoxManageEthernet_CheckedChanged(object sender, EventArgs e)
        {
            _app.EnableMedia(EnumMediaType.Ethernet, checkBoxManageEthernet.Checked);
        }

        private void checkBoxManageMB_CheckedChanged(object sender, EventArgs e)
        {
            _app.EnableMedia(EnumMediaType.MobileData, checkBoxManageMB.Checked);
        }

        private void checkBoxManageWiFi_CheckedChanged(object sender, EventArgs e)
        {
            _app.EnableMedia(EnumMediaType.WiFi, checkBoxManageWiFi.Checked);
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Polled every 500 ms; the form is redrawn only when changes are reported.
            bool changed = _app.CheckRegistryChanges();

            if (!changed)
                return;

            RefreshState();
        }
    }

}

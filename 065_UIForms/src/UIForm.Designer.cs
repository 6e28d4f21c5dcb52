namespace UIForms
{
    partial class UIForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.ListViewItem listViewItem1 = new System.Windows.Forms.ListViewItem(new string[] {
            "LocalAreaNetwork",
            "Ethernet"}, -1);
            System.Windows.Forms.ListViewItem listViewItem2 = new System.Windows.Forms.ListViewItem(new string[] {
            "NetworkA",
            "WiFi",
            "Connected"}, -1);
            System.Windows.Forms.ListViewItem listViewItem3 = new System.Windows.Forms.ListViewItem(new string[] {
            "Verizon Wireless",
            "MobileData",
            "Connected"}, -1, System.Drawing.Color.Gray, System.Drawing.Color.Empty, null);
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UIForm));
            this.buttonConnect = new System.Windows.Forms.Button();
            this.listViewNetworks = new System.Windows.Forms.ListView();
            this.columnHeaderNetwork = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderMedia = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderStatus = new System.Windows.Forms.ColumnHeader();
            this.columnHeader8021x = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderNB = new System.Windows.Forms.ColumnHeader();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.checkBoxManageWiFi = new System.Windows.Forms.CheckBox();
            this.checkBoxManageMB = new System.Windows.Forms.CheckBox();
            this.checkBoxManageEthernet = new System.Windows.Forms.CheckBox();
            this.columnHeaderCndName = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // buttonConnect
            // 
            this.buttonConnect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonConnect.Location = new System.Drawing.Point(188, 218);
            this.buttonConnect.Name = "buttonConnect";
            this.buttonConnect.Size = new System.Drawing.Size(105, 33);
            this.buttonConnect.TabIndex = 1;
            this.buttonConnect.Text = "Connect";
            this.buttonConnect.UseVisualStyleBackColor = true;
            this.buttonConnect.Click += new System.EventHandler(this.buttonConnect_Click);
            // 
            // listViewNetworks
            // 
            this.listViewNetworks.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listViewNetworks.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderNetwork,
            this.columnHeaderMedia,
            this.columnHeaderStatus,
            this.columnHeader8021x,
            this.columnHeaderNB,
            this.columnHeaderCndName});
            this.listViewNetworks.FullRowSelect = true;
            listViewItem2.StateImageIndex = 0;
            listViewItem3.StateImageIndex = 0;
            this.listViewNetworks.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            listViewItem1,
            listViewItem2,
            listViewItem3});
            this.listViewNetworks.Location = new System.Drawing.Point(0, -2);
            this.listViewNetworks.MultiSelect = false;
            this.listViewNetworks.Name = "listViewNetworks";
            this.listViewNetworks.Size = new System.Drawing.Size(386, 207);
            this.listViewNetworks.TabIndex = 3;
            this.listViewNetworks.UseCompatibleStateImageBehavior = false;
            this.listViewNetworks.View = System.Windows.Forms.View.Details;
            this.listViewNetworks.SelectedIndexChanged += new System.EventHandler(this.listViewNetworks_SelectedIndexChanged);
            // 
            // columnHeaderNetwork
            // 
            this.columnHeaderNetwork.Text = "Network";
            this.columnHeaderNetwork.Width = 97;
            // 
            // columnHeaderMedia
            // 
            this.columnHeaderMedia.Text = "Media";
            this.columnHeaderMedia.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeaderMedia.Width = 67;
            // 
            // columnHeaderStatus
            // 
            this.columnHeaderStatus.Text = "Status";
            this.columnHeaderStatus.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeaderStatus.Width = 78;
            // 
            // columnHeader8021x
            // 
            this.columnHeader8021x.Text = "8021x";
            this.columnHeader8021x.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeader8021x.Width = 42;
            // 
            // columnHeaderNB
            // 
            this.columnHeaderNB.Text = "NB";
            this.columnHeaderNB.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeaderNB.Width = 29;
            // 
            // timer
            // 
            this.timer.Enabled = true;
            this.timer.Interval = 500;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // checkBoxManageWiFi
            // 
            this.checkBoxManageWiFi.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.checkBoxManageWiFi.AutoSize = true;
            this.checkBoxManageWiFi.Checked = true;
            this.checkBoxManageWiFi.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxManageWiFi.Location = new System.Drawing.Point(12, 227);
            this.checkBoxManageWiFi.Name = "checkBoxManageWiFi";
            this.checkBoxManageWiFi.Size = new System.Drawing.Size(89, 17);
            this.checkBoxManageWiFi.TabIndex = 4;
            this.checkBoxManageWiFi.Text = "Manage WiFi";
            this.checkBoxManageWiFi.UseVisualStyleBackColor = true;
            this.checkBoxManageWiFi.CheckedChanged += new System.EventHandler(this.checkBoxManageWiFi_CheckedChanged);
            // 
            // checkBoxManageMB
            // 
            this.checkBoxManageMB.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.checkBoxManageMB.AutoSize = true;
            this.checkBoxManageMB.Checked = true;
            this.checkBoxManageMB.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxManageMB.Location = new System.Drawing.Point(12, 246);
            this.checkBoxManageMB.Name = "checkBoxManageMB";
            this.checkBoxManageMB.Size = new System.Drawing.Size(84, 17);
            this.checkBoxManageMB.TabIndex = 4;
            this.checkBoxManageMB.Text = "Manage MB";
            this.checkBoxManageMB.UseVisualStyleBackColor = true;
            this.checkBoxManageMB.CheckedChanged += new System.EventHandler(this.checkBoxManageMB_CheckedChanged);
            // 
            // checkBoxManageEthernet
            // 
            this.checkBoxManageEthernet.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.checkBoxManageEthernet.AutoSize = true;
            this.checkBoxManageEthernet.Checked = true;
            this.checkBoxManageEthernet.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxManageEthernet.Location = new System.Drawing.Point(12, 207);
            this.checkBoxManageEthernet.Name = "checkBoxManageEthernet";
            this.checkBoxManageEthernet.Size = new System.Drawing.Size(108, 17);
            this.checkBoxManageEthernet.TabIndex = 5;
            this.checkBoxManageEthernet.Text = "Manage Ethernet";
            this.checkBoxManageEthernet.UseVisualStyleBackColor = true;
            this.checkBoxManageEthernet.CheckedChanged += new System.EventHandler(this.checkBoxManageEthernet_CheckedChanged);
            // 
            // columnHeaderCndName
            // 
            this.columnHeaderCndName.Text = "CND";
            this.columnHeaderCndName.Width = 38;
            // 
            // UIForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(382, 268);
            this.Controls.Add(this.checkBoxManageEthernet);
            this.Controls.Add(this.checkBoxManageMB);
            this.Controls.Add(this.checkBoxManageWiFi);
            this.Controls.Add(this.listViewNetworks);
            this.Controls.Add(this.buttonConnect);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "UIForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "UI";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Button buttonConnect;
        private System.Windows.Forms.ListView listViewNetworks;
        private System.Windows.Forms.ColumnHeader columnHeaderNetwork;
        private System.Windows.Forms.ColumnHeader columnHeaderStatus;
        private System.Windows.Forms.ColumnHeader columnHeaderMedia;
        private System.Windows.Forms.Timer timer;
        private System.Windows.Forms.CheckBox checkBoxManageWiFi;
        private System.Windows.Forms.CheckBox checkBoxManageMB;
        private System.Windows.Forms.CheckBox checkBoxManageEthernet;
        private System.Windows.Forms.ColumnHeader columnHeader8021x;
        private System.Windows.Forms.ColumnHeader columnHeaderNB;
        private System.Windows.Forms.ColumnHeader columnHeaderCndName;
    }
}

/*
 * Shows the conflict detector's state in a window and sends user resolve or restore commands back
 * to it. A background thread connects a state listener and a command sender, and the listener
 * pushes each received ConflictState to the UI thread through Invoke. The two tables are built
 * lazily when the first state arrives and are rebuilt in full on every later state. Row indexes in
 * the user table match the order of _userItems, and _isUpdatingConflictState mutes checkbox events
 * while a rebuild is running. A timer tick can swap the connection text in the status label for a
 * timed inform message with a countdown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

using sydeTix.Logger;
using ConflictDetection;
using ConflictDetection.Shared;
using static ConflictDetection.Harness.ConflictTableTriggers;

namespace ConflictMonitoring
{
    public partial class ConflictMonitorForm : Form
    {
        /// <summary>
        /// Length of the inform-message countdown; timer_Tick and ComposeInformMessage both measure
        /// elapsed time against it.
        /// </summary>
        private const int InformMessageDuration = 5000; // milliseconds

        private readonly IAppLog _log;
        /// <summary>
        /// Command channel to the detector, created with LostCommandConnection as its
        /// lost-connection callback.
        /// </summary>
        private readonly Sender _conflictTriggers;
        /// <summary>
        /// Replaced by a new listener on every connection attempt in ConnectionProc.
        /// </summary>
        private ConflictStateListener _conflictStateListener;

        private ListView _userTable;
        private DataGridView _conflictTable;
        private ColumnHeader _actionHeader = new ColumnHeader();
        private Font _connectionStatusFont;
        private Font _informMessageFont;

        /// <summary>
        /// Items from the last state that InternalUpdateConflictState applied; an empty array until
        /// a state with items arrives.
        /// </summary>
        private ConflictItem[] _items = new ConflictItem[0];

        /// <summary>
        /// Only the items that have a UserMessage, in the same order as the rows of _userTable, so
        /// a row index selects its item.
        /// </summary>
        private readonly List<ConflictItem> _userItems = new List<ConflictItem>();

        /// <summary>
        /// These three fonts are created by DefineFonts when the first state arrives and are then
        /// applied per cell in InternalUpdateConflictTable.
        /// </summary>
        private Font _conditionOnFont;
        private Font _conditionOffFont;
        private Font _boldOffFont;

        /// <summary>
        /// True while the tables are rebuilt, so ItemChecked events raised by adding rows do not
        /// send commands.
        /// </summary>
        private volatile bool _isUpdatingConflictState;
        /// <summary>
        /// Last connection state; timer_Tick passes it back to SetConnectionStatus to restore the
        /// label after an inform message expires.
        /// </summary>
        private volatile bool _isConnected;

        /// <summary>
        /// Message shown in the status label by timer_Tick; the timestamp stays null until the
        /// first tick shows the message.
        /// </summary>
        private volatile string _informMessage;
        private DateTime? _informMessageTimeStamp = null;

        private ListViewGroup _userSelectableGroup = new ListViewGroup("Selectable", HorizontalAlignment.Center);
        private ListViewGroup _userNotSelectableGroup = new ListViewGroup("Non Selectable", HorizontalAlignment.Center);

        public ConflictMonitorForm()
        {
            // The log must be initialized from this path before the AppLog below is created.
            string logFilePath = System.IO.Path.Combine(ConflictDetectionConsts.LogDir, "ConflictMonitor.log");
            AppLog.Initialize(logFilePath);
            _log = new AppLog("`ConflMon:");

            _conflictTriggers = new Sender(_log, LostCommandConnection);

            InitializeComponent();

            // Size is scaled after the designer layout, so a form 400 pixels wide becomes 440 and
            // one 300 high becomes 360.
            FormAppearence.Position(this, new Point(1, 0));
            
            Width = (int)(1.1 * Width);
            Height = (int)(1.2 * Height);
            Resize += DisplayConflictsForm_Resize;
            FormClosing += ConflictMonitorForm_FormClosing;
           
            // Forces the window handle into existence before the connection thread starts, because
            // that thread calls Invoke on this form.
            CreateHandle();
            StartConnecting();
            timer.Enabled = true;
        }


        private void StartConnecting()
        {
            // Runs on its own thread because the listener's Connect retries until the pipe exists;
            // being a background thread, it does not keep the process alive.
            var connectThread = ManagedThread.CreateThread("ConflictMonitor-StartConnecting", ConnectionProc);
            connectThread.IsBackground = true;
            connectThread.Start();
        }

        /// <summary>
        /// The status is set to connecting before the blocking connects. The reader thread is
        /// started before PingState, so it is already reading the state pipe when the ping goes
        /// out.
        /// </summary>
        private void ConnectionProc()
        {
            SetConnectionStatus(false);
         
            _conflictStateListener = new ConflictStateListener(
                _log, UpdateConflictDetectionState, LostStateConnection);

            _conflictStateListener.Connect();
            _conflictTriggers.Connect();

            _conflictStateListener.Start();

            _conflictTriggers.PingState();

            SetConnectionStatus(true);
        }


        /// <summary>
        /// Called on the listener thread; Invoke blocks it until the UI thread has applied the
        /// state, so states are applied one at a time and in order.
        /// </summary>
        public void UpdateConflictDetectionState(ConflictState state)
        {
            Invoke(new UpdateConflictStateDelegate(InternalUpdateConflictState), state);
        }

        /// <summary>
        /// Runs on the listener thread after a failed read. It closes both channels and then starts
        /// a fresh connection thread, and the old reader thread returns once this call completes.
        /// </summary>
        private void LostStateConnection()
        {
            CloseConnection();
            StartConnecting();
        }

        private void LostCommandConnection()
        {
        }

        /// <summary>
        /// Each channel is checked for null, so this can run from FormClosing even before
        /// ConnectionProc has created a listener.
        /// </summary>
        private void CloseConnection()
        {
            if (_conflictStateListener != null)
                _conflictStateListener.Disconnect();

            if (_conflictTriggers != null)
                _conflictTriggers.Disconnect();
        }

        /// <summary>
        /// Calls from the connection thread are re-invoked on the UI thread before any label
        /// property is touched.
        /// </summary>
        private void SetConnectionStatus(bool isConnected)
        {
            if (InvokeRequired)
            {
                Invoke(new SetConnectionStatusDelegate(SetConnectionStatus), isConnected);
                return;
            }

            _isConnected = isConnected;
            labelStatus.Font = _connectionStatusFont;

            if (isConnected)
            {
                labelStatus.Text = "Connected to ConflictDetector";
                labelStatus.ForeColor = Color.DarkBlue;
            }
            else
            {
                labelStatus.Text = "Establishing Connection to ConflictDetector State ...";
                labelStatus.ForeColor = Color.Red;
            }
        }


        /// <summary>
        /// Fonts are defined first because both table builders and later updates use them.
        /// </summary>
        private void AddTables()
        {
            DefineFonts();

            AddUserTable();
            AddConflictTable();
        }

        /// <summary>
        /// The user table is first given the top third of the client area; InternalUpdateUserTable
        /// later shrinks its height to fit its rows.
        /// </summary>
        private void AddUserTable()
        {
            _userTable = new ListView();
            _userTable.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _userTable.CheckBoxes = true;
            _userTable.Width = ClientSize.Width;
            // For a client height of 300 this gives 300 / 3 - 8 = 92.
            _userTable.Height = ClientSize.Height / 3 - 8;
            _userTable.Location = new Point(0, 0);
            _userTable.View = View.Details;

            _actionHeader.Width = 260;
            _actionHeader.Text = "User Actions";
            _userTable.Columns.Add(_actionHeader);
            _userTable.ItemChecked += _userTable_ItemChecked;

            Controls.Add(_userTable);
        }

        /// <summary>
        /// Placed at one third of the client height; InternalUpdateConflictTable and the resize
        /// handler later move its top to just below the user table.
        /// </summary>
        private void AddConflictTable()
        {
            _conflictTable = new DataGridView();
            _conflictTable.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _conflictTable.Width = ClientSize.Width;
            int yConflictTable = ClientSize.Height / 3;
            _conflictTable.Location = new Point(0, yConflictTable);
            _conflictTable.Width = ClientSize.Width - 6;
            _conflictTable.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            _conflictTable.Height = Height - yConflictTable - 2;
            _conflictTable.RowHeadersVisible = false;
            _conflictTable.AllowUserToAddRows = false;
            _conflictTable.AllowUserToDeleteRows = false;
            _conflictTable.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            _conflictTable.MultiSelect = false;
            _conflictTable.SelectionChanged += _conflictTable_SelectionChanged;
            _conflictTable.ColumnCount = 2;
            _conflictTable.Columns[0].Name = "Conflict";
            _conflictTable.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            _conflictTable.Columns[0].Width = 300;
            _conflictTable.Columns[1].Name = "Enforced";
            _conflictTable.Columns[1].Width = 60;
            _conflictTable.Columns[1].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            Controls.Add(_conflictTable);
        }
        
        /// <summary>
        /// Deselects the first selected cell each time the selection changes, so the user cannot
        /// keep a row selected.
        /// </summary>
        private void _conflictTable_SelectionChanged(object sender, EventArgs e)
        {
            if (_conflictTable.SelectedCells.Count > 0)
                _conflictTable.SelectedCells[0].Selected = false;
        }

        /// <summary>
        /// A checkbox click sends a resolve request for an item whose conflict is present and a
        /// restore request otherwise. The box itself does not persist, because every rebuild adds
        /// rows unchecked.
        /// </summary>
        void _userTable_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            ListViewItem item = e.Item;
            int index = item.Index;
            // Set during rebuilds, when adding rows fires this event and no command must be sent.
            if (_isUpdatingConflictState)
                return;

            ConflictItem conflictItem = _userItems[index];
            if (conflictItem.IsConflictPresent)
                _conflictTriggers.OnUIResolveRequest(conflictItem.Id);
            else 
                _conflictTriggers.OnUIRestoreRequest(conflictItem.Id);
        }

        /// <summary>
        /// Runs on the UI thread. A state whose Items is null is ignored and leaves the tables and
        /// _items unchanged.
        /// </summary>
        private void InternalUpdateConflictState(ConflictState state)
        {
            if (_conflictTable == null)
                AddTables();

            ConflictItem[] items = state.Items;
            if (items != null)
            {
                _log.Info("Updating Conflict State");
                _isUpdatingConflictState = true;
                InternalUpdateUserTable(items);
                InternalUpdateConflictTable(items);
                _isUpdatingConflictState = false;
                _items = items;
            }
        }

        /// <summary>
        /// Items without a UserMessage are skipped for both the list and _userItems, which keeps
        /// row indexes aligned. Exceptions are logged and not rethrown, so the conflict table is
        /// still rebuilt afterwards.
        /// </summary>
        private void InternalUpdateUserTable(ConflictItem[] items)
        {
            try
            {
                _userItems.Clear();
                _userTable.BeginUpdate();
                _userTable.Items.Clear();

                foreach (ConflictItem item in items)
                {
                    if (item.UserMessage == null)
                        continue;
                    _userItems.Add(item);
                    ListViewItem newItem = new ListViewItem(item.UserMessage);
                    newItem.Checked = false;
                    _userTable.Items.Add(newItem);
                }
                // Mono lays the items out only here, so their bounds are read after it.
                _userTable.EndUpdate();

                // The height fits the last row: a last row whose bottom is 60 gives a height of
                // 64, and no rows gives 0.
                int bottom = 0;
                int count = _userTable.Items.Count;
                if (count > 0)
                {
                    Rectangle bounds = _userTable.Items[count - 1].Bounds;
                    bottom = bounds.Bottom + 4;
                }

                _userTable.Height = bottom;
                _userTable.BorderStyle = BorderStyle.Fixed3D;
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }


        /// <summary>
        /// Every item gets a row, including those without a UserMessage. The title uses strikeout
        /// when the conflict is absent, red when the item failed, and dark sea green when it is a
        /// zombie; the zombie color wins because it is set last.
        /// </summary>
        private void InternalUpdateConflictTable(ConflictItem[] items)
        {
            _conflictTable.Rows.Clear();

            foreach (ConflictItem item in items)
            {
                string enforced = item.IsEnforced ? "V" : "";
                string[] values = new string[] { item.Title, enforced };
                _conflictTable.Rows.Add(values);

                int index = _conflictTable.Rows.Count - 1;
                DataGridViewRow row = _conflictTable.Rows[index];
                DataGridViewCell cellTitle = row.Cells[0];
                DataGridViewCell cellEnforced = row.Cells[1];
                cellTitle.Style.Font = item.IsConflictPresent ? _conditionOnFont : _conditionOffFont;

                if (item.IsFailed)
                    cellTitle.Style.ForeColor = Color.Red;

                if (item.IsZombie)
                    cellTitle.Style.ForeColor = Color.DarkSeaGreen;

                cellEnforced.Style.Font = _boldOffFont;
            }

            {
                // The user table's height changed in the previous rebuild, so the conflict table
                // is moved to sit 8 pixels below it.
                int yPos = _userTable.Bottom + 8;
                _conflictTable.Top =   yPos;
            }
        }

        /// <summary>
        /// A fresh ListViewItem's default font serves as the base for the normal, strikeout and
        /// bold styles.
        /// </summary>
        private void DefineFonts()
        {
            ListViewItem item = new ListViewItem();
            _conditionOnFont = item.Font;
            _conditionOffFont = new Font(_conditionOnFont, FontStyle.Strikeout);
            _boldOffFont = new Font(item.Font, FontStyle.Bold);
            _connectionStatusFont = labelStatus.Font;
            _informMessageFont = new Font(labelStatus.Font, FontStyle.Bold);
        }

        /// <summary>
        /// Does nothing before the first state has built the tables. The user table starts at y 0,
        /// so its height plus the gap places the conflict table just below it.
        /// </summary>
        private void DisplayConflictsForm_Resize(object sender, EventArgs e)
        {
            const int gap = 8;
            if (_userTable == null || _conflictTable == null)
                return;

            _actionHeader.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
            int yPos = _userTable.Height + gap; 
            _conflictTable.Top = yPos;
        }

        /// <summary>
        /// Closes both channels when the form closes.
        /// </summary>
        private void ConflictMonitorForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            CloseConnection();
        }

        /// <summary>
        /// On the first tick after a message appears, the tick stamps the time and turns the label
        /// magenta. Later ticks refresh the countdown until InformMessageDuration has passed, then
        /// clear the message and restore the connection status text.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            if (_informMessage == null)
                return;
            if (_informMessageTimeStamp == null)
            {
                labelStatus.ForeColor = Color.Magenta;
                _informMessageTimeStamp = DateTime.UtcNow;
                labelStatus.Text = ComposeInformMessage();
                return;
            }

            DateTime currentTime = DateTime.UtcNow;
            double duration = (currentTime - _informMessageTimeStamp.Value).TotalMilliseconds;
            if (duration < InformMessageDuration)
            {
                labelStatus.Text = ComposeInformMessage();
                return;
            }
               
            _informMessage = null;
            _informMessageTimeStamp = null;
            SetConnectionStatus(_isConnected);
        }

        /// <summary>
        /// Integer division truncates: after 1700 ms, 3300 ms remain, which shows as 3 sec.
        /// </summary>
        private string ComposeInformMessage()
        {
            DateTime currentTime = DateTime.UtcNow;
            double millisecondSinceTimestamp = (currentTime - _informMessageTimeStamp.Value).TotalMilliseconds;
            int millisecondLeft = InformMessageDuration - (int)millisecondSinceTimestamp;
            int secondLeft = millisecondLeft / 1000;
            string message = string.Format("{0}: {1} sec", _informMessage, secondLeft);
            return message;
        }

        /// <summary>
        /// Lets SetConnectionStatus re-invoke itself on the UI thread.
        /// </summary>
        private delegate void SetConnectionStatusDelegate(bool isConnected);
    }
}

/*
 * Keeps the connection-history grid's column visibility and its column-chooser menu in step with a
 * saved setting. When the grid initializes, the saved string is parsed into a set of column flags,
 * each column is shown or collapsed, and one checkable menu item is built per column. Toggling a
 * menu item shows or hides its column. The chooser always keeps at least one column visible. When
 * the grid unloads, the visible columns are gathered back into flags and written to the settings
 * as text.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using iMobility.Util;
using iMobility.ViewModel;
using sydeTix.Logger;

namespace iMobility.View
{
	///<summary>
	///Manages connection history configuration options.
	///</summary>
    internal partial class OptionsConnectionHistory
    {
		#region Private Fields
		private readonly IAppLog _log = new AppLog(string.Empty,true);
		/// <summary>
		/// The chooser items built at initialization, kept so that their enabled state can be
		/// recomputed after each toggle.
		/// </summary>
		private readonly List<MenuItem> _dgColumnChooserItems = new List<MenuItem>();
        /// <summary>
        /// Each column owns one bit, so any set of visible columns fits in one value. ToString
        /// writes a set as comma-separated names, so Date|Total becomes "Date, Total", and
        /// Enum.Parse reads that form back.
        /// </summary>
        [Flags]
        private enum ConnectionHistoryColumn
        {
            None = 0x00,
            Date = 0x01,
            Start = 0x02,
            End = 0x04,
            Duration = 0x08,
            Network = 0x10,
            Sent = 0x20,
            Received = 0x40,
            Total = 0x80,
            Info = 0x100
        }

        /// <summary>
        /// Used when nothing is saved yet or the saved text fails to parse.
        /// </summary>
        const ConnectionHistoryColumn DefaultColumns = 
            ConnectionHistoryColumn.Date 
            | ConnectionHistoryColumn.Start 
            | ConnectionHistoryColumn.Network 
            | ConnectionHistoryColumn.Total;
        #endregion

        public OptionsConnectionHistory()
        {
            InitializeComponent();
        }

        /// <summary>
        ///Instance of ConnectionHistoryPageVM class
        /// </summary>
        private ConnectionHistoryPageVM VM
        {
            get { return (ConnectionHistoryPageVM)DataContext; }
        }

        #region EventHandlers

        private void DataGrid_Initialized(object sender, EventArgs e)
        {
            //Column visibility
            //Read visible columns from settings file
            //Parse from string to enum
            string visibleColumnsString = UISettings.Instance.ConnectionHistoryColumns;
            ConnectionHistoryColumn visibleColumns = DefaultColumns;
            // A null setting keeps the defaults. A name Enum.Parse does not recognise throws, and
            // that error is logged and replaced by the defaults rather than stopping grid setup.
            if (visibleColumnsString != null)
            {
                try
                {
                    visibleColumns = (ConnectionHistoryColumn)Enum.Parse(typeof(ConnectionHistoryColumn), visibleColumnsString, true);
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                    visibleColumns = DefaultColumns;
                }
            }

            SetColumnVisibility(colDate, ConnectionHistoryColumn.Date, visibleColumns);
            SetColumnVisibility(colStart, ConnectionHistoryColumn.Start, visibleColumns);
            SetColumnVisibility(colEnd, ConnectionHistoryColumn.End, visibleColumns);
            SetColumnVisibility(colDuration, ConnectionHistoryColumn.Duration, visibleColumns);
            SetColumnVisibility(colNetwork, ConnectionHistoryColumn.Network, visibleColumns);
            SetColumnVisibility(colSent, ConnectionHistoryColumn.Sent, visibleColumns);
            SetColumnVisibility(colReceived, ConnectionHistoryColumn.Received, visibleColumns);
            SetColumnVisibility(colTotal, ConnectionHistoryColumn.Total, visibleColumns);
            SetColumnVisibility(colInfo, ConnectionHistoryColumn.Info, visibleColumns);

            //Add columns to ColumnChooser
            DataGrid dg = (DataGrid)sender;
            // Each menu item carries its column as DataContext, which is how ColumnHeader_Toggled
            // finds the column to change. Its checked state starts from the visibility that was
            // just applied.
            ContextMenu menu = (ContextMenu)Resources["DGColumnChooser"];
            Style style = (Style)Resources["DGColumnChooserStyle"];
            foreach (var col in dg.Columns)
            {
                var menuitem = new MenuItem { IsChecked = col.Visibility == Visibility.Visible, DataContext = col, Style = style };
                menu.Items.Add(menuitem);
                _dgColumnChooserItems.Add(menuitem);
            }
            // Runs after every item has been added, so the single-visible-column case is already
            // locked on first display.
            UpdateColumnOptionsEnabled();
        }

        private void DataGrid_Unloaded(object sender, RoutedEventArgs e)
        {
            // Starts from None and ORs in one bit per visible column. For example, if only Date
            // and Total are shown, the saved text is "Date, Total".
            ConnectionHistoryColumn visibleColumns = ConnectionHistoryColumn.None;
            GetColumnVisibility(colDate, ConnectionHistoryColumn.Date, ref visibleColumns);
            GetColumnVisibility(colStart, ConnectionHistoryColumn.Start, ref visibleColumns);
            GetColumnVisibility(colEnd, ConnectionHistoryColumn.End, ref visibleColumns);
            GetColumnVisibility(colDuration, ConnectionHistoryColumn.Duration, ref visibleColumns);
            GetColumnVisibility(colNetwork, ConnectionHistoryColumn.Network, ref visibleColumns);
            GetColumnVisibility(colSent, ConnectionHistoryColumn.Sent, ref visibleColumns);
            GetColumnVisibility(colReceived, ConnectionHistoryColumn.Received, ref visibleColumns);
            GetColumnVisibility(colTotal, ConnectionHistoryColumn.Total, ref visibleColumns);
            GetColumnVisibility(colInfo, ConnectionHistoryColumn.Info, ref visibleColumns);

            UISettings.Instance.ConnectionHistoryColumns = visibleColumns.ToString();
        }

        private void ColumnHeader_Toggled(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            DataGridColumn column = (DataGridColumn)item.DataContext;
            // Collapsed removes the column from the layout, not just its content.
            column.Visibility = item.IsChecked ? Visibility.Visible : Visibility.Collapsed;
            UpdateColumnOptionsEnabled();
        }

        #endregion

        /// <summary>
        /// Disables every checked item when only one is checked, so the last visible column cannot
        /// be unchecked. With two or more checked, they are all enabled again. Unchecked items are
        /// left alone, so they can always be checked.
        /// </summary>
        private void UpdateColumnOptionsEnabled()
        {
            var checkedItems = _dgColumnChooserItems.FindAll(o => o.IsChecked);
            bool enable = checkedItems.Count > 1; // Need to have at least one visible column.
            checkedItems.ForEach(o => o.IsEnabled = enable);
        }

        private void SetColumnVisibility(DataGridColumn column, ConnectionHistoryColumn columnId, ConnectionHistoryColumn visibleColumns)
        {
            // The column is visible when its bit is set in the mask. For example, Start (0x02) &
            // 0x8B is nonzero, so Start is shown.
            column.Visibility = (columnId & visibleColumns) != 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void GetColumnVisibility(DataGridColumn column, ConnectionHistoryColumn columnId, ref ConnectionHistoryColumn visibleColumns)
        {
            if (column.Visibility == Visibility.Visible)
            {
                visibleColumns |= columnId;
            }
        }
    }
}

/*
 * Static registry of custom toasts keyed by integer ids. Register stores content and a template,
 * and Show marks an id as wanted. A window is created or revived only while the connection status
 * view model's DisplayToast is true. When DisplayToast changes, the static constructor's
 * PropertyChanged hook reopens or closes every wanted toast and keeps its wanted flag. A toast's
 * OnClosed drops its item's window reference, so the next Show builds a fresh window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using iMobility.ViewModel;
using iMobility.WPFExtensions;

namespace iMobility.View
{
    public class CustomToast : NotificationToast
    {
        static readonly Dictionary<int, CustomToastItem> _idToItemMap = new Dictionary<int, CustomToastItem>();
        /// <summary>
        /// Ids start at 1: the first Register returns 1, the next 2.
        /// </summary>
        static int _lastId;
        /// <summary>
        /// The last DisplayToast value acted on; it starts false, so the first change to true
        /// reopens wanted toasts.
        /// </summary>
        static bool _displayToast;
        readonly CustomToastItem _item;

        private class CustomToastItem
        {
            public object Content;
            public DataTemplate Template;

            /// <summary>
            /// Show is the caller's wish and survives while the window is hidden; Toast is the live
            /// window, or null.
            /// </summary>
            public bool Show;
            public CustomToast Toast;
        }

        static CustomToast()
        {
            ConnectionStatusViewModel.Instance.PropertyChanged += delegate
                {
                    CheckDisplayToast();
                };
        }

        private CustomToast(CustomToastItem item)
        {
            // The constructor is reached only from Show after the flag has been set.
            sydeTix.Logger.Logic.Assert(item.Show, "CustomToastItem.Show is false");

            _item = item;
            this.Content = item.Content;
            this.ContentTemplate = item.Template;

            this.Closed += this.OnClosed;

            item.Toast = this;
        }

        private static void OnMouseEnter(object sender, EventArgs e)
        {
            var target = (CustomToast)sender;
            if (ConnectionStatusViewModel.Instance.DisplayToast)
            {
                // Hovering cancels a pending close only while toasts are being displayed.
                target.CancelClose();
            }
        }

        private void OnClosed(object sender, EventArgs e)
        {
            _item.Toast = null;
            this.Content = null;
            this.ContentTemplate = null;
        }

        public static int Register(DataTemplate template, object content)
        {
            // One of template and content may be null, but not both.
            if (template == null && content == null)
            {
                throw new ArgumentNullException("Template and content are both null.");
            }

            int id = ++_lastId;
            _idToItemMap.Add(id, new CustomToastItem { Template = template, Content = content });
            return id;
        }

        public static void Unregister(int id)
        {
            if (_idToItemMap.ContainsKey(id))
            {
                // Any live window is closed before the entry is removed; an unknown id does
                // nothing.
                Close(id);
                _idToItemMap.Remove(id);
            }
        }

        public static void Show(int id)
        {
            sydeTix.Logger.Logic.Assert(_idToItemMap.ContainsKey(id), "id '{0}' not found in _idToItemMap", id);

            CustomToastItem item;
            if (_idToItemMap.TryGetValue(id, out item))
            {
                item.Show = true;

                // When toasts are not displayed, only the flag is recorded; CheckDisplayToast
                // opens the window later.
                if (ConnectionStatusViewModel.Instance.DisplayToast)
                {
                    CustomToast toast = item.Toast;

                    if (toast == null)
                    {
                        toast = new CustomToast(item);
                        toast.MouseEnter += OnMouseEnter;
                        toast.Show();
                    }
                    else
                    {
                        // Removing first keeps the hover handler attached exactly once on a reused
                        // window.
                        toast.MouseEnter -= OnMouseEnter;
                        toast.MouseEnter += OnMouseEnter;
                        toast.CancelClose();
                    }
                }
            }
        }

        public static void Close(int id)
        {
            // Unlike Show, the indexer throws KeyNotFoundException for an unknown id.
            CustomToastItem item = _idToItemMap[id];
            if (item.Show && item.Toast != null)
            {
                item.Toast.MouseEnter -= OnMouseEnter;
                item.Toast.Close();
            }
            item.Show = false;
        }

        static void CheckDisplayToast()
        {
            bool displayToast = ConnectionStatusViewModel.Instance.DisplayToast;

            // PropertyChanged fires for any property, so work is done only when DisplayToast
            // itself changed.
            if (displayToast != _displayToast)
            {
                _displayToast = displayToast;

                if (displayToast)
                {
                    foreach (var item in _idToItemMap)
                    {
                        if (item.Value.Show)
                        {
                            Show(item.Key);
                        }
                    }
                }
                else
                {
                    foreach (var item in _idToItemMap)
                    {
                        if (item.Value.Show)
                        {
                            // Close clears Show, so it is set back to keep the toast wanted for
                            // when display resumes.
                            Close(item.Key);
                            // this toast should remain open once olly is restored
                            item.Value.Show = true;
                        }
                    }
                }
            }
        }
    }
}

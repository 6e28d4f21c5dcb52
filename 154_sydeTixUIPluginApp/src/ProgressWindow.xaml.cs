/*
 * Progress window that closes on its OK button. On its first measure pass it caps MaxWidth at 4/3
 * of the content height plus 100, then measures again.
 */
using System.Windows;

namespace sydeTix.UIPluginApp
{
    public partial class ProgressWindow
    {
        public ProgressWindow()
        {
            InitializeComponent();
        }

        private bool _hasMeasureOverridden;
        protected override Size MeasureOverride(Size availableSize)
        {
            Size size = base.MeasureOverride(availableSize);
            if (!_hasMeasureOverridden)
            {
                _hasMeasureOverridden = true;
                // The math is integer: a height of 150 gives 200 + 100 = 300, and 151 gives 201 +
                // 100.
                this.MaxWidth = (int) size.Height*4/3 + 100;
                size = base.MeasureOverride(availableSize);
            }
            return size;
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

using System.Collections.Generic;
using System.Windows.Forms;
using sydeTix.galroLor;

namespace sydeTix.SoftwareManager
{
    /// <summary>
    /// Asks the user to close the programs that keep client files in use; Retry checks again,
    /// Cancel stops the update.
    /// </summary>
    internal class WarningDialog
    {
        public DialogResult Show(List<string> processList)
        {
            string message = "To complete the software update, please close the programs that use the client's files, then click Retry.";
            if (processList.Count > 0)
                message += "\n\n" + string.Join("\n", processList);
            return MessageBox.Show(message, WinProgram.GetProductTitle(), MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace iMobility.Util
{
    /// <summary>
    /// Opens the user's mail program on a new message (a mailto: link) to the recipients added.
    /// </summary>
    public class MailAPI
    {
        readonly List<string> _recipients = new List<string>();

        public void AddRecipientTo(string address)
        {
            if (!string.IsNullOrEmpty(address))
            {
                _recipients.Add(address);
            }
        }

        public void SendMailPopup(string subject, string body)
        {
            string link = string.Format("mailto:{0}?subject={1}&body={2}",
                string.Join(";", _recipients), Uri.EscapeDataString(subject ?? string.Empty), Uri.EscapeDataString(body ?? string.Empty));
            Process.Start(new ProcessStartInfo(link) { UseShellExecute = true });
        }
    }
}

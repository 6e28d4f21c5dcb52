using System;
using System.Runtime.InteropServices;
using System.Text;
using sydeTix.Logger;

namespace sydeTix.galroLor.SmartCardUtil
{
    /// <summary>
    /// Asks the Windows smart card service (winscard.dll) about the card readers. Without the
    /// service no card counts as inserted.
    /// </summary>
    public class SmartCardHelper
    {
        private const uint SCARD_SCOPE_USER = 0;
        private const uint SCARD_STATE_UNAWARE = 0x0000;
        private const uint SCARD_STATE_PRESENT = 0x0020;

        private static readonly IAppLog _log = new AppLog("SmartCard: ", true);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SCARD_READERSTATE
        {
            public string szReader;
            public IntPtr pvUserData;
            public uint dwCurrentState;
            public uint dwEventState;
            public uint cbAtr;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 36)]
            public byte[] rgbAtr;
        }

        /// <summary>
        /// Whether a card is in one of the readers.
        /// </summary>
        public bool IsSmartCardInserted()
        {
            IntPtr context;
            try
            {
                if (0 != SCardEstablishContext(SCARD_SCOPE_USER, IntPtr.Zero, IntPtr.Zero, out context))
                {
                    return false;
                }
            }
            catch (DllNotFoundException e)
            {
                _log.Info("No smart card service: {0}", e.Message);
                return false;
            }
            try
            {
                int length = 0;
                if (0 != SCardListReaders(context, null, null, ref length) || length <= 0)
                {
                    return false;
                }
                char[] names = new char[length];
                if (0 != SCardListReaders(context, null, names, ref length))
                {
                    return false;
                }
                // The reader names end each with a NUL, the list with another
                foreach (string reader in new string(names).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    SCARD_READERSTATE[] states = { new SCARD_READERSTATE { szReader = reader, dwCurrentState = SCARD_STATE_UNAWARE, rgbAtr = new byte[36] } };
                    if (0 == SCardGetStatusChange(context, 0, states, 1) && 0 != (states[0].dwEventState & SCARD_STATE_PRESENT))
                    {
                        return true;
                    }
                }
                return false;
            }
            finally
            {
                SCardReleaseContext(context);
            }
        }

        [DllImport("winscard.dll")]
        private static extern int SCardEstablishContext(uint dwScope, IntPtr pvReserved1, IntPtr pvReserved2, out IntPtr phContext);

        [DllImport("winscard.dll")]
        private static extern int SCardReleaseContext(IntPtr hContext);

        [DllImport("winscard.dll", EntryPoint = "SCardListReadersW", CharSet = CharSet.Unicode)]
        private static extern int SCardListReaders(IntPtr hContext, string mszGroups, char[] mszReaders, ref int pcchReaders);

        [DllImport("winscard.dll", EntryPoint = "SCardGetStatusChangeW", CharSet = CharSet.Unicode)]
        private static extern int SCardGetStatusChange(IntPtr hContext, uint dwTimeout, [In, Out] SCARD_READERSTATE[] rgReaderStates, int cReaders);
    }
}

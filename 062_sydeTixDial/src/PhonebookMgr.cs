/*
 * A singleton that owns one Phonebook instance. It loads the phonebook on a named background
 * thread, waits up to PBLOAD_WAIT_TIME for the load to finish, and reports whether it succeeded.
 * UnloadPhonebook and the finalizer both call Unload on a loaded phonebook. The Pb property
 * exposes the current instance, or null when nothing is loaded.
 */
using System.Threading;
using sydeTix.Logger;
using DialPhonebook = sydeTix.DialPhonebook;
using sydeTix.DialPhonebook;

namespace sydeTix.Dial
{
    public class PhonebookMgr
    {
        /// <summary>
        /// The value is in milliseconds, so 60000 is a 60 second wait.
        /// </summary>
        private const int PBLOAD_WAIT_TIME = 60000; // Wait operation pb load wait time
        private IAppLog _log;

        private PhonebookMgr()
        {
            _log = new AppLog("", true);
        }
        static PhonebookMgr _instance = new PhonebookMgr();
        ~PhonebookMgr()
        {
            if (_phonebook != null)
            {
                _phonebook.Unload();
            }
        }
        //Singleton
        public static PhonebookMgr Instance
        {
            get { return _instance; }
        }

        // phonebook member variable to edit, add, delete pop
        private Phonebook _phonebook;
        public Phonebook Pb
        {
            get { return _phonebook; }
        }

        /// <summary>
        /// Creates phonebook object and loads the phonebook entries from phonebook xml file.
        /// </summary>
        public bool LoadPhoneBook()
        {
            bool status = _loadphonebook();
            return status;
        }

        /// <summary>
        /// Setting the field to null lets the next LoadPhoneBook call create and load a new
        /// Phonebook.
        /// </summary>
        public void UnloadPhonebook()
        {
            if (_phonebook != null)
            {
                _phonebook.Unload();
                _phonebook = null;
            }
        }

        bool _loadphonebook()
        {
            _log.Info("PhoneBook load - Starting");
            bool status = false;
            ManualResetEvent loadEvent = new ManualResetEvent(false);
            WaitHandle[] waitHandles = new WaitHandle[] { loadEvent };

            ParameterizedThreadStart threadDelegate = (o) =>
            {
                // If a phonebook is already loaded, nothing is reloaded and status stays false. A
                // second LoadPhoneBook call without UnloadPhonebook in between therefore returns
                // false.
                if (_phonebook == null)
                {
                    _phonebook = new Phonebook();
                    status = _phonebook.Load();
                }
                loadEvent.Set();
            };

            // Marking the thread as background means a load that is still running does not keep
            // the process alive.
            Thread loadEntitlement = Logger.ManagedThread.CreateThread("LoadPhonebook", threadDelegate);
            loadEntitlement.IsBackground = true;
            loadEntitlement.Start(loadEvent);

            // Wait till event is set or timeout
            int waitIndex = WaitHandle.WaitAny(waitHandles, PBLOAD_WAIT_TIME);

            // After a timeout the method returns false, but the loader thread keeps running and
            // may still assign _phonebook later.
            if (WaitHandle.WaitTimeout == waitIndex)
            {
                _log.Error("PhoneBook load - wait timeout triggered");
                status = false;
            }
            _log.Info("PhoneBook load - Finished");
            return status;
        }
    }

}

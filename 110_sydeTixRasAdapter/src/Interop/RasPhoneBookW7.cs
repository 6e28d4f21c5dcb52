/*
 * Phone book variant that uses a RasEntryCollectionW7 for its entries. Its Open(string) repeats
 * the base checks and then loads this collection instead of the base one.
 */
using System;
using System.IO;
using RasPhoneBookType = sydeTix.RasAdapter.RasDef.RasStruct.RasPhoneBookType;

namespace sydeTix.RasAdapter.Interop
{
    internal class RasPhoneBookW7 : RasPhoneBook
    {
        /// <summary>
        /// Held apart from the base class's collection. The new Entries property hides the base
        /// one, so only code typed as RasPhoneBookW7 sees this collection.
        /// </summary>
        private RasEntryCollectionW7 entries;

        public RasPhoneBookW7()
        {
        }

        public new RasEntryCollectionW7 Entries
        {
            get
            {
                if (entries == null)
                {
                    entries = new RasEntryCollectionW7(this);
                }

                return entries;
            }
        }
        /// <summary>        
        ///  Open specific phone book.
        /// </summary>
        /// <param name="phoneBookPath">        
        /// <Phone book path.
        /// </param>        
        public override void Open(string phoneBookPath)
        {
            if (string.IsNullOrEmpty(phoneBookPath))
            {
                throw new System.ArgumentException("String cannot be null or empty", "phoneBookPath");
            }

            // check file name is valid or not
            FileInfo fileInfo = new FileInfo(phoneBookPath);
            if (string.IsNullOrEmpty(fileInfo.Name))
            {
                throw new System.ArgumentException("Invalid File Name", "phoneBookPath");
            }

            base.Path = phoneBookPath;
            PhoneBookType = RasPhoneBookType.Custom;
            // Resolves to the hiding Entries property, so the W7 collection is the one loaded.
            Entries.Load();
        }

        /// <summary>
        /// Clears this class's collection. Because it is declared new rather than as an override,
        /// it runs only when called through a RasPhoneBookW7 reference.
        /// </summary>
        public new void Dispose()
        {
            Path = null;
            entries = null;
        }

    }
}

/*
 * Locates a Windows RAS phone book file, creating its folder and an empty file when needed, and
 * opens it by recording its path and type and then loading its entries. Open() and Open(bool) pick
 * the all-users or user phone book and resolve its path through GetPhoneBookPath. They then call
 * the virtual Open(string), which checks the path and loads Entries. A static flag shared by all
 * instances records that the folder and file were checked, so later lookups only build the path.
 */
using System;
using System.IO;
using RasPhoneBookType = sydeTix.RasAdapter.RasDef.RasStruct.RasPhoneBookType;

namespace sydeTix.RasAdapter.Interop
{
    internal class RasPhoneBook : IDisposable
    {
        protected const string PhoneBookFilePath = @"Microsoft\Network\Connections\Pbk";
        protected const string PhoneBookFileName = @"rasphone.pbk";
        
        /// <summary>
        /// Set after the first successful lookup of any non-custom type and cleared when a lookup
        /// throws, so the next call checks the folder and file again.
        /// </summary>
        private static bool directoryChecked = false;

        private RasEntryCollection entries;
        
        public RasPhoneBook()
        {
        }

        public string Path { get; protected set; }
        public RasPhoneBookType PhoneBookType { get; protected set; }
        /// <summary>
        /// Created on first read with this phone book as owner, so the Load call in Open(string)
        /// and any later reads share one collection until Dispose clears it.
        /// </summary>
        public RasEntryCollection Entries 
        { 
            get 
            {
                if (entries == null)
                {
                    entries = new RasEntryCollection(this);
                }

                return entries;
            } 
        }

        /// <summary>        
        ///  Get path of phonebook.
        /// </summary>
        /// <param name="phoneBookType">        
        /// <param name="phone book type that need to be retrieved.
        /// </param>        
        /// <returns>        
        /// Path of the phone book
        /// </returns>        
        public static string GetPhoneBookPath(RasPhoneBookType phoneBookType)
        {   
            // Stays empty for the Custom type, which has no standard location, so the empty string
            // is returned and Open(string) rejects it.
            string path = "";
            try
            {
                if (phoneBookType != RasPhoneBookType.Custom)
                {
                    System.Environment.SpecialFolder specialFolder =
                        System.Environment.SpecialFolder.CommonApplicationData;
                    // get path of the phone book
                    if (phoneBookType == RasPhoneBookType.User)
                    {
                        specialFolder = System.Environment.SpecialFolder.ApplicationData;
                    }

                    // For User this is the ApplicationData folder plus
                    // Microsoft\Network\Connections\Pbk, with rasphone.pbk appended below;
                    // AllUsers uses CommonApplicationData instead.
                    path = System.IO.Path.Combine(System.Environment.GetFolderPath(specialFolder), PhoneBookFilePath);
                    // make sure that directory exists
                    if (directoryChecked == false)
                    {
                        if (Directory.Exists(path) == false)
                        {
                            Directory.CreateDirectory(path);
                        }

                        path = System.IO.Path.Combine(path, PhoneBookFileName);

                        FileInfo fileInfo = new FileInfo(path);
                        if (fileInfo.Exists == false)
                        {
                            // The stream is closed at once, so an empty file is left and no handle
                            // stays open.
                            FileStream fileStream = fileInfo.Create();
                            fileStream.Close();
                        }
                    }
                    else
                    {
                        path = System.IO.Path.Combine(path, PhoneBookFileName);
                    }

                    directoryChecked = true;
                }

                return path;
            }
            catch (System.Exception)
            {
                // Any failure in the lookup yields an empty path instead of an exception.
                directoryChecked = false; //maybe folder has been deleted
                return string.Empty;
            }
        } 

        /// <summary>        
        ///  Open all user phone book.
        /// </summary>        
        public virtual void Open()
        {
            Open( false );
        } 

        /// <summary>        
        ///  Open phone book.
        /// </summary>
        /// <param name="openUserPhoneBook">        
        /// <Boolean whether open user phone book or common phone book
        /// </param>        
        public virtual void Open(bool openUserPhoneBook)
        {
            // Exceptions from the path lookup or from loading are swallowed, including the
            // ArgumentException for an empty path, so a failed open gives the caller no signal.
            try
            {
                RasPhoneBookType phoneBookType = RasPhoneBookType.AllUsers;
                // get phone book path
                if (openUserPhoneBook == true)
                {
                    phoneBookType = RasPhoneBookType.User;
                }

                Open(GetPhoneBookPath(phoneBookType));
                // Set after Open(string), which marks the book Custom, so the standard type
                // replaces that value.
                PhoneBookType = phoneBookType;
            }
            catch (System.Exception)
            {
            }
        } 

        /// <summary>        
        ///  Open specific phone book.
        /// </summary>
        /// <param name="phoneBookPath">        
        /// <Phone book path.
        /// </param>        
        public virtual void Open(string phoneBookPath)
        {
            if (string.IsNullOrEmpty(phoneBookPath))
            {
                throw new System.ArgumentException("String cannot be null or empty", "phoneBookPath");
            }

            // check file name is valid or not
            FileInfo fileInfo = new FileInfo(phoneBookPath);
            // A path ending in a directory separator has an empty file name and is rejected here.
            if (string.IsNullOrEmpty(fileInfo.Name))
            {
                throw new System.ArgumentException("Invalid File Name", "phoneBookPath");
            }

            this.Path = phoneBookPath;
            PhoneBookType = RasPhoneBookType.Custom;
            Entries.Load();
        }

        #region IDisposable Members

        /// <summary>
        /// Drops only the path and the entry collection; the next read of Entries creates a fresh
        /// collection.
        /// </summary>
        public void Dispose()
        {
            Path = null;
            entries = null;
        }

        #endregion
    }
}

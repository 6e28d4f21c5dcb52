/*
 * Copies a whole file into a MemoryStream rewound to its start, so callers such as icon loading
 * can read the data without keeping the file open. A missing file returns null, and an I/O failure
 * is logged and also returns null.
 */
using System;
using System.IO;
using sydeTix.Logger;

namespace sydeTix.Migrator
{
    internal static class Utils
    {
        //-- LOGGER
        static readonly IAppLog _log = new AppLog("", true);


        public static MemoryStream CopyFileToMemoryStream(string filename)
        {
            if (System.IO.File.Exists(filename))
            {
                try
                {
                    // The using block closes the file before the memory copy is returned.
                    using (FileStream fileStream = System.IO.File.Open(filename, FileMode.Open,
                                                                FileAccess.Read))
                    {
                        int bufflen = (int)fileStream.Length;
                        MemoryStream memStr = new MemoryStream();
                        byte[] fileBits = new byte[fileStream.Length];
                        fileStream.Read(fileBits, 0, bufflen);
                        memStr.Write(fileBits, 0, bufflen);
                        memStr.Flush();
                        // Rewinds so the caller reads from the first byte.
                        memStr.Seek(0, System.IO.SeekOrigin.Begin);
                        return memStr;
                    }
                }
                catch (System.Exception ex)
                {
                    _log.Error(ex);
                }
            }

            return null;
        }
    }
}

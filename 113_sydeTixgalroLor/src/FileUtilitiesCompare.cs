using System.IO;

namespace sydeTix.galroLor
{
    public static partial class FileUtilities
    {
        /// <summary>
        /// True when both files exist and hold the same bytes.
        /// </summary>
        public static bool FileCompare(string path1, string path2)
        {
            if (!File.Exists(path1) || !File.Exists(path2))
            {
                return false;
            }
            using (var stream1 = File.OpenRead(path1))
            using (var stream2 = File.OpenRead(path2))
            {
                if (stream1.Length != stream2.Length)
                {
                    return false;
                }
                int byte1;
                do
                {
                    byte1 = stream1.ReadByte();
                    if (byte1 != stream2.ReadByte())
                    {
                        return false;
                    }
                }
                while (byte1 != -1);
                return true;
            }
        }
    }
}

/*
 * Supplies the pipe name, computed on first read and cached in a static field. A SYSTEM or empty
 * user name, or any exception while reading the user name, selects the variant with the _SYSTEM
 * suffix; other users get the unsuffixed name.
 */
using System;

namespace sydeTix.Presentation.Server
{
    public static class PresentationServerPipe
    {
        private static string _name;

        public static string Name
        {
            get
            {
                // Empty means not yet computed; once set, the name stays the same for the rest of
                // the process.
                if (String.IsNullOrEmpty(_name))
                {
                    try
                    {
                        String username = Environment.UserName;

                        if (username == "SYSTEM" || String.IsNullOrEmpty(username))
                        {
                            _name = "iMobility-UIPlugin-{5E088AC0-48D8-4f99-9545-A26F3447E4F5}_SYSTEM";
                        }
                        else
                        {
                            _name = "iMobility-UIPlugin-{5E088AC0-48D8-4f99-9545-A26F3447E4F5}";
                        }
                    }
                    catch (Exception)
                    {
                        _name = "iMobility-UIPlugin-{5E088AC0-48D8-4f99-9545-A26F3447E4F5}_SYSTEM";
                    }
                }
                return _name;
            }
        }
    }
}

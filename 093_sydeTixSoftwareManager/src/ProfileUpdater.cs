/*
 * Installs a zipped client profile. ApplyProfile extracts the archive into a scratch folder under
 * the profiles directory and passes it to ApplyIt. ApplyIt checks the required XML files, reads
 * the profile id from Profile.xml and maps that id to a folder under the profiles directory. If
 * the id matches the active profile and overwriting is off, nothing changes. Otherwise it notifies
 * listeners, stops the client program, moves the folder into place, records it in HKLM, marks it
 * active, and restarts the client even when the move failed. The archive is deleted only after
 * ApplyIt returns without throwing, and the scratch folder is removed in every case.
 */
using System;
using System.IO;
using sydeTix;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;

namespace sydeTix.SoftwareManager
{
    class ProfileUpdater
    {
        /// <summary>
        /// Ends with a separator. The scratch folder and every profile folder sit under it, so the
        /// Directory.Move in MoveAndReplaceDirectory stays on one volume, which Directory.Move
        /// requires.
        /// </summary>
        static readonly string ProfilesHomeDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"NGC\Open Mobile\Profiles\");
        const string profileXMLFileName = "Profile.xml";
        const string activeProfileValueName = "Active";

        private string ActiveProfileId
        {
            // Opens the config key read-only. A missing key, or a missing or empty Active value,
            // throws instead of returning a value; ApplyIt catches that and carries on.
            get
            {
                string id = string.Empty;
                RegistryKey regkey = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MobilityClientConfigRegistryPath, false);
                if (regkey != null)
                {
                    id = (string)regkey.GetValue(activeProfileValueName, "");
                    regkey.Close();
                }

                if (string.IsNullOrEmpty(id))
                {
                    throw new System.EntryPointNotFoundException("There is no active profile id in registry, path: " + Consts.LocalMachine_MobilityClientConfigRegistryPath + ", value: " + activeProfileValueName);
                }
                return id;
            }
        }

        private void SetRegistryActiveProfileId(string id)
        {
            // Opens the key writable. If the key cannot be opened, nothing is written and no error
            // is raised. ApplyIt calls CreateProfileRegistryEntry first, and its CreateSubKey also
            // creates missing parent keys, so the config key exists here unless that step failed.
            RegistryKey regkey = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MobilityClientConfigRegistryPath, true);
            if (regkey != null)
            {
                regkey.SetValue(activeProfileValueName, id, RegistryValueKind.String);
                regkey.Close();
            }
        }

        void CreateProfileRegistryEntry(string id, string filepath)
        {
            RegistryKey regKey = null;
            try
            {
                // Each profile gets a subkey named by its id under the config key, holding its
                // name, folder and last update time. An existing subkey is reused and its values
                // are overwritten.
                string fullpath = Path.Combine(Consts.LocalMachine_MobilityClientConfigRegistryPath, id);
                regKey = Registry.LocalMachine.OpenSubKey(fullpath, true);
                if (regKey == null)
                {
                    regKey = Registry.LocalMachine.CreateSubKey(fullpath);
                }
                if (regKey != null)
                {
                    regKey.SetValue("ProfileName", id, RegistryValueKind.String);
                    regKey.SetValue("Path", filepath, RegistryValueKind.String);
                    // Uses local time. In a custom format string the '/' characters take the
                    // current culture's date separator.
                    string now = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                    regKey.SetValue("LastUpdated", now, RegistryValueKind.String);
                }
            }
            catch (Exception e)
            {
                // Registry failures are only logged. ApplyIt then still sets the active id, even
                // when this entry was not written.
                Utils.DebugLog(e.ToString());
            }
            finally
            {
                if (regKey != null)
                    regKey.Close();
            }
        }

        private void MoveAndReplaceDirectory(string src_dir, string dst_dir)
        {
            // Deletes the old folder first because Directory.Move throws when the destination
            // already exists.
            if(Directory.Exists(dst_dir))
            {
                Utils.DeleteDirectory(dst_dir, false);
            }

            Directory.Move(src_dir, dst_dir);
        }

        public void ApplyProfile(string newprofile, bool overwrite = true)
        {
            //unzip to temp directory
            string destTmpDir = Path.Combine(ProfilesHomeDirectory, @"PupTempProfile");
            // The scratch name is fixed, so anything left from an earlier run is cleared before
            // extracting.
            Utils.DeleteDirectory(destTmpDir, false);

            FastZip fz = new FastZip();
            fz.ExtractZip(newprofile, destTmpDir, "");
            Utils.DebugLog("new profile was extracted, list directory: " + destTmpDir);
            // Lists only top-level files for the log and does not walk subfolders.
            string[] files = Directory.GetFiles(destTmpDir);
            foreach (string f in files)
            {
                var fi = new FileInfo(f);
                Utils.DebugLog(string.Format("     {0} {1} {2}", fi.LastWriteTime, fi.Length, fi.Name));
            }
            Utils.DebugLog("Total files: " + files.Length);

            try
            {
                ApplyIt(destTmpDir, overwrite);

                // Reached whenever ApplyIt does not throw. That includes the early return when the
                // id matches the active profile and overwrite is off, so the zip is deleted in
                // that case too.
                if (File.Exists(newprofile))
                {
                    File.Delete(newprofile);
                }
            }
            finally
            {
                // Also runs on success, when the scratch folder has already been moved to its
                // final place.
                Utils.DeleteDirectory(destTmpDir, true);
            }
        }

        private string FindId(XmlDocument xmldoc)
        {
            // Only a root named Profile is accepted. A missing id attribute comes back empty and
            // is rejected later by GetProfileDirectory.
            var elem = xmldoc.DocumentElement;
            if (elem.Name != "Profile")
            {
                throw new System.EntryPointNotFoundException("failed to find the root element <Profile>, name found: " + elem.Name);
            }

            return elem.GetAttribute("id");
        }

        private static string GetProfileDirectory(string id)
        {
            string baseDir = Path.GetFullPath(ProfilesHomeDirectory);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += Path.DirectorySeparatorChar;
            }
            string dir = Path.GetFullPath(Path.Combine(baseDir, id ?? string.Empty));
            // Keeps the result strictly inside the base folder. With base ...\Profiles\ and id
            // "2380" the result is ...\Profiles\2380. Id "..\x" resolves outside the base, and an
            // absent id resolves to the base itself; both throw.
            if (dir.Length <= baseDir.Length || !dir.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("Profile id does not name a directory inside the profiles folder, id: " + id);
            }
            return dir;
        }

        private void VerifySourceFiles(string profileDirectory)
        {
            // Throws on the first of the three files that is absent, before anything is read or
            // changed.
            string[] filenames = { profileXMLFileName, "Engine.xml", "ServiceInterface.xml" };
            foreach (var fn in filenames)
            {
                string srccopy = Path.Combine(profileDirectory, fn);
                if (!File.Exists(srccopy))
                {
                    throw new System.EntryPointNotFoundException("Required File is not found, missing file: " + srccopy);
                }
            }
        }

        private void ApplyIt(string profile_src_directory, bool overwrite = false)
        {
            string srcProfileXmlFullFileName = Path.Combine(profile_src_directory, profileXMLFileName);
            VerifySourceFiles(profile_src_directory);
            XmlDocument doc = new XmlDocument();
            // The id and target folder are worked out before the client is touched, so a bad
            // profile fails while the client keeps running.
            doc = sydeTix.galroLor.SecuredXML.ReadXML(srcProfileXmlFullFileName);
            string profileId = FindId(doc);
            string finalDestDir = GetProfileDirectory(profileId);
            try
            {
                // Compares ids case-insensitively. If reading the active id throws, the catch
                // below logs it and the profile is applied as if the ids differed.
                if (string.Equals(profileId, ActiveProfileId, StringComparison.OrdinalIgnoreCase))
                {
                    Utils.DebugLog("The ID in new profile is same as current active profile id, id: " + profileId);
                    if (!overwrite)
                    {
                        Utils.DebugLog("Do not overwrite, nothing changes, exit. ");
                        // Leaves the client running and the existing profile folder and registry
                        // unchanged.
                        return;
                    }
                    Utils.DebugLog("The existing active profile will be replaced by new profile.");
                }
            }
            catch (Exception e)
            {
                Utils.DebugLog("Warning: failed to read the active profile id, continue to operate, e: " + e);
            }

            //Notify client program stop
            Utils.DebugLog("Profile Updater is stopping client program, notify everyone");
            // Listeners are notified and the client is stopped before any profile folder or
            // registry value is changed.
            EPCmdProxy.Instance.SendSoftwareUpdateFinalNoticeMsg();

            Utils.DebugLog("Stopping client program. ");
            ClientPatcher.StopClientProgram();
            Utils.DebugLog("Client program stopped. ");

            //move new profile into place and activate it
            try
            {
                // The registry steps run after the move, so the active id is set only for a folder
                // that was moved into place. If the move throws, they are skipped.
                Utils.DebugLog("Move profile directory, src: " + profile_src_directory + ", dst: " + finalDestDir);
                MoveAndReplaceDirectory(profile_src_directory, finalDestDir);
                Utils.DebugLog("Create registry entry for id: " + profileId);
                CreateProfileRegistryEntry(profileId, finalDestDir);
                SetRegistryActiveProfileId(profileId);
                Utils.DebugLog("Profile Updater has applied new active profile, id: " + profileId);
            }
            finally
            {
                // Restarts the client whether or not the steps above succeeded. An exception from
                // them still reaches ApplyProfile after the restart.
                Utils.DebugLog("Starting Client program. ");

                ClientPatcher.StartClientProgram();

                Utils.DebugLog("Client program re-started. ");
            }

            Utils.DebugLog("Profile Updater completed.");
        }


    }
}

/*
 * Caches an object of type T deserialized from an XML file and reloads it only when the file path
 * changes or the file's last write time differs. The path comes from a callback on each read, so
 * the file can move between calls. A reader-writer lock guards the cached object, path and
 * timestamp together. Each read takes the upgradeable lock and enters the write lock only to
 * replace or clear them.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using sydeTix.Logger;

namespace sydeTix.galroLor
{
    /// <summary>
    /// The class fetches file from disk only if file's LastWriteTimeUtc is changed.
    /// </summary>
    public class CachedConfig<T> where T:class 
    {
        private static readonly IAppLog _log = new AppLog("CUU: ", true);

        private readonly Func<string> _getConfigPath;
        private ReaderWriterLockSlim _lock;
        private T _config;
        private string _path;
        private DateTime _lastWriteTimeUtc;

        /// <param name="getConfigPath">Function to retrieves actual file path</param>
        public CachedConfig(Func<string> getConfigPath)
        {
            _getConfigPath = getConfigPath;
        }

        /// <summary>
        /// The directory callback runs on every Value read, and the name is combined onto its
        /// result each time.
        /// </summary>
        public CachedConfig(Func<string> getConfigDir, string configName):this(()=>Path.Combine(getConfigDir(),configName))
        {   
        }

        public T Value
        {
            get
            {
                T ret = null;
                // CompareExchange installs a lock only if none exists yet, so concurrent first
                // readers all end up sharing the same one.
                if (_lock == null)
                    Interlocked.CompareExchange(ref _lock, new ReaderWriterLockSlim(), null);

                // Only one thread can hold the upgradeable lock at a time, so two readers never
                // reload the file together.
                _lock.EnterUpgradeableReadLock();

                try
                {
                    string path = _getConfigPath();
                    if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path))
                    {
                        //no soup for you
                        if (_config != null)
                        {
                            //unset the setting - config file may have been deleted
                            _lock.EnterWriteLock();
                            _path = null;
                            _lastWriteTimeUtc = default(DateTime);
                            _config = null;
                            _lock.ExitWriteLock();
                        }
                    }
                    else
                    {
                        DateTime lastWriteTimeUtc = System.IO.File.GetLastWriteTimeUtc(path);
                        // A file rewritten with a new timestamp reloads even when the path is
                        // unchanged.
                        if (_config == null || path != _path || lastWriteTimeUtc != _lastWriteTimeUtc)
                        {
                            _lock.EnterWriteLock();
                            try
                            {
                                _path = path;
                                _lastWriteTimeUtc = lastWriteTimeUtc;
                                _config = new XmlSerializer(typeof (T)).Deserialize(
                                    SecuredXML.ReadXMLWithReader(path, SecuredXML.UnSecureOption.None)) as T;
                            }
                            catch (Exception ex)
                            {
                                // A failed parse leaves the cache empty, so the next read tries
                                // the file again.
                                _config = null;
                                _log.Error(ex);
                            }
                            finally
                            {
                                _lock.ExitWriteLock();
                            }
                        }
                    }
                    ret = _config;
                }
                finally
                {
                    _lock.ExitUpgradeableReadLock();
                }
                return ret;
            }
        }
    }
}
